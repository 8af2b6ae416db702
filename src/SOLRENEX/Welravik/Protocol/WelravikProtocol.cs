/*
 * Holds a protocol as text plus a description; the parameterless constructor sets both to empty
 * strings.
 */
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Protocol
{
  public class WelravikProtocol
  {
    /// <summary>
    /// Returns a new instance on each access, so callers never share one empty protocol.
    /// </summary>
    public static WelravikProtocol EmptyProtocol { get { return new WelravikProtocol(); } }
    public WelravikProtocol()
    {
      Protocol = string.Empty;
      Description = string.Empty;
    }
    public WelravikProtocol(string protocol)
    {
      Protocol = protocol;
      Description = string.Empty;
    }
    /// <summary>
    /// This constructor stores description as given, so it is the one way to get a null Description
    /// at construction.
    /// </summary>
    public WelravikProtocol(string protocol, string description)
    {
      Protocol = protocol;
      Description = description;
    }
    public string Protocol { get; set; }
    public string Description { get; set; }
    public bool IsProtocolEmtpy { get { return string.IsNullOrEmpty(Protocol); } }
  }
}
