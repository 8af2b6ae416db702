using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Hardware.Common;


namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// This is light class for byte7. It is binded to msgbus.
    /// </summary>
    public class Light : Property, ILight, IReadable
    {
        private static ILogger logger = Logger.GetLogger<Light>();
        public string Caption
        {
            get { return caption; }
        }

        public Prop<double> Percent { get; private set; }
        public Prop<bool> State { get; private set; }
        public Prop<bool> Fail { get; private set; }
        
        private string caption;
        
        private double lastPercent;
        private bool safeMode;
        private double safeValue;
        private IChannel<Command> channel;
        /// <summary>
        /// range and offset map 0..100 % linearly onto min..max of the device value.
        /// </summary>
        private int range, offset, address, light;

        /// <summary>
        /// This class provides access to light.
        /// </summary>
        /// <param name="channel">Communication channel</param>
        /// <param name="address">Hardware address</param>
        /// <param name="light">Channel for light</param>
        /// <param name="name">internal name for MsgBus, should be loercase and unique</param>
        /// <param name="caption">
        /// Caption is name, that is displayed on GUI and on 
        /// all external communications.
        /// </param>
        /// <param name="min">Minimal value</param>
        /// <param name="max">Maximal value</param>
        /// <param name="safeValue"></param>
        public Light(IChannel<Command> channel, int address, int light,
        string name, string caption,
        int min, int max, double safeValue)
            : base(name)
        {


            this.channel = channel;
            this.caption = caption;
            this.safeValue = safeValue;

            // With min 100 and max 900, range is 800 and offset 100, so 50 % maps to 500.
            this.range = max - min;
            this.offset = min;
            this.address = address;
            this.light = light;

            Percent = new DoubleProp("percent", 0, 0, 100);
            Percent.Parent = this;
            State = new BoolProp("state", false);
            State.Parent = this;
            Fail = new BoolProp("fail", false);
            Fail.Parent = this;

            Percent.OnChangeValue += new Prop<double>.ChangeValueEvent(Percent_OnChangeValue);
            State.OnChangeValue += new Prop<bool>.ChangeValueEvent(State_OnChangeValue);
        }

        #region override
        public override object Get()
        {
            double percent = State.Value ? Percent.Value : 0;
            return Math.Round(percent, 1);
        }

        /// <summary>
        /// This sets light for values 0-100%
        /// 
        /// When safemode is set up and percentage is more than
        /// safemode value the real safemode value is used.
        /// </summary>
        /// <param name="value"></param>
        public override void Set(object value)
        {
            // A boxed int is unboxed first; any type other than int or double makes the cast throw
            // InvalidCastException.
            if (value is int)
                value = (double)(int)value;
            double percent = (double)value;
            // lastPercent keeps the requested value, not the capped one, so StopSafeMode can
            // restore it.
            lastPercent = percent;
            if (safeMode)
            {
                if (percent > safeValue)
                    percent = safeValue;
            }

            // Setting Percent and then State raises the handlers below, which send the level
            // (instr 0) before the on/off state (instr 2).
            Percent.Set(percent);
            // A percent of 0 or less, requested or capped, switches the light off.
            bool state = percent> 0;
            State.Set(state);
            Fail.SetModel(false);
        }
        #endregion

        #region ILight
        /// <summary>
        /// Fotometer asks for high intensity light, however
        /// light is small and dim. This sets level of light
        /// to the safe level. 
        /// 
        /// This sets level always to safe. Error should occure, if
        /// mode does not exit safe mode.
        /// </summary>
        public void StartSafeMode()
        {
            // Entered only once; a second call would overwrite lastPercent with the already capped
            // level.
            if (safeMode)
                return;
            safeMode = true;
            if (this.State.Value)
            {
                lastPercent = Percent.Value;
                // Re-setting the current level applies the safe cap.
                this.Set(lastPercent);
            }
            else
            {
                lastPercent = 0;
            }
        }

        public void StopSafeMode()
        {
            if (!safeMode)
                return;
            safeMode = false;
            // A light that was off on entry stays off.
            if (lastPercent > 0)
            {
                Set(lastPercent);
            }
        }

        string ILight.Name
        {
            get { return base.Name; }
        }
        #endregion

        #region IReadable
        public void ReadValue()
        {
            // State (instr 3) is read before the level (instr 1); if the level read fails, State
            // is not updated either.
            var command = new Command(AddressType.ONE, address, ChannelNumber.Light(light), 3, 0, true);
            command = channel.Query(command);
            bool state = command.Answer > 0;

            command = new Command(AddressType.ONE, address, ChannelNumber.Light(light), 1, 0, true);
            command = channel.Query(command);
            // 0x3FF is the largest 10-bit payload and is taken as a failed channel; Percent and
            // State keep their old values.
            if (command.Answer == 0x3FF)
            {
                Fail.SetModel(true);
                return;
            }
            double percent = IntToPercent(command.Answer);

            this.State.SetModel(state);
            this.Percent.SetModel(percent);
            Fail.SetModel(false);
        }

        public void ReadSettings()
        {
            ReadValue();
        }
        #endregion
        /// <summary>
        /// This sets the state of the light. Internal call only.
        /// </summary>
        /// <param name="value"></param>
        private void State_OnChangeValue(bool value)
        {
            try
            {
                // Errors are logged and swallowed, so a bus fault never throws out of the property
                // change.
                var command = new Command(AddressType.ONE, address, ChannelNumber.Light(light), 2, value?1:0, false);
                channel.Send(command);
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("State onChange: {0}",ex.Message));
            }
        }

        /// <summary>
        /// This sets the value of the light. Internal call only.
        /// </summary>
        /// <param name="value"></param>
        private void Percent_OnChangeValue(double percent)
        {
            try
            {
                int val = PercentToInt(percent);

                // Instr 0 carries the level as a device value between min and max.
                var command = new Command(AddressType.ONE, address, ChannelNumber.Light(light), 0, val, false);
                channel.Send(command);
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("Percent onChange: {0}", ex.Message));
            }
        }

        #region service private
        private int PercentToInt(double percent)
        {
            // Rounded to nearest: with range 800 and offset 100, 33.3 % gives 366.4, which becomes
            // 366.
            return (int)Math.Round(percent / 100 * this.range + offset);
        }

        private double IntToPercent(int value)
        {
            // Inverse of PercentToInt, to 3 decimals: 500 gives 50 with the same numbers. When min
            // equals max, range is 0 and the result is infinite or NaN.
            return Math.Round(100*((double)(value-offset)/(double)range),3);
        }
        #endregion
    }
}
