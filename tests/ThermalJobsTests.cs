/*
 * Tests the instrument proxies that TriosProxy and AppProxy pick once Host.Start has set up an
 * instrument of a given type, so each test starts the host before building any proxy. A theory
 * maps instrument types to proxy classes and to AppProxy's thermal or rheology slot. The other two
 * tests script a Discovery run step by step and a Mercury test through creation, queueing, running
 * and procedure files.
 */
using System;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Instrument;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryStandIn;
using CommonServiceLocator;
using Unity;
using Xunit;

namespace PyThunk.Tests
{
    public class ThermalJobsTests
    {
        [Theory]
        [InlineData(InstrumentType.AutoStep, typeof(InstrumentAresProxy))]
        [InlineData(InstrumentType.TAEnsemble, typeof(InstrumentDHRProxy))]
        [InlineData(InstrumentType.DiscoveryFRS, typeof(InstrumentDiscoveryProxy))]
        [InlineData(InstrumentType.Tzero_MotorLoad, typeof(InstrumentMercuryProxy))]
        [InlineData(InstrumentType.MercuryICP, typeof(InstrumentMercuryProxy))]
        [InlineData(InstrumentType.ARESG2, null)]
        public void TheInstrumentProxyIsPickedByTheInstrumentType(InstrumentType type, Type expected)
        {
            var app = Host.Start(type);
            if (expected == null)
            {
                Assert.Throws<NotImplementedException>(() => new TriosProxy().instrument_proxy);
                return;
            }
            Assert.IsType(expected, InstrumentBaseProxy.GetInstrumentProxy(app.Instrument));
            var appProxy = new AppProxy();
            // Exactly one of the two AppProxy slots must be set, chosen by whether the expected
            // proxy class derives from InstrumentThermalProxy.
            bool thermal = typeof(InstrumentThermalProxy).IsAssignableFrom(expected);
            Assert.Equal(thermal, appProxy.thermal_instrument != null);
            Assert.Equal(!thermal, appProxy.rheo_instrument != null);
        }

        [Fact]
        public void TheDiscoveryInstrumentIsScriptedStepByStep()
        {
            var app = Host.Start(InstrumentType.DiscoveryFRS);
            var instrument = (ScriptableInstrument)app.Instrument;
            instrument.RunSeconds = 0;
            var inst = (InstrumentDiscoveryProxy)new TriosProxy().instrument_proxy;
            inst.CreateNewExperiment();
            Assert.NotNull(app.ExperimentDoc);
            inst.InsertStep("Equilibrate", 40);
            // Each inserted step is recorded as its name and value joined by a space, and Single
            // also proves that only one step exists.
            Assert.Equal("Equilibrate 40", instrument.Steps.Single());
            inst.SetSamplePanInformation(3, 1.5, 5.2, 0, 0);
            // The five arguments appear in order: sample pan 3, size 1.5, mass 5.2, then reference
            // pan 0 and mass 0.
            Assert.Equal("sample pan 3 size 1.5 mass 5.2, reference pan 0 mass 0", instrument.PanInformation);

            Assert.True(inst.RunAndPauseAtEnd());
            Assert.Equal(RunState.Paused, inst.InstrRunState);
            Assert.False(new RunProxy().WaitForPause());     // paused is not idle
            inst.ContinueFromPause();
            Assert.Equal(RunState.Ready, inst.InstrRunState);

            string file = Path.Combine(app.DataFolder, "dsc.tprc");
            File.WriteAllText(file, "{\"ProcedureType\":1,\"RampType\":0,\"Steps\":[]}");
            // The test expects ProcedureType 1 in the file to load as ProcedureType.Run, with an
            // empty Steps list accepted.
            Assert.True(inst.LoadProcedureFile(file));
            Assert.Equal(ProcedureType.Run, app.ExperimentDoc.Results.Procedure.ProcedureType);
            // A missing file makes both calls return false, and only an existing file reaches
            // RunProcedureFile's NotImplementedException on this instrument.
            Assert.False(inst.LoadProcedureFile(file + ".missing"));
            Assert.False(inst.RunProcedureFile(file + ".missing"));
            Assert.Throws<NotImplementedException>(() => inst.RunProcedureFile(file));
        }

        [Fact]
        public void MercuryTestsAreCreatedQueuedAndRun()
        {
            Host.Start(InstrumentType.Mercury);
            // The queue and the current test are read from this container-resolved service, which
            // the proxy's calls update.
            var tests = ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<TestService>();
            var inst = (InstrumentMercuryProxy)new TriosProxy().instrument_proxy;

            var t = (BlocklyTest)inst.CreateTest();
            Assert.Equal(MercuryTestStatus.Draft, t.Test.Status);
            t.SampleName = "PET"; t.Operator = "op"; t.Comments = "c"; t.Project = "P"; t.FileDirectory = "/d";
            t.SamplePanNumber = 3; t.ReferencePanNumber = 4; t.SampleMass = 5.5f;
            Assert.Equal(new object[] { "PET", "op", "c", "P", "/d", 3, 4, 5.5f },
                new object[] { t.SampleName, t.Operator, t.Comments, t.Project, t.FileDirectory, t.SamplePanNumber, t.ReferencePanNumber, t.SampleMass });
            t.Add(new MercurySegment("Isothermal"));
            // A new test already holds Equilibrate and Ramp, so Add appends Isothermal as the
            // third segment.
            Assert.Equal("Equilibrate Ramp Isothermal", string.Join(" ", ((Test)t.Test).Procedure.Segments.Select(s => s.Name)));

            inst.AddTestToQueue(t, MercuryTestStatus.Queued);
            // The first queued test becomes Current, and queuing a second one later leaves Current
            // unchanged and only appends to Queue.
            Assert.Same(t.Test, tests.Current);
            var plain = inst.CreateTest().Test;
            plain.SampleName = "Nylon";
            var method = inst.CreateMethod();
            Assert.Equal(2, method.Segments.Count);
            inst.AddMethodToTest(plain, method);
            // AddMethodToTest installs the same method object as the test's procedure, not a copy.
            Assert.Same(method, ((Test)plain).Procedure);
            inst.AddTestToQueue(plain, MercuryTestStatus.Queued);
            Assert.Same(t.Test, tests.Current);
            Assert.Equal(new[] { "PET", "Nylon" }, tests.Queue.Select(q => q.SampleName));
            Assert.All(tests.Queue, q => Assert.Equal(MercuryTestStatus.Queued, q.Status));

            Assert.True(inst.RunTest());
            Assert.Equal(MercuryTestStatus.Running, t.Test.Status);
            Assert.Equal("Reference Pan Number", inst.GetTestProperties()["ReferencePanNumber"]);
            // Experiment properties share TestService's keys, each mapped to a display label such
            // as Sample Mass (mg).
            Assert.Equal(tests.TestProperties.Keys, inst.GetExperimentProperties().Keys);
            Assert.Equal("Sample Mass (mg)", inst.GetExperimentProperties()["SampleMass"]);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            Assert.False(inst.LoadProcedureFile(file));
            tests.Current = plain;
            plain.Status = MercuryTestStatus.Queued;
            // Running a missing file fails without touching the current test, which stays Queued.
            Assert.False(inst.RunProcedureFile(file));
            Assert.Equal(MercuryTestStatus.Queued, plain.Status);
            File.WriteAllText(file, "{\"Segments\":[{\"Name\":\"Ramp\",\"Values\":{\"Rate\":20}}]}");
            // A valid file replaces the current test's procedure with its single Ramp segment and
            // starts that test.
            Assert.True(inst.RunProcedureFile(file));
            Assert.Equal("Ramp", ((Test)plain).Procedure.Segments.Single().Name);
            Assert.Equal(MercuryTestStatus.Running, plain.Status);
            File.Delete(file);
        }
    }
}
