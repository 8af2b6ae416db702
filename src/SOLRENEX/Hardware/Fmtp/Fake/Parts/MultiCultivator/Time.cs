/*
 * Fake clock handler that stores one moment, set at construction, and reports or replaces it as a
 * count of seconds since the fixed epoch built into the code.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды работы со временем
    /// </summary>
    class Time : IFakePart
    {
        public DateTime SetTime { get; protected set; }

        public Time() {
            SetTime = DateTime.Now;
        }
        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_SECONDFROM2012):
                    // SetTime does not advance, so repeated queries give the same count until a
                    // SET. The uint cast drops fractions of a second.
                    uint secs = (uint)(SetTime - new DateTime(2012, 1, 1)).TotalSeconds;
                    return new Command((short)SOLRENEX.Fmtp.MCCommandSet.PC_SECONDFROM2012, message.SeqID, secs);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_SECONDFROM2012):
                    var seconds = (uint)message.Data[0];
                    // Round trip example: setting 3600 makes the next query return 3600.
                    SetTime = new DateTime(2012, 1, 1).AddSeconds(seconds);
                    return new Command((short)SOLRENEX.Fmtp.MCCommandSet.RET_OK, message.SeqID);
                default:
                    return null;
            }
        }

        public void SaveTo(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        public void LoadFrom(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }
    }
}
