/*
 * Forwards log messages at or above the configured level to the provider's WriteLog for the given
 * table. Lower-level messages are dropped, and any exception from the provider is swallowed, so a
 * failure to log never reaches the caller.
 */
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
    public class DbLogger : ILogger
    {
        public string Name { get; private set; }
        public DbLogger(IDbProvider provider, string table, LogLevel level)
        {
            Name = "DbLogger";
            this.provider = provider;
            this.table = table;
            this.level = level;
        }

        public void WriteLine(LogMessage msg)
        {
            try
            {
                if (msg.Level < level)
                {
                    return;
                }
                provider.WriteLog(this.table, msg);
            }
            catch { }
        }

        private string table;
        private IDbProvider provider;
        private LogLevel level;
    }
}
