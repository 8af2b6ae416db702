/*
 * Holds the command code GET_VALUE, 700, as a constant.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class SpectrumCommands
    {
        public const int GET_VALUE = 700;
    }
}
