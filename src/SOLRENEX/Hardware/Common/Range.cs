/*
 * Holds an int Min and Max pair that can be set only through the constructor.
 */
using System;

namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// Диапазон интенсивностей для устройы
    /// </summary>
    public struct Range
    {
        public int Min { get; private set; }
        public int Max { get; private set; }
        public Range(int Min, int Max) : this()
        {
            this.Min = Min;
            this.Max = Max;
        }
    }
}
