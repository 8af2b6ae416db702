/*
 * Registry of protocol variables keyed by name, shared by a program's sections and parts.
 */
using System;
using System.Collections.Generic;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Protocol
{
  public enum VarType { Undef, Int, String, Float, Vector, Process }
  public class PhaseVars : Dictionary<string, IPhaseVar>
  {
    public PhaseVars()
    { }
  }

}
