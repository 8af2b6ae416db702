/*
 * Builds the reply to a user check: an OK message whose payload holds an int flag (1 if the user
 * matched, 0 if not), followed by each permission converted to int.
 */
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System.Collections.Generic;
using System.Linq;

namespace Kerberos.Server
{
    class KerberosAnswer
    {

        public static Message Create<T>(Message msg, bool exist, T[] permisions)
        {
            List<object> payload = new List<object>();
            payload.Add(exist ? 1 : 0);

            if (permisions != null)
            {
                foreach (var item in permisions)
                {
                    payload.Add((int)(object)item);
                }
            }

            return MessageBuilder.Create(msg, ErrorCode.OK, payload.ToArray());
        }
    }
}
