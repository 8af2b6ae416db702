/*
 * Target variable that accepts a value from a phase and reports its name.
 */
namespace SOLRENEX.Welravik.Protocol
{
    public interface IPhaseVar
    {
        void Set(object value);
        string GetName();
    }
}
