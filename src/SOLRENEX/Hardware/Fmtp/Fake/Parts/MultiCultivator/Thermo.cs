/*
 * Fake thermostat handler keeping a temperature offset, an on/off state, a phase and a
 * temperature. Set commands store the values sent and answer RET_OK, get commands echo the stored
 * values back with the request SeqID, and unknown IDs return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды для управления термостатом
    /// </summary>
    class Thermo : IFakePart
    {
        public float TempOffset { get; protected set; }      // Смешение температур
        public bool TrState { get; protected set; }          // Состояние термостата
        public byte TrPhase { get; protected set; }       // Фаза
        public float TrTemp { get; protected set; }          // Температура
        public Thermo() {
            // The offset and the temperature both start at 20, the thermostat starts off, and the
            // phase starts at 0.
            TempOffset = 20.0f;
            TrState = false;
            TrTemp = 20f;
            TrPhase = 0x00;
        }

        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_TROFFSET): // Текущий offset термостата
                    return new Command((short)MCCommandSet.PC_TROFFSET, message.SeqID, TempOffset);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_TROFFSET): // Установить смещение температуры
                    TempOffset = (float)message.Data[0];
                    return new Command((short)MCCommandSet.RET_OK, message.SeqID);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_THERMOSTATSTATE):
                    TrState = (bool)message.Data[0];
                    return new Command((short)MCCommandSet.RET_OK, message.SeqID);

                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_THERMOSTATSTATE):
                    // The state reply also carries the stored temperature, so one request returns
                    // both.
                    return new Command((short)MCCommandSet.PC_THERMOSTATSTATE, message.SeqID, TrState, TrTemp);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_TEMPERATURE):
                    // Reports the temperature exactly as SET_THERMOSTATPHASE last stored it; the
                    // value does not move toward any target.
                    return new Command((short)MCCommandSet.PC_TEMPERATURE, message.SeqID, TrTemp);                    
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_THERMOSTATPHASE):
                    byte phase = (byte)message.Data[0];
                    float temp = (float)message.Data[1];
                    // Only phases 0 and 1 are accepted. Otherwise the reply uses the peristaltic
                    // pump set's ERR_BAD_PARAM code, and neither the phase nor the temperature
                    // changes.
                    if (phase != 0x00 && phase != 0x01)
                    {
                        return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.ERR_BAD_PARAM, message.SeqID);
                    }
                    else
                    {
                        TrPhase = phase;
                        TrTemp = temp;
                        // An accepted phase and temperature are stored together, so a valid
                        // request updates both.
                        return new Command((short)SOLRENEX.Fmtp.CommonCommandSet.RET_OK, message.SeqID);
                    }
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
