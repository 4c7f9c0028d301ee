// Stand-in for the instrument connected to the host application. The instrument is a device and is
// not rebuilt: this holds its state, runs a procedure by going Running and back to idle after a
// short time while its real-time signals change, and gives procedure steps with the scalars their
// step type has. Not the real host or instrument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.Utils;

namespace CalroVex.HostStandIn
{
    public class CalibrationForm
    {
        public CalibrationForm(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class StandInInstrument : IInstrument, IInstrControlProxy, IInstrRunProxy, IInstrStatusProxy, ICalibrationProxyBase,
        IHasProcedureFactory, IProcedureFactory, IRealTimeParameters, IInstrumentGeometry, IGeometryManager, IInstrumentDataSupport
    {
        public static readonly string[] SignalNames = { "Temperature", "Gap", "Normal force", "Torque", "Step time" };

        readonly List<IGeometryDoc> geometries = new List<IGeometryDoc>();
        readonly LimitsPool limits = new LimitsPool();
        RunState state = RunState.Ready;
        protected volatile bool pauseAtEnd;

        public StandInInstrument(InstrumentType type, bool online, string dataFolder)
        {
            InstrumentType = type;
            IsOnline = online;
            RunSeconds = 2;
            Scalars = new ScalarPool();
            var run = Scalars.AddChildBucket();
            foreach (string name in SignalNames)
                run.Add(new Scalar(ScalarManager2.Instance.Define(name))).SetNumericValue(0);
            signal("Temperature").SetNumericValue(25);
            signal("Gap").SetNumericValue(1);
            var plate = new StandInGeometry("40 mm parallel plate", GeometryType.ParallelPlate, Path.Combine(dataFolder, "40mm-parallel-plate.tgeo"))
                .Dimension("Diameter", 0.04).Dimension("Gap", 0.001);
            geometries.Add(plate);
            SelectedGeometryDoc = plate;
            limits.SetLimit(ScalarManager2.Instance.Define("Temperature").Id, -150, 600);
        }

        public InstrumentType InstrumentType { get; private set; }
        public string InstrumentTypeName { get { return InstrumentType.ToString(); } }
        public string Name { get { return InstrumentTypeName + " (stand-in)"; } }
        public string SerialNumber { get { return "SI-" + ((int)InstrumentType + 1000); } }
        public bool IsOnline { get; set; }
        /// <summary>How long a run lasts, in seconds.</summary>
        public double RunSeconds { get; set; }
        public ResultsDocBase RunningDoc { get; private set; }

        public RunState RunState
        {
            get { return IsOnline ? state : RunState.Offline; }
            protected set { state = value; HostLog.Write("instrument " + value); }
        }

        public bool IsRunning { get { return RunState == RunState.Running; } }
        public bool CanRun { get { return RunState == RunState.Ready; } }

        Scalar signal(string name) { return Scalars.GetChildBuckets(Scalars.MainBucket)[0][ScalarManager2.Instance.Lookup(name)]; }

        /// <summary>Starts a run of the document's procedure; false when the instrument cannot run.</summary>
        public bool Run(ResultsDocBase doc)
        {
            if (!CanRun) return false;
            RunningDoc = doc;
            if (doc != null) { doc.RunningState = RunningState.Running; doc.Instrument = this; }
            RunState = RunState.Running;
            var thread = new Thread(runLoop) { IsBackground = true };
            thread.Start();
            return true;
        }

        void runLoop()
        {
            var start = DateTime.Now;
            double t;
            while (RunState == RunState.Running && (t = (DateTime.Now - start).TotalSeconds) < RunSeconds)
            {
                signal("Step time").SetNumericValue(t);
                signal("Temperature").SetNumericValue(25 + t);
                signal("Torque").SetNumericValue(100 * Math.Sin(t));
                TANotificationCenter.NotificationCenter.Manager.post("II_REALTIMESIGNALS", new TANotificationCenter.Notification { name = "II_REALTIMESIGNALS" });
                Thread.Sleep(200);
            }
            finish();
        }

        protected virtual void finish()
        {
            if (RunningDoc != null) RunningDoc.RunningState = RunningState.Done;
            if (RunState == RunState.Running) RunState = pauseAtEnd ? RunState.Paused : RunState.Ready;
        }

        public void StopTest(bool abort)
        {
            if (RunState != RunState.Running && RunState != RunState.Paused) return;
            if (RunningDoc != null) RunningDoc.RunningState = RunningState.Done;
            RunState = RunState.Ready;
        }

        // control proxies
        public IInstrRunProxy command_proxy { get { return this; } }
        public IInstrStatusProxy status_proxy { get { return this; } }
        public ICalibrationProxyBase calibration_proxy { get { return this; } }
        public IInstrControlLimits limits_proxy { get { return limits; } }
        public ILimitsPool Limits { get { return limits; } }
        public object GetCalibrationForm(string name) { return new CalibrationForm(name); }

        // procedures
        public IProcedureFactory ProcedureFactory { get { return this; } }
        public IRealTimeParameters RealTimeParameters { get { return this; } }

        /// <summary>A step of that type with the scalars the type has, at their defaults.</summary>
        public Procedure CreateProcedure(InstrumentType instrumentType, ProcedureType procType, int rampType, bool withDefaults)
        {
            var step = new Procedure { ProcedureType = procType, RampType = rampType };
            var values = new List<Tuple<string, object>>();
            if (procType != ProcedureType.None)
            {
                values.Add(Tuple.Create("Temperature", (object)25.0));
                values.Add(Tuple.Create("Soak time", (object)0.0));
            }
            switch (procType)
            {
                case ProcedureType.Oscillation:
                    values.Add(Tuple.Create("Oscillation strain", (object)0.001));
                    values.Add(Tuple.Create("Angular frequency", (object)10.0));
                    if (rampType == (int)OscillationRampType.Time) values.Add(Tuple.Create("Duration", (object)60.0));
                    if (rampType == (int)OscillationRampType.Ramp) values.Add(Tuple.Create("End temperature", (object)100.0));
                    if (rampType == (int)OscillationRampType.Frequency || rampType == (int)OscillationRampType.AmplitudeSweep)
                        values.Add(Tuple.Create("Points per decade", (object)5));
                    break;
                case ProcedureType.Flow:
                    values.Add(Tuple.Create("Shear rate", (object)1.0));
                    if (rampType == (int)FlowRampType.Sweep || rampType == (int)FlowRampType.Ramp)
                        values.Add(Tuple.Create("End shear rate", (object)100.0));
                    values.Add(Tuple.Create("Duration", (object)60.0));
                    break;
                case ProcedureType.Step:
                    values.Add(Tuple.Create("Duration", (object)60.0));
                    string target = rampType == (int)StepRampType.Strain ? "Strain" : rampType == (int)StepRampType.Rate ? "Shear rate" : "Stress";
                    values.Add(Tuple.Create(target, (object)1.0));
                    break;
            }
            values.Add(Tuple.Create("Step name", (object)(procType + " step")));
            foreach (var v in values)
            {
                var storage = v.Item2 is double ? ValueStorageType.Double : v.Item2 is int ? ValueStorageType.Int32 : ValueStorageType.String;
                var s = new Scalar(ScalarManager2.Instance.Define(v.Item1, storage));
                if (withDefaults) s.SetValue(Convert.ToString(v.Item2, System.Globalization.CultureInfo.InvariantCulture));
                step.ScalarPool.MainBucket.Add(s);
            }
            return step;
        }

        // real-time parameters
        public ScalarPool Scalars { get; private set; }

        public ScalarBucket ProcScalars(ProcedureType procType)
        {
            return procType == ProcedureType.Run ? Scalars.GetChildBuckets(Scalars.MainBucket)[0] : new ScalarBucket();
        }

        public List<Guid> GetAvailableVariables(ProcedureType procType)
        {
            return ProcScalars(procType).Select(s => s.Id).ToList();
        }

        // geometries
        public IGeometryManager GeometryManager { get { return this; } }
        public IGeometryDoc SelectedGeometryDoc { get; private set; }
        public IGeometryDoc[] GetGeometries() { return geometries.ToArray(); }

        public void SelectGeometryDoc(IGeometryDoc doc, int flags)
        {
            SelectedGeometryDoc = doc;
            HostLog.Write("geometry selected " + doc.Geometry.Name + " (" + doc.FileName + ")");
        }

        public IGeometryDoc LoadExternalGeometry(string fileName)
        {
            var g = StandInGeometry.Load(fileName);
            if (g != null) geometries.Add(g);
            return g;
        }
    }

    /// <summary>The Discovery thermal types: a script inserts steps, runs, and continues from a pause.</summary>
    public class ScriptableInstrument : StandInInstrument, IScriptableInstrument
    {
        readonly StandInApp app;

        public ScriptableInstrument(StandInApp app, InstrumentType type, bool online, string dataFolder) : base(type, online, dataFolder)
        {
            this.app = app;
            Steps = new List<string>();
        }

        public List<string> Steps { get; private set; }
        public string PanInformation { get; private set; }
        public bool Paused { get { return RunState == RunState.Paused; } }

        public void InsertStep(string stepName, object parameters)
        {
            Steps.Add(stepName + (parameters != null ? " " + parameters : ""));
            HostLog.Write("step inserted " + Steps.Last());
        }

        public void RunAndPauseAtEnd()
        {
            pauseAtEnd = true;
            Run(app.ExperimentDoc);
        }

        public void ContinueFromPause()
        {
            pauseAtEnd = false;
            if (Paused) RunState = RunState.Ready;
        }

        public void SetSamplePanInformation(int sampleNumber, double sampleSize, double sampleMass, int refNumber, double refMass)
        {
            PanInformation = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "sample pan {0} size {1} mass {2}, reference pan {3} mass {4}", sampleNumber, sampleSize, sampleMass, refNumber, refMass);
            HostLog.Write(PanInformation);
        }

        public void NewExperiment()
        {
            app.PyThunkInterfaceFactory.ProcHelper.CreateNewExperiment();
        }
    }
}
