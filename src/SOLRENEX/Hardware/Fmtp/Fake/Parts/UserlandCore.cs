/*
 * Fake handler for the userland core command set. It reports a fixed config string, random reset
 * counters chosen at construction, a master ping flag and an uptime counted from construction. The
 * update and reset commands are only acknowledged with RET_OK, and unknown IDs return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды общего пользовательского протокола
    /// </summary>
    class UserlandCore : IFakePart
    {
        public uint ResetCount { get; protected set; }
        public ushort I2CResetCount { get; protected set; }
        public string ConfigString { get; protected set; }
        public bool MasterPing { get; protected set; }
        public uint UpTime
        {
            get
            {
                // Counts tenths of a second: 2,540 ms since construction gives 25.4, which
                // Convert.ToUInt32 rounds to 25.
                return Convert.ToUInt32((DateTime.Now - startTime).TotalMilliseconds / 100d);
            }
            // The setter discards any value, so UpTime always follows the clock.
            protected set { }
        }

        protected Random rnd = new Random(); // ignore Sonar, fake
        private DateTime startTime;
        public UserlandCore() {
            // startTime is the base for UpTime, so each instance's uptime starts at zero.
            startTime = DateTime.Now;
            ConfigString = "configuration";
            // Next excludes its upper bound, so ResetCount is 1 to 99 and I2CResetCount is 1 to
            // 49.
            ResetCount = (uint)rnd.Next(1, 100);
            I2CResetCount = (ushort)rnd.Next(1, 50);
            MasterPing = false;
        }

        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case (short)UserlandCoreCommandSet.DOUPDATE:
                    return new Command((short)UserlandCoreCommandSet.RET_OK, message.SeqID);
                case (short)UserlandCoreCommandSet.GET_CONFIG:
                    return new Command((short)UserlandCoreCommandSet.RET_CONFIGSTRING, message.SeqID, ConfigString);
                case (short)UserlandCoreCommandSet.GET_UPTIME:
                    return new Command((short)UserlandCoreCommandSet.RET_UPTIME, message.SeqID, UpTime);
                case (short)UserlandCoreCommandSet.GET_RESETCOUNT:
                    return new Command((short)UserlandCoreCommandSet.RET_RESETCOUNT, message.SeqID, ResetCount);
                case (short)UserlandCoreCommandSet.GET_I2CRESETCOUNT:
                    return new Command((short)UserlandCoreCommandSet.RET_I2CRESETCOUNT, message.SeqID, I2CResetCount);
                // The reset commands leave ResetCount, I2CResetCount and the uptime start
                // unchanged.
                case (short)UserlandCoreCommandSet.DOSWRESET:
                    return new Command((short)UserlandCoreCommandSet.RET_OK, message.SeqID);
                case (short)UserlandCoreCommandSet.GET_MASTERPING:
                    // MasterPing starts false, and no command here changes it.
                    return new Command((short)UserlandCoreCommandSet.RET_ISMASTERPINGED, message.SeqID, MasterPing);
                case (short)UserlandCoreCommandSet.DOWDRESET:
                    return new Command((short)UserlandCoreCommandSet.RET_OK, message.SeqID);
                case (short)UserlandCoreCommandSet.DOI2CRESET:
                    return new Command((short)UserlandCoreCommandSet.RET_OK, message.SeqID);
                default:
                    return null;
            }
        }

        public void LoadFrom(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        public void SaveTo(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }
    }
}
