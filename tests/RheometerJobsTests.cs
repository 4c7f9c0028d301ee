using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.PyThunk.Instrument;
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using Xunit;

namespace PyThunk.Tests
{
    /// <summary>Helpers for the instrument tests.</summary>
    static class Instr
    {
        /// <summary>The host log lines written while the action ran.</summary>
        public static List<string> Logged(Action action)
        {
            // Counts the log before the action and returns only the lines added after that count,
            // so lines left by earlier tests never match. The count and the copy are each taken
            // under a lock on the same list.
            int start;
            lock (HostLog.Lines) start = HostLog.Lines.Count;
            action();
            lock (HostLog.Lines) return HostLog.Lines.Skip(start).ToList();
        }

        /// <summary>
        /// Matches a substring anywhere in any line, so a code such as "StartFailed" is found
        /// whatever text surrounds it.
        /// </summary>
        public static bool Has(this List<string> lines, string text) { return lines.Any(l => l.Contains(text)); }
    }

    public class RheometerJobsTests
    {
        static InstrumentRheoProxy start(out StandInApp app, InstrumentType type = InstrumentType.ARG2, bool online = true)
        {
            app = Host.Start(type, online);
            app.Instrument.RunSeconds = 1.5;      // the waits sleep 2 s at least
            // The TriosProxy is created after Host.Start, which clears the cached instrument
            // proxy, so this proxy belongs to the new app. The cast throws if the chosen
            // instrument type does not give a rheometer proxy.
            return (InstrumentRheoProxy)new TriosProxy().instrument_proxy;
        }

        static string procedureFile(StandInApp app, InstrumentRheoProxy inst, params RheologyStepType[] steps)
        {
            var proc = inst.CreateTest();
            foreach (var s in steps) proc.add_step(s);
            // The "N" GUID format gives 32 hex digits without hyphens, so each call gets its own
            // file and two calls in one test cannot overwrite each other.
            string file = Path.Combine(app.DataFolder, "p" + Guid.NewGuid().ToString("N") + ".tprc");
            Assert.True(inst.SaveProcedureFile(proc, file));
            return file;
        }

        [Fact]
        public void InstrumentStateAndTheRunProxyFollowTheInstrument()
        {
            var inst = start(out var app);
            var run = new TriosProxy().runProxy;
            Assert.True(inst.IsValid);
            Assert.Equal("ARG2 (stand-in)", inst.Name);
            Assert.Equal(app.Instrument.SerialNumber, inst.SerialNumber);
            Assert.True(inst.IsInstrumentType("arg2"));
            Assert.False(inst.IsInstrumentType("RSA3"));
            Assert.True(run.IsOnline);
            Assert.False(inst.CanRun);                      // no active results document
            inst.CreateNewExperiment();
            Assert.True(inst.CanRun);
            // With RunSeconds at 1.5 this run ends by itself, so WaitForIdle returns true and the
            // state goes back to Ready.
            Assert.True(inst.RunTest());
            Assert.Equal(RunState.Running, inst.InstrRunState);
            Assert.Equal(RunState.Running, run.RunState);
            // AppRunState reports the same state as RunState, as its integer value.
            Assert.Equal((int)RunState.Running, run.AppRunState);
            Assert.False(inst.CanRun);
            Assert.True(run.WaitForIdle());
            Assert.Equal(RunState.Ready, run.RunState);

            // A 60 s run cannot finish inside the test, so StopTest is what ends it. The
            // instrument reports Ready at once, and both waits then return true.
            app.Instrument.RunSeconds = 60;
            inst.CreateNewExperiment();
            inst.RunTest();
            inst.StopTest();
            Assert.Equal(RunState.Ready, inst.InstrRunState);
            Assert.True(run.WaitForPause());
            Assert.True(inst.WaitForIdle());
        }

        [Fact]
        public void AnOfflineInstrumentIsOfflineHasNoSignalsAndCannotStart()
        {
            // An offline RSA3 gives an InstrumentAresProxy. Each query that follows answers false,
            // NaN or an empty list rather than throwing.
            var inst = start(out var app, InstrumentType.RSA3, false);
            var run = new TriosProxy().runProxy;
            Assert.IsType<InstrumentAresProxy>(inst);
            Assert.False(inst.IsOnline);
            Assert.False(run.IsOnline);
            Assert.Equal(RunState.Offline, run.RunState);
            Assert.False(run.WaitForPause());
            Assert.Empty(inst.RealTimeParameters.SignalNames);
            Assert.True(double.IsNaN(inst.RealTimeParameters.GetSignalValue("Temperature", false)));
            Assert.False(inst.RealTimeParameters.WaitForRealTime());
            bool started = true;
            // started begins as true, so the later false proves RunTest returned false; the
            // failure is also logged as StartFailed.
            Assert.True(Instr.Logged(() => started = inst.RunTest()).Has("StartFailed"));
            Assert.False(started);
        }

        [Fact]
        public void ProcedureFilesLoadIntoTheExperimentAndRun()
        {
            var inst = start(out var app);
            string file = procedureFile(app, inst, RheologyStepType.Frequency, RheologyStepType.FlowRamp);
            bool ok = true;
            // A missing file makes the call return false and log InvalidProcedure. ok starts as
            // true so that the false can only come from the call.
            Assert.True(Instr.Logged(() => ok = inst.LoadProcedureFile(file + ".missing")).Has("InvalidProcedure"));
            Assert.False(ok);
            Assert.True(inst.LoadProcedureFile(file));
            // Loading a file makes the experiment document the active one and puts both saved
            // steps into its procedure.
            Assert.Same(app.ExperimentDoc, app.ActiveDoc);
            Assert.Equal(2, app.ExperimentDoc.Results.Procedure.StepCount);

            Assert.True(inst.SetSampleInformation("S1", "op", "n", "p"));
            Assert.Equal("S1", app.ExperimentDoc.Results.Sample.Name);
            // Answers are read line by line from the console: the name, the operator, then two
            // empty lines for the remaining prompts.
            Assert.True(Host.Answering("S2\nop2\n\n\n", () => inst.QuerySampleInformation()));
            Assert.Equal("op2", app.ExperimentDoc.Results.Sample.Operator);
            // With only a name to read, the dialog runs out of input and returns false. The name
            // stays S2, so nothing from the cut-short answers is applied.
            Assert.False(Host.Answering("S3\n", () => inst.QuerySampleInformation()));
            Assert.Equal("S2", app.ExperimentDoc.Results.Sample.Name);

            // RunProcedureFile loads the file and starts the run in a single call.
            Assert.True(inst.RunProcedureFile(file));
            Assert.Equal(RunState.Running, inst.InstrRunState);
            inst.StopTest();
        }

        [Fact]
        public void ProceduresAreBuiltFromStepTypesRampsAndJson()
        {
            var inst = start(out var app);
            Assert.Equal(0, inst.get_procedure().step_count);
            var creep = inst.get_procedure_step(RheologyStepType.Creep);
            Assert.Equal(RheologyStepType.Creep, creep.StepType);
            Assert.Contains("Stress", creep.parameter_names);

            var proc = inst.CreateTest();
            var freq = proc.add_step(RheologyStepType.Frequency);
            // The overload taking a procedure type and a ramp number gives the same step type as
            // RheologyStepType.FlowRamp.
            var flow = proc.add_step(ProcedureType.Flow, (int)FlowRampType.Ramp);
            Assert.Equal(RheologyStepType.FlowRamp, flow.StepType);
            Assert.True(flow.SetValue("Shear rate", 2.5));
            Assert.False(flow.SetValue("Step name", 1.0));       // double only to numeric scalars
            Assert.True(flow.SetValue("Step name", 7));          // int also to others
            Assert.False(flow.SetValue("Oscillation strain", 1));
            Assert.True(double.IsNaN(flow.GetValue("Oscillation strain")));
            // Drops the opening brace of flow's JSON and puts two type fields in its place. The
            // copy takes its type from those fields (asserted as FlowRamp) and its values from
            // flow: shear rate 2.5, and step name as the string "7".
            var copy = proc.add_step("{\"ProcedureType\":4,\"RampType\":1," + flow.ToJson().Substring(1));
            Assert.Equal(RheologyStepType.FlowRamp, copy.StepType);
            Assert.Equal(2.5, copy.GetValue("Shear rate"));
            Assert.Equal("7", copy.parameter_dictionary["Step name"]);
            // A Creep step built from JSON that holds only a temperature ends with ProcedureType
            // None.
            var none = proc.add_step(RheologyStepType.Creep, "{\"Temperature\":40}");
            Assert.Equal(ProcedureType.None, none.ProcedureStep.ProcedureType);
            Assert.Equal(4, proc.step_count);
            // Index 4 equals step_count, one past the end; like index -1, it gives an invalid step
            // that returns "{}", NaN and false.
            var empty = proc.get_step(4);
            Assert.False(empty.IsValid);
            Assert.False(proc.get_step(-1).IsValid);
            Assert.Equal("{}", empty.ToJson());
            Assert.True(double.IsNaN(empty.GetValue("Temperature")));
            // The || short-circuits, so the assertion needs SetValue to return false; only then
            // does UpdateParameters run, and it must return false as well.
            Assert.False(empty.SetValue("Temperature", 1.0) || empty.UpdateParameters(new Dictionary<string, string> { { "Temperature", "1" } }));

            Assert.True(freq.UpdateParameters(new Dictionary<string, string> { { "Temperature", "40" }, { "Step name", "warm" } }));
            // The object overload converts values by parameter type: 5L becomes 5.0 for the
            // numeric field, and a name stays a string.
            Assert.True(freq.UpdateParameters(new Dictionary<string, object> { { "Angular frequency", 5L }, { "Step name", "osc" } }));
            Assert.Equal(40.0, freq.GetValue("Temperature"));
            Assert.Equal(5.0, freq.parameter_dictionary["Angular frequency"]);
            Assert.Equal("osc", freq.parameter_dictionary["Step name"]);
            // A long given for a string field is stored as its text, so 2L is stored as "2".
            Assert.True(freq.UpdateParameters(new Dictionary<string, object> { { "Step name", 2L } }));
            Assert.Equal("2", freq.parameter_dictionary["Step name"]);
            // de-DE uses a comma as the decimal separator, so reading "40.5" as 40.5 shows that
            // parsing ignores the thread culture. The finally restores the culture so later tests
            // are not affected.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(freq.UpdateParameters(new Dictionary<string, string> { { "Temperature", "40.5" } }));
                Assert.Equal(40.5, freq.GetValue("Temperature"));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            var ds = new DataSet();
            // An empty DataSet clones to a procedure with no steps.
            Assert.Equal(0, inst.CloneExperiment(ds).step_count);
        }

        [Fact]
        public void ProceduresRunAreEditedAndCloned()
        {
            var inst = start(out var app);
            var proc = inst.CreateTest();
            proc.add_step(RheologyStepType.Creep);
            proc.NameStr = "Sample R";
            // With no console input, EditProcedure returns false.
            Assert.False(Host.Answering("", () => inst.EditProcedure(proc)));
            // "30" answers the temperature prompt, and four empty lines follow for the remaining
            // prompts of the Creep step.
            Assert.True(Host.Answering("30\n\n\n\n\n", () => inst.EditProcedureStep(proc.get_step(0))));
            Assert.Equal(30.0, proc.get_step(0).GetValue("Temperature"));

            Assert.True(inst.RunProcedure(proc));
            Assert.Equal(RunState.Running, inst.InstrRunState);
            // The procedure's NameStr becomes the sample name once it runs.
            Assert.Equal("Sample R", app.ExperimentDoc.Results.Sample.Name);
            // Assert.Same shows that the document holds this very procedure object, not a copy, so
            // the Id read back by the clone below matches.
            Assert.Same(proc.getProcedure(), app.ExperimentDoc.Results.Procedure);
            Assert.Equal(proc.Id, inst.CloneExperiment(DataProxy.GetExperimentDoc()).Id);
            inst.StopTest();
        }

        [Fact]
        public void ModifyActiveProcedureStepConvertsChecksAndNotifies()
        {
            var inst = start(out var app);
            Assert.True(inst.LoadProcedureFile(procedureFile(app, inst, RheologyStepType.Time)));
            // The proxy wraps the document's own procedure, so it sees each override applied
            // below.
            var step = new ProcedureProxy(app.ExperimentDoc.Results.Procedure).get_step(0);
            // With the kelvin preference, 303.15 K is converted to 303.15 − 273.15 = 30 °C before
            // it is stored. The log numbers steps from 1, so index 0 appears as "step 1".
            app.UnitPreferences.Values["temperature"] = "kelvin";
            Assert.True(Instr.Logged(() => Assert.True(inst.ModifyActiveProcedureStep(0, "Temperature", 303.15)))
                .Has("Parameter override step 1: Temperature = 30"));
            // Compared to 9 decimal places, because the conversion may not land exactly on 30.
            Assert.Equal(30.0, step.GetValue("Temperature"), 9);
            Assert.True(inst.ModifyActiveProcedureStep(0, "Duration", 90));
            // The value may also be given as a string; "2.5" is stored as 2.5.
            Assert.True(inst.ModifyActiveProcedureStep(0, "Angular frequency", "2.5"));
            Assert.Equal(90.0, step.GetValue("Duration"));
            Assert.Equal(2.5, step.GetValue("Angular frequency"));
            bool ok = true;
            // Index 1 is past the file's only step, so the call fails with InvalidParam; a
            // parameter the Time step lacks fails with InvalidZone instead.
            Assert.True(Instr.Logged(() => ok = inst.ModifyActiveProcedureStep(1, "Duration", 90)).Has("InvalidParam"));
            Assert.False(ok);
            Assert.True(Instr.Logged(() => ok = inst.ModifyActiveProcedureStep(0, "Viscosity", 1.0)).Has("InvalidZone"));
            Assert.False(ok);
        }

        [Theory]
        [InlineData(ProcedureType.Oscillation, (int)OscillationRampType.Time, "ProcedureTemperature ProcedureOscillatoryStrainPercent ProcedureOscillatoryStress ProcedureAngularFrequency ProcedureTotalTime")]
        [InlineData(ProcedureType.Flow, (int)FlowRampType.FastRate, "ProcedureTemperature ProcedureShearRate ProcedureStress ProcedureTotalTime")]
        [InlineData(ProcedureType.Step, (int)StepRampType.SAOS, "ProcedureTemperature ProcedureStress")]
        [InlineData(ProcedureType.Other, (int)OtherRampType.ExtSweep, "ProcedureTemperature ProcedureExtensionalRate")]
        [InlineData(ProcedureType.Soak, 0, "")]
        public void ProcedureOverridesFollowTheStepOfTheFile(ProcedureType type, int ramp, string expected)
        {
            // Each row saves a one-step file and checks the override names for step 0 against the
            // expected list. A Soak step gives an empty list.
            var inst = start(out var app);
            var proc = inst.CreateTest();
            proc.add_step(type, ramp);
            string file = Path.Combine(app.DataFolder, "o.tprc");
            inst.SaveProcedureFile(proc, file);
            Assert.Equal(1, ProcStepOverride.GetProcedureFileStepCount(file));
            // A missing file counts as zero steps, not as an error.
            Assert.Equal(0, ProcStepOverride.GetProcedureFileStepCount(file + ".missing"));
            Assert.Equal(expected, string.Join(" ", ProcStepOverride.GetProcedureOverride(file, 0)));
            // Index 1 is past the single step, yet the list still holds ProcedureTemperature.
            Assert.Equal("ProcedureTemperature", string.Join(" ", ProcStepOverride.GetProcedureOverride(file, 1)));
        }

        [Fact]
        public void GeometriesAreSelectedFromFilesAndTheirDimensionsChanged()
        {
            var inst = start(out var app);
            // Before any file is chosen, the active geometry is a parallel plate with Diameter and
            // Gap.
            var plate = inst.ActiveGeometry;
            Assert.Equal(GeometryProxy.GeomTypeId.ParallelPlate, plate.GeomType);
            Assert.Equal(new[] { "Diameter", "Gap" }, plate.DimensionNames);

            string file = Path.Combine(app.DataFolder, "cone.tgeo");
            // Writes the geometry JSON by hand, with name, type and dimensions in metres and
            // radians as SetActiveGeometry reads them.
            File.WriteAllText(file, "{\"Name\":\"20 mm cone\",\"Type\":\"ConePlate\",\"Dimensions\":{\"Diameter\":0.02,\"Cone angle\":0.035}}");
            var cone = inst.SetActiveGeometry(file);
            Assert.True(cone.IsValid);
            Assert.Equal("20 mm cone", inst.ActiveGeometry.Name);
            Assert.Equal(0.035, cone.DimensionDictionary["Cone angle"]);
            Assert.True(cone.SetValue("Diameter", 0.025));
            // A cone has no Gap dimension, so setting it fails and reading it gives NaN.
            Assert.False(cone.SetValue("Gap", 1));
            Assert.True(double.IsNaN(cone.GetValue("Gap")));
            int count = app.Instrument.GetGeometries().Length;
            // The path through "sub" and ".." names the same file. Selecting it again returns the
            // edited diameter of 0.025 and adds no new instrument geometry.
            var again = inst.SetActiveGeometry(Path.Combine(app.DataFolder, "sub", "..", "cone.tgeo"));
            Assert.Equal(0.025, again.GetValue("Diameter"));
            Assert.Equal(count, app.Instrument.GetGeometries().Length);

            string missing = Path.Combine(app.DataFolder, "missing.tgeo");
            GeometryProxy none = null;
            // A missing file gives an invalid proxy with no dimensions and logs the path as a
            // hint.
            Assert.True(Instr.Logged(() => none = inst.SetActiveGeometry(missing)).Has("hint=" + missing));
            Assert.False(none.IsValid);
            Assert.Empty(none.DimensionDictionary);

            var lines = Instr.Logged(() => inst.SelectActiveGeometry());
            // FindIndex gives -1 for a missing line, so required >= 0 together with the strict
            // order proves the action-required state, the activate command and the OK state all
            // appear, in that order.
            int required = lines.FindIndex(l => l.Contains("DisplayBlockyActionRequired State=None"));
            int command = lines.FindIndex(l => l.Contains("command ActivateGeometryFromList"));
            int done = lines.FindIndex(l => l.Contains("DisplayBlockyActionRequired State=OK"));
            Assert.True(required >= 0 && required < command && command < done);
        }

        [Fact]
        public void RealTimeSignalsAreReadByNameAndFollowTheRun()
        {
            var inst = start(out var app);
            var rt = (RealTimeParamProxy)inst.RealTimeParameters;
            app.Instrument.ProcScalars(ProcedureType.Run).Add(new Scalar(ScalarManager2.Instance.Define("Unlinked signal")));
            Assert.Equal(StandInInstrument.SignalNames, rt.SignalNames);
            Assert.True(rt.HasSignal("Temperature"));
            // HasSignal is case-sensitive, while GetSignalNameGuid and GetSignalValue match names
            // in any case.
            Assert.False(rt.HasSignal("temperature"));
            Assert.NotEqual(Guid.Empty, rt.GetSignalNameGuid("temperature"));
            Assert.Equal(Guid.Empty, rt.GetSignalNameGuid("Viscosity"));
            app.UnitPreferences.Values["temperature"] = "kelvin";
            // Without the flag the value stays at 25 °C. With true it follows the kelvin
            // preference: 25 + 273.15 = 298.15, and the strings add their unit.
            Assert.Equal(25.0, rt.GetSignalValue("TEMPERATURE"));
            Assert.Equal(298.15, rt.GetSignalValue("temperature", true), 9);
            Assert.Equal("25 °C", rt.GetSignalValueString("Temperature"));
            Assert.Equal("298.15 K", rt.GetSignalValueString("Temperature", true));
            Assert.True(double.IsNaN(rt.GetSignalValue("Viscosity")));
            // An unknown signal reads as NaN, and as the string "Invalid".
            Assert.Equal("Invalid", rt.GetSignalValueString("Viscosity"));
            // A lowercase name also works for writing: "2" sets Gap to 2.0.
            rt.SetSignalString("gap", "2");
            Assert.Equal(2.0, rt.GetSignalValue("Gap"));

            // With no run going, no real-time update arrives and the wait returns false.
            Assert.False(rt.WaitForRealTime());
            app.Instrument.RunSeconds = 60;
            inst.CreateNewExperiment();
            inst.RunTest();
            // During a 60 s run two waits in a row both succeed, and the step time has moved past
            // zero.
            Assert.True(rt.WaitForRealTime() && rt.WaitForRealTime());
            Assert.True(rt.GetSignalValue("Step time") > 0);
            inst.StopTest();
        }

        [Fact]
        public void CalibrationFormsAndControlProxiesComeFromTheInstrument()
        {
            var inst = start(out var app);
            var appProxy = new AppProxy();
            // AppProxy and CalibrationRheologyProxy both log the same line, with the form's name
            // at the end.
            Assert.True(Instr.Logged(() => Assert.True(appProxy.RunCalibrationForm("Inertia"))).Has("calibration form run: Inertia"));
            Assert.True(Instr.Logged(() => new CalibrationRheologyProxy().RunInstrumentCalibration("Friction")).Has("calibration form run: Friction"));
            Assert.Same(app.Instrument.Limits, inst.limits_proxy);
            Assert.Same(app.Instrument.Limits, inst.Limits);
            Assert.Same(app.Instrument, inst.command_proxy);
            Assert.Same(app.Instrument, inst.status_proxy);
            Assert.Same(app.Instrument, inst.calibration_proxy);
            // For the default ARG2 app the rheometer proxy is an InstrumentDHRProxy, and there is
            // no thermal instrument.
            Assert.IsType<InstrumentDHRProxy>(appProxy.rheo_instrument);
            Assert.Null(appProxy.thermal_instrument);
        }
    }
}
