/*
 * A light regulator exposed as an integer property. A value set on it goes to one of two targets,
 * depending on a boolean emergency property from the pool. In emergency, the value is scaled by K
 * and cut to the 0–100 range, and the result goes to a Light. Otherwise the value goes unchanged
 * to the rlight property. The value kept in the model is the adjusted input in both cases.
 */
using System;

using SOLRENEX.Hardware.Common;

using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;

using SOLRENEX.Welravik.Protocol;

namespace SOLRENEX.Welravik.Server.Services.Fyto
{

    class LightRegulatorEx : IntProp, IPhaseVar, IRegulator
    {
        public const string ID = "light-led-ex";

        protected Prop<bool> fail = new Prop<bool>("Fail", false);
        private Property rlight;
        private Light light;
        private Prop<bool> emergency;
        private double K;
        private double limit;

        public LightRegulatorEx(IPoolService pool, FytoConfig.LightLedRegulatorEx cfg)
            : base(cfg.Name, 0)
        {
            fail.Parent = this;
            this.min = cfg.Min;
            this.max = cfg.Max;
            rlight = pool.GetProperty(cfg.RLight);
            // The cast throws InvalidCastException if the configured light property is not a
            // Light.
            light = (Light)pool.GetProperty(cfg.Light);
            emergency = pool.GetProperty<bool>(cfg.Emergency);
            limit = cfg.Limit;
            K = cfg.K;
        }

        public string GetName()
        {
            return Name;
        }

        public override void Set(object value)
        {
            int i = Convert(value);
            // Example of the emergency branch with K = 2 and limit = 10: an input of 30 becomes
            // 60. An input of 70 becomes 140, which is capped to 100. An input of 4 becomes 8,
            // which is below the limit and so becomes 0.
            i = AdjustValue(i);
            if (emergency.Value)
            {
                var val = K * i;
                if (val < limit) {
                    val = 0;
                }
                if (val < 0) {
                    val = 0;
                }
                if (val > 100) {
                    val = 100;
                }
                light.Set(val);
            }
            else
            {
                rlight.Set(i);
            }

            // Records the adjusted input, not the scaled light value, whichever branch ran.
            SetModel(i);
        }

        public void Reset()
        {
        }

        public void Regulate()
        {
        }
    }
}
