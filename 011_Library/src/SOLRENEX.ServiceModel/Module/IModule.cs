namespace SOLRENEX.ServiceModel
{
	public delegate void ModuleStatehandler(IModule module, ModuleState  state);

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

      ERROR
    }
}
