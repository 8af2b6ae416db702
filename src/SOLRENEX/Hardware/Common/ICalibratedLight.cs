namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// Light whose percent <-> int mapping is given by a calibration
    /// </summary>
    public interface ICalibratedLight : ILight
    {
        ILightCalibration GetCalibration();
        void SetCalibration(ILightCalibration calibration);
    }
}
