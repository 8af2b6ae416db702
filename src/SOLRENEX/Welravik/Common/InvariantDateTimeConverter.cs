using System.Globalization;
using Newtonsoft.Json.Converters;

namespace SOLRENEX.Welravik.Common
{
    /// <summary>
    /// Writes and reads DateTime with the invariant culture, so server and client agree
    /// </summary>
    public class InvariantDateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Setting the culture here applies it to both reading and writing.
        /// </summary>
        public InvariantDateTimeConverter()
        {
            Culture = CultureInfo.InvariantCulture;
        }
    }
}
