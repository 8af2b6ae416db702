/*
 * Raises a detector signal whenever a boolean property changes, setting State from typ while the
 * value equals the configured level and to ok otherwise. The first value-set event is handled once
 * to get an initial state and then unsubscribed, so later updates arrive only through OnChange.
 */
using System;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class BoolDetector : Detector 

    {

        private BoolProp prop;
        private bool level;
        private string message;
        private string typ;

        public BoolDetector(string name,BoolProp prop,string level, string typ,string caption,string message)
            :base(name,DetectorState.init,caption)
        {
            this.prop = prop;
            // Boolean.Parse accepts only true or false, ignoring case and surrounding spaces; any
            // other text throws FormatException here.
            this.level = Boolean.Parse(level);
            this.message = message;
            this.typ = typ;
            prop.OnChange += prop_OnChange;
            prop.OnValueSet += Prop_OnValueSet;
        }

        private void Prop_OnValueSet(Property prop)
        {
            prop_OnChange(prop);
            prop.OnValueSet -= Prop_OnValueSet;
        }

        void prop_OnChange(Property prop)
        {
            bool  test = this.prop.Value == level;
            State = test == false ? DetectorState.ok: TranslateFromTxt(typ);
            if (test) Date = DateTime.Now;
            InvokeSignal(this);
        }



        public override string GetMessage()
        {
            return message;
        }
    }
}
