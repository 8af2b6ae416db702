/*
 * Status values for a program: ok, stopped or error.
 */
namespace SOLRENEX.Welravik.Protocol
{
    public enum ProgramStatus
    {
        Ok,
        Stoped,
        Error,
    }
}
