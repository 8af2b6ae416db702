using System;
using System.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// This is generic PID regulator
    /// </summary>
    /// <remarks>
    /// Actual work is done by function Regulate()
    /// everything else is auxilliary.
    /// 
    /// Value set is reachieved via Input and Output
    /// 
    /// Kp, Ki, Kd are external parameters
    /// 
    /// P, I, D are internal variables.
    /// 
    /// </remarks>
    public class PidRegulator : Prop<double>
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(PidRegulator));

        protected double min, max;
        protected Property output;
        private Property input;
        private double last;
        private double P, I, D;

        public double Kp { get; set; }
        public double Ki { get; set; }
        public double Kd { get; set; }

        /// <summary>
        /// This is fail state of PID regulator
        /// </summary>
        protected Prop<bool> fail = new Prop<bool>("Fail", false);

        /// <summary>
        /// The regulator's own value, starting at 0, is the setpoint, and min and max bound every
        /// value written to the output.
        /// </summary>
        public PidRegulator(string name, Property input, Property output, double min, double max, double Kp, double Ki, double Kd)
            : base(name, 0)
        {

            this.Kp = Kp;
            this.Ki = Ki;
            this.Kd = Kd;

            this.max = max;
            this.min = min;
            this.input = input;
            this.output = output;

            fail.Parent = this;
        }

        /// <summary>
        /// This function reads current value from input
        /// computes new value to output
        /// </summary>
        /// <throws>Exception</throws>
        public virtual void Regulate()
        {
            // The output moves by the computed step rather than being replaced by it. Any
            // exception in a pass is logged and raises Fail, and the next successful pass clears
            // it again.
            try
            {
                //read the value from inpute
                double curVal = ReadInput();
                //read the target value
                double targetVal = (double)this.Get();
                //Compute new value for output
                double newVal = Compute(targetVal, curVal);
                //Read current value of output
                double curOutVal = (double)output.Get();
                //Apply new value to current value
                curOutVal += newVal;
                //Check the limits
                if (curOutVal < min)
                    curOutVal = min;
                // The lower clamp runs first, so if min is above max the output ends at max.
                if (curOutVal > max)
                    curOutVal = max;
                //Save new value to output
                output.Set(curOutVal);
                // Fail is cleared only after the output write has succeeded.
                fail.SetModel(false);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                fail.SetModel(true);
            }
        }

        /// <summary>
        /// This property converts int to double, 
        /// because float values are dependand on casting to double
        /// </summary>
        /// <example>
        /// (fp)
        /// temp = light.Percent.Get();
        /// (fp)
        /// temp = (double)light.Percent.Get();
        /// </example>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override double Convert(object value)
        {
            // A boxed int cannot be unboxed straight to double, so it is converted first. Any
            // other type must already be a boxed double, or the cast throws.
            if (value is int)
                value = (double)(int)value;
            return (double)value;
        }

        /// <summary>
        /// This reads value from input
        /// It expects input is of double, float, int type
        /// other types are not acceptable.
        /// </summary>
        /// <returns></returns>
        protected double ReadInput()
        {
            // Accepts only int, double or float. Anything else throws, and Regulate turns that
            // into Fail.
            object prop = input.Get();
            if (prop is int)
                return (int)prop;
            if (prop is double)
                return (double)prop;
            if (prop is float)
                return (float)prop;
            throw new Exception(string.Format("Unkown input:{0}", prop.GetType()));
        }

        /// <summary>
        /// This computes new value using Kp, Ki and Kd
        /// and target value, where this PID goes and current value
        /// 
        /// This function stores values in last, P,I and D variables
        /// </summary>
        /// <param name="target"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        protected double Compute(double target, double current)
        {
            double error = target - current;
            P = Kp * error;
            I += Ki * error;
            // D works on the change of the measured value, not of the error, so a setpoint jump
            // adds nothing to D. On the first call last is 0, so D is -Kd*current.
            D = Kd * (last - current);
            last = current;
            return P + I + D;
        }
    }
}
