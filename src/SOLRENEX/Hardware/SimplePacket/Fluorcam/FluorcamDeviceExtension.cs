/*
 * Typed camera property accessors built on GetProperty and SetProperty, using the Const.CamProp
 * ids. Each converts 32-bit values with BitConverter in machine byte order and logs the value at
 * debug level.
 */
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Text;

namespace SOLRENEX.Hardware.SimplePacket.Fluorcam
{
    public static class FluorcamDeviceExtension
    {

        static ILogger logger = Logger.GetLogger(typeof(FluorcamDeviceExtension));
        public static void SetShutter(this FluorcamDevice dev, int value)
        {
            logger.Debug("Set Shutter: {0} [us]", value);
            // Four bytes of the int are sent with a 10-second timeout.
            byte[] data = BitConverter.GetBytes(value);
            dev.SetProperty(Const.CamProp.SHUTTER, data, TimeSpan.FromSeconds(10));
        }

        public static int GetShutter(this FluorcamDevice dev)
        {
            byte[] data = dev.GetProperty(Const.CamProp.SHUTTER);
            int shutter = BitConverter.ToInt32(data, 0);
            logger.Debug("Get Shutter: {0} [us]", shutter);
            return shutter;
        }

        /// <summary>
        /// min is read from offset 0 and max from offset 4, so the reply must hold at least 8 bytes
        /// or BitConverter throws.
        /// </summary>
        public static void GetShutterRange(this FluorcamDevice dev, out int min, out int max)
        {
            byte[] data = dev.GetProperty(Const.CamProp.SHUTTER_RANGE);
            min = BitConverter.ToInt32(data, 0);
            max = BitConverter.ToInt32(data, 4);
            logger.Debug("Get Shutter Range ({0},{1} [ms]", min, max);
        }

        public static int GetTS(this FluorcamDevice dev)
        {
            byte[] data = dev.GetProperty(Const.CamProp.TS);
            int ts = BitConverter.ToInt32(data, 0);
            logger.Debug("Get TimeStep: {0} [us]", ts);
            return ts;
        }

    }
}
