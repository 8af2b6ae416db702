/*
 * Contract for a named module that can be started and stopped, exposes its current ModuleState,
 * and reports each state change by raising OnState with the module and its new state.
 */
namespace SOLRENEX.ServiceModel
{
	public delegate void ModuleStatehandler(IModule module, ModuleState  state);

	public interface IModule
	{
		string Name { get; }
		ModuleState State { get; }
		event ModuleStatehandler OnState;
		void Start();
		void Stop();
	}

	// определяет состояние в котором может быть модуль	
    public enum ModuleState
    {
      UNKNOWN,

      CREATED,
      STARTED,
      READY,
      STOPPING,
      STOPPED,

      CONNECTING,
      DISCONNECTED,

      ERROR,

      // names of the newer library (device channels, detectors, services)
      Created = CREATED,
      Ready = READY,
      Stopping = STOPPING,
      Stopped = STOPPED,
      Error = ERROR,
      /// <summary>
      /// Implicit values continue after Error, which equals ERROR (8), so Starting is 9 and the
      /// members after it count up from there.
      /// </summary>
      Starting,
      Initialized,
      Running,
      Detecting,
      Connected,
      NotRegistered,
      Failing,
      Failed,
      CommunicationError,
      InitError,
      Disposed,
      DOWN,
      STOP,
      FAIL,
      FAULTED
    }
}
