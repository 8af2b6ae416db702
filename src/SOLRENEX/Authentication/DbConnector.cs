/*
 * Base for database-backed components that test whether the server can be reached. A subclass
 * supplies a connection through BuildConnection, and CheckAvailability opens and closes it,
 * reporting the outcome as a boolean plus text left in ResultMessage.
 */
using System.Data.Common;
using System;

namespace SOLRENEX.Authentication
{
    public abstract class DbConnector
    {
        public DbConnector() { }

        public DbConnector(string connectionString)
        {
            ConnectionString = connectionString;
        }

        // Members ------------------------------------------

        public string ConnectionString { get; set; }

        /// <summary>
        /// Each CheckAvailability call overwrites this, so it only describes the latest check.
        /// </summary>
        public string ResultMessage { get; protected set; }

        protected abstract DbConnection BuildConnection();


        // functions -------------------------------------

        public bool CheckAvailability()
        {
            // Any exception, whether from building or from opening the connection, is caught and
            // turned into false.
            try
            {
                using (DbConnection conn = BuildConnection())
                {
                    conn.Open();
                    conn.Close();
                    ResultMessage = "Server.IsAvailable -> OK";
                    return true;
                }
            }
            catch (Exception ex)
            {
                ResultMessage = "Server.CheckConnection -> Excp: " + ex.Message;
                return false;
            }
        }
    }
}
