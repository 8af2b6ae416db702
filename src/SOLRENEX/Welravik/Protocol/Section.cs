/*
 * A group of Parts run in parallel, built from the "parts" JSON array, with each Part given this
 * Section's PhaseVars.
 */
using SOLRENEX.Welravik.Protocol.Phases;
using Newtonsoft.Json.Linq;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Protocol
{
  public class Section : ParalelGroupPhase, ITimeObject
  {
    private PhaseVars vars;
    public Section(PhaseVars vars) : base()
    {
      this.vars = vars;
    }
    public static Section GetEmpty() { return new Section(null); }
    public JObject ToJSON()
    {
      JObject[] js = GetJObjects();
      return new JObject(
        new JProperty("parts", new JArray(js))
        );
    }
    public void ReadFrom(JToken o)
    {
      // Parts are appended to any already present; nothing is cleared first.
      JArray parts = (JArray)o["parts"];
      int count = parts.Count;
      for (int i = 0; i < count; i++)
      {
        Part p = new Part(vars);
        p.ReadFrom(parts[i]);
        this.Add(p);
      }
    }
  }
}
