/*
 * Sends mail either to one given address or, through the two-argument overload, to every address
 * the implementation holds.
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
    public interface ISmtp
    {
        void SendEmail(string addr, string subject, string body);

        void SendEmail(string subject, string body);
    }
}
