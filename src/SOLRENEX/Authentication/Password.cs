/*
 * Salts and hashes passwords for login checks, and carries the status returned by the
 * password-change procedures.
 */
using System.Security.Cryptography;

namespace SOLRENEX.Authentication
{
    internal static class Password
    {
        public static string GetSaltedPasswordHash(string password, string salt)
        {
            string hashString = string.Empty;
            // Calculation hast string
            using (var sha256 = new SHA256Managed())
            {
                // The salt goes after the password; for example, "pw" with salt "user1" hashes
                // "pwuser1", returned as lowercase hex.
                string passString = password + salt;
                hashString = sha256.GetHashSHA256(passString);
            }
            return hashString;
        }
    }

    public class ChangePassResult
    {
        public bool ChangeFlag { get; set; }

        public string ChangeTag { get; set; }

        public string ResultMessage { get; set; }
    }
}
