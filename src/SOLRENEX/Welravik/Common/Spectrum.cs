/*
 * Holds spectrum values in Data, polynomial coefficients in SConst and a Date, and is read from
 * JSON through Deserialize, where only these three members are serialized. Wavelength turns an
 * index into a wavelength, and the point accessors, the enumerator and ToSpectraPoints each pair
 * that wavelength with Data at the same index. Both arrays must be assigned before any accessor is
 * used.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLRENEX.Welravik.Common
{
    [JsonObject(MemberSerialization.OptIn)]    
    public class Spectrum : IEnumerable<Spectrum.SpectraPoint>
    {
        [JsonProperty]
        public Single[] Data { get; set; }
        [JsonProperty]
        public Double[] SConst { get; set; }
        [JsonProperty]
        [JsonConverter(typeof(InvariantDateTimeConverter))]
        public DateTime Date { get; set; }

        /// <summary>
        /// Leaves Data and SConst null, so any accessor that reads them throws
        /// NullReferenceException until they are assigned or deserialized.
        /// </summary>
        public Spectrum() { 
            Data = null;
            SConst = null;
        }

        public SpectraPoint First { 
            get {
                return GetSpectraPoint(0); 
            } 
        }

        /// <summary>
        /// An empty Data array makes the index -1 and throws IndexOutOfRangeException.
        /// </summary>
        public SpectraPoint Last { 
            get {
                return GetSpectraPoint(Data.Length - 1); 
            } 
        }

        /// <summary>
        /// Evaluates SConst[0] + SConst[1]*i + ... + SConst[5]*i^5 by multiplying the power up step
        /// by step, so SConst needs at least six entries; for example, {400, 0.5, 0, 0, 0, 0} at
        /// index 10 gives 400 + 0.5*10 = 405.
        /// </summary>
        public double Wavelength(int index) {
            double r = SConst[0];
            double ind = index;
            r += SConst[1]*ind;
            ind *= index;
            r += SConst[2] * ind;
            ind *= index;
            r += SConst[3] * ind;
            ind *= index;
            r += SConst[4] * ind;
            ind *= index;
            r += SConst[5] * ind;
            return r;
        }

        public SpectraPoint GetSpectraPoint(int index) {
            return new SpectraPoint() {
                WaveLength = Wavelength(index),
                Value = Data[index]
            };
        }

        public static Spectrum Deserialize(string text) {
            return JsonConvert.DeserializeObject<Spectrum>(text);
        }

        public SpectraPointMeasure ToSpectraPoints() { 
            var result = new SpectraPointMeasure();
            result.MeasureDate = Date;
            for (int i = 0; i < Data.Length; ++i) {
                result.Add(GetSpectraPoint(i));
            }
            return result;
        }

        /// <summary>
        /// Uses yield, so Data and SConst are read only while iterating, and each point is a new
        /// object.
        /// </summary>
        public IEnumerator<SpectraPoint> GetEnumerator()
        {
            for (int i = 0; i < Data.Length; ++i) { 
                yield return new SpectraPoint() {
                    WaveLength = Wavelength(i),
                    Value = Data[i]
                };
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        /// <summary>
        /// Returns an IEnumerator rather than an IEnumerable, so callers drive MoveNext themselves
        /// instead of using foreach.
        /// </summary>
        public IEnumerator<double> GetWavelengths()
        {
            for (int i = 0; i < Data.Length; ++i)
            {
                yield return Wavelength(i);
            }
        }

        public IEnumerator<float> GetValues()
        {
            for (int i = 0; i < Data.Length; ++i)
            {
                yield return Data[i];
            }
        }

        public class SpectraPoint {
            public double WaveLength { get; set; }
            public float Value { get; set; }
        }

        public class SpectraPointMeasure : List<SpectraPoint>
        {
            public DateTime MeasureDate { get; set; }
        }

    }
}
