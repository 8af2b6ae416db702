/*
 * Creates plugins from XML configuration and starts them. LoadPlugins resolves each entry's type
 * name, builds the plugin with its configuration converted to the type named by the class's
 * XConfigAttribute, and appends it to a list; Run then starts the plugins in list order, logging
 * each type name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Fluorcam.Common
{
    public static class PluginManagerExtension
    {
        static ILogger logger = Logger.GetLogger<PluginManager>();

        public static void Run(this PluginManager manager)
        {
            foreach (var p in manager)
            {
                logger.Info(p.GetType().Name);
                // Plugins start one after another; an exception from Start ends the loop.
                p.Start();
            }
        }
    }

    public class PluginManager : IEnumerable<IPlugin> 
    {
        static PluginManager instance = null;
        public static PluginManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PluginManager();
                }
                return (instance);
            }
        }

        static ILogger logger = Logger.GetLogger<PluginManager>();

        List<IPlugin> plugins = new List<IPlugin>();
        public IEnumerator<IPlugin> GetEnumerator()
        {
            return (plugins.GetEnumerator());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (plugins.GetEnumerator());
        }

        public void Add(IPlugin plugin)
        {
            plugins.Add(plugin);
        }

        public void LoadPlugin(string name, XConfig cfg)
        {
            // The name must be one Type.GetType resolves, which for types outside this assembly
            // and the core library means an assembly-qualified name.
            var type = Type.GetType(name);
            var attr = type.GetCustomAttribute<XConfigAttribute>();

            var cfgType = attr.ConfigType;
            logger.Info(type.Name);
            // The plugin class needs a constructor taking one argument of its config type.
            var plugin = (IPlugin)Activator.CreateInstance(type, cfg.CastTo(cfgType));
            Add(plugin);
        }

        public void LoadPlugins(PluginConfig[] list)
        {
            foreach(var p in list)
            {
                LoadPlugin(p.Type, p);
            }
        }
    }
}
