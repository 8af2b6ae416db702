/*
 * Wraps a Light so the service can expose it as a phase variable: construction passes straight to
 * the base, ToString renders the current value from Get(), and GetName returns Name.
 */
using SOLRENEX.Welravik.Protocol;


using SOLRENEX.Hardware.Byte7;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Welravik.Server.Services.Byte7
{
    class Byte7Light : Light, IPhaseVar
    {
        public const string TypeID = "light";

        public Byte7Light(IChannel<Command> channel, int address, int light, string name, string caption, int min, int max, double safeValue)
            : base(channel, address, light, name, caption, min, max, safeValue)
        {
        }

        public override string ToString()
        {
            return Get().ToString();
        }

        public string GetName()
        {
            return Name;
        }
    }
}
