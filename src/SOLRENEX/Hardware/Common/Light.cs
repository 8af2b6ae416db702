/*
 * Links a raw integer light property to Percent and State in both directions. Changing Percent or
 * State writes the mapped raw value, and a change of the raw value updates both as model values,
 * clamped to 0–100. The locked flag, set inside a lock on the raw property, keeps each direction
 * from echoing back through the other. Set caps requests at safeValue while safe mode is on and
 * remembers the uncapped request, so StopSafeMode can restore it.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Common
{
    public class Light : Property, ILight
    {
        public string Caption { get; private set; }

        public Prop<bool> State { get; private set; }
        public Prop<double> Percent { get; private set; }

        protected Prop<int> light;
        private int range, offset;
        private double lastPercent, safeValue;
        private bool safeMode;
        /// <summary>
        /// True while one handler is pushing a value across, so the other handler returns instead
        /// of writing it back.
        /// </summary>
        protected bool locked;

        public Light(string caption, Prop<int> light, int min, int max, double safeValue)
            : base(light.Name)
        {

            this.Caption = caption;
            this.light = light;
            this.range = max - min;
            this.offset = min;
            this.safeValue = safeValue;

            Percent = new DoubleProp("percent", 0, 0, 100);
            Percent.Parent = this;
            State = new BoolProp("state", false);
            State.Parent = this;

            Percent.OnChange += UpdateLight;
            State.OnChange += UpdateLight;
            light.OnChange += Light_OnChange;
        }

        /// <summary>
        /// A light that is on is re-set through Set so its percent is capped at safeValue. A light
        /// that is off records 0, so StopSafeMode restores nothing.
        /// </summary>
        public void StartSafeMode()
        {
            if (safeMode)
                return;
            safeMode = true;
            if (State.Value)
            {
                lastPercent = Percent.Value;
                Set(lastPercent);
            }
            else
            {
                lastPercent = 0;
            }
        }

        /// <summary>
        /// Example: with safeValue 20, Set(80) in safe mode outputs 20, and leaving safe mode sets
        /// 80.
        /// </summary>
        public void StopSafeMode()
        {
            if (!safeMode)
                return;
            safeMode = false;
            if (lastPercent > 0)
            {
                Set(lastPercent);
            }
        }

        public override void Set(object value)
        {
            // A boxed int cannot be unboxed straight to double, so it is converted first.
            if (value is int)
                value = (double)(int)value;
            double val = (double)value;
            // Stores the request before the safe-mode cap, for StopSafeMode.
            lastPercent = val;
            if (safeMode)
            {
                if (val > safeValue)
                    val = safeValue;
            }
            Percent.Set(val);
            bool state = val > 0;
            State.Set(state);
        }

        public void Update()
        {
            Light_OnChange(this.light);
        }

        /// <summary>
        /// Unlike Light_OnChange, this result is not clamped to 100.
        /// </summary>
        public override object Get()
        {
            return IntToPercent(light.Value);
        }

        public override string ToString()
        {
            return Get().ToString();
        }

        string ILight.Name
        {
            get { return base.Name; }
        }

        protected virtual void UpdateLight(Property prop)
        {
            // A C# lock is re-entrant on the same thread, so it is the locked flag that stops
            // Light_OnChange from acting if this.light.Set raises it here.
            lock (light)
            {
                if (locked)
                    return;
                locked = true;
                try
                {
                    // An off state sends raw 0 whatever Percent holds.
                    double value = State.Value ? Percent.Value : 0;
                    int light = PercentToInt(value);
                    this.light.Set(light);
                }
                finally
                {
                    locked = false;
                }
            }
        }

        private void Light_OnChange(Property prop)
        {
            lock (light)
            {
                if (locked)
                    return;
                locked = true;
                try
                {
                    int val = prop.Get<int>();
                    double percent = IntToPercent(val);
                    // Raw values above max map to more than 100 and are clamped; values below min
                    // already map to 0.
                    if (percent>100)
                        percent = 100;
                    if (percent<0)
                        percent = 0;
                    bool state = percent==0?false:true;
                    State.SetModel(state);
                    Percent.SetModel(percent);
                }
                finally
                {
                    locked = false;
                }
            }
        }

        protected virtual int PercentToInt(double percent)
        {
            // 0% maps to raw 0, not to min. With min 100 and max 1100, 50% gives round(0.5 * 1000
            // + 100) = 600.
            if (percent == 0)
                return 0;

            return (int)Math.Round(percent / 100 * this.range + offset);
        }

        protected virtual double IntToPercent(int value)
        {
            // Raw values below min read as 0%; raw 600 with min 100 and max 1100 gives 50%.
            if (value < offset)
                return 0;

            return Math.Round(100 * ((double)(value - offset) / (double)range), 3);
        }
    }
}
