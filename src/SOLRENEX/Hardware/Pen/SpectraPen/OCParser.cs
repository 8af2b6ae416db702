/*
 * Turns an XML description into a list of online commands. Each "control" element anywhere in the
 * document becomes one OnlineCmd, named by its "name" attribute. The OnlineCmd holds the text of
 * every "command" element beneath that control, in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class OCParser
    {
        public class OnlineCmd
        {
            public String Name {get; private set;}
            public List<String> Commands {get; private set;}
            public OnlineCmd(String Name, List<String> Commands)
            {
                this.Name = Name;
                this.Commands = Commands;
            }
        }

        public static List<OnlineCmd> Process(XDocument doc)
        {
            var list = new List<OnlineCmd>();
            var control = doc.Descendants("control");
            foreach (var xControl in control)
            {
                var commands = new List<String>();
                // A control without a "name" attribute fails here, because Attribute returns null.
                var name = xControl.Attribute("name").Value;
                // Descendants also reaches into nested controls, so their commands are counted in
                // the outer control as well.
                var commandsElement = xControl.Descendants("command");
                foreach (var xCommand in commandsElement)
                {
                    commands.Add(xCommand.Value);
                }
                list.Add(new OnlineCmd(name, commands));
            }
            return list;
        }
    }
}
