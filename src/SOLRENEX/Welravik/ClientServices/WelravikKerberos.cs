/*
 * Kerberos client typed with FytoPermision that adds only a "configure" text property. Everything
 * else, including CheckUserAsync, comes from the KerberosService base.
 */
using Kerberos.Client;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Welravik.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLRENEX.Welravik.ClientServices
{
	public class WelravikKerberos : KerberosService<FytoPermision>
	{
        public TextProp Configure { get; private set; }
        public WelravikKerberos(IChannel<Message> channel) : base(channel) 
		{
            Configure = new TextProp(this, "configure");
		}

        private void Test()
        {
            var t1 = CheckUserAsync("name", "password").ContinueWith((tp) =>
                {
                });
        }
	}
}
