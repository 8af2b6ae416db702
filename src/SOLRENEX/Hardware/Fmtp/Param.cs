/*
 * Describes one command parameter and maps its declared ParamType to the CLR type that
 * CommandDef.Verify compares against each value's runtime type.
 */
using System;
using System.Collections.Generic;

namespace SOLRENEX.Hardware.Fmtp
{
    public class Param
    {
        /// <summary>
        /// PAGE256 maps to byte[] and STRING to string; the others map to the primitive of matching
        /// size and sign.
        /// </summary>
        private static Dictionary<ParamType, Type> parameters = new Dictionary<ParamType, Type>()
        {
            {ParamType.BOOL, typeof(bool)},
            {ParamType.INT8, typeof(sbyte)},
            {ParamType.INT16, typeof(short)},
            {ParamType.INT32, typeof(int)},
            {ParamType.UINT8, typeof(byte)},
            {ParamType.UINT16, typeof(ushort)},
            {ParamType.UINT32, typeof(uint)},
            {ParamType.FLOAT, typeof(float)},
            {ParamType.PAGE256, typeof(byte[])},
            {ParamType.STRING, typeof(string)},
        };

        public string Name { get; private set; }
        public Type Type { get; private set; }
        public string Description { get; private set; }

        public Param(string Name, ParamType Type, string Description)
        {
            this.Name = Name;
            // A ParamType value outside the table, such as one cast from a number, throws
            // KeyNotFoundException.
            this.Type = Param.parameters[Type];
            this.Description = Description;
        }

        public enum ParamType
        {
            BOOL,
            INT8,
            INT16,
            INT32,
            UINT8,
            UINT16,
            UINT32,
            FLOAT,
            STRING,
            PAGE256
        }

    }

}
