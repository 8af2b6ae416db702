/*
 * Fake multi-cultivator handler holding a water level and an air pump state. The level stays at
 * its initial 1, the pump state can be read and set, and unknown IDs return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды Мультиводы
    /// </summary>
    class Device : IFakePart
    {
        public byte WaterLevel { get; protected set; }
        public byte AirPumpState { get; protected set; }
        public Device() {
            WaterLevel = 1;
            // The pump state starts at 0, and SET_AIRPUMPSTATE may change it to 1.
            AirPumpState = 0X00;
        }

        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_WATERLEVEL):
                    // The replies carry the byte values and the request SeqID.
                    return new Command((short)SOLRENEX.Fmtp.MCCommandSet.PC_WATERLEVEL, message.SeqID, WaterLevel);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_AIRPUMPSTATE):
                    return new Command((short)SOLRENEX.Fmtp.MCCommandSet.PC_AIRPUMPSTATE, message.SeqID, AirPumpState);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_AIRPUMPSTATE):
                    // Only 0 and 1 are valid. Any other byte throws instead of producing an error
                    // reply, and the state is left unchanged.
                    var state = (byte)message.Data[0];
                    if (state != 0x00 && state != 0x01)
                    {
                        throw new Exception(string.Format("Wrong parameter in {0}, Actual: {1}, Await: {2}", "SetAirpumpState", state.ToString(), "0 or 1"));
                    }
                    AirPumpState = state;
                    return new Command((short)SOLRENEX.Fmtp.MCCommandSet.RET_OK, message.SeqID);
                default:
                    break;
            }
            return null;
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
