/*
 * Light whose conversions between percent and raw integer level go through a replaceable
 * ILightCalibration object; GetCalibration and SetCalibration expose and swap it, and every later
 * conversion uses the current one.
 */
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Common
{
    public class CalibratedLight : Light, ICalibratedLight
    {
        private ILightCalibration calibration;

        public CalibratedLight(string caption, Prop<int> light, int min, int max, double safeValue) : base (caption, light, min, max, safeValue)
        {
            // Default linear mapping over min..max; with min 0 and max 1000, 25 percent maps to
            // 250.
            calibration = new EmptyCalibration(max - min, min);
        }

        protected override int PercentToInt(double percent)
        {
            return calibration.PercentToInt(percent);
        }

        protected override double IntToPercent(int value)
        {
            return calibration.IntToPercent(value);
        }

        public ILightCalibration GetCalibration()
        {
            return calibration;
        }

        public void SetCalibration(ILightCalibration calibration)
        {
            this.calibration = calibration;
        }
    }
}
