/*
 * Holds the name and version that the fake SpectraPen reports for WH and VE, and the folder its
 * fake files are read from.
 */
using System.IO;

using SOLRENEX;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

using SOLRENEX.Hardware.Pen.SpectraPen.Fake;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class SpectraPenConst
    {
        public const string NAME = "SpectraPen";
        public const string VERSION = "1.3.0.1";

        /// <summary>
        /// Resolved once, when the class is first used, to Pen/SpectraPen/Fake under the folder of
        /// the executing assembly.
        /// </summary>
        public static string FAKE_DIRECTORY = System.IO.Path.GetFullPath(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),"Pen", "SpectraPen", "Fake"));
    }
}
