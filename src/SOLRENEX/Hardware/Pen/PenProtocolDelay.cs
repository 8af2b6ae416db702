/*
 * Maps a measurement protocol's name to how long to wait for it to finish. It uses exact names, an
 * "OD" prefix and a "Multi" substring. Names that match no rule get the 20-second Default.
 * Durations such as NPQ1 are built as minutes plus seconds: 3 min + 40 s = 220 s.
 */
using System;

namespace SOLRENEX.Hardware.Pen
{
    public class PenProtocolDelay
    {
        public static readonly TimeSpan Default = TimeSpan.FromSeconds(20);

        public static readonly TimeSpan Ft = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan Qy = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Applies to every name starting with "OD", for example "OD-7".
        /// </summary>
        public static readonly TimeSpan ODxx = TimeSpan.FromSeconds(7);//OD, OD-7, OD-18
        public static readonly TimeSpan OJIP = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan NPQ1 = TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(40));
        public static readonly TimeSpan NPQ2 = TimeSpan.FromMinutes(11).Add(TimeSpan.FromSeconds(40));
        public static readonly TimeSpan NPQ3 = TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(50));
        public static readonly TimeSpan LC1 = TimeSpan.FromMinutes(6).Add(TimeSpan.FromSeconds(50));
        public static readonly TimeSpan LC2 = TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(10));
        public static readonly TimeSpan LC3 = TimeSpan.FromMinutes(7).Add(TimeSpan.FromSeconds(50));
        public static readonly TimeSpan Multi = TimeSpan.FromMinutes(9).Add(TimeSpan.FromSeconds(30));

        /// <summary>
        /// The checks run in order: exact "Ft" and "Qy", then the "OD" prefix, then the exact names
        /// below, then the "Multi" substring. Example: "Multi2" matches nothing earlier and gets 9
        /// min 30 s = 570 s. A name such as "ODMulti" gets ODxx, because the prefix is checked
        /// first.
        /// </summary>
        public static TimeSpan GetProtocolDelay(Protocol protocol)
        {
            var protocolDelay = Default;
            switch (protocol.Name)
            {
                case "Ft":
                    protocolDelay = Ft;
                    break;
                case "Qy":
                    protocolDelay = Qy;
                    break;
                default:
                    // This prefix test runs before the exact names, so it takes precedence over
                    // every rule after it.
                    if (protocol.Name.StartsWith("OD"))
                    {
                        protocolDelay = ODxx;
                        break;
                    }
                    switch (protocol.Name)
                    {
                        case "OJIP":
                            protocolDelay = OJIP;
                            break;
                        case "NPQ1":
                            protocolDelay = NPQ1;
                            break;
                        case "NPQ2":
                            protocolDelay = NPQ2;
                            break;
                        case "NPQ3":
                            protocolDelay = NPQ3;
                            break;
                        case "LC1":
                            protocolDelay = LC1;
                            break;
                        case "LC2":
                            protocolDelay = LC2;
                            break;
                        case "LC3":
                            protocolDelay = LC3;
                            break;
                        default:
                            if (protocol.Name.Contains("Multi"))
                            {
                                protocolDelay = Multi;
                            }
                            break;
                    }
                    break;
            }
            return protocolDelay;
        }
    }
}
