/*
 * Fake responder that answers the chip temperature query with a value that drifts at random from
 * the constructor's default on every request; other commands return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды температур чипов
    /// </summary>
    class ChipTemperature : IFakePart
    {
        public float ChipTemp { get; protected set; }

        Random rnd = new Random();
        public ChipTemperature(float defTemp) {
            ChipTemp = defTemp;
        }

        public void LoadFrom(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        public Command Process(Command message)
        {
            if (message.CommandID == (short)SOLRENEX.Fmtp.ChipTemperatureCommandSet.GET_CHIP_TEMPERATURE)
            {
                ChipTemp += randVal();        // добавим шум
                // The reply carries the request SeqID along with the updated ChipTemp.
                return new Command((short)SOLRENEX.Fmtp.ChipTemperatureCommandSet.RPL_CHIP_TEMPERATURE, message.SeqID, ChipTemp);
            }
            return null;
        }

        public void SaveTo(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        // Фиктивный шум
        float randVal() {
            // Next(-1, 2) yields -1, 0 or 1, so each query moves ChipTemp by about -1.01, 0 or
            // +1.01.
            return (float)(rnd.Next(-1, 2)/0.99);
        }
    }
}
