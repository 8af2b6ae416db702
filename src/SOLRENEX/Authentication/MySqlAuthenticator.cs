/*
 * Authenticates users against a MySQL database through stored procedures and maps the returned
 * rows into results, users and tickets. GetAuthentization hashes the password salted with the
 * login and calls the verify procedure. On success it reads four more result sets in a fixed order
 * (user, permissions, groups, roles) into a ticket valid for 300 seconds. RefreshTicket issues a
 * fresh ticket by reloading only the permissions. The static Parse methods are internal and shared
 * with the user classes, which read users through ParseUser.
 */
using System.Collections.Generic;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System;
using MySql.Data.JP;

namespace SOLRENEX.Authentication
{
    public class MySqlAuthenticator : SqlAuthenticator
    {
        /// <summary>
        /// Assembles a connection string from its parts, always choosing TCP as the protocol.
        /// </summary>
        public static string GetMySqlConnectionString(string address,
                                                      uint port,
                                                      string dbName,
                                                      string user,
                                                      string password)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = address;
            builder.Port = port;
            builder.Database = dbName;
            builder.UserID = user;
            builder.Password = password;
            builder.ConnectionProtocol = MySqlConnectionProtocol.Tcp;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Reads only the current row, so the caller must call Read first; the ticket is attached
        /// later, and only for verified logins.
        /// </summary>
        internal static AuthenticationResult ParseAuthenticationResult(MySqlDataReader reader)
        {
            // The failed-attempt value is unboxed to byte?, so the column must arrive as a byte; a
            // database NULL becomes a null count.
            AuthenticationResult result = new AuthenticationResult()
            {
                AccountExists = reader.GetBoolean("accountExists"),
                Verified = reader.GetBoolean("verified"),
                VerifyTag = reader.GetString("verified_tag"),
                VerifyMessage = reader.GetString("varified_message"),
                FailedAttemps = reader.IsDBNull("uFailedAttempts") ? null : (byte?)reader["uFailedAttempts"],
                UserTicket = null
            };
            return result;
        }

        /// <summary>
        /// Maps the current row by the aliased column names of the user select query. The direct
        /// casts require exact CLR types (an int id, a byte gender, DateTime dates), and only the
        /// three date columns tolerate NULL.
        /// </summary>
        internal static User ParseUser(DbDataReader reader)
        {
            User user = new User();
            user.UserLogin = (string)reader["userlogin"];
            user.UniqueId = (int)reader["user_id"];
            user.FirstName = (string)reader["fname"];
            user.LastName = (string)reader["lname"];
            user.Gender = (Gender)((byte)reader["gender"]);
            user.SmsPhoneNumber = (string)reader["phone"];
            user.Email = (string)reader["email"];
            user.CreateDate = (DateTime)reader["creationdate"];
            user.LastLogin = reader.IsDBNull("lsldate") ? (DateTime?)null : (DateTime)reader["lsldate"];
            user.PreLastLogin = reader.IsDBNull("plsldate") ? (DateTime?)null : (DateTime)reader["plsldate"];
            user.LastFailedDate = reader.IsDBNull("lfdate") ? (DateTime?)null : (DateTime)reader["lfdate"];
            user.LoginFailedAttempts = reader.GetByte("lfattempts");
            user.Disabled = reader.GetBoolean("disabled");
            user.Visible = reader.GetBoolean("visible");
            // The avatar is derived from the row and the gender; the gender picture comes from the
            // gender alone.
            user.Avatar = GetAvatar(reader, user.Gender);
            user.GenderPicture = GetAvatarByGender(user.Gender);
            return user;
        }

        /// <summary>
        /// Consumes the reader to the end of the current result set; a repeated group id makes
        /// Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<int, string> ParseGroups(MySqlDataReader reader)
        {
            var result = new Dictionary<int, string>();
            while (reader.Read())
            {
                int groupId = reader.GetInt32("groupid");
                string groupName = reader.GetString("name");
                result.Add(groupId, groupName);
            }
            return result;
        }

        /// <summary>
        /// Uses the same pattern as ParseGroups, but for roles: it reads to the end of the set, and
        /// a duplicate role id throws.
        /// </summary>
        internal static Dictionary<int, string> ParseRoles(MySqlDataReader reader)
        {
            var result = new Dictionary<int, string>();
            while (reader.Read())
            {
                int roleId = reader.GetInt32("roleid");
                string roleName = reader.GetString("name");
                result.Add(roleId, roleName);
            }
            return result;
        }

        /// <summary>
        /// Groups rows into a map from each resource to its distinct permissions; for example, rows
        /// (doc, read), (doc, read), (doc, write) give doc → [read, write], in order of first
        /// appearance.
        /// </summary>
        internal static ResourcePermissions ParsePermissions(MySqlDataReader reader)
        {
            ResourcePermissions result = new ResourcePermissions();
            while (reader.Read())
            {
                string resource = (string)reader["resource"];
                string permission = (string)reader["permission"];
                if (!result.ContainsKey(resource))
                {
                    result.Add(resource, new List<string>());
                }
                if (!result[resource].Contains(permission))
                {
                    result[resource].Add(permission);
                }
            }
            return result;
        }

        public MySqlAuthenticator() { }

        public MySqlAuthenticator(string connectionString) : base(connectionString) { }

        public override AuthenticationResult GetAuthentization(string loginName, string password)
        {
            AuthenticationResult result = null;

            string sql = "Call Auth_User_Verify(@userName, @passHash)";
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                using (MySqlCommand comm = new MySqlCommand(sql, conn))
                {
                    // The login doubles as salt, matching the hashing in MySqlUserManagement, so
                    // this hash and the stored one agree only while the login is unchanged.
                    string salt = loginName; // use userLoginName as Salt
                    string passHash = Password.GetSaltedPasswordHash(password, salt);
                    comm.Parameters.AddWithValue("@userName", loginName);
                    comm.Parameters.AddWithValue("@passHash", passHash);
                    comm.Connection.Open();
                    var reader = comm.ExecuteReader();
                    // The first result set must have a row; an empty response throws instead of
                    // returning null.
                    if (reader.Read())
                    {
                        AuthenticationResult tmp = ParseAuthenticationResult(reader);
                        // A failed login returns the status row without a ticket; the extra result
                        // sets are read only when the login is verified.
                        if (tmp.Verified)
                        {

                            // Result sets must come in this order: user details, permissions,
                            // groups, roles. Each missing one throws, so a partial ticket is never
                            // returned.
                            if (reader.NextResult() && reader.Read())
                            {
                                UserTicket tikcet = new UserTicket(this);
                                // Tickets expire five minutes after the current local time;
                                // RefreshTicket uses the same span.
                                tikcet.ValidEndTime = DateTime.Now + TimeSpan.FromSeconds(300);
                                // ParseUser reads only the row just read; any further rows in the
                                // user set are ignored.
                                tikcet.User = ParseUser(reader);
                                tmp.UserTicket = tikcet;
                                if (reader.NextResult())
                                {
                                    tikcet.Permissions = ParsePermissions(reader);
                                }
                                else throw new Exception("Incomplete responose from authentication server. User permissions are missing.");
                                if (reader.NextResult())
                                {
                                    tikcet.Groups = ParseGroups(reader);
                                }
                                else throw new Exception("Incomplete responose from authentication server. User groups are missing.");
                                if (reader.NextResult())
                                {
                                    tikcet.Roles = ParseRoles(reader);
                                }
                                else throw new Exception("Incomplete responose from authentication server. User roles are missing.");

                            }
                            else throw new Exception("Incomplete responose from authentication server. User details are missing.");
                        }
                        result = tmp;
                    }
                    else throw new Exception("Empty response from authentication server.");
                    conn.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// Runs the permissions procedure for the user's id; an empty result yields an empty
        /// ResourcePermissions, not null.
        /// </summary>
        public override ResourcePermissions LoadUserPermissions(User user)
        {
            string sql = "Call Auth_User_SelectPermissions(@userId)";

            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                using (MySqlCommand comm = new MySqlCommand(sql, conn))
                {
                    comm.Parameters.AddWithValue("@userId", user.UniqueId);
                    comm.Connection.Open();
                    var permissions = ParsePermissions(comm.ExecuteReader());
                    conn.Close();
                    return permissions;
                }
            }
        }

        public override UserTicket RefreshTicket(UserTicket actualTicket)
        {
            // the password is not kept: reload the user's permissions into a new ticket
            UserTicket ticket = new UserTicket(this);
            // Each refresh grants another 300 seconds counted from now, not from the old end time.
            ticket.ValidEndTime = DateTime.Now + TimeSpan.FromSeconds(300);
            // User, groups and roles are carried over as the same objects, and only permissions
            // are fetched again, so group or role changes in the database show up only at the next
            // login.
            ticket.User = actualTicket.User;
            ticket.Permissions = LoadUserPermissions(actualTicket.User);
            ticket.Groups = actualTicket.Groups;
            ticket.Roles = actualTicket.Roles;
            return ticket;
        }

        /// <summary>
        /// Supplies a new, unopened connection on ConnectionString to the base class.
        /// </summary>
        protected override DbConnection BuildConnection()
        {
            return new MySqlConnection(ConnectionString);
        }
    }
}
