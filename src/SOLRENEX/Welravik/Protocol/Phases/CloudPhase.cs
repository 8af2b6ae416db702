/*
 * Produces a synthetic day-shaped signal with random cloud dips, sampled every Step across the
 * phase duration. Each sample is a smooth curve built from Amplitude, plus Offset and random
 * fluctuation. Once a cloud starts, samples are multiplied by CloudAttentuation and lowered a
 * little more until the cloud's drawn length runs out. The random numbers come from a small linear
 * congruential generator whose seed is reset on every GetStepList call, so the same settings
 * always give the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class CloudPhase : IPhaseObject
    {
        public const string PhaseID = "clouds";

        TimeSpan period;

        ulong seed = 30;

        static ulong a = 8253729;
        static ulong c = 2396403;
        static ulong mRAND_MAX = 65535;

        public int Amplitude { get; set; }
        
        public int Offset { get; set; }

        public int CloudDensity { get; set; }

        public int CloudPosition { get; set; }

        public int CloudDurationMean { get; set; }

        public int CloudDurationVar { get; set; }

        public double FluctuationMeanCoeff { get; set; }

        public int FluctuationVar { get; set; }

        public double CloudAttentuation { get; set; }

        public TimeSpan Step = new TimeSpan(0, 0, 5);

        /// <summary>
        /// Leaves the duration zero, so GetStepList returns nothing until SetDuration or ReadFrom
        /// sets it.
        /// </summary>
        public CloudPhase() { }

        public CloudPhase(TimeSpan period)
        {
            this.period = period;
            this.Amplitude = 100;
            this.Offset = 0;
            this.CloudDensity = 0;
            this.CloudPosition = 0;
            this.CloudDurationMean = 60;
            this.CloudDurationVar = 5;
            this.FluctuationMeanCoeff = 0.15;
            this.FluctuationVar = 10;
            this.CloudAttentuation = 0.5;
        }

        public TimeSpan GetDuration()
        {
            return period;
        }

        public void SetDuration(TimeSpan duration)
        {
            period = duration;
        }

        /// <summary>
        /// Advances the linear congruential sequence and reduces it modulo mRAND_MAX, giving 0 to
        /// 65534.
        /// </summary>
        ushort MRand()
        {
            seed = a * seed + c; 
            return (ushort)(seed % mRAND_MAX);
        }
       
        /// <summary>
        /// Uniform value in [0, 1): at most 65534/65535, so never 1.
        /// </summary>
        double GetRandomNr()
        {
            return MRand() / (double)mRAND_MAX;
        }

        /// <summary>
        /// Box-Muller transform: two uniform draws give a standard normal, which is scaled by var
        /// and shifted by mean. A zero first draw would make Log infinite, so the mean is returned
        /// instead.
        /// </summary>
        double GetNormalDist(double mean, double var)
        {
            var U1 = GetRandomNr();
            var U2 = GetRandomNr();
            if (U1 != 0)
            {
                var standardNormal = Math.Sqrt(-2f * Math.Log(U1)) * Math.Cos(2 * Math.PI * U2);
                return standardNormal * var + mean;
            }
            else return mean;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {           
            seed = 30;
            var list = new List<TimeEvent>();

            // A zero or negative step would never advance time, so it is reset to five seconds.
            if (this.Step.Ticks <= 0)
            {
                this.Step = new TimeSpan(0, 0, 5);
            }

            var dropPeriod = new TimeSpan(0);
            
            var time = start;
            while (time < start + period)
            {
                var span = time - start;
                var s1 = Math.Sin(((double)span.Ticks / this.period.Ticks * 2 * Math.PI) - (Math.PI / 2));
                var s2 = Math.Sin(((double)span.Ticks / (this.period.Ticks / 2) * 2 * Math.PI) - (Math.PI / 2));
                // With Amplitude 100 the integer halves give 50 and 12. At the start s1 = s2 = -1
                // and val is 0; at mid-period s1 = 1 and s2 = -1, so val is 100; at the end it is
                // 0 again.
                var val = Amplitude / 2 * s1 + Amplitude / 2 + Amplitude / 2 / 4 * s2 + Amplitude / 2 / 4;

                val += Offset; 

                // A new cloud can begin only when none is running. CloudPosition 50 keeps densNorm
                // at 0.5 throughout; below 50 it favours mid-period, and above 50 it favours the
                // ends, so position 100 gives 1 at the start and 0 at mid-period. A cloud starts
                // if CloudDensity/500 beats one draw and densNorm beats the other. Otherwise
                // dropPeriod becomes -1 second and the draw repeats next step.
                if (dropPeriod.Ticks <= 0)
                {
                    var r1 = GetRandomNr();
                    var r2 = GetRandomNr();
                    var densNorm = Math.Abs(this.CloudPosition - 50) / 50.0 * s1;
                    if (this.CloudPosition > 50)
                    {
                        densNorm = -densNorm;
                    }
                    densNorm = (densNorm + 1) / 2;
                    dropPeriod = TimeSpan.FromSeconds(this.CloudDensity / 500.0 > r1 && densNorm > r2 ? (int)Math.Abs(GetNormalDist(CloudDurationMean, CloudDurationVar)) : -1);
                }

                val += GetNormalDist(Amplitude / 2 * FluctuationMeanCoeff, FluctuationVar);

                if (dropPeriod.Ticks > 0)
                {
                    val *= this.CloudAttentuation;
                    // With a spread of 0 this subtracts exactly Amplitude/2 * 0.1 (5 for Amplitude
                    // 100), but it still consumes two random draws.
                    val -= Math.Abs(GetNormalDist(Amplitude / 2 * 0.1, 0));
                    dropPeriod -= Step;
                }

                var setVal = (int)Math.Round(val);
                var v = new SettingEvent(time, setVal, var);
                list.Add(v);
                time += Step;
            }            
            return list.ToArray();
        }

        #region IPhaseObject member
        public JObject ToJSON()
        {
            var o = new JObject();
            o.Add("type", PhaseID);
            o.Add("duration", period.ToString());
            o.Add("step", Step.ToString());
            o.Add("amplitude", Amplitude);
            o.Add("offset", Offset);
            o.Add("cloud_density", this.CloudDensity);
            o.Add("cloud_position", this.CloudPosition);
            o.Add("cloud_duration_mean", this.CloudDurationMean);
            o.Add("cloud_duration_var", this.CloudDurationVar);
            o.Add("fluctuation_mean_ratio", this.FluctuationMeanCoeff);
            o.Add("fluctuation_var", this.FluctuationVar);
            o.Add("cloud_drop_coeff", this.CloudAttentuation);
            return o;
        }

        public void ReadFrom(JToken o)
        {
            period = TimeSpan.Parse((string)o["duration"]);
            Step = TimeSpan.Parse((string)o["step"]);
            Amplitude = (int)o["amplitude"];
            Offset = (int)o["offset"];
            this.CloudDensity = (int)o["cloud_density"];
            this.CloudPosition = (int)o["cloud_position"];
            this.CloudDurationMean = (int)o["cloud_duration_mean"];
            this.CloudDurationVar = (int)o["cloud_duration_var"];
            this.FluctuationMeanCoeff = (double)o["fluctuation_mean_ratio"];
            this.FluctuationVar = (int)o["fluctuation_var"];
            this.CloudAttentuation = (double)o["cloud_drop_coeff"];
        }

        /// <summary>
        /// The curve is 0 at both ends, so Offset is the noise-free first and last value.
        /// </summary>
        public int GetFirst()
        {
            return Offset;
        }

        public int GetLast()
        {
            return Offset;
        }
        #endregion    
    }
}
