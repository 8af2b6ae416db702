namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// Maps light percent to the device int and back, kept in a calibration file
    /// </summary>
    public interface ILightCalibration
    {
        double IntToPercent(int value);
        int PercentToInt(double percent);
        void Save(string calFile);
        void Load(string calFile);
    }
}
