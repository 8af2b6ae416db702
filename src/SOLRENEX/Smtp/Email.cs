using System.Xml.Serialization;
using SOLRENEX.Utils.Loggers;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Xml.XPath;
using System.Xml;

namespace SOLRENEX.Smtp
{
    /// <summary>
    /// This class is a structure of database table which contains a list of emails.
    /// </summary>
    [XmlType(TypeName="item"), Table(Name = "emails")]
    public class Email
    {

        /// <summary>
        /// Written as the "email" XML attribute and used as the table's primary key, so each
        /// address can be stored only once.
        /// </summary>
        [XmlAttribute("email"), Column(IsPrimaryKey = true)]
        public string Address { get; set; }

        /// <summary>
        /// XmlSerializer and LINQ to SQL both need a parameterless constructor.
        /// </summary>
        public Email()
        {
        }

        public Email(string address)
        {
            Address = address;
        }
    }
}
