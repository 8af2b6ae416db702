/*
 * Reads typed values from XPath-selected nodes, parsing numbers with the invariant culture, so
 * "1.5" reads the same under any locale. The Read* methods throw XmlException when the node is
 * missing, and the *Def ones fall back to a default. The class also prints a node as indented XML
 * and compares an XElement's local name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace SOLRENEX.Utils.Extensions {
	public static class XmlExtension {
		public static string ReadText(this XmlNode node, string path) {
			var n = node.SelectSingleNode(path);
			if (n == null)
				throw new XmlException("Node not found: " + path);
			return n.InnerText;
		}

		public static string ReadTextDef(this XmlNode node, string path, string def) {
			var n = node.SelectSingleNode(path);
			return n == null ? def : n.InnerText;
		}

		public static double ReadDouble(this XmlNode node, string path) {
			return double.Parse(node.ReadText(path), CultureInfo.InvariantCulture);
		}

		public static float ReadSingle(this XmlNode node, string path) {
			return float.Parse(node.ReadText(path), CultureInfo.InvariantCulture);
		}

		public static int ReadInt(this XmlNode node, string path) {
			return int.Parse(node.ReadText(path), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Only a missing node gives def; a node whose text does not parse still throws
		/// FormatException.
		/// </summary>
		public static int ReadIntDef(this XmlNode node, string path, int def) {
			var n = node.SelectSingleNode(path);
			return n == null ? def : int.Parse(n.InnerText, CultureInfo.InvariantCulture);
		}

		public static uint ReadUInt(this XmlNode node, string path) {
			return uint.Parse(node.ReadText(path), CultureInfo.InvariantCulture);
		}

		public static bool ReadBool(this XmlNode node, string path) {
			// bool.Parse takes "true" or "false" in any case with surrounding spaces, so "1"
			// throws FormatException.
			return bool.Parse(node.ReadText(path));
		}

		public static string ToFormatedText(this XmlNode node) {
			using (var sw = new StringWriter()) {
				// The XmlTextWriter is disposed before sw is read, which flushes its buffered
				// output into sw first.
				using (var xw = new XmlTextWriter(sw) { Formatting = Formatting.Indented })
					node.WriteTo(xw);
				return sw.ToString();
			}
		}

		/// <summary>
		/// The namespace is ignored, so &lt;a:light&gt; and &lt;light&gt; both match "light".
		/// </summary>
		public static bool CompareName(this XElement element, string name) {
			return element.Name.LocalName == name;
		}
	}
}
