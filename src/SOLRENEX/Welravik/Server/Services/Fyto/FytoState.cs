/*
 * Keeps the current Fyto protocol text, its description and a running flag in three files under
 * one home directory. Load reads the files back into the public fields, and Save writes them out.
 */
using System.IO;

namespace SOLRENEX.Welravik.Server.Services.Fyto
{
    class FytoState
    {
        public string Protocol = string.Empty;
        public string Description = string.Empty;
        public bool Running;

        private string homePath;
        
        public FytoState(string homePath)
        {
            this.homePath = homePath;
        }

        /// <summary>
        /// A file that is missing leaves its field at the current value, so Load on a new directory
        /// keeps the defaults.
        /// </summary>
        public void Load()
        {
            string path = homePath;

            // LOAD PROGRAM
            string file = Path.Combine(path, "current-protocol.fyt");
            if (File.Exists(file)) {
                this.Protocol = File.ReadAllText(file);
            }

            // LOAD DESCRIPTION
            file = Path.Combine(path, "current-description.txt");
            if (File.Exists(file)) {
                Description = File.ReadAllText(file);
            }

            // LOAD RUNNING FLAG
            file = Path.Combine(path, "current-runnnig.txt");
            if (File.Exists(file)) {
                var str = File.ReadAllText(file);
                // bool.Parse accepts only true or false, ignoring case and surrounding whitespace.
                // Any other content throws a FormatException and stops the load.
                Running = bool.Parse(str);
            }
        }

        public void Save()
        {
            // Null or empty text is not written, so an older file on disk stays in place.
            if (!string.IsNullOrEmpty(Protocol)) {
                File.WriteAllText(Path.Combine(homePath, "current-protocol.fyt"), this.Protocol);
            }
            if (!string.IsNullOrEmpty(Description)) {
                File.WriteAllText(Path.Combine(homePath, "current-description.txt"), Description);
            }
            // Always written, as "True" or "False", which bool.Parse in Load reads back.
            File.WriteAllText(Path.Combine(homePath, "current-runnnig.txt"), Running.ToString());
        }
    }
}
