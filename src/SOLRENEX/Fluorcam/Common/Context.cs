/*
 * Holds named objects in one static dictionary shared by the whole process, with lookups that
 * throw ContextException for an unknown name or a wrong type.
 */
using System;
using System.Collections.Generic;

namespace SOLRENEX.Fluorcam.Common
{
    public static class Context
    {
        static Dictionary<string, object> Data = new Dictionary<string, object>();
        public static object Get(string name)
        {
            if (!Data.ContainsKey(name))
            {
                throw new ContextException("Unknown object {0}", name);
            }
            return (Data[name]);
        }

        public static void Set(string name, object value)
        {
            // Setting an existing name overwrites its value.
            Data[name] = value;
        }

        public static T Get<T>(string name)
        {
            var obj = Get(name);
            if (obj is T)
            {
                return ((T)obj);
            }
            throw new ContextException("Object {0} is different data type", name);
        }
    }

    public class ContextException : Exception
    {
        /// <summary>
        /// The message is built with string.Format, so braces in format are placeholders for args.
        /// </summary>
        public ContextException(string format, params object[] args) : base(string.Format(format, args))
        {
            // empty
        }
    }
}
