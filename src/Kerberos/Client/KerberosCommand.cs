/*
 * Command code that the client sends and the server dispatches on for user checks.
 */
using SOLRENEX.ServiceModel.MsgBus;

namespace Kerberos.Client
{
    static class KerberosCommand
    { 
        public const int CheckUser = 300;
    }
}
