/*
 * Represents one sequence of phases run one after another against a single group variable.
 * Section.ReadFrom creates each Part with the shared PhaseVars. Part.ReadFrom then builds the
 * GroupVariable from the JSON header keys and turns every entry of "phases" into a phase through
 * PhaseFactory. ToJSON writes back the same keys that ReadFrom reads.
 */
using SOLRENEX.Welravik.Protocol.Phases;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Protocol
{
  public class Part : SerialGroupPhase, ITimeObject
  {
    protected PhaseVars vars;
    public GroupVariable variable { get; private set; }
    public Part(PhaseVars vars)
      : base()
    {
      variable = null;
      this.vars = vars;
    }
    public static Part GetEmpty() { return new Part(null); }
    public static Part GetEmptyOfGroup(GroupVariable gVar)
    {
      var P = Part.GetEmpty();
      P.SetGroup(gVar);
      return P;
    }

    public void SetGroup(GroupVariable gvar)
    {
      this.variable = gvar;
    }
    /// <summary>
    /// The var argument is ignored: steps are always generated for this Part's own group variable,
    /// which stays null until SetGroup or ReadFrom runs.
    /// </summary>
    public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
    {
      return base.GetStepList(start, variable);
    }
    public JObject ToJSON()
    {
      string[] gnames = variable != null ? variable.GetNames() : null;
      JObject[] js = GetJObjects();
      return new JObject(
        new JProperty("group-name", variable?.GroupName),
        new JProperty("type", variable?.GroupType),
        new JProperty("union-tag", variable?.UnionTag),
        new JProperty("unit", variable?.Unit),
        new JProperty("vars", new JArray(gnames)),
        new JProperty("phases", new JArray(js))
        );
    }
    private string[] GetNames(JArray ar)
    {
      List<string> lst = new List<string>();
      foreach (var j in ar)
      {
        lst.Add((string)j);
      }
      return lst.ToArray();
    }
    public void ReadFrom(JToken o)
    {
      string gName = (string)o["group-name"];
      string gType = (string)o["type"];
      string tag = (string)o["union-tag"];
      string unit = (string)o["unit"];
      string[] names = GetNames((JArray)o["vars"]);
      variable = new GroupVariable(gName, gType, unit, tag, names, vars);

      JArray phases = (JArray)o["phases"];
      int count = phases.Count;
      for (int i = 0; i < count; i++)
      {
        // PhaseFactory returns null for an unrecognised "type", so such phases are dropped without
        // error and the remaining ones still load.
        ITimeObject phase = PhaseFactory.Create((string)phases[i]["type"]);
        if (phase != null)
        {
          phase.ReadFrom(phases[i]);
          Add(phase);
        }
      }

    }
  }
}
