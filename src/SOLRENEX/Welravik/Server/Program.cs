/*
 * Entry point of the server. It quits with a notice if another instance is running, then sets up
 * console and file logging and shows the splash. It runs the main form until that form closes,
 * then shuts down the logger and the app, in that order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      if (!App.IsSingle())
      {
        MessageBox.Show("The Welravik server is already running", "Welravik", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      Logger.Add(new ConsoleLogger());
      Logger.Add(new FileLogger(LogName.Create(Path.Combine(App.DataPath, "logs", "server.log"))));
      Logger.Init();

      Splash.Show();
      Application.Run(new FormMain());

      Logger.Done();
      App.Done();
    }
  }
}
