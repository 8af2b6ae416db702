/*
 * Declares two enums: RuleType with four kinds, and RulePriority with two levels, Warn and Error.
 */
namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public enum RuleType
    {
        Bool,
        State,
        BoolTime,
        Level
    }

    public enum RulePriority
    {
        Warn,
        Error
    }
}
