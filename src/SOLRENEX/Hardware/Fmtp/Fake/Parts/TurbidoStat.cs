/*
 * Fake handler that keeps one valve bitmask byte, starting at 0. It returns the mask on
 * GET_VALVE_MASK, replaces it on SET_VALVE_MASK, and returns null for other IDs.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды устройства
    /// </summary>
    class TurbidoStat : IFakePart
    {
        public byte ValveMask { get; private set; }

        public TurbidoStat()
        {
            ValveMask = 0x00;
        }

        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case (short)SOLRENEX.Fmtp.TurbidoStatCommandSet.GET_VALVE_MASK:
                    return new Command((short)SOLRENEX.Fmtp.TurbidoStatCommandSet.RET_VALVE_MASK, message.SeqID, ValveMask);
                case (short)SOLRENEX.Fmtp.TurbidoStatCommandSet.SET_VALVE_MASK:
                    // The whole mask is replaced at once rather than merged with the old bits, and
                    // the acknowledgement uses the common set's RET_OK code.
                    ValveMask = (byte)message.Data[0];
                    return new Command((short)CommonCommandSet.RET_OK, message.SeqID);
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
