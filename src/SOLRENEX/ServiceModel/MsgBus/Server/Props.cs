/*
 * Server-side typed properties. They convert incoming wire values to their own type, and the
 * numeric ones clamp values into an optional range. DateProp keeps a text sub-property holding the
 * time its value was last set.
 */
using System;
using System.Globalization;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
    public class BoolProp : Prop<bool>
    {
        public BoolProp(string name, bool init) : base(name, init)
        {
        }

        protected override bool Convert(object value)
        {
            if (value is int)
            {
                // Accepts an INT32 as well as a BOOL, since CompatibleMode sends bools as 1 or 0;
                // only positive numbers count as true.
                return ((int)value) > 0;
            }

            return (bool)value;
        }
    }

    public class DoubleProp : Prop<double>
    {
        double min = Double.MinValue, max = Double.MaxValue;

        public DoubleProp(string name, double init) : base(name, init)
        {
        }

        public DoubleProp(string name, double init, double min, double max) : base(name, init)
        {
            this.min = min;
            this.max = max;
        }

        protected override double Convert(object value)
        {
            if(value is int)
            {
                value = (double)(int)value;
            }

            // Unboxing requires the exact type, so a boxed float or long throws
            // InvalidCastException here.
            return (double)value;
        }

        /// <summary>
        /// Clamps into [min, max]; without a range the limits are the full double range. For
        /// example, with 0 to 100, 150 becomes 100 and -5 becomes 0.
        /// </summary>
        protected override double AdjustValue(double value)
        {
            if(value < min)
            {
                value = min;
            }

            if(value > max)
            {
                value = max;
            }

            return value;
        }
    }

    public class IntProp : Prop<int>
    {
        protected int min = Int32.MinValue, max = Int32.MaxValue;

        public IntProp(string name, int init) : base(name, init)
        {
        }

        public IntProp(string name, int init, int min, int max) : base(name, init)
        {
            this.min = min;
            this.max = max;
        }

        protected override int Convert(object value)
        {
            if (value is double)
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2 before the range is applied.
                value = (int)Math.Round((double)value);
            }

            return (int)value;
        }
                
        /// <summary>
        /// For example, with a range of 1 to 10, 0 becomes 1 and 42 becomes 10.
        /// </summary>
        protected override int AdjustValue(int value)
        {
            if (value < min)
            {
                value = min;
            }

            if (value > max)
            {
                value = max;
            }

            return value;
        }
    }
    
    public class LongProp : Prop<long>
    {
        public LongProp(string name, long init) : base(name, init)
        {
        }
    }

    public class TextProp : Prop<string>
    {
        public TextProp(string name, string init) : base(name, init)
        {
        }
    }

    /// <summary>
    /// Value with the time it was last set, published as its sub-property "date"
    /// </summary>
    public class DateProp<T> : Prop<T>
    {
        public TextProp Date { get; private set; }

        public DateProp(string name, T init) : base(name, init)
        {
            // The sub-property is named "date", so PropertyList registers it under the parent's
            // name with "date" appended.
            Date = new TextProp("date", string.Empty);
            Date.Parent = this;
        }

        public override void SetModel(T value)
        {
            // The local time is stamped in invariant-culture form before the value itself is
            // stored.
            Date.SetModel(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            base.SetModel(value);
        }
    }
}
