using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды связанные с освещением
    /// </summary>
    class Lights : IFakePart
    {
        /// <summary>
        /// Объект с параметрами освещения
        /// </summary>
        class Light {
            /// <summary>
            /// Only VesselID is ever assigned; the other properties keep their defaults, false and
            /// 0.
            /// </summary>
            public byte VesselID { get; private set; }              // Номер кюветы
            public bool State { get; private set; }                 // Включен/выключен
            public float DacPercentage { get; private set; }        // Процент DAC
            public float uEPercentage { get; private set; }          // uE в процентах от максимального
            public float uEIntensity { get; private set; }          // Интенсивность актинвого света
            public float uEMax { get; private set; }                // Макс ДАК

            public Light(byte VesselID) {
                this.VesselID = VesselID;
            }
        }
        
        public Lights() {
        }
        /// <summary>
        /// No lighting state is kept: SET_MRALNT is acknowledged without storing anything, and
        /// GET_MRALNT replies PC_ALNT with no data.
        /// </summary>
        public Command Process(Command message)
        {
            switch (message.CommandID)
            {
                case (short)MCCommandSet.SET_MRALNT: // Включение/выключение лампы на всех сосудах
                    return new Command((short)MCCommandSet.RET_OK, message.SeqID);
                case (short)MCCommandSet.GET_MRALNT: // Включение/выключение лампы на всех сосудах
                    return new Command((short)MCCommandSet.PC_ALNT, message.SeqID);
                default:
                    // Other commands give null.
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
