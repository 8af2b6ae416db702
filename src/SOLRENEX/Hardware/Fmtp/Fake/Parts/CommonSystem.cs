/*
 * Fake handler for the common command set. The constructor fills in fixed firmware and hash
 * strings and a random serial number. SET_BAUD is the only command that changes state, each reply
 * reuses the request SeqID, and unknown IDs return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды общего прикладного протокола
    /// </summary>
    class CommonSystem : IFakePart      // Общие выполняет один верхний для всех
    {
        public uint SerialNumber { get; protected set; }
        public uint SerialSpeed { get; protected set; }
        public string CfilesSHA { get; protected set; }
        public string ProgramSHA { get; protected set; }
        public string FirmwareVersion { get; protected set; }
        public string FirmwareID { get; protected set; }
        public string HWConfig { get; protected set; }
        public ushort BuildNumber { get; protected set; }
        
        Random rnd = new Random();
        public CommonSystem() {
            // Random.Next(1, 5) excludes the upper bound, so the serial number is 1 to 4 and may
            // differ between instances.
            SerialNumber = (uint)rnd.Next(1, 5);
            FirmwareVersion = "1.2";
            FirmwareID = "1.1.1";
            // The starting speed is one of the three rates that SET_BAUD accepts.
            SerialSpeed = 9600;
            // The hash strings are fixed text, and no command changes them.
            CfilesSHA = "string";
            ProgramSHA = "string";
            HWConfig = "config";
        }
        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case (short)SOLRENEX.Fmtp.CommonCommandSet.GET_SERIAL:
                    return new Command((short)SOLRENEX.Fmtp.CommonCommandSet.RET_SERIAL, message.SeqID, SerialNumber);
                case (short)SOLRENEX.Fmtp.CommonCommandSet.GET_VERSION:
                    // The version, hash, firmware ID and hardware replies all use RET_STRING, so
                    // the reply code alone does not show which string it carries.
                    return new Command((short)SOLRENEX.Fmtp.CommonCommandSet.RET_STRING, message.SeqID, FirmwareVersion);
                case ((short)SOLRENEX.Fmtp.CommonCommandSet.SET_BAUD):
                    var baud = (uint)message.Data[0];
                    // Only 9600, 19200 and 115200 are accepted. Any other value, such as 57600,
                    // gets RET_EBAUD and leaves SerialSpeed unchanged.
                    if (baud == 9600 || baud == 19200 || baud == 115200)
                    {
                        SerialSpeed = baud;
                        return new Command((short)SOLRENEX.Fmtp.CommonCommandSet.RET_OK, message.SeqID);
                    }
                    else {
                        // Ругаемся
                        return new Command((short)SOLRENEX.Fmtp.CommonCommandSet.RET_EBAUD, message.SeqID);
                    }
                case (short)CommonCommandSet.GET_CFILESSHA:
                    return new Command((short)CommonCommandSet.RET_STRING, message.SeqID, CfilesSHA);
                case (short)CommonCommandSet.GET_PROGRAMSHA:
                    return new Command((short)CommonCommandSet.RET_STRING, message.SeqID, ProgramSHA);
                case (short)CommonCommandSet.GET_FIRMWAREVERSIONID:
                    return new Command((short)CommonCommandSet.RET_STRING, message.SeqID, FirmwareID);
                case (short)CommonCommandSet.GET_CHECKSUM:
                    // The checksum reply is always false.
                    return new Command((short)CommonCommandSet.RET_BOOL, message.SeqID, false);
                case (short)CommonCommandSet.GET_HARDWARE:
                    return new Command((short)CommonCommandSet.RET_STRING, message.SeqID, HWConfig);
                case (short)CommonCommandSet.GET_BUILD_NUMBER:
                    return new Command((short)CommonCommandSet.RET_UINT16, message.SeqID, BuildNumber);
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
