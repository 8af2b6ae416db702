/*
 * Keeps a process-wide map from string names to types, so a name read from a stream can be turned
 * into a new instance of the registered class. Register fills the map, Create builds an object
 * from a name, and GetString maps a type back to its name; a name must be registered before either
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Fluorcam.Common
{
    public class ClassFactory
    {
        static ClassFactory factory = null;
        public static ClassFactory Instance
        {
            get
            {
                if (factory == null)
                {
                    factory = new ClassFactory();
                }
                return (factory);
            }
        }

        /// <summary>
        /// Static, so one map is shared by every caller.
        /// </summary>
        static Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static void Register(string name, Type type)
        {
            Instance.RegisterClass(name, type);
        }

        public static string GetString(Type type)
        {
            if (!types.ContainsValue(type))
            {
                throw new ArgumentException(string.Format("Type {0} is not registered.", type.Name));
            }
            // If the type was registered under several names, the first one met in the dictionary
            // is returned.
            return types.FirstOrDefault(x => x.Value == type).Key;            
        }

        public static T Create<T>(string name)
        {
            var obj = Instance.CreateClass(name);
            if (!(obj is T))
            {
                throw new Exception(string.Format("{0} is not type {1}", name, typeof(T).Name));
            }
            return ((T)obj);
        }

        private void RegisterClass(string name, Type type)
        {
            // Registering an existing name replaces its type.
            types[name] = type;
        }

        private object CreateClass(string name)
        {
            if (!types.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("Type {0} is not registered.", name));
            }
            // The registered type needs a public parameterless constructor.
            return (Activator.CreateInstance(types[name]));
        }
    }
}
