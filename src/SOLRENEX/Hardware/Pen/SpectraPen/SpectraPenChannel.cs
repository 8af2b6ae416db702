/*
 * Typed front end to the pen's command channel. Each method builds one command, runs it through
 * Query, and casts the first answer value to the expected type. PingDevice checks the device
 * identity and caches the firmware version.
 */
using System;
using SOLRENEX.Hardware.Common;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class SpectraPenChannel : DeviceChannel<Command>
    {
        public SpectraPenChannel(PenDetector detector) : base(detector)
        {

        }

        public String WH()
        {
            var command = new CommandWH();
            return (String)Query(command).Answer[0];
        }

        public String VE()
        {
            var command = new CommandVE();
            return (String)Query(command).Answer[0];
        }

        /// <summary>
        /// The cast requires the command's first answer value to be a byte array.
        /// </summary>
        public byte[] MR(int from, int to)
        {
            var command = new CommandMR(from, to);
            return (byte[])Query(command).Answer[0];
        }

        public String DI()
        {
            var command = new CommandDI();
            return (String)Query(command).Answer[0];
        }

        public void ME()
        {
            var command = new CommandME();
            Query(command);
        }

        public int MS()
        {
            var command = new CommandMS();
            return (int)Query(command).Answer[0];
        }

        public int ML()
        {
            var command = new CommandML();
            return (int)Query(command).Answer[0];
        }

        public String OC()
        {
            var command = new CommandOC();
            return (String)Query(command).Answer[0];
        }

        /// <summary>
        /// Returns every answer value unchanged.
        /// </summary>
        public object[] SPC(String command, object[] data)
        {
            var cmd = new CommandSPC(command, data);
            return Query(cmd).Answer;
        }

        public object SetTime(String command, DateTime dateTime)
        {
            // Sends the date and time as one ushort array of six values, year through second.
            var data = SpectraPenTime.DateTimeToUshort(dateTime);
            var cmd = new CommandSPC(command, new object[]{data});
            return Query(cmd).Answer;
        }

        public String Version { get; protected set; }

        /// <summary>
        /// Throws unless the WH reply contains "spectrapen", ignoring case. VE is queried only
        /// while Version is still null or empty, so the version is read once and then reused.
        /// </summary>
        protected override void PingDevice()
        {
            if (WH().ToLower().IndexOf("spectrapen") < 0)
                throw new Exception("Wrong name");
            if (String.IsNullOrEmpty(Version))
            {
                Version = VE();
            }
        }
    }
}
