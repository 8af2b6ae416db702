/*
 * A device channel for FMTP devices that identifies the device once it runs. When the state
 * handler sees Running, it sends Who, GetDeviceName, GetDeviceId, GetFwId and GetFwVersion through
 * Query. It stores the answers in Info and prefixes the channel name with type and ID. DefSet then
 * finds the command definitions by the reported type, and keep-alive pings use the Ping command.
 */
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.Common;
using System;

namespace SOLRENEX.Hardware.Fmtp
{
    public class FmtpChannel : DeviceChannel<Command>
    {
        public DeviceInfo Info { get; protected set; }

        /// <summary>
        /// Looked up on each access. Info.Type is null until the device has reached Running, and a
        /// null key makes the cache lookup throw.
        /// </summary>
        public CommandDefSet DefSet
        {
            get { return CommandDefSet.GetCommandDefSet(this.Info.Type); }
        }

        private static readonly ILogger logger = Logger.GetLogger<FmtpChannel>();

        public FmtpChannel(FmtpDetector detector) : base(detector)
        {
            Info = new DeviceInfo();
            this.OnMessage += FmtpChannel_OnMessage;
            
            this.OnState += FmtpChannel_OnState;
        }

        private void FmtpChannel_OnState(IModule module, ModuleState state)
        {
            if (state == ModuleState.Running)
            {
                // Example: type X with ID 3 turns channel name N into X-3-N.
                this.Info.Type = GetDeviceType();
                this.Info.Name = GetDeviceName();
                this.Info.ID = GetDeviceID();
                this.Info.FwID = GetFwID();
                this.Info.FwVersion = GetFwVersion();
                this.Name = Info.Type + "-" + Info.ID.ToString() + "-" + this.Name;
            }

            return;
        }

        private void FmtpChannel_OnMessage(Command message)
        {
            return;
        }

        #region FMTP Helpers

        private string GetDeviceType()
        {
            Command cmd = new Command(CommandID.Who);

            return (string)Query(cmd).Data[0];
        }

        private uint GetDeviceID()
        {
            Command cmd = new Command(CommandID.GetDeviceId);

            // The unboxing cast needs Data[0] to be a boxed uint exactly; any other numeric type
            // throws InvalidCastException.
            return (uint)Query(cmd).Data[0];
        }

        private string GetDeviceName()
        {
            Command cmd = new Command(CommandID.GetDeviceName);

            return (string)Query(cmd).Data[0];
        }

        private string GetFwID()
        {
            Command cmd = new Command(CommandID.GetFwId);

            return (string)Query(cmd).Data[0];
        }

        private string GetFwVersion()
        {
            Command cmd = new Command(CommandID.GetFwVersion);

            return (string)Query(cmd).Data[0];
        }

        private void Ping()
        {
            Command cmd = new Command(CommandID.Ping);

            Query(cmd);
        }

        private bool MasterPing(short value)
        {
            // Sends the short value as the only parameter and reads a bool from the first answer
            // value.
            Command cmd = new Command(CommandID.MasterPing, value);

            return (bool)Query(cmd).Data[0];
        }


        #endregion FMTP Helpers

        protected override void PingDevice()
        { 
            Ping();
        }
    }
}
