/*
 * Identifies the procedure setting an override applies to: temperature, time, oscillatory strain,
 * frequency and stress, shear and extensional rates, strain, axial strain and force. The values
 * run from 0 to 12 without gaps.
 */
namespace CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure
{
    public enum ProcOverrideId
    {
        ProcedureTemperature = 0,
        ProcedureOscillatoryStrainPercent = 1,
        ProcedureAngularFrequency = 2,
        ProcedureTotalTime = 3,
        ProcedureShearRate = 4,
        ProcedureEndShearRate = 5,
        ProcedureStress = 6,
        ProcedureEndStress = 7,
        ProcedureConstantForce = 8,
        ProcedureExtensionalRate = 9,
        ProcedureStrainPercent = 10,
        ProcedureAxialStrainPercent = 11,
        ProcedureOscillatoryStress = 12,
    }
}
