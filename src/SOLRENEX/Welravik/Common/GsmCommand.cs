/*
 * Defines integer command codes 402 to 407 for SMS sending, phone list management and a presence
 * test.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class GsmCommand
    {
        public const int SendSMS = 402;
        public const int AddPhone = 403;
        public const int RemovePhone = 404;
        public const int GetNumbers = 405;
        public const int SendMultiSMS = 406;
        public const int TestPresent = 407;
    }
}
