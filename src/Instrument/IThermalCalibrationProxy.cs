namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    /// <summary>
    /// Calibration proxy of the thermal instruments.
    /// </summary>
    public interface IThermalCalibrationProxy : ICalibrationProxy
    {
    }
}
