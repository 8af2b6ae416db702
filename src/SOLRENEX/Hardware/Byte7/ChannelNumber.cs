using System;

namespace SOLRENEX.Hardware.Byte7
{
    public static class ChannelNumber
    {
        /// <summary>
        /// This creates number for light channels
        /// </summary>
        /// <param name="number">
        /// 0 - 7, zero based number of light channel. Eqv to light1-light8
        /// </param>
        /// <returns></returns>
        public static int Light(int number)
        {
            if ((number < 0) || (number > 7))
                throw new Exception("Wrong number for light channel");
            // Numbers 0 and 1 map to themselves, and from 2 up one is skipped, so 2 gives 3 and 7
            // gives 8.
            if (number <= 1)
                return number;
            return number + 1;
        }
    }
}
