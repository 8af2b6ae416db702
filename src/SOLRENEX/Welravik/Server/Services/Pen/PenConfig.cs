/*
 * Configuration for the pen services. The measurement settings (auto-run, Ft and Qy periods,
 * measuring and saturation intensity) are kept in a separate XML document under the application
 * data path. The constructor loads fluorpen.config if it exists; otherwise it starts from a
 * detached copy of the service element. Property setters edit that in-memory document, and Save
 * writes it to fluorpen.config. Fake is still read from the service element itself.
 */
using SOLRENEX.Welravik.Server.Services.Fyto;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using System.IO;
using System.Xml.Linq;

namespace SOLRENEX.Welravik.Server.Services.Pen
{
    public class PenConfig : ServiceConfig
    {
        public bool AutoRun
        {
            get { return local.AutoRun; }
            set { local.AutoRun = value; }
        }

        public int FtPeriod
        {
            get { return local.FtPeriod; }
            set { local.FtPeriod = value; }
        }

        public int MeasuringIntensity
        {
            get { return local.MeasuringIntensity; }
            set { local.MeasuringIntensity = value; }
        }

        public int QyPeriod
        {
            get { return local.QyPeriod; }
            set { local.QyPeriod = value; }
        }

        public int SaturationIntensity
        {
            get { return local.SaturationIntensity; }
            set { local.SaturationIntensity = value; }
        }

        // the FluorPen fake instead of the pen on a serial port
        public string Fake
        {
            // Empty when the attribute is missing; PenService2 picks the fake detector for any
            // non-empty value.
            get { return ReadAttributeDef<string>("fake", string.Empty); }
        }

        private XLocal local;

        public PenConfig(XElement root)
            : base(root)
        {
            var data = App.DataPath;
            var file = Path.Combine(data, "fluorpen.config");
            // Once the file has been saved, its contents take precedence over the service element
            // on every later start.
            if (File.Exists(file))
                local = new XLocal(file);
            else
                local = new XLocal(file, this.Root);
        }

        public void Save()
        {
            local.Save();
        }

        private class XLocal : SOLRENEX.Utils.XConfig
        {
            public XLocal(string filename)
                : base(XDocument.Load(filename).Root)
            {
                this.filename = filename;
            }

            public XLocal(string filename, XElement root)
                : base(CreateCopy(root))
            {
                this.filename = filename;
            }

            /// <summary>
            /// Serialising and reparsing gives an independent element with its own XDocument. Save
            /// needs that document, and the copy keeps setter edits out of the main configuration
            /// tree.
            /// </summary>
            private static XElement CreateCopy(XElement root)
            {
                var text = root.ToString();
                return XDocument.Parse(text).Root;
            }

            public bool AutoRun
            {
                get { return base.ReadValue<bool>("Auto_Run"); }
                // Each setter writes to an existing child element; if the child is missing,
                // Element returns null and the assignment throws NullReferenceException.
                set { this.Root.Element("Auto_Run").Value = value.ToString(); }
            }

            public int FtPeriod
            {
                get { return base.ReadValue<int>("Ft_Period"); }
                set { this.Root.Element("Ft_Period").Value = value.ToString(); }
            }

            public int MeasuringIntensity
            {
                get { return base.ReadValue<int>("Measuring_Intensity"); }
                set { this.Root.Element("Measuring_Intensity").Value = value.ToString(); }
            }

            public int QyPeriod
            {
                get { return base.ReadValue<int>("Qy_Period"); }
                set { this.Root.Element("Qy_Period").Value = value.ToString(); }
            }

            public int SaturationIntensity
            {
                get { return base.ReadValue<int>("Saturation_Intensity"); }
                set { this.Root.Element("Saturation_Intensity").Value = value.ToString(); }
            }

            private string filename;
            public void Save()
            {
                // The data directory is created on the first save, because the file may not exist
                // yet.
                var dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                var doc = this.Root.Document;
                doc.Save(filename);
            }
        }
    }
}
