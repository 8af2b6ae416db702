/*
 * Wraps a fixed-length int array as a Property whose whole-value Get and Set always throw
 * NotSupportedException, so values are read and written only per index and exported as a JSON
 * array.
 */
using System;
using System.Linq;
using SOLRENEX.ServiceModel;
using System.Text;

namespace SOLRENEX.Welravik.Common
{
    public class IntArrayProp : Property
    {
        protected int[] array;

        /// <summary>
        /// The length is fixed here and every element starts at 0; indexes outside 0 to length-1 in
        /// Set or Get throw IndexOutOfRangeException.
        /// </summary>
        public IntArrayProp(string name, int length) : base(name) { 
            array = new int[length]; 
        }

        public override object Get()
        {
            throw new NotSupportedException("Function is not supported");
        }

        public override void Set(object value) {
            throw new NotSupportedException("Function is not supported");
        }

        public virtual void Set(int index, int value) { 
            array[index] = value;
        }

        public int Get(int index) { 
            return array[index]; 
        }

        public string ToJSON() {
            var sb = new StringBuilder();
            sb.Append('[');
            // Writes commas only between values and no spaces, so {3,0,7} gives "[3,0,7]"; an
            // empty array gives "[]" because the loop body never runs.
            for (int i = 0; i < array.Length; )
            { 
                sb.Append(array[i]);
                ++i;
                if (i < array.Length) { 
                    sb.Append(',');
                }
            }
            sb.Append(']');
            return sb.ToString();
        }
    }

}
