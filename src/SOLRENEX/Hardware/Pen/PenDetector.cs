/*
 * Base for detectors that locate a pen and return a command channel to it.
 */
using System;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Pen
{
    public abstract class PenDetector : IDetector<Command>
    {
        /// <summary>
        /// Empty string for the "ANY" value.
        /// </summary>
        public static readonly String ANY = String.Empty;
        public abstract IChannel<Command> Find();
    }
}
