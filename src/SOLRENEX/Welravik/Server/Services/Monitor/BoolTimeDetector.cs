/*
 * Trips only after a boolean property has stayed at the configured level for a set time span. A
 * matching value starts a one-shot timer whose Elapsed handler sets the typ state, stamps Date and
 * signals. A non-matching value stops the timer and resets to ok, signalling only if the detector
 * had tripped. The first value-set event is evaluated once and always signals, then unsubscribed.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System.Timers;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class BoolTimeDetector : Detector
    {

        private BoolProp prop;
        private bool level;
        private string message;
        private string typ;

        private Timer timer = new Timer();
        
        public BoolTimeDetector(string name, BoolProp prop,string level, string typ, string caption, string message, TimeSpan span)
            : base(name, DetectorState.init,caption)
        {
            this.prop = prop;
            this.level = Boolean.Parse(level);
            this.message = message;
            this.typ = typ;
            timer.Interval = span.TotalMilliseconds;
            // With AutoReset off the timer fires once per Start and is not re-armed until a
            // matching value calls Start again.
            timer.AutoReset = false;
    

            prop.OnChange += prop_OnChange;
            prop.OnValueSet += Prop_OnValueSet;
            timer.Elapsed += timer_Elapsed;
          
        }

        void Prop_OnValueSet(Property prop)
        {
            prop.OnValueSet -= Prop_OnValueSet;
            prop_OnChange(prop);
            InvokeSignal(this);

        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, separately from the property
        /// events.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            State = TranslateFromTxt(typ);
            Date = DateTime.Now;
            InvokeSignal(this);
            
        }

        private void prop_OnChange(Property prop)
        {
            bool test = this.prop.Value == level;
            if (test)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
                bool tripped = State == TranslateFromTxt(typ);
                State = DetectorState.ok;
                if (tripped) InvokeSignal(this);
            }


          
        }



        public override string GetMessage()
        {
            return message;
        }
    }
}
