/*
 * Combines a warning and an error boolean property into one detector. Any change of either
 * property recomputes State and signals, but GetState, GetColor and GetMessage read the properties
 * live, with error taking precedence over warn. The first value-set on each property is handled
 * once, then that property's subscription is removed.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System.Drawing;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class StateDetector : Detector
    {
        private BoolProp warn;
        private BoolProp error;
        private string wmessage;
        private string emessage;
    
        /// <summary>
        /// Fixed, so the stored State becomes whatever "error" translates to when either property
        /// is true, even for a warning alone; GetState still reports warn in that case.
        /// </summary>
        private string typ = "error";

        public StateDetector(string name, string caption,BoolProp warn,string wmessage,BoolProp error,string emessage): base(name,DetectorState.init,caption)
        {
            this.wmessage = wmessage;
            this.emessage = emessage;
            this.warn = warn;
            this.error = error;

            warn.OnChange += PropOnChange;
            error.OnChange +=PropOnChange;
            warn.OnValueSet += PropOnValueSet;
            error.OnValueSet += PropOnValueSet;
        }

        private void PropOnValueSet(Property prop)
        {
            prop.OnValueSet -= PropOnValueSet;
            PropOnChange(prop);
        }

        void PropOnChange(Property prop)
          {
         bool test = warn.Value || error.Value;
              State = test == true ? TranslateFromTxt(typ): DetectorState.ok;
              if (test) Date = DateTime.Now;
         InvokeSignal(this);
          }

        public override Color GetColor()
        {
            // Example: warn true and error false gives Yellow, the warn state and wmessage; both
            // true gives Red, the error state and emessage.
            if (this.error.Value) return Color.Red;
            else if (this.warn.Value) return Color.Yellow;
            else return Color.Green;
            
        }

        public override DetectorState GetState()
        {
            if (this.error.Value) return DetectorState.error;
            else if (this.warn.Value) return DetectorState.warn;
            else return DetectorState.ok;

        }

        public override string GetMessage()
        {
            if (this.error.Value)
                return this.emessage;
            else if (this.warn.Value)
                return this.wmessage;
            else return "";
        }
    }
}
