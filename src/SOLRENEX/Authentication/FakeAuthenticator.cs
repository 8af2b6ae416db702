/*
 * Stands in for a real authenticator with canned answers and no database. Availability depends
 * only on the server name given to the constructor, and sign-in succeeds only for one fixed login,
 * whatever the password. The ticket issued on success is kept in a field and handed back by
 * RefreshTicket, so a refresh returns the last successful login's ticket, or null before any.
 */
using System;
namespace SOLRENEX.Authentication
{
    class FakeAuthenticator : IAuthenticator
    {
        string Server;
        public FakeAuthenticator(string server)
        {
            this.Server = server;
        }

        public string ResultMessage { get; protected set; }

        public bool CheckAvailability()
        {
            // True only when the constructor received this exact server name; nothing is
            // contacted.
            return Server == "Korea";
        }
        UserTicket ticket;
        public AuthenticationResult GetAuthentization(string loginName, string password)
        {
            AuthenticationResult result = new AuthenticationResult();
            // The password argument is never checked; the login name alone selects the outcome.
            if (loginName == "tester")
            {
                User u = new User();
                u.FirstName = "Karel";
                u.LastName = "Testovic";
                u.UserLogin = loginName;
                u.UniqueId = 1;
                u.SmsPhoneNumber = "555010100";
                u.Email = "tester@mail.example";
                u.Disabled = false;
                u.CreateDate = new DateTime(2015, 5, 20, 12, 45, 0);
                u.LoginFailedAttempts = 0;
                u.LastLogin = new DateTime(2015, 5, 24, 9, 16, 0);
                u.PreLastLogin = new DateTime(2015, 5, 22, 18, 43, 0);
                u.LastFailedDate = DateTime.MaxValue;
                u.Gender = Gender.Male;
                u.Avatar = null;
                // Ticket validity ends at DateTime.MaxValue, so it never expires by time.
                ticket = new UserTicket(this)
                {
                    User = u,
                    ValidEndTime = DateTime.MaxValue
                };
                result.UserTicket = ticket;
                result.Verified = true;
                result.VerifyMessage = "Successfully authenticated";
                result.VerifyTag = "ok";
                result.FailedAttemps = 0;
                result.AccountExists = true;
            }
            else
            {
                // Every other login is reported as an existing account with one failed attempt,
                // which lets callers exercise the wrong-password path.
                result.Verified = false;
                result.VerifyMessage = "Wrong password";
                result.VerifyTag = "Failed";
                result.FailedAttemps = 1;
                result.AccountExists = true;
                result.UserTicket = null;
            }
            return result;
        }
        public void ChangePassword(User user, string oldPass, string newPass)
        {
        } 
        public ResourcePermissions LoadUserPermissions(User user)
        {
            return new ResourcePermissions();
        }
        public UserTicket RefreshTicket(UserTicket actualTicket)
        {
            return ticket;
        }
    }
}
