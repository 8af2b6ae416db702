/*
 * Base for detectors, holding a name, caption, state and time, plus mail and SMS flags. Subclasses
 * set State and Date and call InvokeSignal to report. GetColor and StateToString go through
 * GetState, so a subclass that overrides GetState changes those too.
 */
using System;
using System.Drawing;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    /// <summary>
    /// Watches pool properties and tells its state (init, ok, warn, error) through OnSignal.
    /// Email and Sms say whether a trip is sent by mail and SMS; changing them raises OnChange.
    /// </summary>
    public abstract class Detector
    {
        public enum DetectorState
        {
            init,
            ok,
            warn,
            error
        }

        public delegate void Signal(Detector d);

        public event Signal OnSignal;
        public event Signal OnChange;

        private bool email;
        private bool sms;

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public DateTime Date { get; protected set; }

        public DetectorState State { get; protected set; }

        public bool Email
        {
            get { return email; }
            set
            {
                // Setting the same value again raises nothing.
                if (email == value)
                    return;
                email = value;
                if (OnChange != null) OnChange(this);
            }
        }

        public bool Sms
        {
            get { return sms; }
            set
            {
                if (sms == value)
                    return;
                sms = value;
                if (OnChange != null) OnChange(this);
            }
        }

        protected Detector(string name, DetectorState initial, string caption)
        {
            Name = name;
            State = initial;
            Caption = caption;
        }

        public virtual DetectorState GetState()
        {
            return State;
        }

        public virtual Color GetColor()
        {
            // init, and any value outside the enum, shows gray.
            switch (GetState())
            {
                case DetectorState.ok: return Color.Green;
                case DetectorState.warn: return Color.Yellow;
                case DetectorState.error: return Color.Red;
                default: return Color.Gray;
            }
        }

        public abstract string GetMessage();

        public string StateToString()
        {
            return GetState().ToString();
        }

        /// <summary>
        /// The detector to report is passed in, so the event's argument need not be this one.
        /// </summary>
        protected void InvokeSignal(Detector detector)
        {
            if (OnSignal != null) OnSignal(detector);
        }

        /// <summary>
        /// The state a rule of type typ ("warn", "error") trips to.
        /// </summary>
        protected DetectorState TranslateFromTxt(string typ)
        {
            // The test ignores case, so "WARN" or "Warn" gives warn; any other text, null
            // included, gives error.
            if (string.Equals(typ, "warn", StringComparison.OrdinalIgnoreCase))
                return DetectorState.warn;
            return DetectorState.error;
        }
    }
}
