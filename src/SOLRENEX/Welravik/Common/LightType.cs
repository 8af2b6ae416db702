/*
 * Maps the text names LAMP, LED and UV to integer ids 1, 2 and 3.
 */
using System.Collections.Generic;

namespace SOLRENEX.Welravik.Common
{
    public class LightType
    {
        public const int LAMP = 1;
        public const int LED = 2;
        public const int UV = 3;

        private static readonly Dictionary<string, int> TypeIds = new Dictionary<string, int>
            {
                { "LAMP", LAMP },
                { "LED", LED },
                { "UV", UV }
            };

        /// <summary>
        /// Lookup is case-sensitive, so "led" is rejected with an Exception quoting the text, and a
        /// null argument makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static int GetId(string textType)
        {
            if (!TypeIds.ContainsKey(textType))
            {
                throw new System.Exception(string.Format("Unknown light type: \"{0}\" ", textType));
            }
            return TypeIds[textType];
        }
    }
}
