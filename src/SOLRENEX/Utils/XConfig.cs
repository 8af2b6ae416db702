/*
 * A typed, read-only view of an XML element used as configuration. Sections are found by XPath
 * relative to the current root and wrapped in new instances. The generic forms build the requested
 * type through Activator, which needs a public constructor taking an XElement. The protected
 * readers convert attributes and element values through the explicit conversions of XAttribute and
 * XElement, so subclasses can expose their settings as typed properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SOLRENEX.Utils
{
	public class XConfig {

		protected XElement Root;

		public XConfig(XElement root) {
			this.Root = root;
		}

		public static XConfig ParseFile(string file) {
			string text = File.ReadAllText(file);
			return Parse(text);
		}

		public static XConfig Parse(string text) {
			XDocument xdoc = XDocument.Parse(text);
			return new XConfig(xdoc.Root);
		}

		public XConfig GetSection(string path) {
			XElement xsection = Root.XPathSelectElement(path);

			// A missing section throws. Use TryGetSection for optional sections.
			if (xsection == null)
				throw new ArgumentException(string.Format("Invalid section name:{0}", path));

            return new XConfig(xsection);
		}

		public T GetSection<T>(string path) {
			XElement xsection = Root.XPathSelectElement(path);
			if (xsection == null)
				throw new ArgumentException(string.Format("Invalid section name:{0}", path));

			return (T)Activator.CreateInstance(typeof(T), xsection);
		}

		public T TryGetSection<T>(string path) {
			XElement xsection = Root.XPathSelectElement(path);
			if (xsection == null)
				return default(T);
			return (T)Activator.CreateInstance(typeof(T), xsection);
		}

		public T[] GetSections<T>(string path) {
			List<T> list = new List<T>();

			foreach (var xsection in Root.XPathSelectElements(path)) {
				// Every matching element becomes one instance, in document order. No match gives
				// an empty array.
				list.Add((T)Activator.CreateInstance(typeof(T), xsection));
			}

            return list.ToArray();
		}

		public T AsConfig<T>() where T : XConfig {
			// Wraps the same element in a subclass so that its typed readers can be used.
			return (T)Activator.CreateInstance(typeof(T), this.Root);
		}

		public XConfig CastTo(Type type) {
			return (XConfig)Activator.CreateInstance(type, this.Root);
		}

		public T CastTo<T>() {
			return (T)Activator.CreateInstance(typeof(T), this.Root);
		}

		protected bool ExistAttr(string name) {
			return Root.Attribute(name) != null;
		}

		protected T ReadAttribute<T>(string name) {
			var xattr = Root.Attribute(name);
			if (xattr == null) {
				throw new ArgumentException(string.Format("Attribute {0}[{1}] not exist", this.Root.Name, name));
			}

			try {
				// The dynamic cast picks XAttribute's explicit conversion for T at run time, such
				// as int, bool, double or string. A type without such a conversion, or text that
				// doesn't parse, ends in the catch below.
				return (T)(dynamic)xattr;
			}
			catch {
				throw new Exception(string.Format("Attribute {0}[{1}] can not convert to {2}", this.Root.Name, name, typeof(T).Name));
			}
		}

		protected TimeSpan ReadAttributeTimeSpan(string name) {
			// TimeSpan.Parse reads forms such as "00:05:00", not the XML duration format that
			// XAttribute's own TimeSpan conversion expects.
			return TimeSpan.Parse(ReadAttribute<string>(name));
		}


		protected T ReadAttribute<T>(string path, string name) {

			var xel = Root.XPathSelectElement(path);
			if (xel == null) {
				throw new ArgumentException(string.Format("Attribute {0}[{1}] not exist", path, name));
			}

			var xattr = xel.Attribute(name);
			if (xattr == null) {
				throw new ArgumentException(string.Format("Attribute {0}[{1}] not exist", this.Root.Name, name));
			}

			try {
				return (T)(dynamic)xattr;
			}
			catch {
				throw new Exception(string.Format("Attribute {0}[{1}] can not convert to {2}", this.Root.Name, name, typeof(T).Name));
			}
		}

		protected T ReadAttributeDef<T>(string path, string name, T init) {

			var xel = Root.XPathSelectElement(path);
			// A missing element still throws. Only a missing attribute falls back to init.
			if (xel == null) {
				throw new ArgumentException(string.Format("Attribute {0}[{1}] not exist", path, name));
			}

			var xattr = xel.Attribute(name);
			if (xattr == null) {
				return init;
			}

			try {
				return (T)(dynamic)xattr;
			}
			catch {
				throw new Exception(string.Format("Attribute {0}[{1}] can not convert to {2}", this.Root.Name, name, typeof(T).Name));
			}
		}

		protected T ReadAttributeDef<T>(string name, T init) {
			var xattr = Root.Attribute(name);
			if (xattr == null) {
				return init;
			}

			try {
				return (T)(dynamic)xattr;
			}
			catch {
				throw new Exception(string.Format("Attribute {0}[{1}] can not convert to {2}", this.Root.Name, name, typeof(T).Name));
			}
		}

		protected T ReadValue<T>(string path) {
			var xval = Root.XPathSelectElement(path);
			if (xval == null) {
				throw new ArgumentException(string.Format("Value {0} not exist", path));
			}

            // There is no catch here, so a failed conversion throws the runtime's own exception.
            // ReadValueDef catches only ArgumentException, so it defaults only when the element is
            // missing.
            return (T)(dynamic)xval;
		}

		protected T ReadValueDef<T>(string path, T init) {
			try {
				return ReadValue<T>(path);
			}
			catch (ArgumentException) {
				return init;
			}
		}

		protected T ReadEnum<T>(string path) {
			var name = ReadValue<string>(path);
			// The enum name must match case exactly, unlike ReadAtrributeEnum, which ignores case.
			return (T)Enum.Parse(typeof(T), name);
		}

		protected T ReadAtrributeEnum<T>(string name) {
			var txt = ReadAttribute<string>(name);
            return (T)Enum.Parse(typeof(T), txt, true);
        }

        protected T ReadAtrributeEnum<T>(string path, string name) {
            try {
                var txt = ReadAttribute<string>(path, name);
                return (T)Enum.Parse(typeof(T), txt, true);
            }
            catch (Exception e) {
                // Every failure, whether a missing element, a missing attribute or an unknown enum
                // name, is rethrown as ArgumentException with the original as the inner exception.
                throw new ArgumentException(string.Format("Buffer config: Element {0} doesn't exist", path), e);
            }
        }
	}
}
