/*
 * Typed handles to fake PLC variables stored in a FakeIO. Get reads the stored value, and Set
 * writes it and raises OnWrite. Read polls the value and raises OnChange only when it differs from
 * the previous poll. InitFrom parses a saved string and writes the result through Set.
 */
using System;
using SOLRENEX.Hardware.PLC.Fake;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake {
  public abstract class Prop<T> {

    #region Handlers etc...
    public delegate void ChangeHandler( T value );
    public event ChangeHandler OnChange;

    public delegate void WriteHandler( string name, T value );
    public event WriteHandler OnWrite;
    #endregion

    protected FakeIO io;
    protected string name;

    public string Name {
      get {
        return name;
      }
    }

    /// <summary>
    /// Holds the value seen by the previous Read; it starts at the type default.
    /// </summary>
    private T last;

    public abstract T Get();

    public T Value {
      set {
        Set( value );
      }
      get {
        return Get();
      }
    }

    public Prop( FakeIO io, string name ) {
      this.io = io;
      this.name = name;
      Value = default( T );
      last = default( T );
    }

    public abstract void InitFrom( string value );

    public virtual void Set( T value ) {
      if ( OnWrite != null )
        OnWrite( name, value );
    }

    public void Read() {
      var x = Get();
      if ( last.Equals( x ) ) return;
      last = x;
      if ( OnChange != null )
        OnChange( last );
    }
  }


  public class IntProp : Prop<short> {
    int addr;

    public IntProp( FakeIO io, string Name, int Addr )
      : base( io, Name ) {
      this.addr = Addr;
    }

    public override void Set( short value ) {
      // The value is stored as unsigned and Get casts it back, so -1 is stored as 65535 and read
      // back as -1.
      io[ addr ] = (ushort)value;
      base.Set( value );
    }

    public override short Get() {
      return (short)(io[ addr ]);
    }

    public override void InitFrom( string value ) {
      short x;
      // On a parse failure TryParse leaves x at 0, so 0 is written; BoolProp writes false in the
      // same way.
      short.TryParse( value, out x );
      Set( x );
    }
  }

  public class BoolProp : Prop<bool> {
    int addr, bit;

    public BoolProp( FakeIO io, string Name, int Addr, int Bit )
      : base( io, Name ) {
      this.addr = Addr;
      this.bit = Bit;
    }

    public override void Set( bool value ) {
      io[ addr, bit ] = value;
      base.Set( value );
    }

    public override bool Get() {
      return io[ addr, bit ];
    }

    public override void InitFrom( string value ) {
      bool x;
      bool.TryParse( value, out x );
      Set( x );
    }
  }

  public class LightProp : IntProp {
    short min, max;

    public int Min {
      get {
        return min;
      }
    }

    public int Max {
      get {
        return max;
      }
    }

    public LightProp( FakeIO io, string Name, int Addr, int Min, int Max )
      : base( io, Name, Addr ) {
      min = (short)Min;
      max = (short)Max;
    }

    public override void InitFrom( string value ) {
      // TryParse sets x to 0 on failure, so x is reset to min afterwards; a missing or bad saved
      // value starts the light at its minimum.
      short x = min;
      if ( !short.TryParse( value, out x ) ) x = min;
      Set( x );
    }
  }
}
