/*
 * Checks an address against SmtpConst.EMAIL_REGEX, ignoring case. Both email lists call it before
 * adding an address.
 */
using System.Text.RegularExpressions;

namespace SOLRENEX.Smtp
{
    public class EmailAddress
    {
        public static bool Verify(string email)
        {
            var regex = new Regex(SmtpConst.EMAIL_REGEX, RegexOptions.IgnoreCase);
            return regex.Match(email).Success;
        }
    }
}
