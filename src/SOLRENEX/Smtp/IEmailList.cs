/*
 * Store of recipient addresses, read and edited by SmtpControl and read by Smtp, backed either by
 * an XML file or by a SQL CE database.
 */
using System.Xml.Serialization;
using System.Data.Linq.Mapping;
using System.Windows.Forms;
using System.Net.Mail;
using System.Linq.Expressions;
using System.Data.Linq;
using System.Xml.XPath;

namespace SOLRENEX.Smtp
{
    public interface IEmailList
    {
        string[] GetAddresses(); 

        void AddEmail(string addr);

        void RemoveEmail(string addr);
    }
   
}
