/*
 * Extends IInstrControlProxy with status (validity, online state, run state, whether it can run),
 * identity, limits and real-time parameters. It also offers operations to load or run procedure
 * files, set or query sample information, start, stop and wait on tests, and create experiments.
 * Most operations report success or failure as a bool.
 */
using System.Collections.Generic;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IInstrumentProxy : IInstrControlProxy
    {
        bool IsValid { get; }
        bool IsOnline { get; }
        string Name { get; }
        string SerialNumber { get; }
        RunState InstrRunState { get; }
        bool CanRun { get; }
        string InstrumentTypeName { get; }
        IInstrument Instrument { get; }
        IInstrControlLimits Limits { get; }
        bool IsInstrumentType(string instrumentTypeName);
        bool WaitForIdle();
        bool RunProcedureFile(string procFileName);
        bool LoadProcedureFile(string procedureFileName);
        bool SetSampleInformation(string name, string operatorsName, string notes, string project);
        bool QuerySampleInformation();
        bool RunTest();
        void StopTest();
        void CreateNewExperiment();
        IRealTimeParamProxy RealTimeParameters { get; }
        /// <summary>
        /// Parameters are typed object, so the shape each step name accepts is set by the
        /// implementation.
        /// </summary>
        void InsertStep(string stepName, object parameters);
        Dictionary<string, string> GetExperimentProperties();
    }
}
