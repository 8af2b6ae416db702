/*
 * Shared constants: the fallback support address, registry key paths for the settings, and the
 * address pattern. EMAIL_REGEX is matched case-insensitively by EmailAddress.Verify and is also
 * given to the control's address validator.
 */
using Microsoft.Win32;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Net.Mail;

namespace SOLRENEX.Smtp
{
    public class SmtpConst
    {
        public const string SUPPORT_MAIL = "support@vendor.example";
        public const string REGISTRY_KEY = @"HKEY_CURRENT_USER\Software\SOLRENEX\Smtp";
        public const string REGISTRY_KEY2 = @"HKEY_CURRENT_USER\Software\SOLRENEX\Smtp2\";

        public const string EMAIL_REGEX = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,24}))$";
    }
}
