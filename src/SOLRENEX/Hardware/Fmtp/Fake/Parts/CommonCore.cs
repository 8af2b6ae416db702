/*
 * Fake handler for the core command set. It keeps a name and a network ID, answers each recognised
 * command with a reply that carries the request SeqID, and returns null for unrecognised IDs.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды базового протокола
    /// </summary>
    class CommonCore : IFakePart
    {

        public string Name { get; protected set; }
        public uint DeviceID { get; protected set; }
        public CommonCore(string name) {
            Name = name;
            // The network ID starts at 1 until STORE_NETWORKID replaces it.
            DeviceID = 1;
        }

        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case (short)SOLRENEX.Fmtp.CoreCommandSet.GET_DEVICENAME:
                    return new Command((short)SOLRENEX.Fmtp.CoreCommandSet.RET_DEVICENAME, message.SeqID,  Name);
                case (short)CoreCommandSet.PING:
                    return new Command((short)CoreCommandSet.RET_OK, message.SeqID);
                // Acknowledged without changing Name; only STORE_DEVICEDESC changes the name.
                case (short)CoreCommandSet.STORE_DEVICENAME:
                    return new Command((short)CoreCommandSet.RET_OK, message.SeqID);
                case (short)CoreCommandSet.GET_NETWORKID:
                    // Returns the current DeviceID, which is 1 unless STORE_NETWORKID has set
                    // another value.
                    return new Command((short)CoreCommandSet.RET_NETWORKID, message.SeqID, DeviceID);
                case (short)CoreCommandSet.STORE_NETWORKID:
                    DeviceID = (uint)message.Data[0];
                    return new Command((short)CoreCommandSet.RET_OK, message.SeqID);
                case (short)CoreCommandSet.GET_DEVICEDESC:
                    return new Command((short)CoreCommandSet.RET_DEVICEDESC, message.SeqID, Name);
                case (short)CoreCommandSet.STORE_DEVICEDESC:
                    // Both name queries share Name, so after this GET_DEVICENAME and
                    // GET_DEVICEDESC both return the new description.
                    Name = (string)message.Data[0];
                    return new Command((short)CoreCommandSet.RET_OK, message.SeqID);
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
