// Stand-in for the host application's instrument layer (CalroVex.CommonComponents.ResultsHandler.
// InstrumentGeneral): instrument types and states, procedures and their steps, geometries, limits and
// real-time parameters. The instrument itself is a device and is not rebuilt: see StandInInstrument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using Newtonsoft.Json.Linq;

namespace CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
{
    public enum InstrumentType
    {
        RSA3, AutoStep, AutoStepHSLD,
        ARG2, TAEnsemble, TAEnsembleHSLD, TAEnsemblePro, ARG2pr, ARG2pHTDMA, TAEnsemblePource,
        DiscoveryFRS, DiscoveryFRSHTR,
        Mercury, Tzero_ClickLoad, Tzero_MotorLoad, Tzero_ManualLoad, TMA_Iglonics, SDT650v1, MercuryICP,
        ARESG2, ARES, DiscoveryHybridRheometer, DiscoveryHybridRheometerControllerBoard,
    }

    /// <summary>Idle and Ready both mean the instrument is idle.</summary>
    public enum RunState { Idle = 0, Ready = Idle, Running, Executing, Waiting, Paused, Done, Offline }

    public enum ProcedureType { None, Run, TemperatureRamp, Oscillation, Flow, Step, Other, Soak }

    /// <summary>Temperature is the temperature ramp, the same as Ramp.</summary>
    public enum OscillationRampType
    {
        Frequency, Ramp, Temperature = Ramp, TempSweep, AmplitudeSweep, Time, Multiwave, FastRamp,
        DMAFrequency, DMATempRamp, DMATempSweep, DMATempFreqSweep, DMAStrainSweep, DMAStressSweep, DMATime, DMAFatigue,
    }

    public enum FlowRampType { Sweep, Ramp, FastRate, PeakHold }
    public enum StepRampType { Rate, Stress, Strain, SAOS }
    public enum OtherRampType { ExtSweep, EditableUniaxial, SpindlePairVacuum }

    public interface IInstrument
    {
        InstrumentType InstrumentType { get; }
        string InstrumentTypeName { get; }
        string Name { get; }
        string SerialNumber { get; }
        bool IsOnline { get; }
        bool IsRunning { get; }
        bool CanRun { get; }
        RunState RunState { get; }
        void StopTest(bool abort);
    }

    public interface IHasInstrument { IInstrument Instrument { get; } }

    public interface IInstrControlLimits { }
    public interface IInstrStatusProxy { }
    public interface ICalibrationProxyBase { }

    public interface IInstrRunProxy
    {
        IInstrControlLimits limits_proxy { get; }
        object GetCalibrationForm(string name);
    }

    /// <summary>Instruments that can be controlled: their command, status and calibration proxies.</summary>
    public interface IInstrControlProxy
    {
        IInstrRunProxy command_proxy { get; }
        IInstrStatusProxy status_proxy { get; }
        ICalibrationProxyBase calibration_proxy { get; }
    }

    public enum LimitCheck { Minimum, Maximum }

    public interface ILimitsPool
    {
        bool HasLimit(Guid id);
        bool GetLimit(Guid id, LimitCheck check, out double value);
    }

    public class LimitsPool : ILimitsPool, IInstrControlLimits
    {
        readonly Dictionary<Guid, Tuple<double, double>> limits = new Dictionary<Guid, Tuple<double, double>>();

        public void SetLimit(Guid id, double min, double max) { limits[id] = Tuple.Create(min, max); }
        public bool HasLimit(Guid id) { return limits.ContainsKey(id); }

        public bool GetLimit(Guid id, LimitCheck check, out double value)
        {
            value = double.NaN;
            if (!limits.TryGetValue(id, out var l)) return false;
            value = check == LimitCheck.Minimum ? l.Item1 : l.Item2;
            return true;
        }
    }

    public interface IInstrumentDataSupport { ILimitsPool Limits { get; } }

    /// <summary>A procedure, or one step of one: its type, ramp type, scalars and child steps.</summary>
    public class Procedure
    {
        readonly List<Procedure> steps = new List<Procedure>();

        public Procedure()
        {
            Id = Guid.NewGuid();
            ScalarPool = new ScalarPool();
        }

        public Guid Id { get; private set; }
        public ProcedureType ProcedureType { get; set; }
        public int RampType { get; set; }
        public ScalarPool ScalarPool { get; private set; }
        public int StepCount { get { return steps.Count; } }
        public Procedure GetStep(int index) { return steps[index]; }
        public void AddStep(Procedure step) { steps.Add(step); }

        public string Summary
        {
            get { return string.Join(", ", steps.Select(s => s.ProcedureType + " " + rampName(s))); }
        }

        static string rampName(Procedure s)
        {
            switch (s.ProcedureType)
            {
                case ProcedureType.Oscillation: return ((OscillationRampType)s.RampType).ToString();
                case ProcedureType.Flow: return ((FlowRampType)s.RampType).ToString();
                case ProcedureType.Step: return ((StepRampType)s.RampType).ToString();
                case ProcedureType.Other: return ((OtherRampType)s.RampType).ToString();
                default: return s.RampType.ToString();
            }
        }
    }

    public interface IHasProcedure { Procedure Procedure { get; } }

    public interface IProcedureFactory
    {
        Procedure CreateProcedure(InstrumentType instrumentType, ProcedureType procType, int rampType, bool withDefaults);
    }

    public interface IRealTimeParameters
    {
        ScalarPool Scalars { get; }
        ScalarBucket ProcScalars(ProcedureType procType);
        List<Guid> GetAvailableVariables(ProcedureType procType);
    }

    public interface IHasProcedureFactory
    {
        IProcedureFactory ProcedureFactory { get; }
        IRealTimeParameters RealTimeParameters { get; }
    }

    public enum GeometryType
    {
        None, ConePlate, ParallelPlate, Couette, DblWallCoutte, TorsionRectangular, TensionCylindrical, TensionRectangular,
        ThreePointBending, ShearSandwich, DualCantilever, SingleCantilever, CompressionCylindrical, CompressionRectangular,
    }

    public class GeometryParameterDefinition
    {
        public GeometryParameterDefinition(Guid scalarId) { ScalarId = scalarId; }
        public Guid ScalarId { get; private set; }
    }

    public interface IGeometry
    {
        GeometryType Type { get; }
        string Name { get; }
        IEnumerable<GeometryParameterDefinition> GetDimensionDefinitions();
    }

    public interface IGeometryScalars
    {
        double GetDimension(Guid id);
        void SetValue(Guid id, double value);
    }

    public interface IGeometryDoc
    {
        string FileName { get; }
        IGeometry Geometry { get; }
    }

    public interface IGeometryManager
    {
        IGeometryDoc SelectedGeometryDoc { get; }
        void SelectGeometryDoc(IGeometryDoc doc, int flags);
        IGeometryDoc[] GetGeometries();
        IGeometryDoc LoadExternalGeometry(string fileName);
    }

    public interface IInstrumentGeometry { IGeometryManager GeometryManager { get; } }

    /// <summary>A geometry and its dimensions; its file is JSON: {"Name", "Type", "Dimensions": {name: value}}.</summary>
    public class StandInGeometry : IGeometry, IGeometryScalars, IGeometryDoc
    {
        readonly ScalarBucket dimensions = new ScalarBucket();

        public StandInGeometry(string name, GeometryType type, string fileName)
        {
            Name = name;
            Type = type;
            FileName = fileName;
        }

        public string Name { get; private set; }
        public GeometryType Type { get; private set; }
        public string FileName { get; private set; }
        public IGeometry Geometry { get { return this; } }

        public StandInGeometry Dimension(string name, double value)
        {
            var s = new Scalar(ScalarManager2.Instance.Define(name));
            s.SetNumericValue(value);
            dimensions.Add(s);
            return this;
        }

        public IEnumerable<GeometryParameterDefinition> GetDimensionDefinitions()
        {
            return dimensions.Select(s => new GeometryParameterDefinition(s.Id)).ToList();
        }

        public double GetDimension(Guid id) { return dimensions.Contains(id) ? dimensions[id].GetNumericValue() : double.NaN; }
        public void SetValue(Guid id, double value) { if (dimensions.Contains(id)) dimensions[id].SetNumericValue(value); }

        public JObject ToJson()
        {
            var dims = new JObject();
            foreach (var s in dimensions) dims[ScalarManager2.Instance.GetScalarDefinition(s.Id).Name] = s.GetNumericValue();
            return new JObject { ["Name"] = Name, ["Type"] = Type.ToString(), ["Dimensions"] = dims };
        }

        public static StandInGeometry FromJson(JObject json, string fileName)
        {
            var g = new StandInGeometry((string)json["Name"], (GeometryType)Enum.Parse(typeof(GeometryType), (string)json["Type"]), fileName);
            foreach (var p in ((JObject)json["Dimensions"] ?? new JObject()).Properties())
                g.Dimension(p.Name, (double)p.Value);
            return g;
        }

        /// <summary>Null when the file is missing or not a geometry.</summary>
        public static StandInGeometry Load(string fileName)
        {
            try
            {
                return FromJson(JObject.Parse(File.ReadAllText(fileName)), fileName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
