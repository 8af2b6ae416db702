/*
 * ITimeObject is a timed piece that expands into events and round-trips through JSON; IPhaseObject
 * adds its first and last values.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public interface IPhaseObject : ITimeObject
    {
        int GetFirst();
        int GetLast();        
    }

    public interface ITimeObject
    {        
        TimeSpan GetDuration();
        TimeEvent[] GetStepList(DateTime start, IPhaseVar var);
        JObject ToJSON();
        void ReadFrom(JToken o);
    }
}
