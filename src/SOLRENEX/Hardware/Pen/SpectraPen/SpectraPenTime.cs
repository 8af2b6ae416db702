/*
 * Keeps a pen clock value on the host and advances it by one second each second with a timer. It
 * also converts between DateTime and the six-ushort layout that SetTime in SpectraPenChannel
 * sends.
 */
using System;
using System.Windows.Forms;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class SpectraPenTime
    {
        private System.Threading.Timer timer;

        public DateTime DateTime { get; private set; }

        public SpectraPenTime(DateTime dateTime)
        {
            // The value is set before the timer starts, so the first tick always has a time to
            // advance.
            SetTime(dateTime);
            RunTimer();
        }

        public SpectraPenTime(UInt16[] data)
        {
            SetTime(data);
            RunTimer();
        }

        public void SetTime(UInt16[] data)
        {
            DateTime = UshortToDateTime(data);
        }

        public void SetTime(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        /// <summary>
        /// The first tick comes one second after the start and then every second. Each tick adds
        /// one second to whatever value is current, including a value replaced by SetTime.
        /// </summary>
        private void RunTimer()
        {
            timer = new System.Threading.Timer((x) =>
                {
                    DateTime = DateTime.AddSeconds(1);
                }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// The order is year, month, day, hour, minute, second. Each field fits in a UInt16.
        /// </summary>
        public static UInt16[] DateTimeToUshort(DateTime dateTime)
        {
            return new UInt16[]{Convert.ToUInt16(dateTime.Year), Convert.ToUInt16(dateTime.Month), 
                Convert.ToUInt16(dateTime.Day), Convert.ToUInt16(dateTime.Hour),
                Convert.ToUInt16(dateTime.Minute), Convert.ToUInt16(dateTime.Second)};
        }

        /// <summary>
        /// Requires exactly six values in the same order. The DateTime constructor throws on values
        /// out of range, such as month 13.
        /// </summary>
        public static DateTime UshortToDateTime(UInt16[] data)
        {
            if(data.Length != 6)
                throw new Exception(String.Format("Wrong count of parameters <Await: 6, Actual: {0}>", data.Length));
            return new DateTime((Int32)data[0], (Int32)data[1], (Int32)data[2], 
                (Int32)data[3], (Int32)data[4], (Int32)data[5]);
        }
    }
}
