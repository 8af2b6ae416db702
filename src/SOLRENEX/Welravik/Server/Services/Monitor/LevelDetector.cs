/*
 * Watches an integer property and trips to the typ state when the value reaches either configured
 * bound, returning to ok otherwise.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class LevelDetector : Detector
    {

        private IntProp prop;
        private int levelMax = int.MaxValue;
        private int levelMin = int.MinValue;
        private string message;
        private string typ;

        public LevelDetector(string name, IntProp prop,string min, string max, string typ, string caption,string message)
            : base(name, DetectorState.init,caption)
        {
            this.prop = prop;
            this.message = message;
            this.typ = typ;

            // An empty bound keeps its extreme default, so that side trips only at the int limit
            // itself; non-numeric text makes int.Parse throw.
            if (!string.IsNullOrEmpty(max))
            {
                levelMax = int.Parse(max);
            }
            if (!string.IsNullOrEmpty(min))
            {
                levelMin = int.Parse(min);
            }
            prop.OnChange += TestLevel;

            prop.OnValueSet += Prop_OnValueSet;
        }

        private void Prop_OnValueSet(Property prop)
        {
            prop.OnValueSet -= Prop_OnValueSet;
            // The initial check runs only while State is still init, so a state already set by
            // OnChange is not evaluated again.
            if (State == DetectorState.init) TestLevel(prop);
        }

        private void TestLevel(Property prop)
        {
            // Bounds are inclusive: with min 10 and max 90, values 10 and 90 trip while 11 through
            // 89 are ok.
            bool test = this.prop.Value >= levelMax || this.prop.Value <= levelMin;
            // Repeated out-of-range readings neither re-signal nor move Date, but each in-range
            // reading signals ok again.
            if (test && State == TranslateFromTxt(typ))
                return;

            State =  test ? TranslateFromTxt(typ): DetectorState.ok;
            if (test) Date = DateTime.Now;
            InvokeSignal(this);
        }

        public override string GetMessage()
        {
            return message;
        }
    }
}
