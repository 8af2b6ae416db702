/*
 * Message-bus service registered under the key "RuleList" that returns a Rule looked up by name
 * and accepts a Rule to store.
 */
using SOLRENEX.ServiceModel.MsgBus;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    [ServiceKey("RuleList")]
    public interface IRuleList
    {
        Rule GetSettings(string name);

        void SetSettings(Rule rule);
    }
}
