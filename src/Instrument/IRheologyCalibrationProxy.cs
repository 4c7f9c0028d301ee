/*
 * Adds to ICalibrationProxy a calibration run selected by name that returns a bool.
 */
namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IRheologyCalibrationProxy : ICalibrationProxy
    {
        bool RunInstrumentCalibration(string calibrationName);
    }
}
