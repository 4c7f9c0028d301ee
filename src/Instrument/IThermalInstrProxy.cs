/*
 * Runs and pauses at the end, continues from that pause, and sets the sample and reference pan
 * numbers, size and masses.
 */
namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IThermalInstrProxy
    {
        bool RunAndPauseAtEnd();
        void SetSamplePanInformation(int sample_number, double sample_size, double sample_mass, int ref_number, double ref_mass);
        void ContinueFromPause();
    }
}
