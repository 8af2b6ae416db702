/*
 * Defines command codes ReadMotoHours (600) and SetMotoHour (601) as integers.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class LightsMonitorCommand
    {
        public const int ReadMotoHours = 600;
        public const int SetMotoHour = 601;
    }
}
