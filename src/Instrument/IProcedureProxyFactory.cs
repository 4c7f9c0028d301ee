/*
 * Supplies procedures in two forms: ResultsHandler Procedure objects, whole or one step picked by
 * ProcedureType and an int ramp type, and ProcedureProxy or ProcStep objects, with the step picked
 * by RheologyStepType.
 */
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;
using InstrumentGeneral = CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IProcedureProxyFactory
    {
        InstrumentGeneral.Procedure GetProcedure();
        ProcedureProxy get_procedure();
        InstrumentGeneral.Procedure GetProcedureStep(InstrumentGeneral.ProcedureType procType, int iRampType);
        ProcStep get_procedure_step(RheologyStepType stepType);
    }
}
