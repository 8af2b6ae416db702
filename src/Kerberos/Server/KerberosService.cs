/*
 * Server half of the user check. It keeps an in-memory list of users, each with a name, a password
 * hash and permissions, loaded from a SQL Server Compact database through UserDB. Execute routes
 * the CheckUser command to a lookup by name and hash and replies through KerberosAnswer; other
 * commands go to the base Service. The add, remove and update methods write to the database and
 * then reload the whole list. Permissions are stored as comma-separated enum names.
 */
using Kerberos.Client;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Linq;
using System.Data.SqlServerCe;


namespace Kerberos.Server
{
    public abstract class KerberosService<T> : Service
    {
        /// <summary>
        /// Each closed KerberosService&lt;T&gt; gets its own static field, but all of them ask for
        /// the logger of KerberosService&lt;object&gt;.
        /// </summary>
        private static readonly ILogger logger = Logger.GetLogger(typeof(KerberosService<object>));

        private string conection;

        /// <summary>
        /// LoadUsers replaces this list as a whole and never edits it in place. GetUsers returns a
        /// new array built from it.
        /// </summary>
        protected List<User> Users = new List<User>();

        public KerberosService(PoolService pool, string connection)
            : base(pool, "kerberos")
        {
            conection = connection;
            LoadUsers();
        }

        public override void Execute(Message message)
        {
            if (message.Command == KerberosCommand.CheckUser)
                CheckUser(message);
            else 
                base.Execute(message);
        }

        private void LoadUsers()
        {

            // On any database error the list stays empty and the fallback user below is not added.
            // Every check then fails until a later reload succeeds.
            Users = new List<User>();

            try
            {
                using (UserDB dataBase = new UserDB(new SqlCeConnection(conection)))
                {
                    foreach (var u in dataBase.Users)
                    {
                        Users.Add(new User(u.name, u.hash, u.permissions));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                Users = new List<User>();
                return;
            }

            // An empty table gets an in-memory sysroot user with an empty password and the
            // permission text "System". That user is never written to the database.
            if (Users.Count==0)
                Users.Add(new User("sysroot", "".GetUnstableHashCode(), "System"));
        }

        private void CheckUser(Message msg)
        {
            string name = msg.GetArgument<string>(0);
            // The arguments arrive as name, then hash, in the order the client's CreateQuery call
            // puts them.
            int hash = msg.GetArgument<int>(1);

            T[] permissons = null;


            bool exist = CheckUser(name, hash, out permissons);

            Message answer = KerberosAnswer.Create<T>(msg, exist, permissons);

            Send(answer);
        }

        protected bool CheckUser(string name, int hash, out T[] permissions)
        {
            permissions = null;

            User ret = null;
            try
            {
                // First throws when nothing matches, and the empty catch turns that into a null
                // result. So a wrong name and a wrong password look the same to the caller.
                ret = Users.First(user => user.Name == name && user.Hash == hash);
            }
            catch { }//do nothing

            if (ret != null)
            {
                permissions = ret.Permissions;
            }

            return ret != null;
        }

        public bool CheckUser(string user, string password, out T[] permissions)
        {
            return CheckUser(user, password.GetUnstableHashCode(), out permissions);
        }

        public User[] GetUsers()
        {
            return Users.ToArray();
        }
        public void RemoveUser(string name)
        {
            try
            {
                using (UserDB dataBase = new UserDB(new SqlCeConnection(conection)))
                {
                    // Deletes each row with this name. Since name is the primary key, that is at
                    // most one row.
                    var deleted = from o in dataBase.Users where o.name == name select o;
                    dataBase.Users.DeleteAllOnSubmit(deleted);
                    dataBase.SubmitChanges();

                    LoadUsers();
                }
            }
            catch (Exception ex)
            {
                
                // Failures are only logged and not rethrown, so the caller gets no signal that
                // removal failed.
                logger.Error(ex.ToString());
            }
        }

        public void AddUser(string name, string password,  T[] permissions)
        {
            // The row stores the password hash, never the plain password, and the permissions as
            // text from User.ToText.
            UserDB.User newUser = new UserDB.User(name, password.GetUnstableHashCode(), User.ToText(permissions));

            using (var dataBase = new UserDB(new SqlCeConnection(conection)))
            {
                try
                {
                    dataBase.Users.InsertOnSubmit(newUser);
                    dataBase.SubmitChanges();

                    LoadUsers();
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    // Rethrown so the caller sees failures such as a duplicate primary key.
                    // KerberosControl shows the message in a dialog.
                    throw;
                }
            }
        }

        public void UpdateUser(string name, string password, T[] permissions)
        {
            try
            {
                using (var dataBase = new UserDB(new SqlCeConnection(conection)))
                {
                    // Single throws if no row has this name. That error is logged, and nothing is
                    // changed.
                    var updated = dataBase.Users.Single(x => x.name == name);
                    updated.hash = password.GetUnstableHashCode();
                    updated.permissions = User.ToText(permissions);
                    dataBase.SubmitChanges();
                    LoadUsers();
                }


            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Changes only the permissions and keeps the stored hash. The grid's checkbox handler
        /// calls this overload.
        /// </summary>
        public void UpdateUser(string name, T[] permissions)
        {
            try
            {
                using (var dataBase = new UserDB(new SqlCeConnection(conection)))
                {
                    dataBase.Users.Single(x => x.name == name).permissions = User.ToText(permissions);
                    dataBase.SubmitChanges();
                    LoadUsers();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// In-memory user record. Permissions holds parsed enum values, while UserDB.User holds the
        /// same data as text.
        /// </summary>
        public class User
        {
            public User(string name, int hash, T[] permissions)
            {
                Name = name;
                Hash = hash;
                Permissions = permissions;
            }

            public User(string name, int hash, string permissions)
            {
                Name = name;
                Hash = hash;
                Permissions = From(permissions);
            }

            public string Name;
            public int Hash;
            public T[] Permissions;

            /// <summary>
            /// Joins the values' ToString results with commas; for example, {Read, Write} becomes
            /// "Read,Write". Null or empty input yields the empty string.
            /// </summary>
            public static string ToText(T[] permissions)
            {
                string ret = string.Empty;

                if (permissions != null)
                {
                    if (permissions.Length > 0)
                        ret = permissions[0].ToString();

                    for (int i = 1; i < permissions.Length; i++)
                    {
                        ret += ",";
                        ret += permissions[i].ToString();
                    }
                }

                return ret;
            }

            public static T[] From(string permissions)
            {
                // An empty string splits into one empty entry, which Enum.Parse rejects, so the
                // result is an empty array.
                string[] perms = permissions.Split(',');

                List<T> ret = new List<T>();

                foreach (var item in perms)
                {
                    try
                    {
                        var p = (T)Enum.Parse(typeof(T), item);
                        ret.Add(p);
                    }
                    catch 
                    {
                        // Entries that Enum.Parse rejects are dropped, so the rest of the list
                        // still loads.
                        continue;
                    }
                }

                return ret.ToArray();
            }
        }
    }
}
