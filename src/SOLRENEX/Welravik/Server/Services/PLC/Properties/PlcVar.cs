/*
 * Bus property types that are backed by PLC memory through an IO object. Each one reads its
 * address in ReadFrom, which PlcService calls from its polling loop, and writes in Set, after
 * CheckWrite has thrown for a variable that is not writeable. Reads and writes lock on the
 * property itself, so a poll and a Set on another thread don't interleave on one variable.
 * PlcDouble has no address of its own: it scales an int property and follows that property's
 * change event. The light types hand their register to the Light or CalibratedLight base, and
 * PlcSwitchLight overrides the percent conversion.
 */
using System;
using System.Linq;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Hardware.PLC;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Welravik.Protocol;

namespace SOLRENEX.Welravik.Server.Services.PLC.Properties
{
    /// <summary>
    /// The PLC variables of PlcService: each is read from (ReadFrom) and written to (Set) the PLC memory.
    /// A variable is locked while it is read or written, so a read never undoes a write.
    /// </summary>
    static class PlcVar
    {
        /// <summary>
        /// The data type passed to every IO call in this file.
        /// </summary>
        public const int WORD = (int)DataType.WORD;

        public static void CheckWrite(PlcConfig.VariableConfig cfg)
        {
            // Runs before any lock is taken, so a rejected write touches neither the PLC nor the
            // model.
            if (!cfg.Writeable)
                throw new ErrorException(ErrorCode.INVALID_PROPERTY_NAME, "PLC variable is read only: " + cfg.Name);
        }
    }

    /// <summary>plcbool: a bit of a word ("word.bit")</summary>
    public class PlcBool : BoolProp, IPlcVar, IPhaseVar
    {
        private PlcConfig.BoolVarCfg cfg;
        private IO io;
        /// <summary>
        /// Copied once at construction; later changes to the config have no effect here.
        /// </summary>
        private int addr, bit;

        public PlcBool(IO io, PlcConfig.BoolVarCfg cfg)
            : base(cfg.Name, false)
        {
            this.io = io;
            this.cfg = cfg;
            addr = cfg.Address;
            bit = cfg.Bit;
        }

        public override void Set(object value)
        {
            PlcVar.CheckWrite(cfg);
            // The write and the model update share one lock, so a concurrent ReadFrom can't set
            // the old PLC value between them. If WriteBit throws, the model keeps its old value.
            lock (this)
            {
                WriteTo(io, Convert(value));
                SetModel(Convert(value));
            }
        }

        public void ReadFrom(IO io)
        {
            lock (this)
            {
                bool value;
                io.ReadBit(addr, bit, PlcVar.WORD, out value);
                SetModel(value);
            }
        }

        /// <summary>
        /// Writes the current model value to the given IO without taking the lock.
        /// </summary>
        public void WriteTo(IO io)
        {
            WriteTo(io, Value);
        }

        private void WriteTo(IO io, bool value)
        {
            io.WriteBit(addr, bit, PlcVar.WORD, value);
        }

        public string GetName()
        {
            return Name;
        }
    }

    /// <summary>plcint (signed), plcuint, and the register of a light: one word</summary>
    public class PlcInt : IntProp, IPlcVar, IPhaseVar
    {
        protected PlcConfig.IntVarCfg cfg;
        private IO io;
        private int addr;
        private bool signed;

        public PlcInt(IO io, PlcConfig.IntVarCfg cfg, bool signed)
            : base(cfg.Name, 0)
        {
            this.io = io;
            this.cfg = cfg;
            this.signed = signed;
            addr = cfg.Address;
        }

        public override void Set(object value)
        {
            PlcVar.CheckWrite(cfg);
            lock (this)
            {
                // The adjusted value is both written and stored, so the model and the PLC hold the
                // same number.
                int val = AdjustValue(Convert(value));
                WriteTo(io, val);
                SetModel(val);
            }
        }

        public void ReadFrom(IO io)
        {
            lock (this)
            {
                ushort word;
                io.ReadWord(addr, PlcVar.WORD, out word);
                // With signed set, the word 0xFFFF becomes -1 through the short cast; unsigned, it
                // becomes 65535.
                SetModel(signed ? (short)word : word);
            }
        }

        public void WriteTo(IO io)
        {
            WriteTo(io, Value);
        }

        private void WriteTo(IO io, int value)
        {
            // Only the low 16 bits are written: -1 becomes 0xFFFF, and 70000 becomes 4464.
            io.WriteWord(addr, PlcVar.WORD, (ushort)value);
        }

        public string GetName()
        {
            return Name;
        }
    }

    /// <summary>intinput: a signed word kept within min..max, which it publishes as "min" and "max"</summary>
    public class PlcInput : PlcInt
    {
        public IntProp MinProp { get; private set; }
        public IntProp MaxProp { get; private set; }

        public PlcInput(IO io, PlcConfig.IntVarCfg cfg)
            : base(io, cfg, true)
        {
            // The bounds are assigned before the child properties are created, so MinProp and
            // MaxProp start at the configured min and max.
            min = cfg.Min;
            max = cfg.Max;
            MinProp = new IntProp("min", min);
            MinProp.Parent = this;
            MaxProp = new IntProp("max", max);
            MaxProp.Parent = this;
        }
    }

    /// <summary>plclong: two words, in the order IOExtension.ReadInt32 reads them</summary>
    public class PlcLong : LongProp, IPlcVar
    {
        private PlcConfig.IntVarCfg cfg;
        private IO io;
        private int addr;

        public PlcLong(IO io, PlcConfig.IntVarCfg cfg)
            : base(cfg.Name, 0)
        {
            this.io = io;
            this.cfg = cfg;
            addr = cfg.Address;
        }

        public override void Set(object value)
        {
            PlcVar.CheckWrite(cfg);
            lock (this)
            {
                // Throws for a value that can't be converted to a long, before any lock is taken
                // or any PLC access happens.
                long val = System.Convert.ToInt64(value);
                WriteTo(io, val);
                SetModel(val);
            }
        }

        public void ReadFrom(IO io)
        {
            lock (this)
            {
                SetModel(io.ReadInt32(addr, PlcVar.WORD));
            }
        }

        public void WriteTo(IO io)
        {
            WriteTo(io, Value);
        }

        private void WriteTo(IO io, long value)
        {
            // The long is cut to 32 bits, and BitConverter gives bytes in machine order. On a
            // little-endian machine, 0x12345678 gives the bytes 78 56 34 12, which are written as
            // 0x7856 at addr and 0x3412 at addr+1.
            var data = BitConverter.GetBytes((int)value);
            io.WriteWord(addr, PlcVar.WORD, (ushort)((data[0] << 8) | data[1]));
            io.WriteWord(addr + 1, PlcVar.WORD, (ushort)((data[2] << 8) | data[3]));
        }
    }

    /// <summary>plcarray: a block of words ("addr:len"), published as a JSON array</summary>
    public class PlcArray : IntArrayProp, IPlcVar
    {
        private PlcConfig.IntArrayVarCfg cfg;
        private IO io;
        private int addr;

        public PlcArray(IO io, PlcConfig.IntArrayVarCfg cfg)
            : base(cfg.Name, cfg.Length)
        {
            this.io = io;
            this.cfg = cfg;
            addr = cfg.Address;
        }

        /// <summary>
        /// The bus sees the JSON text of the array, not the array itself.
        /// </summary>
        public override object Get()
        {
            return ToJSON();
        }

        public override void Set(int index, int value)
        {
            PlcVar.CheckWrite(cfg);
            lock (this)
            {
                base.Set(index, value);
                io.WriteWord(addr + index, PlcVar.WORD, (ushort)value);
            }
            // Listeners are notified after the lock is released, so their handlers never run while
            // the property is locked.
            InvokeChange();
        }

        public void ReadFrom(IO io)
        {
            bool changed = false;
            lock (this)
            {
                // Reads the whole block in one call; the result is indexed by absolute address,
                // hence addr + i.
                var mem = new PlcMem(addr, array.Length, io);
                for (int i = 0; i < array.Length; i++)
                {
                    // The comparison is made before the assignment, so a change event fires only
                    // when at least one word differs from the last read.
                    changed |= array[i] != mem[addr + i];
                    array[i] = mem[addr + i];
                }
            }
            if (changed)
                InvokeChange();
        }

        /// <summary>
        /// Writes every element of the current array to consecutive addresses, without the lock.
        /// </summary>
        public void WriteTo(IO io)
        {
            for (int i = 0; i < array.Length; i++)
                io.WriteWord(addr + i, PlcVar.WORD, (ushort)array[i]);
        }
    }

    /// <summary>Scaling between the int of the PLC and the double shown</summary>
    public class Multiplier : IConverter
    {
        private double mul;

        public Multiplier(double mul)
        {
            this.mul = mul;
        }

        public double ToDouble(int value)
        {
            return value * mul;
        }

        public int ToValue(double value)
        {
            // For example, with mul 0.1 the register value 235 shows as 23.5, and 23.5 converts
            // back to 235. Math.Round rounds halves to even, so with mul 1 the value 2.5 gives 2
            // and 3.5 gives 4.
            return (int)Math.Round(value / mul);
        }
    }

    /// <summary>plcdouble: the PLC variable named by "var", scaled by "mul" (or 1/"divide")</summary>
    public class PlcDouble : DoubleProp, IPhaseVar
    {
        private Prop<int> var;
        private IConverter converter;

        public PlcDouble(PlcConfig.DoubleVarCfg cfg, Prop<int> var)
            : base(cfg.Name, 0)
        {
            this.var = var;
            converter = new Multiplier(cfg.Mul);
            // The property starts from the register's value at construction; from then on only the
            // change handler updates it.
            SetModel(converter.ToDouble(var.Value));
            var.OnChange += prop => SetModel(converter.ToDouble(this.var.Value));
        }

        public override void Set(object value)
        {
            // The write goes through the register's Set, so the register's read-only check
            // applies. This property's own model is not set here, only by the change handler.
            var.Set(converter.ToValue(Convert(value)));
        }

        public string GetName()
        {
            return Name;
        }
    }

    /// <summary>light: a light over its register, percent mapped linearly to min..max</summary>
    public class PlcLight : Light, IPhaseVar
    {
        /// <summary>
        /// Percent conversion and the min, max and safe values are handled entirely by the Light
        /// base.
        /// </summary>
        public PlcLight(PlcInt register, PlcConfig.IntVarCfg cfg)
            : base(cfg.Name, register, cfg.Min, cfg.Max, cfg.Safe)
        {
        }

        public string GetName()
        {
            return Name;
        }
    }

    /// <summary>cal-light: a light whose percent mapping is its calibration</summary>
    public class PlcCalibratedLight : CalibratedLight, IPhaseVar
    {
        public PlcCalibratedLight(PlcInt register, PlcConfig.IntVarCfg cfg)
            : base(cfg.Name, register, cfg.Min, cfg.Max, cfg.Safe)
        {
        }

        public string GetName()
        {
            return Name;
        }
    }

    /// <summary>switchlight: a light that is only switched, on at max, off at min</summary>
    public class PlcSwitchLight : Light, IPhaseVar
    {
        private int min, max;

        public PlcSwitchLight(PlcInt register, PlcConfig.IntVarCfg cfg)
            : base(cfg.Name, register, cfg.Min, cfg.Max, cfg.Safe)
        {
            min = cfg.Min;
            max = cfg.Max;
        }

        /// <summary>
        /// Any positive percent switches to max, and zero or less switches to min: with min 0 and
        /// max 1000, 30 % writes 1000.
        /// </summary>
        protected override int PercentToInt(double percent)
        {
            return percent > 0 ? max : min;
        }

        protected override double IntToPercent(int value)
        {
            // Any register value above min reads as fully on: with min 0, a value of 1 shows as
            // 100 %.
            return value > min ? 100 : 0;
        }

        public string GetName()
        {
            return Name;
        }
    }
}
