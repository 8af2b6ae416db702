/*
 * Plain linear mapping between raw integers and percent over offset..offset+range; Save and Load
 * do nothing.
 */
namespace SOLRENEX.Hardware.Common
{
    public class EmptyCalibration : ILightCalibration
    {
        private double range;
        private double offset;

        public EmptyCalibration(double range, double offset)
        {
            this.range = range;
            this.offset = offset;
        }

        public double IntToPercent(int value)
        {
            // With range 1000 and offset 100, value 600 gives 50, and PercentToInt(50) gives 600
            // again. A zero range yields infinity or NaN.
            return ((value - offset) / range) * 100;
        }

        public int PercentToInt(double percent)
        {
            return (int)(range / 100 * percent + offset);
        }

        public void Save(string calFile)
        {
            
        }

        public void Load(string calFile)
        {
            
        }
    }
}
