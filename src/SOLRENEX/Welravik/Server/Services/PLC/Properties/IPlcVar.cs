/*
 * Contract for a variable that fills itself from, and writes itself to, an IO object from the PLC
 * hardware namespace.
 */
using System;
using SOLRENEX.Hardware.PLC;
using SOLRENEX.ServiceModel.MsgBus.Server;
using DateTime = System.DateTime;

namespace SOLRENEX.Welravik.Server.Services.PLC.Properties
{
    public interface IPlcVar
    {
        void ReadFrom(IO io);
        void WriteTo(IO io);
    }
}
