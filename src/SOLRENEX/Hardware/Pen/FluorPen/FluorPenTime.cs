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

        public uint Value { get; set; }
        
        public FluorPenTime(uint value) 
        {
            Value = value;
        }

        public FluorPenTime(DateTime time) 
        {
            Second = (uint)time.Second;
            Minute = (uint)time.Minute;
            Hour = (uint)time.Hour;
            Day = (uint)time.Day;
            Month = (uint)time.Month;
            Year = (uint)time.Year;       
        }

        private uint getSecond() 
        {
            uint temp = (uint)(Value & 0x3F);
            return temp;            
        }
        private void setSecond(uint value) 
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFFFFC0);
            newVal |= (uint)(value & 0x3F);
            Value = newVal;
        }
        private uint getMinute()
        {
            uint temp = (uint)((Value >> 6) & 0x3F);
            return temp;
        }
        private void setMinute(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFFF03F);
            newVal |= (uint)((value & 0x3F) << 6);
            Value = newVal;
        }
        private uint getHour()
        {
            uint temp = (uint)((Value >> 12) & 0x1F);
            return temp;
        }
        private void setHour(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFFE0FFF);
            newVal |= (uint)((value & 0x1F) << 12);
            Value = newVal;
        }
        private uint getDay()
        {
            uint temp = (uint)((Value >> 17) & 0x1F);
            return temp;
        }
        private void setDay(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFFFFC1FFFF);
            newVal |= (uint)((value & 0x1F) << 17);
            Value = newVal;
        }
        private uint getMonth()
        {
            uint temp = (uint)((Value >> 22) & 0x0F);
            return temp;
        }
        private void setMonth(uint value)
        {
            uint newVal = (uint)(Value & 0xFFFFFFFC3FFFFF);
            newVal |= (uint)((value & 0x1F) << 22);
            Value = newVal;
        }
        private uint getYear()
        {
            uint temp = (uint)((Value >> 26) & 0x3F);
            return temp + 2000;
        }
        private void setYear(uint value)
        {
            if (value >= 2000) value -= 2000;
            uint newVal = (uint)(Value & 0x000000003FFFFFF);
            newVal |= (uint)((value & 0x3F) << 26);
            Value = newVal;
        }        
    }
}
