/*
 * Per-detector notification flags, mapped as a LINQ to SQL row in table rules keyed by Name and as
 * an XML item element.
 */
using System.Data.Linq.Mapping;
using System.Xml.Serialization;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    [Table(Name="rules")]
    [XmlType(TypeName="item")]
    public class Rule
    {
        [XmlAttribute("name")]
        [Column(IsPrimaryKey= true)]
        public string Name;

        [XmlAttribute("email")]
        [Column]
        public bool Email;

        [XmlAttribute("sms")]
        [Column]
        public bool Sms;

    }
}
