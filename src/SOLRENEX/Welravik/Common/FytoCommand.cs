/*
 * Defines two consecutive integer command codes, FytoStart and FytoStop.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class FytoCommand
    {
        public const int FytoStart = 200;
        public const int FytoStop = 201;
    }
}
