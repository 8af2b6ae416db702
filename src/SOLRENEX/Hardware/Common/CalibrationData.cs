/*
 * Stores calibration points as parallel X and Y lists that Json.NET serialises; MaxP and MaxE are
 * derived values, so JsonIgnore keeps them out of the JSON.
 */
using Newtonsoft.Json;
using SOLRENEX.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// Данные калибровки каждого из светиков
    /// </summary>
    public class CalibrationData
    {
        public List<double> X { get; set; }
        public List<double> Y { get; set; }
        [JsonIgnore]
        public double MaxP { get
            {
                // Takes the last point, not the largest, and Last() throws on an empty list.
                return X.Last();
            } }
        [JsonIgnore]
        public double MaxE { get
            {
                return Y.Last();
            } }

        public CalibrationData(List<double> x, List<double> y)
        {
            X = x;
            Y = y;
        }
    }
}
