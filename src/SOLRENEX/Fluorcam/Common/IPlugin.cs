/*
 * Plugin contract whose Start call PluginManager.Run makes.
 */
namespace SOLRENEX.Fluorcam.Common
{
    public interface IPlugin
    {
        string Name { get; }
        void Start();
        void Stop();
    }
}
