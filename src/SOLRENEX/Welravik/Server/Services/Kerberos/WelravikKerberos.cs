/*
 * WelravikKerberos runs the Kerberos service over a passwords.sdf database in the given path. It
 * publishes the configured text as a "configure" property inserted into the service.
 */
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Protocol;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Welravik.Common;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Welravik.Server.Services.Kerberos
{
     public class WelravikKerberos : global::Kerberos.Server.KerberosService<FytoPermision>
     {
         TextProp Configure;
         
         public WelravikKerberos(PoolService pool, KerberosConfig cfg, string path) : base(pool, "Data Source=" + System.IO.Path.Combine(path, "passwords.sdf"))
         {
             this.Configure = new TextProp("configure", cfg.ConfigText);
             base.Insert(this.Configure,true);
         }
    }
}
