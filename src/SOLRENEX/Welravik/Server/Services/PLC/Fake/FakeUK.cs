/*
 * Simulates three tanks, F1 to F3, driven by PLC flags that a client writes. A background loop
 * polls each tank's Run, ManualFill and ManualDrain every 100 ms. A poll that sees a new value
 * raises a change event, and the tank passes it to its current state object. The states form a
 * small machine: Ready starts circulating or draining, and Empty starts filling. The active states
 * play out timed sequences on worker tasks, switch the level flags TankH and TankL, and then set
 * the tank's next state.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls;
using SOLRENEX.Hardware.PLC.Fake;
using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake {
  class FakeUK : FakePLC {

    /// <summary>
    /// Each request is a method; a state either does nothing or replaces tank.state with a new
    /// state, whose constructor sets the status flags.
    /// </summary>
    abstract class TankState {

      protected Tank tank;

      public abstract void StartCirculation();
      public abstract void StopCirculation();
      public abstract void Drain();
      public abstract void Fill();
      public abstract void StopFill();
      public abstract void StopDrain();

      public TankState( Tank tank ) {
        this.tank = tank;
      }

    }

    // Tank is ready to get into action ..
    class TankReady : TankState {

      /// <summary>
      /// Clears every activity flag and raises Ready; the level flags stay as the previous state
      /// left them.
      /// </summary>
      public TankReady( Tank tank ) : base( tank ) {
        tank.Running.Set( false );
        tank.Stopping.Set( false );
        tank.Draining.Set( false );
        tank.Filling.Set( false );
        tank.Ready.Set( true );
      }

      // Request for draining .. ok let us start it
      public override void Drain() {
        tank.state = new TankDraining( tank );
      }

      public override void Fill() { }

      public override void StartCirculation() {
        tank.state = new TankCirculation( tank );
      }

      public override void StopCirculation() { }

      public override void StopDrain() { }

      public override void StopFill() { }
    }

    /// <summary>
    /// Entered when Run becomes nonzero in Ready. The task lowers TankH after 5 s and TankL after
    /// another 5 s. A StopCirculation in between halts further level changes and hands over to
    /// TankStopping.
    /// </summary>
    class TankCirculation : TankState {

      bool terminated = false;

      public TankCirculation( Tank tank ) : base( tank ) {
        tank.Ready.Set( false );
        tank.Running.Set( true );
        Task.Factory.StartNew(Run );
      }

      public override void Drain() { }

      public override void Fill() { }

      public override void StartCirculation() { }

      public override void StopCirculation() {
        // This is set before the switch so the pending task returns at its next check instead of
        // lowering a level flag after the tank has moved on.
        terminated = true;
        tank.state = new TankStopping( tank );
      }

      public override void StopDrain() { }

      public override void StopFill() { }

      void Run() {
        Thread.Sleep( 5000 );
        if ( terminated ) return;
        tank.TankH.Set( false );
        Thread.Sleep( 5000 );
        if ( terminated ) return;
        tank.TankL.Set( false );
      }
    }

    /// <summary>
    /// StopDrain only marks the request, and the task picks the next state at its checkpoints. If
    /// stopped within the first 5 s, the tank goes back to Ready with levels untouched. If stopped
    /// within the next 5 s, it goes to Empty with only TankH lowered. Otherwise it reaches Empty
    /// after about 11 s with both flags lowered.
    /// </summary>
    class TankDraining : TankState {
      bool terminated = false;
      public TankDraining( Tank tank ) : base( tank ) {
        tank.Ready.Set( false );
        tank.Draining.Set( true );
        Task.Factory.StartNew( Run );
      }

      public override void Drain() { }
      public override void Fill() { }
      public override void StartCirculation() { }
      public override void StopCirculation() { }
      public override void StopDrain() {
        terminated = true;
      }
      public override void StopFill() { }

      void Run() {
        TankState next=null;

        // The body runs once; each break leaves with the chosen next state.
        while ( true ) {
          Thread.Sleep( 5000 );
          if ( terminated ) {
            next = new TankReady( tank);
            break;
          }
          tank.TankH.Set( false );
          Thread.Sleep( 5000 );
          if ( terminated ) {
            next = new TankEmpty( tank );
            break;
          }
          tank.TankL.Set( false );
          Thread.Sleep( 1000 );
          next = new TankEmpty( tank );
          break;
        }
        // After ManualDrain is cleared here, a later poll reports it turning false, and StopDrain
        // does nothing in TankReady or TankEmpty.
        tank.Draining.Set( false );
        tank.ManualDrain.Set( false );
        tank.state = next;
      }
    }

    /// <summary>
    /// Entered from circulation. The tank refills by raising TankL after 5 s and TankH after
    /// another 5 s. After 1 s more it clears Stopping and ManualFill and returns to Ready. Every
    /// request method here is empty, so Run changes during these 11 s have no effect.
    /// </summary>
    class TankStopping : TankState {
      public TankStopping( Tank tank ) : base( tank ) {
        tank.Running.Set( false );
        tank.Stopping.Set( true );
        tank.Ready.Set( false );
        Task.Factory.StartNew( Run );
      }

      public override void Drain() { }
      public override void Fill() { }
      public override void StartCirculation() { }
      public override void StopCirculation() { }
      public override void StopDrain() { }
      public override void StopFill() { }

      void Run() {
        Thread.Sleep( 5000 );
        tank.TankL.Set( true );
        Thread.Sleep( 5000 );
        tank.TankH.Set( true );
        Thread.Sleep( 1000 );
        tank.Stopping.Set( false );
        tank.ManualFill.Set( false );
        tank.state = new TankReady( tank );
      }
    }

    /// <summary>
    /// Entered from TankEmpty on ManualFill, with Ready already false. The task raises TankL and
    /// then TankH at 5 s steps and ends in Ready after about 11 s. A StopFill seen at either
    /// checkpoint ends in Empty instead.
    /// </summary>
    class TankFilling : TankState {

      bool terminated = false;
      
      public TankFilling( Tank tank ) : base( tank ) {
        tank.Filling.Set( true );
        Task.Factory.StartNew( Run );
      }

      public override void Drain() { }
      public override void Fill() { }
      public override void StartCirculation() { }
      public override void StopCirculation() { }
      public override void StopDrain() { }
      public override void StopFill() {
        terminated = true;
      }

      void Run() {
        TankState next=null;

        while ( true ) {
          Thread.Sleep( 5000 );
          if ( terminated ) {
            next = new TankEmpty( tank );
            break;
          }
          tank.TankL.Set( true );
          Thread.Sleep( 5000 );
          if ( terminated ) {
            next = new TankEmpty( tank );
            break;
          }
          tank.TankH.Set( true );
          Thread.Sleep( 1000 );
          next = new TankReady( tank );
          break;
        }
        // Clearing ManualFill makes a later poll report it as false, which TankReady and TankEmpty
        // ignore.
        tank.Filling.Set( false );
        tank.ManualFill.Set( false );
        tank.state = next;
      }
    }

    /// <summary>
    /// Sets no flags, so Ready stays false from draining or an interrupted fill; only Fill leads
    /// out of this state.
    /// </summary>
    class TankEmpty : TankState {
      public TankEmpty( Tank tank )
        : base( tank ) {
      }

      public override void Drain() { }
      public override void Fill() {
        tank.state = new TankFilling( tank );
      }
      public override void StartCirculation() { }
      public override void StopCirculation() { }
      public override void StopDrain() { }
      public override void StopFill() { }
    }

    /// <summary>
    /// Binds one tank's variables by prefix; prefix F2 gives, for example, F2_H_Ready and
    /// E_F2_H_TankFill. GetVariable throws if any of them is missing from the config.
    /// </summary>
    class Tank {
      internal Prop<bool> Ready;
      internal Prop<bool> Running;
      internal Prop<bool> Stopping;
      internal Prop<bool> TankL;
      internal Prop<bool> TankH;
      internal Prop<bool> Filling;
      internal Prop<bool> ETankFill;
      internal Prop<bool> ETankEmpty;
      internal Prop<bool> Draining;
      internal Prop<bool> AutoFill;
      internal Prop<bool> ManualFill;
      internal Prop<bool> ManualDrain;
      internal Prop<short> Run;

      internal TankState state;

      public Tank( string prefix, FakeUK fake ) {
        Ready = fake.GetVariable<bool>(prefix + "_H_Ready");
        Running = fake.GetVariable<bool>(prefix+"_H_Running");
        Stopping = fake.GetVariable<bool>(prefix+"_H_Stopping");
        TankL = fake.GetVariable<bool>(prefix+"_H_Tank_L");
        TankH = fake.GetVariable<bool>(prefix+"_H_Tank_H");
        Filling = fake.GetVariable<bool>(prefix+"_H_Filling");
        ETankFill = fake.GetVariable<bool>("E_"+prefix+"_H_TankFill");
        ETankEmpty = fake.GetVariable<bool>("E_"+prefix+"_H_TankEmpty");
        Draining = fake.GetVariable<bool>(prefix + "_Draining");
        AutoFill = fake.GetVariable<bool>(prefix+"_H_AutoFill");
        ManualFill = fake.GetVariable<bool>(prefix+"_H_ManualFill");
        ManualDrain = fake.GetVariable<bool>(prefix+"_ManualDrain");
        Run = fake.GetVariable<short>( prefix + "_H_Run");

        Run.OnChange += Run_OnChange;
        ManualDrain.OnChange += ManualDrain_OnChange;
        ManualFill.OnChange += ManualFill_OnChange;

        // The tank always starts full and Ready, whatever level values were saved.
        TankL.Set( true );
        TankH.Set( true );
        state = new TankReady( this );
      }

      void ManualFill_OnChange( bool value ) {
        if ( value )
          state.Fill();
        else
          state.StopFill();
      }

      void ManualDrain_OnChange( bool value ) {
        if ( value )
          state.Drain();
        else 
          state.StopDrain();
      }

      void Run_OnChange( short value ) {
        if ( value != 0 ) state.StartCirculation();
        if ( value == 0 ) state.StopCirculation();
      }

      /// <summary>
      /// Read raises OnChange only when the value differs from the previous poll, so a held flag
      /// triggers its request once. The first poll compares against the type default, so a nonzero
      /// value restored from the saved state fires immediately.
      /// </summary>
      public void Simulate() {
        Run.Read();
        ManualFill.Read();
        ManualDrain.Read();
      }
    }


    Tank Tank1;
    Tank Tank2;
    Tank Tank3;

    ManualResetEvent terminated = new ManualResetEvent( false );

    public FakeUK( PlcConfig cfg ) : base( cfg ) {
      Tank1 = new Tank( "F1", this );
      Tank2 = new Tank( "F2", this );
      Tank3 = new Tank( "F3", this );
      Task.Factory.StartNew( Simulate, TaskCreationOptions.LongRunning );
  }

    /// <summary>
    /// base.Terminate stops the base loops and saves the variable state; terminated separately ends
    /// this class's polling loop.
    /// </summary>
    public override void Terminate() {
      base.Terminate();
      terminated.Set();
    }

    void Simulate() {
      while ( !terminated.WaitOne( 100 ) ) {
        Tank1.Simulate();
        Tank2.Simulate();
        Tank3.Simulate();
      }
    }
  }
}
