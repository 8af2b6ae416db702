using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Gsm
{
    /// <summary>
    /// What a GSM modem (local or remote) does for the server
    /// </summary>
    public interface IGsm : IModule
    {
        void SendSMS(string phone, string subject, string body);
        bool TestPresent();
    }
}
