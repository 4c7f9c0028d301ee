/*
 * Calibration data: one settable sample name paired with an array of float sample masses.
 */
namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface ICalibration
    {
        string SampleName { get; set; }
        float[] SampleMass { get; set; }
    }
}
