/*
 * Reads the storage service's settings from XML: the shared database access element, the table
 * sections with their periods and variable lists, and an optional logger section. Properties read
 * the XML on every access instead of caching it, so DbTableConfig.Variables walks the element tree
 * each time it is read.
 */
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
	public class Variable: XConfig
	{
		string prefix;

		public string Name
		{
			get
			{
				return GetName();
			}
		}

		public string Column
		{
			get
			{
				return ReadAttribute<string>("column");
			}
		}

		public string Type
		{
			get
			{
				return ReadAttribute<string>("type");
			}
		}

		public double Divide
		{
			get
			{
				// Defaults to 1 when the attribute is absent.
				return ReadAttributeDef<double>("divide", 1);
			}
		}


		public Variable(XElement root, string prefix) : base(root)
		{
			this.prefix = prefix;
		}

		/// <summary>
		/// The full name joins the prefix built from the enclosing elements with this element's own
		/// name attribute.
		/// </summary>
		private string GetName()
		{
			string name = this.ReadAttribute<string>("name");
			return Names.Combine(prefix, name);
		}
	}

	public class DbTableConfig : XConfig
	{
		public string Name
		{
			get
			{
				return this.ReadAttribute<string>("name");
			}
		}
		public TimeSpan Period
		{
			get
			{
				// Parsed in TimeSpan format with the invariant culture, so "00:00:30" gives thirty
				// seconds.
				return TimeSpan.Parse(ReadAttribute<string>("period"), System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		public bool AtChange
		{
			get
			{
				return ReadAttributeDef<bool>("atchange", false);
			}
		}

		public Variable[] Variables
		{
			get
			{
				return ReadVariables();
			}
		}

		public DbTableConfig(XElement root)
			: base(root)
		{
		}

		private Variable[] ReadVariables()
		{
			List<Variable> items = new List<Variable>();
			var vars = Root.Element("variables");

			EnumerateVariables(vars, "", items);

			return items.ToArray();
		}

		/// <summary>
		/// Recursive walk: group, box and section extend the prefix with their name attribute, and
		/// from extends it with its source attribute. Each var becomes a Variable that carries the
		/// prefix collected so far. Any other element is skipped together with its children.
		/// </summary>
		private void EnumerateVariables(XElement root, string prefix, List<Variable> list)
		{
			var varnames = new[] { "var" };

			foreach (var elem in root.Elements())
			{
				if (elem.CompareName("group"))
				{
					string name = (string)elem.Attribute("name");
					string prop = Names.Combine(prefix, name);
					EnumerateVariables(elem, prop, list);
				}
				else if (elem.CompareName("box"))
				{
					string name = (string)elem.Attribute("name");
					string prop = Names.Combine(prefix, name);
					EnumerateVariables(elem, prop, list);
				}
				else if (elem.CompareName("section"))
				{
					string name = (string)elem.Attribute("name");
					string prop = Names.Combine(prefix, name);
					EnumerateVariables(elem, prop, list);
				}
				else if (elem.CompareName("from"))
				{
					string name = (string)elem.Attribute("source");
					string prop = Names.Combine(prefix, name);
					EnumerateVariables(elem, prop, list);
				}
				else if (varnames.Contains(elem.Name.LocalName))
				{
					list.Add(new Variable(elem, prefix));
				}
			}
		}
	}

	public class LoggerConfig : XConfig
	{


		public LogLevel Level
		{
			get
			{
				return ReadAtrributeEnum<LogLevel>("level");
			}
		}
		public string Table
		{
			get
			{
				return ReadAttribute<string>("table");
			}
		}

		public LoggerConfig(XElement root) : base(root)
		{
		}
	}

	public class DbStorageServiceConfig : ServiceConfig
	{
		public DbConfig Db
		{
			get
			{
				return GetDbConfig();
			}
		}

		public DbTableConfig[] Tables
		{
			get
			{
				return GetSections<DbTableConfig>("table");
			}
		}

		public LoggerConfig Logger
		{
			get
			{
				// Null when there is no logger section, which is how the service decides not to
				// create a log sink.
				return TryGetSection<LoggerConfig>("logger");
			}
		}

		public DbStorageServiceConfig(XElement root)
			: base(root)
		{
		}

		private DbConfig GetDbConfig()
		{
			// The database settings live in a dbAccess element beside the service element, under
			// the same parent, not inside it.
			return new DbConfig(Root.Parent.Element("dbAccess"));
		}

		private LogLevel ReadLevel()
		{
			try
			{
				if (Root.Element("logger") == null)
				{
					return LogLevel.None;
				}

				var slevel = ReadAttributeDef<string>("level", LogLevel.All.ToString());
				return (LogLevel)Enum.Parse(typeof(LogLevel), slevel, true);
			}
			catch
			{
			}

			return LogLevel.All;
		}


	}
}
