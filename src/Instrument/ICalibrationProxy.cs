namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    /// <summary>
    /// What GetCalibrationProxy hands out; each kind of calibration proxy derives from it.
    /// </summary>
    public interface ICalibrationProxy
    {
    }
}
