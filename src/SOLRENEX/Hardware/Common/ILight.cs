using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Common
{
    /// <summary>
    /// Light that Fyto control switches off (stand-by) and limits (safe mode)
    /// </summary>
    public interface ILight
    {
        string Name { get; }
        Prop<bool> State { get; }
        void StartSafeMode();
        void StopSafeMode();
    }
}
