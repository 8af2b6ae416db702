/*
 * Packs a timestamp into one 32-bit Value: seconds in bits 0–5, minutes in 6–11, hours in 12–16,
 * day in 17–21, month from bit 22, and years since 2000 in bits 26–31. Each property reads or
 * rewrites only its own bit field. The DateTime constructor therefore builds Value field by field,
 * starting from zero.
 */
using System;

namespace SOLRENEX.Hardware.Pen.FluorPen
{
    public class FluorPenTime
    {
        public uint Second
        {
            get { return getSecond(); }
            set { setSecond(value); }
        }
        public uint Minute
        {
            get { return getMinute(); }
            set { setMinute(value); }
        }
        public uint Hour
        {
            get { return getHour(); }
            set { setHour(value); }
        }
        public uint Day
        {
            get { return getDay(); }
            set { setDay(value); }
        }
        public uint Month
        {
            get { return getMonth(); }
            set { setMonth(value); }
        }
        public uint Year
        {
            get { return getYear(); }
            set { setYear(value); }
        }

        /// <summary>
        /// The raw packed form. Setting it changes all six properties at once.
        /// </summary>
        public uint Value { get; set; }
        
        public FluorPenTime(uint value) 
        {
            Value = value;
        }

        public FluorPenTime(DateTime time) 
        {
            // For example, 14:30:45 packs as 45 + 30·64 + 14·4096 = 59309 before the day, month
            // and year fields are added.
            Second = (uint)time.Second;
            Minute = (uint)time.Minute;
            Hour = (uint)time.Hour;
            Day = (uint)time.Day;
            Month = (uint)time.Month;
            Year = (uint)time.Year;       
        }

        private uint getSecond() 
        {
            return Value & 0x3F;            
        }
        private void setSecond(uint value) 
        {
            // The mask clears bits 0–5, and the cast truncates the 64-bit literal to its low 32
            // bits. The new value is masked to 6 bits so that out-of-range input cannot spill into
            // the next field: 70 is stored as 6.
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFFFFC0);
            newVal |= value & 0x3F;
            Value = newVal;
        }
        private uint getMinute()
        {
            return (Value >> 6) & 0x3F;
        }
        private void setMinute(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFFF03F);
            newVal |= (value & 0x3F) << 6;
            Value = newVal;
        }
        private uint getHour()
        {
            return (Value >> 12) & 0x1F;
        }
        private void setHour(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFE0FFF);
            newVal |= (value & 0x1F) << 12;
            Value = newVal;
        }
        private uint getDay()
        {
            return (Value >> 17) & 0x1F;
        }
        private void setDay(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFC1FFFF);
            newVal |= (value & 0x1F) << 17;
            Value = newVal;
        }
        private uint getMonth()
        {
            return (Value >> 22) & 0x0F;
        }
        private void setMonth(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFC3FFFFF);
            newVal |= (value & 0x1F) << 22;
            Value = newVal;
        }
        private uint getYear()
        {
            // Six bits hold 0–63, so the getter returns 2000 to 2063.
            return ((Value >> 26) & 0x3F) + 2000;
        }
        private void setYear(uint value)
        {
            // A year of 2000 or more is stored as its offset from 2000. Smaller numbers are stored
            // as given, masked to six bits.
            if (value >= 2000) value -= 2000;
            uint newVal = (uint)(Value & 0x000000003FFFFFF);
            newVal |= (value & 0x3F) << 26;
            Value = newVal;
        }        
    }
}
