using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Common
{
    public class CalibratedLight : Light
    {
        private ILightCalibration calibration;

        public CalibratedLight(string caption, Prop<int> light, int min, int max, double safeValue) : base (caption, light, min, max, safeValue)
        {

        }

        protected int PercentToInt(double percent)
        {
            return calibration.PercentToInt(percent);
        }

        protected double IntToPercent(int value)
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
