using SOLRENEX.Welravik.Protocol.Phases;

namespace SOLRENEX.Welravik.Protocol
{
  public static class PhaseFactory
  {
    public static ITimeObject Create(string id)
    {
      if (id == "const") return new ConstPhase();
      if (id == "ramp") return new RampPhase();
      if (id == "clouds") return new CloudPhase();
      if (id == "sin") return new SinPhase();
      if (id == "csv-import") return new CSVPhase();
      return null;
    }
  }
}
