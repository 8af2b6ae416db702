/*
 * Pairs a database column with the value to insert and derives a parameter name from the column.
 * PropTuple reads its property on every access to Value. It turns bools into 1 or 0 and divides
 * ints and doubles by the configured divisor, returning them as float. Strings pass through
 * unchanged.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.Hardware.Common;
using System.Text;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
    public abstract class InsertTuple
    {
        public string Column { get; protected set; }
        public InsertTuple(string column)
        {
            Column = column;
        }
        public abstract object Value { get; }
        public string ParamName {
            get
            {
                // Every character that is not a letter or digit becomes '_', so column "Temp 1.a"
                // gives "@Temp_1_a".
                return "@" + SafeName(Column);
            }
        }
        private string SafeName(string name)
        {
            StringBuilder builder = new StringBuilder(name);
            for (int i = 0; i < name.Length; i++)
            {
                if (!char.IsLetterOrDigit(builder[i]))
                {
                    builder[i] = '_';
                }
            }
            return builder.ToString();
        }
    }

    public class PropTuple : InsertTuple
    {
        private Property prop;
        private double divide;

        public override object Value
        {
            get 
            {
                return ReadValue();
            }
        }

        public Property Prop
        {
            get
            {
                return prop;
            }
        }

        public PropTuple(string column, Property prop, double divide)
            : base(column)
        {
            Column = column;
            this.prop = prop;
            this.divide = divide;
        }

        /// <summary>
        /// With divide 10, int 235 gives 23.5f. Division is floating point, so a divisor of 0 gives
        /// infinity or NaN instead of throwing.
        /// </summary>
        private object ReadValue()
        {
            object value = prop.Get();
            if (value is bool)
            {
                return ((bool)value) ? 1f : 0f;
            }
            if (value is int)
            {
                return (float)((float)(int)value / this.divide);
            }
            if (value is double)
            {
                return (float)(((double)value) / this.divide);
            }
            if (value is string)
            {
                return value;
            }

            // Any other type, such as long or float, throws here. A null value fails every check
            // and then throws NullReferenceException at GetType.
            throw new Exception(string.Format("Unexpected type: {0}", value.GetType()));
        }
    }
}
