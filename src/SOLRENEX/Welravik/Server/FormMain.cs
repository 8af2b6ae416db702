/*
 * Runs one or more server instances, each built from its own XML configuration file and shown on
 * its own tab, behind a login screen. The constructor reads the config list, creates a server and
 * a page at the same index for each file, binds each page's controls to its server, then builds
 * the login from the first server's kerberos or login service. When the form is shown, a
 * background task starts the servers in order and then signals StartEnded. The first close request
 * is always cancelled and handed to a background task that waits for startup, stops every server,
 * unhooks the closing handler and closes again. The permit and serverState fields carry what the
 * user may do and which phase the server is in between these steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOLRENEX.Welravik.Server;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Utils;
using SOLRENEX.Welravik.Server.Services;
using SOLRENEX.Smtp;
using SOLRENEX.Plant.Server.Controls;
using System.Reflection;
using System.Diagnostics;
using Kerberos.GUI;
using SOLRENEX.Welravik.Server.Services.Kerberos;
using SOLRENEX.Welravik.Server.Services.SmtpReport;
using SOLRENEX.Welravik.Server.Controls;
using SOLRENEX.ServiceModel.MsgBus.Server;

namespace SOLRENEX.Welravik.Server
{
  public partial class FormMain : Form
  {
    public static readonly ILogger logger = Logger.GetLogger(typeof(FormMain));

    /// <summary>
    /// Rights from the last successful login. Form_FormClosing does nothing unless shutdown is
    /// true, so the error paths set it too, to let a failed start close the form.
    /// </summary>
    struct Permit
    {
      public bool login;
      public bool shutdown;
    }

    /// <summary>
    /// Phase and message shared by the UI thread and the start task. Caption collects the error
    /// text that Form_FormClosing shows after a start error.
    /// </summary>
    struct ServerState
    {
      public State State;
      public string Caption;
    }

    /// <summary>
    /// Optional leading plus, then at least six digits, spaces, dots, slashes, hyphens or
    /// parentheses. For example "+12 345 678" has ten such characters and matches, while "12345"
    /// has five and does not.
    /// </summary>
    const string GSM_REGEX = @"^[+]?[()/0-9. -]{6,}$";

    /// <summary>
    /// Starting is the enum's zero value, so a new ServerState begins in Starting without any
    /// assignment.
    /// </summary>
    enum State { Starting, StartError, UserControl, Closing };

    /// <summary>
    /// servers and pages are parallel arrays: page i shows server i, and index 0 also drives the
    /// login and the window caption.
    /// </summary>
    WelravikServer[] servers = null;
    WelravikPage[] pages = null;
    /// <summary>
    /// Set on the first confirmed close, so later close requests while it runs do not start a
    /// second stop pass.
    /// </summary>
    Task CloseTask;
    /// <summary>
    /// Set by the start task on success and on failure. The close task waits on it so servers are
    /// not stopped halfway through starting, unless starting takes longer than 10 seconds.
    /// </summary>
    ManualResetEvent StartEnded = new ManualResetEvent(false);
    LoginControl login = null;
    Permit permit = new Permit();
    ServerState serverState = new ServerState();
    
    /// <summary>
    /// The order matters: ControlsAttach needs the arrays from InitializeFyto, and InitializeLogin
    /// reads servers[0]. Any exception is logged, recorded as a start error, and the form closes
    /// itself once shown.
    /// </summary>
    public FormMain()
    {
      try
      {
        logger.Info("Initialize...");
        InitializeComponent();

        logger.Info("Initialize Welraviks");
        InitializeFyto();

        logger.Info("Attach Controls");
        ControlsAttach();

        logger.Info("Initilaize Login");
        InitializeLogin();

        SwitchToLogin();
        UpdateCaption(string.Empty);
        // Undoes the minimize done by SwitchToLogin, so the form opens at normal size with the
        // login control showing.
        WindowState = FormWindowState.Normal;
      }
      catch (Exception e)
      {
        logger.Error(e.ToString());
        serverState.Caption = string.Format("Critical error - InitializeFyto\n{0}", e.Message);
        ServerStartError();
        this.Shown += (object sender, EventArgs arg) =>
        {
          Close();
        };
      }
    }

    /// <summary>
    /// For each configuration file, its "device" section gives the tab title and is passed to the
    /// server constructor. Each new page is added to the tab control as it is made.
    /// </summary>
    public void InitializeFyto()
    {
      string[] configFiles = null;
      string[] paths = null;
      ReadConfig(out configFiles, out paths);

      // Never zero here, because ReadConfig throws when it finds no files.
      int count = configFiles.Length;
      pages = new WelravikPage[count];
      servers = new WelravikServer[count];
      for (int i = 0; i < count; i++)
      {
        string configFile  = configFiles[i];
        string path = paths[i];
        var xconfig = XConfig.ParseFile(configFile);
        
        var device = xconfig.GetSection<DeviceConfig>("device");

        pages[i] = new WelravikPage();
        pages[i].Text = device.Name;
        this.tabControlProgram.TabPages.Add(pages[i]);

        servers[i] = new WelravikServer(path, configFile, device);
      }
    }

    /// <summary>
    /// Command-line arguments after the program name are taken as config paths. With none, every
    /// configure*.xml under the executable's folder and its subfolders is used. Data folders are
    /// created before the empty check, so with no files none are created before the exception.
    /// </summary>
    void ReadConfig(out string[] configFiles, out string[] paths)
    {
      configFiles = Environment.GetCommandLineArgs().Skip(1).ToArray();
      if (configFiles.Length == 0)
      {
        var current = Path.GetDirectoryName(Application.ExecutablePath);
        configFiles = Directory.EnumerateFiles(current, "configure*.xml", SearchOption.AllDirectories).ToArray();
      }

      var count = configFiles.Length;
      CreateServerFolders(out paths, count);

      if (configFiles.Length == 0)
        throw new Exception("Can not found any configure*.xml");
    }

    /// <summary>
    /// Folders are numbered from 1 in config order: three files give Server1, Server2 and Server3
    /// under App.DataPath. Reordering the configs changes which folder each server uses.
    /// </summary>
    private void CreateServerFolders(out string[] paths, int count)
    {
      paths = new string[count];
      string app_data = App.DataPath;
      for (int i = 0; i < count; i++)
      {
        paths[i] = Path.Combine(app_data, "Server" + (i + 1));
        if (!Directory.Exists(paths[i]))
          Directory.CreateDirectory(paths[i]);
      }
    }

    /// <summary>
    /// Optional services decide the layout: with no kerberos the user control is hidden, with no
    /// light calibration that tab is removed, and report or PLC tabs are added only when those
    /// services exist. A failure shows a message, allows shutdown, sets Closing and closes the form
    /// once it is shown.
    /// </summary>
    void ControlsAttach()
    {
      try
      {
        int count = pages.Length;
        for (int i=0; i<count; i++)
        { 
          if (servers[i].kerberos!=null)
            pages[i].KerberosControl.Attach(servers[i].kerberos);
          else
            pages[i].RemoveKerberosControl();

          if (servers[i].lightCalibration != null)
            pages[i].LightCalibrationControl.Attach(servers[i].lightCalibration);
          else
            pages[i].RemoveLightCalibrationControl();

          pages[i].SmptControl.Attach(servers[i].mail, servers[i].mail, servers[i].mail);
          pages[i].GsmControl.Attach(servers[i].gsm, servers[i].gsm, GSM_REGEX);
          // Only asks the form to close. Form_FormClosing decides from permit.shutdown and the
          // user's confirmation.
          pages[i].welravikControl.buttonShuttdown.Click += delegate(object sender, EventArgs args)
          {
            logger.Info("User click to shutdown button");
            this.Close();
          };
          // Hides the tabs and minimizes. permit keeps the values from the last login.
          pages[i].welravikControl.buttonHide.Click += delegate(object sender, EventArgs args)
          {
            SwitchToLogin();
          };
          pages[i].Monitor.Attach(servers[i].monitor);
          pages[i].BusControl.Attach(servers[i].server);

          var ReportService = servers[i].TryGetService<SmtpReportService>();
          if (ReportService != null)
          {
            var smtpReportControl = new SmtpReportControl();
            pages[i].Add("Report", smtpReportControl);
            smtpReportControl.Attach(ReportService); 
          }

          var plcService = servers[i].TryGetService<Services.PLC.PlcService>();
          // The PLC object is cast to FakeIO. Any other type throws here, and the handler below
          // then closes the application.
          if (plcService != null)
            pages[i].Add("Fake PLC", ((SOLRENEX.Hardware.PLC.Fake.FakeIO)plcService.plc).CreateControls());
        }
      }
      catch (Exception e)
      {
        logger.Error(e.ToString());
        MessageBox.Show(e.Message, "Critical error - ControlsAttach", MessageBoxButtons.OK, MessageBoxIcon.Error);
        permit.shutdown = true;
        // Closing skips both dialogs in Form_FormClosing and goes straight to stopping the
        // servers.
        serverState.State = State.Closing;
        this.Shown += (object sender, EventArgs arg) => Close();
      }
    }

    /// <summary>
    /// The login control and the tab control are never visible together.
    /// </summary>
    void SwitchToLogin()
    {
      this.tabControlProgram.Visible = false;
      this.login.Visible = true;
      WindowState = FormWindowState.Minimized;
    }

    void SwitchToProgram()
    {
      this.login.Visible = false;
      this.tabControlProgram.Visible = true;
    }

    /// <summary>
    /// Only the first server authenticates: its kerberos service if it has one, otherwise its login
    /// service. With neither, no login handler is attached, so the program view cannot be reached.
    /// </summary>
    void InitializeLogin()
    {

      login = new LoginControl();
      login.SetParent(this);

      if (servers[0].kerberos != null)
      {
        login.UserName = "welravik";
        login.OnLogin += (object sender, EventArgs arg) =>
        {
          var kerberosServer = servers[0].kerberos;
          var UserName = login.UserName;
          // The password field is cleared right after it is read, so the entered text does not
          // stay in the control.
          var Password = login.Password; login.Password = string.Empty;

          FytoPermision[] permisions;
          bool verified = kerberosServer.CheckUser(UserName, Password, out permisions);
          if (!verified)
          {
            MessageBox.Show("The user name or password is incorrect", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
          }

          // A kerberos user must hold Security or System. Passing that check grants both login and
          // shutdown.
          if (!CheckPermisions(permisions))
            return;

          permit.login = true;
          permit.shutdown = true;

          logger.Info("LOGIN User:{0}", UserName);
          UpdateCaption(UserName);
          SwitchToProgram();
        };
        login.OnHide += (object sender, EventArgs arg) =>
        {
          WindowState = FormWindowState.Minimized;
        };
      }

      else if (servers[0].login != null)
      {
        login.UserName = "admin";
        login.OnLogin += (object sender, EventArgs arg) =>
        {
          var loginServer = servers[0].login;
          var UserName = login.UserName;
          var Password = login.Password; login.Password = string.Empty;
          var result = loginServer.Login(UserName, Password);
          // A null result is treated as a failed database connection.
          if (result == null)
            MessageBox.Show("Connect to DB failed");
          else if (!result.Verified)
          {
            MessageBox.Show(string.Format("Login failed:{0}", result.VerifyMessage),
                            "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          else
          {
            permit.login = result.UserTicket.VerifyPermission("server", "login");
            // Shutdown is checked separately from login, so a user may open the program while the
            // close button does nothing for them.
            permit.shutdown = result.UserTicket.VerifyPermission("server", "shutdown");
            if (!permit.login)
            {
              MessageBox.Show("The user is not authorized to login on the server");
              return;
            }

            logger.Info("LOGIN User:{0}", UserName);
            UpdateCaption(UserName);
            SwitchToProgram();
          }
        };
        login.OnHide += (object sender, EventArgs arg) =>
        {
          WindowState = FormWindowState.Minimized;
        };
      }
    }

    /// <summary>
    /// For example, "Welravik: " plus the first server's name, " - server - " and the file version,
    /// followed by "(user: name)" when a user is given.
    /// </summary>
    void UpdateCaption(string user)
    {
      var assembly = Assembly.GetExecutingAssembly();
      var version = FileVersionInfo.GetVersionInfo(assembly.Location);
      var v = version.FileVersion;
      var caption = "Welravik: " + servers[0].Name;
      if (string.IsNullOrEmpty(user))
        this.Text = caption + string.Format(" - server - {0}", v);
      else
        this.Text = caption + string.Format(" - server - {0}  (user: {1})", v, user);
    }

    /// <summary>
    /// Servers start one after another on a worker thread, so the window stays responsive. The
    /// splash screen is closed only after all of them have started.
    /// </summary>
    void Form_Shown(object sender, EventArgs arg)
    {
      Task.Factory.StartNew(() =>
      {
        try
        {
          int count = servers.Length;
          for (int i = 0; i < count; i++)
          {
            var caption = string.Format("Starting {0}: ", servers[i].Name);
            // Written before each Start, so on failure the message below is appended to "Starting
            // <name>: " and names the server that failed.
            serverState.Caption = caption;
            logger.Info(caption);
            servers[i].Start();
          }

          serverState.State = State.UserControl;
          serverState.Caption = string.Empty;
          StartEnded.Set();
          Splash.Close();
        }
        catch (Exception e)
        {
          logger.Error(e.ToString());
          StartEnded.Set();
          serverState.Caption += e.Message;
          ServerStartError();
          // Close must run on the UI thread, so it goes through Invoke.
          Invoke((MethodInvoker)(() =>
            {
              Close();
            }));
        }
      });
    }

    /// <summary>
    /// Allows shutdown and marks StartError, so the closing handler shows serverState.Caption
    /// instead of asking for confirmation. The added Shown handler covers errors raised before the
    /// form first appears.
    /// </summary>
    private void ServerStartError()
    {
      this.permit.shutdown = true;
      this.serverState.State  = State.StartError;
      this.Shown += (object sender, EventArgs arg) =>
      {
        Close();
      };
    }

    /// <summary>
    /// Every close request is cancelled here. Without permit.shutdown nothing else happens. A
    /// running server asks for confirmation, and a start error shows its message. Stopping then
    /// runs once on CloseTask, which finally closes the form for real.
    /// </summary>
    void Form_FormClosing(object sender, FormClosingEventArgs e)
    {
      e.Cancel = true;
      if (!permit.shutdown) return;

      logger.Info("ShutDown...");

      if (serverState.State == State.Starting || serverState.State == State.UserControl)
      {
        var dlgResult = MessageBox.Show("Do you really turn off the server?", "Shutdown?",  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (dlgResult != DialogResult.Yes) return;
        serverState.State = State.Closing;
      }

      if (serverState.State == State.StartError)
      {
        MessageBox.Show(string.Format("{0}", serverState.Caption), "Server start error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        serverState.State = State.Closing;
      }

      if (CloseTask == null)
      {
        this.tabControlProgram.Enabled = false;
        CloseTask = Task.Factory.StartNew(() =>
        {
          // Waits at most 10 seconds. An exception from any Stop is logged and ends the loop, so
          // the servers after it are not stopped.
          StartEnded.WaitOne(10000);
          try
          {
            int count = servers.Length;
            for (int i = 0; i < count; i++)
            {
              servers[i].Stop();
            }
          }
          catch (Exception ee)
          {
            logger.Error(ee.ToString());
          }

          // Unhooking before the second Close lets it go through; otherwise this handler would
          // cancel it again.
          FormClosing -= Form_FormClosing;
          Invoke((MethodInvoker)(() =>
            {
              Close();
            }));
        });
      }
    }

    /// <summary>
    /// A null list is refused without a message. Otherwise Security or System is required, and the
    /// message appears only when both are missing.
    /// </summary>
    bool CheckPermisions(FytoPermision[] permisions)
    {
      if (permisions == null)
        return false;

      var isSecurity = permisions.Contains(FytoPermision.Security);
      var isSystem = permisions.Contains(FytoPermision.System);
      if (!isSecurity && !isSystem)
      {
        MessageBox.Show("Access Denied", 
                        "Permisions Information", MessageBoxButtons.OK, MessageBoxIcon.Information); 
        return false;
      }

      return true;
    }
  }
}
