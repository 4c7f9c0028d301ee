/*
 * Rheometer operations: get the active geometry or set it from a file name, run or edit procedures
 * or single steps, and change one step parameter, either by index on the active procedure (object
 * value) or by step name (double value).
 */
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IRheoInstrProxy
    {
        GeometryProxy ActiveGeometry { get; }
        GeometryProxy SetActiveGeometry(string geomFileName);
        bool RunProcedure(ProcedureProxy procProxy);
        bool EditProcedure(ProcedureProxy procProxy);
        bool EditProcedureStep(ProcStep procProxy);
        bool ModifyActiveProcedureStep(int stepIndex, string paramName, object paramValue);
        bool ModifyProcedureStep(string stepName, string paramName, double paramValue);
    }
}
