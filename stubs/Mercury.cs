// Stand-in for the host application's thermal-analyser services (the Mercury test, execution and
// calibration services and instrument), registered in a Unity container as the host's start-up
// does. The instrument is a device and is not rebuilt: tests queue and run in memory. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.Utils;
using CommonServiceLocator;
using MercuryCommonPublicInterfaces;
using Newtonsoft.Json.Linq;
using Unity;

namespace CalroVex.InstrumentSupport
{
    public enum MercuryTestStatus { Draft, Queued, Running, Completed }
    public enum MercuryProcedureType { Standard, Custom, Calibration }

    public interface IMercurySegment
    {
        string Name { get; }
    }

    /// <summary>One segment of a thermal method, e.g. "Ramp" with its values.</summary>
    public class MercurySegment : IMercurySegment
    {
        public MercurySegment(string name) { Name = name; Values = new Dictionary<string, double>(); }
        public string Name { get; private set; }
        public Dictionary<string, double> Values { get; private set; }
        public override string ToString() { return Name + (Values.Count > 0 ? " " + string.Join(" ", Values.Select(kv => kv.Key + "=" + kv.Value)) : ""); }
    }

    public interface IMercuryProcedure
    {
        Dictionary<string, float> SetupSection { get; }
        List<IMercurySegment> Segments { get; }
        void Add(IMercurySegment segment);
    }

    public class MercuryProcedure : IMercuryProcedure
    {
        public MercuryProcedure(MercuryProcedureType type)
        {
            Type = type;
            SetupSection = new Dictionary<string, float> { { "SamplePanNumberToLoad", 0f }, { "ReferencePanNumberToLoad", 0f }, { "SampleSize", 0f } };
            Segments = new List<IMercurySegment>();
        }

        public MercuryProcedureType Type { get; private set; }
        public Dictionary<string, float> SetupSection { get; private set; }
        public List<IMercurySegment> Segments { get; private set; }
        public void Add(IMercurySegment segment) { Segments.Add(segment); }
    }

    public interface IMercuryInstrument
    {
        object Cortex { get; }
    }
}

namespace MercuryCommonPublicInterfaces
{
    public interface ISupportTimeApplied { DateTime TimeApplied { get; } }

    public interface IMercuryNode
    {
        object GetCalibration(CalibrationTypes calibrationType);
    }
}

namespace CalroVex.MercuryCommonCalibrationService
{
    public enum CalibrationTypes { Baseline, CellConstant, Temperature, HeatCapacity }

    public interface ICalibrationService
    {
        ICommand QueueAll { get; }
        List<ITest> SelectCalibrationTypes(CalibrationTypes[] types);
        void QueueCalibrations(List<ITest> tests);
    }
}

namespace CalroVex.MercuryCommonTestService
{
    public interface ITest
    {
        string SampleName { get; set; }
        string Operator { get; set; }
        string Comments { get; set; }
        string Project { get; set; }
        string FileDirectory { get; set; }
        MercuryTestStatus Status { get; set; }
        void FromInstrument(IMercuryProcedure procedure, object instrument);
    }

    public interface IInstrumentService
    {
        IMercuryProcedure GetProcedureOfType(MercuryProcedureType type, float startTemperature, float endTemperature);
    }

    public interface ITestService
    {
        IInstrumentService InstrumentService { get; }
        ITest Current { get; set; }
        Dictionary<string, Dictionary<string, string>> TestProperties { get; }
        ITest CreateTest(MercuryTestStatus status);
        void Add(ITest test);
        void LoadProcedure(string fileName);
    }
}

namespace CalroVex.MercuryCommonExecutionService
{
    public interface IExecutionService
    {
        ICommand Start { get; }
    }
}

namespace CalroVex.MercuryStandIn
{
    using CalroVex.MercuryCommonExecutionService;

    public class Command : ICommand
    {
        readonly Action<object> action;
        public Command(Action<object> action) { this.action = action; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) { return true; }
        public void Execute(object parameter) { action(parameter); }
    }

    public class Test : ITest
    {
        public string SampleName { get; set; } = "";
        public string Operator { get; set; } = "";
        public string Comments { get; set; } = "";
        public string Project { get; set; } = "";
        public string FileDirectory { get; set; } = "";
        public MercuryTestStatus Status { get; set; }
        public IMercuryProcedure Procedure { get; private set; }
        public void FromInstrument(IMercuryProcedure procedure, object instrument) { Procedure = procedure; }
    }

    public class InstrumentService : IInstrumentService
    {
        /// <summary>A standard method: equilibrate at the start temperature, ramp to the end one.</summary>
        public IMercuryProcedure GetProcedureOfType(MercuryProcedureType type, float start, float end)
        {
            var p = new MercuryProcedure(type);
            var equilibrate = new MercurySegment("Equilibrate");
            equilibrate.Values["Temperature"] = start;
            var ramp = new MercurySegment("Ramp");
            ramp.Values["Rate"] = 10;
            ramp.Values["Temperature"] = end;
            p.Add(equilibrate);
            p.Add(ramp);
            return p;
        }
    }

    /// <summary>The test queue in memory, with a current test.</summary>
    public class TestService : ITestService
    {
        public readonly List<ITest> Queue = new List<ITest>();

        public IInstrumentService InstrumentService { get; } = new InstrumentService();
        public ITest Current { get; set; }

        public Dictionary<string, Dictionary<string, string>> TestProperties { get; } = new Dictionary<string, Dictionary<string, string>>
        {
            { "SampleName", new Dictionary<string, string> { { "description", "Sample Name" }, { "type", "string" } } },
            { "Operator", new Dictionary<string, string> { { "description", "Operator" }, { "type", "string" } } },
            { "Comments", new Dictionary<string, string> { { "description", "Comments" }, { "type", "string" } } },
            { "SampleMass", new Dictionary<string, string> { { "description", "Sample Mass (mg)" }, { "type", "float" } } },
        };

        public ITest CreateTest(MercuryTestStatus status) { return new Test { Status = status }; }

        public void Add(ITest test)
        {
            Queue.Add(test);
            HostLog.Write(string.Format("test queued #{0} sample={1} status={2}", Queue.Count, test.SampleName, test.Status));
        }

        /// <summary>A procedure file is JSON: {"Segments": [{"Name": ..., "Values": {...}}]}; it becomes the current test's method.</summary>
        public void LoadProcedure(string fileName)
        {
            var json = JObject.Parse(File.ReadAllText(fileName));
            var p = new MercuryProcedure(MercuryProcedureType.Custom);
            foreach (JObject s in (JArray)json["Segments"])
            {
                var seg = new MercurySegment((string)s["Name"]);
                foreach (var v in ((JObject)s["Values"] ?? new JObject()).Properties()) seg.Values[v.Name] = (double)v.Value;
                p.Add(seg);
            }
            if (Current == null) Current = CreateTest(MercuryTestStatus.Draft);
            Current.FromInstrument(p, null);
            HostLog.Write("procedure loaded " + fileName + " (" + p.Segments.Count + " segments)");
        }
    }

    public class ExecutionService : IExecutionService
    {
        public ExecutionService(TestService tests)
        {
            Start = new Command(o =>
            {
                var test = tests.Current ?? tests.Queue.FirstOrDefault(t => t.Status == MercuryTestStatus.Queued);
                if (test == null) { HostLog.Write("execution start: no test"); return; }
                test.Status = MercuryTestStatus.Running;
                HostLog.Write("execution start: " + test.SampleName);
            });
        }

        public ICommand Start { get; private set; }
    }

    public class CalibrationService : ICalibrationService
    {
        readonly TestService tests;

        public CalibrationService(TestService tests)
        {
            this.tests = tests;
            QueueAll = new Command(o => QueueCalibrations(SelectCalibrationTypes((CalibrationTypes[])Enum.GetValues(typeof(CalibrationTypes)))));
        }

        public ICommand QueueAll { get; private set; }

        public List<ITest> SelectCalibrationTypes(CalibrationTypes[] types)
        {
            return types.Select(t => (ITest)new Test { SampleName = t + " calibration", Status = MercuryTestStatus.Draft }).ToList();
        }

        public void QueueCalibrations(List<ITest> list)
        {
            foreach (var t in list) { t.Status = MercuryTestStatus.Queued; tests.Add(t); }
        }
    }

    public class MercuryInstrument : IMercuryInstrument, IMercuryNode
    {
        public readonly Dictionary<CalibrationTypes, DateTime> Applied = new Dictionary<CalibrationTypes, DateTime>();
        public object Cortex { get { return this; } }

        public object GetCalibration(CalibrationTypes type)
        {
            return Applied.TryGetValue(type, out var when) ? new Calibration(when) : null;
        }

        class Calibration : ISupportTimeApplied
        {
            public Calibration(DateTime when) { TimeApplied = when; }
            public DateTime TimeApplied { get; private set; }
        }
    }

    /// <summary>CommonServiceLocator over a Unity container.</summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        readonly IUnityContainer container;
        public UnityServiceLocator(IUnityContainer container) { this.container = container; }
        protected override object DoGetInstance(Type serviceType, string key) { return container.Resolve(serviceType, key); }
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) { return container.ResolveAll(serviceType); }
    }

    public static class MercuryServices
    {
        /// <summary>Registers the services in a new container and makes it CommonServiceLocator's provider.</summary>
        public static IUnityContainer Register()
        {
            var container = new UnityContainer();
            var tests = new TestService();
            container.RegisterInstance<ITestService>(tests);
            container.RegisterInstance<TestService>(tests);
            container.RegisterInstance<IExecutionService>(new ExecutionService(tests));
            container.RegisterInstance<ICalibrationService>(new CalibrationService(tests));
            container.RegisterInstance<IMercuryInstrument>(new MercuryInstrument());
            var locator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            return container;
        }
    }
}
