/*
 * Wraps an XmlDocument used as configuration, loaded from a file, from an XML string or left
 * empty. The typed readers pass an XPath to extension methods on XmlDocument. Save writes back
 * only to the file name given to the file constructor.
 */
using System.Xml;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Utils {
	public class XmlConfig {


		private string filename;
		protected XmlDocument xdoc;

		public XmlElement DocumentElement {
			get { return xdoc.DocumentElement; }
		}

		public XmlConfig() {
			xdoc = new XmlDocument();
		}

		public XmlConfig(string name) {
			// Only this constructor sets the file name that Save uses.
			filename = name;
			xdoc = new XmlDocument();

			xdoc.Load(filename);
		}

		/// <summary>
		/// The int parameter only tells this overload apart from the file-name constructor. Its
		/// value is never read.
		/// </summary>
		public XmlConfig(string content, int dummy) {
			xdoc = new XmlDocument();
			xdoc.LoadXml(content);
		}

		public void Save() {
			xdoc.Save(filename);
		}

		public void ReadFrom(string text) {
			// Replaces the whole document with the parsed text.
			xdoc.LoadXml(text);
		}


		public double ReadDouble(string path) {
			return xdoc.ReadDouble(path);
		}

		public int ReadInt(string path) {
			return xdoc.ReadInt(path);
		}

		public int ReadIntDef(string path, int def) {
			return xdoc.ReadIntDef(path, def);
		}

		public float ReadSingle(string path) {
			return xdoc.ReadSingle(path);
		}

		public bool ReadBool(string path) {
			return xdoc.ReadBool(path);
		}

		public string ReadText(string path) {
			return xdoc.ReadText(path);
		}

		public string ReadTextDef(string path, string def) {
			return xdoc.ReadTextDef(path,def);
		}

		public uint ReadUInt(string path) {
			return xdoc.ReadUInt(path);
		}

        public override string ToString() {
            return xdoc.ToFormatedText();
        }

		public bool PathExists(string path) {
			// True when the XPath selects at least one node.
			return xdoc.SelectSingleNode(path) != null;
		}
	}
}
