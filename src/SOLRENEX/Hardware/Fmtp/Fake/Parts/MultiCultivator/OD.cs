/*
 * Fake optical density handler that returns random Flash, Background and OD values and remembers
 * the latest set in LastMeasure. GET_SIMOD and SET_ODMAXREPEAT both create a new measurement,
 * GET_ODM replies with the remembered one, SET_ODMEASURE only acknowledges, and unknown IDs return
 * null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды связанные с опт. плотностью
    /// </summary>
    class OD : IFakePart
    {
        private ODMeasure LastMeasure { get; set; }

        public OD() {
            // A measurement exists from construction, so GET_ODM has data to return before any
            // simulated measurement.
            LastMeasure = new ODMeasure();
        }
        public Command Process(Command message)
        {
            ushort repeats;
            switch (message.CommandID)
            {
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_SIMOD):  //Эмуляция измерения OD
                    var vesselId = (byte)message.Data[0];
                    var lightId = (byte)message.Data[1];
                    repeats = (ushort)message.Data[2];
                    var measure = simulateODMeasure(repeats);
                    // Unlike SET_ODMAXREPEAT, this request gets the fresh values back at once in a
                    // PC_ODM reply.
                    return new Command((short)MCCommandSet.PC_ODM, message.SeqID, measure.Flash, measure.Background, measure.OD);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_ODMEASURE):
                    return new Command((short)MCCommandSet.RET_OK, message.SeqID);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.SET_ODMAXREPEAT):    // измеряет и запоминает опт. плотность суспензии.
                    repeats = (ushort)message.Data[0];
                    simulateODMeasure(repeats);
                    return new Command((short)MCCommandSet.RET_OK, message.SeqID);
                case ((short)SOLRENEX.Fmtp.MCCommandSet.GET_ODM): //Показания последнего измерения ** и ***
                    vesselId = (byte)message.Data[0];
                    lightId = (byte)message.Data[1];
                    // Leaves the switch for the shared reply built from LastMeasure below.
                    break;
                default:
                    return null;
            }
            return new Command((short)MCCommandSet.PC_ODM, message.SeqID, LastMeasure.Flash, LastMeasure.Background, LastMeasure.OD);
        }

        public void SaveTo(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        public void LoadFrom(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Имитать измерения оптич. плотности
        /// </summary>
        /// <param name="repeats"></param>
        /// <returns></returns>
        ODMeasure simulateODMeasure(int repeats)
        {
            // Each call replaces LastMeasure, so a later GET_ODM reads this measurement.
            LastMeasure = new ODMeasure();
            return LastMeasure;
        }

        /// <summary>
        /// Параметры для фиктивного измерения ОД
        /// </summary>
        internal class ODMeasure {
            public float OD { get; private set; }
            public ushort Flash { get; private set; }
            public ushort Background { get; private set; }
            /// <summary>
            /// Static, so every ODMeasure draws from one shared generator.
            /// </summary>
            static Random rand = new Random();   // ignore Sonar, fake

            public ODMeasure() {
                // Random.Next() gives 0 up to int.MaxValue - 1, so OD can reach roughly 2.4e9.
                OD = rand.Next() / 0.9f;
                // In the default unchecked context the cast keeps the low 16 bits; for example,
                // 70000 becomes 4464.
                Flash = (ushort)rand.Next();
                Background = (ushort)rand.Next();
            }
            public ODMeasure(ushort flash, ushort background, float OD)
            {
                Flash = flash;
                Background = background;
                this.OD = OD;
            }
        }
    }
}
