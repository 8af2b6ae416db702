/*
 * Defines a per-vessel protocol description with state, phase, repeat counts, elapsed time and
 * light and dark durations for two phases. Process returns null for every message, so this part
 * answers no command.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator
{
    /// <summary>
    /// Команды связанные с протоколами
    /// </summary>
    class Protocol : IFakePart
    {
        /// <summary>
        /// Один протокол
        /// </summary>
        class VesselProtocol
        {
            public byte VesselID { get; private set; }
            /// <summary>
            /// State and Phase are single bytes, the repeat counts are 16-bit, and the light and
            /// dark durations are 32-bit unsigned.
            /// </summary>
            public byte State { get; private set; }
            public byte Phase { get; private set; }
            public UInt16 Repeats { get; private set; }
            public float Elapsed { get; private set; }
            public UInt32 Phase1Light { get; private set; }
            public UInt32 Phase1Dark { get; private set; }
            public UInt16 Phase1Repeat { get; private set; }
            public UInt32 Phase2Light { get; private set; }
            public UInt32 Phase2Dark { get; private set; }
            public UInt16 Phase2Repeat { get; private set; }
            public VesselProtocol(byte VesselID)
            {
                // Only VesselID is set here; the other properties keep their default value of
                // zero.
                this.VesselID = VesselID;
            }
        }
        public Command Process(Command message)
        {
            return null;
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
