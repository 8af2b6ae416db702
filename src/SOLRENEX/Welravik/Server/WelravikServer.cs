/*
 * For one device, builds a TCP message server on the device's port and a pool. It then reads the
 * configuration file again to find the device element with that port and creates each of its
 * service elements by reflection, in the order of the document. Known service types are then
 * fetched from the pool into public fields. Start attaches an Influx logger when an Influx service
 * is configured, then starts the pool before the server; Stop stops them in the reverse order and
 * detaches the logger.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using PlantScreen.Services.Influx;
using SOLRENEX.ServiceModel.IO.Tcp;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Server.Services;
using SOLRENEX.Welravik.Server.Services.Gsm;
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.Welravik.Server.Services.Kerberos;
using SOLRENEX.Welravik.Server.Services.LightCalibration;
using SOLRENEX.Welravik.Server.Services.Monitor;
using SOLRENEX.Welravik.Server.Services.Smtp;

namespace SOLRENEX.Welravik.Server
{
  /// <summary>
  /// One device of a configure*.xml: the MsgBus server on device@port and a pool with every
  /// &lt;service&gt; of the device, created in the order of the file
  /// </summary>
  public class WelravikServer
  {
    static readonly ILogger logger = Logger.GetLogger(typeof(WelravikServer));

    public MessageServer server;
    public PoolService pool;
    public WelravikKerberos kerberos;
    public LoginService login;
    public LightCalibrationService lightCalibration;
    public SmtpService mail;
    public GsmService gsm;
    public MonitorService monitor;

    InfluxConfig influxConfig;
    InfluxLogger influxLogger;

    public string Name { get; private set; }
    int port;

    public WelravikServer(string path, string configFile, DeviceConfig device)
    {
      Name = device.Name;
      port = device.Port;
      server = new MessageServer(new TcpServer(port));
      pool = new PoolService(server);

      // The device is matched by port, so the first device with the same port wins. First throws
      // InvalidOperationException when none matches, and every device element checked before the
      // match needs a port attribute for the int cast.
      var xdevice = XDocument.Parse(File.ReadAllText(configFile)).Root.Elements("device").First(x => (int)x.Attribute("port") == port);
      foreach (var xservice in xdevice.Elements("service"))
      {
        // Only the config is kept here; the logger itself is created in Start.
        if (CreateService(pool, xservice, path) is InfluxService)
          influxConfig = new InfluxConfig(xservice);
      }

      kerberos = pool.TryGetService<WelravikKerberos>();
      login = pool.TryGetService<LoginService>();
      lightCalibration = pool.TryGetService<LightCalibrationService>();
      mail = pool.TryGetService<SmtpService>();
      gsm = pool.TryGetService<GsmService>();
      monitor = pool.TryGetService<MonitorService>();
    }

    public T TryGetService<T>()
    {
      return pool.TryGetService<T>();
    }

    public void Start()
    {
      if (influxConfig != null)
      {
        influxLogger = new InfluxLogger(influxConfig.Url, influxConfig.User, influxConfig.Pswd);
        Logger.Add(influxLogger);
      }
      // The pool is started before the server and stopped after it.
      pool.Start();
      server.Start();
      logger.Info("{0}: MsgBus on port {1}", Name, port);
    }

    public void Stop()
    {
      server.Stop();
      pool.Stop();
      if (influxLogger != null)
        Logger.Remove(influxLogger);
    }

    /// <summary>The service of a &lt;service&gt; element, made with its (pool, config, path) constructor</summary>
    public static object CreateService(PoolService pool, XElement xservice, string path)
    {
      var id = new ServiceConfig(xservice).TypeName;
      var type = FindType(id);
      // The first public constructor shaped as (pool, config, path) is the one used.
      var ctor = type.GetConstructors().FirstOrDefault(IsServiceConstructor);
      if (ctor == null)
        throw new Exception(string.Format("{0} has no (pool, config, path) constructor", type.FullName));

      var attr = type.GetCustomAttribute<XConfigAttribute>();
      // The config type comes from XConfigAttribute when the class declares one, and otherwise
      // from the constructor's second parameter; that type needs a public constructor that takes
      // the XElement.
      var cfgType = attr != null ? attr.ConfigType : ctor.GetParameters()[1].ParameterType;
      var cfg = Activator.CreateInstance(cfgType, xservice);

      logger.Info("Create service {0}: {1}", (string)xservice.Attribute("name"), type.FullName);
      try
      {
        return ctor.Invoke(new object[] { pool, cfg, path });
      }
      catch (TargetInvocationException e)
      {
        // Rethrows the service's own exception with its original stack in place of the reflection
        // wrapper; the throw after it is never reached.
        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        throw;
      }
    }

    static bool IsServiceConstructor(ConstructorInfo ctor)
    {
      var p = ctor.GetParameters();
      // The first parameter may also be a base type of PoolService, and the second any
      // ServiceConfig type.
      return p.Length == 3
        && p[0].ParameterType.IsAssignableFrom(typeof(PoolService))
        && typeof(ServiceConfig).IsAssignableFrom(p[1].ParameterType)
        && p[2].ParameterType == typeof(string);
    }

    /// <summary>classid is a full class name, type a TypeID that a service class declares</summary>
    static Type FindType(string id)
    {
      var assembly = typeof(WelravikServer).Assembly;
      // The id is tried first as a full name in this assembly, then through Type.GetType, and only
      // then as a TypeID.
      var type = assembly.GetType(id) ?? Type.GetType(id);
      if (type != null)
        return type;

      type = assembly.GetTypes().FirstOrDefault(t => t.GetConstructors().Any(IsServiceConstructor) && id == TypeIDOf(t));
      if (type == null)
        throw new Exception(string.Format("Unknown service type: {0}", id));
      return type;
    }

    static string TypeIDOf(Type type)
    {
      // Only a public static field declared on the class itself counts, not an inherited one; a
      // value that is not a string gives null.
      var field = type.GetField("TypeID", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
      return field != null ? field.GetValue(null) as string : null;
    }
  }
}
