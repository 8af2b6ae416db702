/*
 * Loads command definitions for a device type from XML files under Fmtp/Commands in the
 * application base directory, keyed by numeric ID, and caches one set per device name.
 * GetCommandDefSet reads devName.xml. getCommandsRecursively collects every command and answer
 * element of that file through getCommands and getCommand, then merges in each included file the
 * same way. A set enters the static cache only after its load succeeds, so a failed load is tried
 * again on the next call. The Try variants turn any exception into null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Xml.XPath;

namespace SOLRENEX.Hardware.Fmtp
{
    public class CommandDefSet : IEnumerable<CommandDef>
    {
        /// <summary>
        /// Keyed by device name; entries are never removed, so a changed file is not read again
        /// while the process runs.
        /// </summary>
        private static Dictionary<String, CommandDefSet> cache = new Dictionary<string, CommandDefSet>();

        private static readonly string DEF_PATH = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fmtp", "Commands"));

        public Dictionary<int, CommandDef> Commands { get; private set; }

        public CommandDefSet(Dictionary<int, CommandDef> Commands)
        {
            this.Commands = Commands;
        }

        /// <summary>
        /// Throws when the ID is absent; the short argument widens to the int key.
        /// </summary>
        public CommandDef GetDefinition(short CommandID)
        {
            if (!this.Commands.ContainsKey(CommandID))
                throw new Exception("CommandID not exist");

            return this.Commands[CommandID];
        }

        public CommandDef TryGetDefinition(short CommandID)
        {
            try
            {
                return GetDefinition(CommandID);
            }
            catch
            {
                return null;
            }
        }

        public static CommandDefSet TryGetCommandDefSet(string devName)
        {
            try
            {
                return GetCommandDefSet(devName);
            }
            catch
            {
                return null;
            }
        }

        public static CommandDefSet GetCommandDefSet(string devName)
        {
            if (!cache.ContainsKey(devName))
            {
                var commands = getCommandsRecursively(devName + @".xml");
                cache.Add(devName, new CommandDefSet(commands));
            }

            return cache[devName];
        }

        /// <summary>
        /// The named file's definitions go in first, then those of each include in document order;
        /// an ID repeated across files makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<int, CommandDef> getCommandsRecursively(string fileName)
        {
            Dictionary<int, CommandDef> commands = new Dictionary<int, CommandDef>();

            var path = fileName;
            var fullPath = Path.Combine(DEF_PATH, path);

            if (!File.Exists(fullPath))
                throw new Exception(string.Format("File {0} with command definition does not exist", fileName));

            XDocument document = XDocument.Load(fullPath);

            XElement root = document.Root;
            getCommands(root, commands);

            // Only include elements directly under a root named set are followed. Each one names
            // another file without its .xml extension, resolved against DEF_PATH rather than
            // against the including file.
            var includes = document.XPathSelectElements("/set/include");
            foreach (var include in includes)
            {
                if (string.IsNullOrEmpty(include.Value))
                    throw new Exception(string.Format("Include tag in {0} is empty", path));

                path = include.Value + @".xml";

                var tmpPath = Path.Combine(DEF_PATH, path);
                if (!File.Exists(tmpPath))
                    throw new Exception(string.Format("Included file {0} not exist", path));

                foreach (var command in getCommandsRecursively(path))
                {
                    commands.Add(command.Key, command.Value);
                }
            }

            return commands;
        }

        /// <summary>
        /// Walks the element tree depth-first, so command and answer elements are found at any
        /// depth, even inside another command; a repeated ID within one file throws.
        /// </summary>
        private static void getCommands(XElement parent, Dictionary<int, CommandDef> commands)
        {
            foreach (var child in parent.Elements())
            {
                if (child.Name == "command" || child.Name == "answer")
                {
                    CommandDef cmdDef = getCommand(child);

                    if (commands.ContainsKey(cmdDef.ID)) 
                        throw new Exception("Multiple same IDs");

                    commands.Add(cmdDef.ID, cmdDef);
                }

                if (child.HasElements)
                    getCommands(child, commands);
            }
        }

        /// <summary>
        /// The id attribute must parse as an int and the name attribute must exist, or this throws.
        /// Among desc and descr children, the last non-empty one becomes the description.
        /// </summary>
        private static CommandDef getCommand(XElement element)
        {
            int ID;
            string Name;
            string Description = string.Empty;
            List<int> Retval = new List<int>();
            List<Param> Params = new List<Param>();

            if (element.Attribute("id") == null)
                throw new Exception("ID is empty");
            ID = int.Parse(element.Attribute("id").Value);

            if (element.Attribute("name") == null)
                throw new Exception("Name is empty");
            Name = element.Attribute("name").Value;

            foreach (var child in element.Elements())
            {
                if (child.Name == "descr" || child.Name == "desc")
                    if (child.Value != string.Empty) Description = child.Value;

                // Param elements without both a name and a type attribute are skipped. The type
                // text must parse as a ParamType member name such as UINT16. Params keep element
                // order, which Verify checks by position.
                if(child.Name == "param" && child.Attribute("name") != null && child.Attribute("type") != null)
                {
                    string paramName = string.Empty;
                    string paramDesc = string.Empty;
                    if (child.Attribute("name") == null)
                        throw new Exception("Name is empty");

                    paramName = child.Attribute("name").Value;

                    Param.ParamType paramType;
                    if (child.Attribute("type") == null || !Enum.TryParse(child.Attribute("type").Value, out paramType))
                        throw new Exception("Type is empty or bad defined");

                    paramDesc = child.Element("descr") != null ? child.Element("descr").Value :
                                                (child.Element("desc") != null ? child.Element("desc").Value : string.Empty);

                    Params.Add(new Param(paramName, paramType, paramDesc));
                }

                // Each non-empty return element adds one integer to the return list; non-numeric
                // text throws.
                if(child.Name == "return" && child.Value != string.Empty)
                {
                    int ret;
                    if (!int.TryParse(child.Value, out ret))
                        throw new Exception("Wrong return value");

                    Retval.Add(ret);
                }


            }



            return new CommandDef(ID, Name, Description, Params, Retval);
        }
                
        /// <summary>
        /// Yields the definitions in the dictionary's value order.
        /// </summary>
        public IEnumerator<CommandDef> GetEnumerator()
        {
            return this.Commands.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
