/*
 * Client half of the user check. CheckUser sends the user name and a hash of the password as a
 * query over the channel and blocks until the reply arrives. The reply payload is an object array:
 * element 0 is an int flag, and each later element is one permission cast to T. A null reply or a
 * zero flag yields null, not an empty array. CheckUserAsync runs the same call on a task.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kerberos.Client
{
    public abstract class KerberosService<T> : SOLRENEX.ServiceModel.MsgBus.Client.Service
    {
        public KerberosService(IChannel<Message> channel)
            : base(channel, "kerberos", "kerberos")
        { }

        public T[] CheckUser(string user, string password)
        {
            T[] ret=null;

            // Only the hash is sent. The server's AddUser stores hashes made by the same
            // GetUnstableHashCode extension, so the two can be compared.
            int hash = password.GetUnstableHashCode();

            Message msg = MessageBuilder.CreateQuery(ServiceID, ChannelID, KerberosCommand.CheckUser, user, hash);

            Message answer = channel.Query(msg);

            if (answer != null)
                if (UserExists(answer))
                    ret = ReadPermision(answer);


            return ret; 
        }

        private bool UserExists(Message message)
        {
            return ((int)((object[])message.Payload)[0]) != 0;
        }

        private T[] ReadPermision(Message answer)
        {
           List<T> ret = new List<T>();
           // The loop starts at 1 to skip the flag at index 0. For example, a payload {1, 2, 5}
           // yields the two permissions 2 and 5.
           for (int i = 1; i < ((object[])answer.Payload).Length; i++)
            {
                ret.Add((T)((object[])answer.Payload)[i]);
            }
            return ret.ToArray();
        }

        public Task<T[]> CheckUserAsync(string user, string password)
        {
            return Task<T[]>.Factory.StartNew(() => { return CheckUser(user, password); });
        }

    }
}
