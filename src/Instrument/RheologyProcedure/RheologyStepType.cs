/*
 * Step kinds for rheology procedures, which IProcedureProxyFactory.get_procedure_step takes to
 * pick a step. None is zero, oscillation and ramp steps take 1 to 7, DMA steps 8 to 15, and flow,
 * creep and relaxation steps 16 to 20.
 */
namespace CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure
{
    public enum RheologyStepType
    {
        None = 0,
        Frequency = 1,
        TempRamp = 2,
        TempSweep = 3,
        Amplitude = 4,
        Time = 5,
        Multiwave = 6,
        FastRamp = 7,
        DMAFrequency = 8,
        DMATempRamp = 9,
        DMATempSweep = 10,
        DMATempFreqSweep = 11,
        DMAStrainSweep = 12,
        DMAStressSweep = 13,
        DMATime = 14,
        DMAFatigue = 15,
        FlowSweep = 16,
        StepRate = 17,
        FlowRamp = 18,
        Creep = 19,
        StressRelax = 20,
    }
}
