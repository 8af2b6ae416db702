/*
 * Converts between raw light values and percent using a linear scale, which can be corrected by a
 * quadratic curve. The scale comes from offset and range, set by the constructor or read from a
 * calibration file. The curve is fitted by least squares to the X and Y points in CalibrationData:
 * normal equations are built from sums and solved by Gaussian elimination with back-substitution.
 * IntToPercent applies the curve, and PercentToInt inverts it with the quadratic formula.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SOLRENEX.Utils.Loggers;
using Newtonsoft.Json;

namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// This sets calibration data for light
    /// </summary>
    public class LightCalibration : ILightCalibration
    {
        public static readonly ILogger logger = Logger.GetLogger(typeof(LightCalibration));

        /// <summary>
        /// Null means there is no calibration, and both conversions are then purely linear.
        /// </summary>
        private CalibrationData calData;
        /// <summary>
        /// Offset is the raw value at 0%; offset + range is the raw value at 100%.
        /// </summary>
        private double range, offset;
        private readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// A, B and C are the coefficients of A·x² + B·x + C, where x is the linear percent.
        /// </summary>
        public double A { get; private set; }
        public double B { get; private set; }
        public double C { get; private set; }

        /// <summary>
        /// calData stays null here, so this object scales only linearly until SetData is called.
        /// </summary>
        public LightCalibration(double range, double offset)
        {
            this.range = range;
            this.offset = offset;
        }

        public LightCalibration(string calFile)
        {
            Load(calFile);
        }

        /// <summary>
        /// This sets the data from calibration, like arbitrary calibration
        /// loaded from comms channel
        /// </summary>
        /// <param name="calData"></param>

        #region ILightCalibration
        public void SetData(CalibrationData calData)
        {
            this.calData = calData;
            // Refits A, B and C; an exception from the fit reaches the caller.
            Compute(calData);
        }

        public CalibrationData GetData()
        {
            return calData;
        }

        public double IntToPercent(int value)
        {
            // Raw values at or below offset read as 0%.
            if (value <= offset)
                return 0;

            // Example: offset 100, range 1000 and raw 600 give (500 / 1000) * 100 = 50.
            double percent = (value - offset) / range * 100;

            // The curve value is scaled by MaxP / MaxE; CountCorrectionPercent applies the inverse
            // scaling.
            if (calData != null)
                percent = (A * percent * percent + B * percent + C) * calData.MaxP / calData.MaxE;

            return percent;
        }

        public int PercentToInt(double percent)
        {
            // 0% maps to raw 0, not to offset.
            if (percent == 0)
                return 0;

            if (calData != null)
                percent = CountCorrectionPercent(percent);

            if (percent < 0)
                percent = 0;
            if (percent > 100)
                percent = 100;

            // The cast truncates: with offset 100 and range 1000, 33.339% gives 433.39, stored as
            // 433.
            return (int)(range / 100 * percent + offset);
        }
        #endregion
        /// <summary>
        /// This counts the correction value for percent value
        /// </summary>
        /// <param name="percent">Percentage of brightness</param>
        /// <returns></returns>
        private double CountCorrectionPercent(double percent)
        {
            if (calData == null)
                return percent;

            // With A == 0 the quadratic formula would divide by zero, so the percent passes
            // through unchanged.
            if (A == 0)
                return percent;

            var maximumExcitationEnergy = calData.MaxE;
            var maximumIllumnationPower = calData.MaxP;
            var energy = maximumExcitationEnergy / maximumIllumnationPower * percent;
            // Takes the +sqrt root of A·r² + B·r + C = energy. Example: A = 0.01, B = C = 0, MaxE
            // = MaxP; 25% gives energy 25 and r = 1 / 0.02 = 50. IntToPercent maps 50 back to 0.01
            // · 2500 = 25.
            var result = (-B + Math.Sqrt(B * B - 4 * A * (C - energy)))/(2 * A);
            return result;
        }

        public void Load(string calFile)
        {
            try{
                if (!File.Exists(calFile))
                    throw new Exception(string.Format("File with calibration does not exist in location {0}", calFile));

                string jsonStr;
                using (StreamReader sr = new StreamReader(calFile, encoding))
                {
                    // File layout: a header line that is skipped, then the offset, then the raw
                    // value at 100%, then JSON calibration data to the end of the file.
                    sr.ReadLine();
                    string Line = sr.ReadLine();
                    // Both this Double.Parse and the ToString calls in Save use the current
                    // culture, so a file reads back under the culture it was written in.
                    offset = Double.Parse(Line);
                    Line = sr.ReadLine();
                    double val = Double.Parse(Line);
                    range = val - offset;

                    jsonStr = sr.ReadToEnd();
                }
                calData = JsonConvert.DeserializeObject<CalibrationData>(jsonStr);
                Compute(calData);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                // Any failure, including a fit with no solution, leaves calData null. Offset and
                // range keep whatever was parsed before the failure.
                calData = null;
            }
        }

        public void Save(string calFile)
        {
            try
            {
                // Overwrites the file in the layout Load expects. Failures are logged, not
                // rethrown.
                using (StreamWriter sw = new StreamWriter(calFile, false, encoding))
                {
                    sw.WriteLine("Calibration data");
                    sw.WriteLine(offset.ToString());
                    sw.WriteLine((offset + range).ToString());
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(sw, this.calData);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// This counts equation coefficients A, B and C
        /// </summary>
        /// <param name="data"></param>
        private void Compute(CalibrationData data)
        {
            // These sums build the least-squares normal equations for C, B and A, one row each,
            // with the right-hand side in the last column. Zip pairs X and Y by position.
            int N = data.X.Count;
            double sum_X = data.X.Sum();
            double sum_Y = data.Y.Sum();
            double sum_X2 = data.X.Select(valX => valX * valX).Sum();
            double sum_X3 = data.X.Select(valX => valX * valX * valX).Sum();
            double sum_X4 = data.X.Select(valX => valX * valX * valX * valX).Sum();
            double sum_XY = data.X.Zip(data.Y, (valX, valY) => valX * valY).Sum();
            double sum_X2Y = data.X.Zip(data.Y, (valX, valY) => valX * valX * valY).Sum();

            double[][] rows = new double[3][]
            {
                new[]{N+1, sum_X, sum_X2, sum_Y},
                new[]{sum_X, sum_X2, sum_X3, sum_XY},
                new[]{sum_X2, sum_X3, sum_X4, sum_X2Y}
            };
             
            try
            {
                double[] results = SolveLinearEquations(rows);
                if (results == null)
                    throw new Exception("Equation does not have solution with this calibration data");

                // Columns order the unknowns as constant, x and x², hence the reversed assignment.
                A = results[2];
                B = results[1];
                C = results[0];
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Gaussian elimination in place. For each pivot column, every remaining row is divided by
        /// its own entry in that column. The pivot row is then subtracted from the rows below,
        /// which leaves ones on the diagonal and zeros beneath for back-substitution.
        /// </summary>
        private double[] SolveLinearEquations(double[][] rows)
        {
            int width = rows[0].Length;

            for (int i = 0; i < rows.Length; i++)
            {
                //If there is zero 
                if (rows[i][i] == 0)
                    if (!Swap(rows, i, i))
                        return null;

                for (int j = i; j < rows.Length; j++)
                {
                    double[] temp = new double[width];
                    for (int k = 0; k < width; k++)
                    {
                        temp[k] = rows[j][k];
                        // Rows already zero in this column are neither scaled here nor subtracted
                        // below, so they keep their zero.
                        if (rows[j][i] != 0)
                            temp[k] = temp[k] / rows[j][i];
                    }
                    rows[j] = temp;
                }

                for (int j = i + 1; j < rows.Length; j++)
                {
                    double[] temp = new double[width];
                    for (int k = 0; k < width; k++)
                    {
                        temp[k] = rows[j][k];
                        if (rows[j][i] != 0)
                            temp[k] = temp[k] - rows[i][k];
                    }
                    rows[j] = temp;
                }
            }

            return CalculateResult(rows);
        }

        /// <summary>
        /// Reports whether a row below with a nonzero entry in the pivot column was swapped into
        /// the pivot position. False makes the solver return null.
        /// </summary>
        private bool Swap(double[][] rows, int row, int column)
        {
            bool foundNonZero = false;
            // Each nonzero row found, scanning upward, is swapped into the pivot slot. With rows 1
            // and 2 both nonzero, row 1's row ends in the slot, and that row is nonzero.
            for (int i = rows.Length - 1; i > row; i--)
            {
                if (rows[i][row] != 0)
                {
                    //swap
                    double[] temp = new double[rows[0].Length];
                    temp = rows[i];
                    rows[i] = rows[column];
                    rows[column] = temp;
                    foundNonZero = true;
                }
            }
            return foundNonZero;
        }

        private double[] CalculateResult(double[][] rows)
        {
            double temp = 0;
            int width = rows[0].Length;
            double[] result = new double[rows.Length];

            // Back-substitution from the last row up. Each row subtracts the already solved
            // unknowns to its right; the j == i term uses result[i], still 0, so it has no effect.
            for (int i = rows.Length - 1; i >= 0; i--)
            {
                temp = rows[i][width - 1];

                for (int j = width - 2; j > i - 1; j--)
                {
                    temp -= rows[i][j] * result[j];
                }

                // A NaN or infinite unknown aborts with null, which Compute turns into an
                // exception.
                result[i] = temp / rows[i][i];
                //Check if calculation was successfull
                if (IsValidResult(result[i]) == false)
                    return null;
            }

            return result;
        }

        private bool IsValidResult(double result)
        {
            // Detects NaN and infinity through the string form of the value.
            return result.ToString() != "NaN" && !result.ToString().Contains("Infinity");
        }
    }
}
