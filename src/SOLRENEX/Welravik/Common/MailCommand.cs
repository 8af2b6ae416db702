/*
 * Defines command codes SendEmail (400) and AddEmail (401) as integers.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class MailCommand
    {
        public const int SendEmail = 400;
        public const int AddEmail = 401;
    }
}
