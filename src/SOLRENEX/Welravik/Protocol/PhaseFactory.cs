/*
 * Maps a phase "type" string to a new, empty phase by comparing it with each phase class's
 * PhaseID; an unknown id yields null.
 */
using SOLRENEX.Welravik.Protocol.Phases;

namespace SOLRENEX.Welravik.Protocol
{
  public static class PhaseFactory
  {
    public static ITimeObject Create(string id)
    {
      if (id == ConstPhase.PhaseID) return new ConstPhase();
      if (id == RampPhase.PhaseID) return new RampPhase();
      if (id == CloudPhase.PhaseID) return new CloudPhase();
      if (id == SinPhase.PhaseID) return new SinPhase();
      if (id == CSVPhase.PhaseID) return new CSVPhase();
      return null;
    }
  }
}
