/*
 * Holds one sign-in outcome for the authenticators: whether the account exists and was verified, a
 * tag and message, the failed-attempt count and, only when verified, a user ticket.
 */
namespace SOLRENEX.Authentication
{
    public class AuthenticationResult
    {
        public AuthenticationResult()
        {
            AccountExists = false;
            Verified = false;
            VerifyTag = string.Empty;
            VerifyMessage = string.Empty;
            FailedAttemps = -1;
            UserTicket = null;
        }

        public bool AccountExists { get; set; }

        public bool Verified { get; set; }

        public string VerifyTag { get; set; }

        public string VerifyMessage { get; set; }

        public int? FailedAttemps { get; set; }

        public UserTicket UserTicket { get; set; }
    }
}
