/*
 * Manages user accounts, passwords and role links in MySQL. Reads go through the select query
 * builder and a reader query that fills a parseable user or role object. Plain writes use
 * parameterised non-queries, most of which demand exactly one affected row. Password changes call
 * stored procedures and parse a single status row. Every stored hash is SHA-256 of the password
 * followed by the login, the same recipe the authenticator uses when verifying.
 */
using System;
using System.Data.Common;
using System.Security.Cryptography;
using MySql.Data.JP;
using MySql.Data.JP.QueryBuilding;
using MySql.Data.MySqlClient;

namespace SOLRENEX.Authentication
{
    public class MySqlUserManagement : SqlUserManagement
    {
        /// <summary>
        /// The login is appended after the password as salt: password "pw" with login "user1"
        /// hashes the text "pwuser1".
        /// </summary>
        private static string GetPassHash(User newUser, string password)
        {
            return GetSHA256Hash(password + newUser.UserLogin);
        }

        private static string GetSHA256Hash(string inputString)
        {
            string hashValue = string.Empty;
            // Uses a fresh hasher for each call and disposes it right after use.
            using (SHA256Managed shaManager = new SHA256Managed())
            {
                hashValue = shaManager.GetHashSHA256(inputString);
            }
            return hashValue;
        }

        /// <summary>
        /// Reads only the current row, so callers must call Read first.
        /// </summary>
        private static ChangePassResult ParseChangeResult(MySqlDataReader reader)
        {
            return new ChangePassResult()
            {
                ChangeFlag = reader.GetBoolean("change_flag"),
                ChangeTag = reader.GetString("change_tag"),
                ResultMessage = reader.GetString("change_message")
            };
        }

        public MySqlUserManagement(string connectionString) : base(connectionString) { }

        public override UserCollection LoadUsers(bool onlyVisibleUsers)
        {
            MySqlUserCollection users = new MySqlUserCollection();
            MySqlSelectQueryBuilder builder = new MySqlSelectQueryBuilder();
            builder.BaseQuery = users.SelectQuery;
            // Sorts by last name through its column alias lname.
            builder.Sorting = new MySqlSortingTuple("lname");
            if (onlyVisibleUsers)
            {
                // Filters on the table column name rather than on an alias.
                builder.Filtering = new FilterItem("user_visible", Comparsion.Equals, true);
            }

            MySqlReaderQuery query = new MySqlReaderQuery(ConnectionString);
            query.Query = builder.BuildQuery();
            query.AddParameters(builder.QueryParams);
            query.ExecuteReader(users);
            return users;
        }

        public override User LoadUserById(int id)
        {
            var user = new MySqlUser();
            MySqlSelectQueryBuilder builder = new MySqlSelectQueryBuilder();
            builder.BaseQuery = user.SelectQuery;
            builder.Filtering = new FilterItem("user_id", Comparsion.Equals, id);
            // Returns at most one row, so MySqlUser.ParseReader sets the user only once.
            builder.Limit = new SelectLimitClause(1);

            MySqlReaderQuery query = new MySqlReaderQuery(ConnectionString);
            query.Query = builder.BuildQuery();
            query.AddParameters(builder.QueryParams);
            query.ExecuteReader(user);
            // Returns null rather than an empty user when RecordStored is false.
            if (!user.RecordStored) return null;
            return user;
        }

        public override void SaveUser(User newUser, string password)
        {
            // The hash uses the login of the user being saved, so it verifies only while that
            // login stays the same.
            string passHash = GetPassHash(newUser, password);

            MySqlInsertQueryBuilder qbuilder = new MySqlInsertQueryBuilder("auth_user");
            qbuilder.AddInsertParam("user_login", newUser.UserLogin);
            qbuilder.AddInsertParam("user_password_hash", passHash);
            qbuilder.AddInsertParam("user_f_name", newUser.FirstName);
            qbuilder.AddInsertParam("user_l_name", newUser.LastName);
            // Gender is stored as its byte value, the same form ParseUser casts back.
            qbuilder.AddInsertParam("user_gender", (byte)newUser.Gender);
            qbuilder.AddInsertParam("user_email", newUser.Email);
            qbuilder.AddInsertParam("user_sms_phone_number", newUser.SmsPhoneNumber);
            // Only these columns are inserted; disabled, visible, failed attempts and login dates
            // are not written here.
            qbuilder.AddInsertParam("user_create_date", newUser.CreateDate);

            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            query.Query = qbuilder.BuildQuery();
            query.AddParameters(qbuilder.QueryParams);
            var cnt = query.ExecuteNonQuery();

            // Exactly one inserted row counts as success; any other count throws.
            if (cnt != 1)
            {
                throw new Exception("Record was not created.");
            }
        }

        public override void UpdateUser(User user)
        {
            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            // LIMIT 1 caps the update at one row, and a count other than one throws, including
            // when the id matches no row.
            query.Query = "UPDATE auth_user SET user_login = @login, user_f_name=@fName, user_l_name=@lName, user_sms_phone_number=@gsm, user_gender=@gender, user_email=@email, user_disabled=@disabled WHERE user_id=@userId LIMIT 1";
            query.AddParameter("@userId", user.UniqueId);
            query.AddParameter("@login", user.UserLogin);
            query.AddParameter("@fName", user.FirstName);
            query.AddParameter("@lName", user.LastName);
            query.AddParameter("@gender", (byte)user.Gender);
            query.AddParameter("@gsm", user.SmsPhoneNumber);
            query.AddParameter("@disabled", user.Disabled);
            query.AddParameter("@email", user.Email);

            int cnt = query.ExecuteNonQuery();
            if (cnt != 1)
                throw new Exception("User record was not updated.");
        }

        public override void DeleteUser(User user)
        {
            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            // A missing id deletes nothing and throws.
            query.Query = "DELETE FROM auth_user WHERE user_id = @userId LIMIT 1";
            query.AddParameter("@userId", user.UniqueId);

            int cnt = query.ExecuteNonQuery();
            if (cnt != 1)
                throw new Exception("Record was not deleted.");
        }

        public override void ResetFailedLoginCounter(User user)
        {
            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            query.Query = "UPDATE auth_user SET user_login_failed_attempts=@resValue WHERE user_id=@userId LIMIT 1";
            query.AddParameter("@userId", user.UniqueId);
            // Sets the counter to zero directly; the last failed date is left unchanged.
            query.AddParameter("@resValue", 0);

            int cnt = query.ExecuteNonQuery();
            if (cnt != 1)
                throw new Exception("User record was not updated.");
        }

        public override ChangePassResult SetPassword(User user, string newPass)
        {
            ChangePassResult return_value = null;
            // The procedure receives only the new hash, so no old password is needed, unlike
            // ChangePassword.
            string sql = "Call Auth_User_SetPassword2(@userId, @newPassHash)";
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                using (MySqlCommand comm = new MySqlCommand(sql, conn))
                {
                    string newPassHash = GetPassHash(user, newPass);
                    // The values are bound as parameters, not concatenated into the SQL text.
                    comm.Parameters.AddWithValue("@userId", user.UniqueId);
                    comm.Parameters.AddWithValue("@newPassHash", newPassHash);
                    comm.Connection.Open();
                    var reader = comm.ExecuteReader();
                    // A single status row carries the flag, tag and message; an empty response
                    // throws.
                    if (reader.Read())
                    {
                        return_value = ParseChangeResult(reader);
                    }
                    else throw new Exception("Empty response from authentication server.");
                    conn.Close();
                }
            }
            return return_value;
        }

        public override ChangePassResult ChangePassword(User user, string oldPass, string newPass)
        {
            ChangePassResult return_value = null;
            string sql = "Call Auth_User_ChangePassword(@userId, @oldPassHash, @newPassHash)";
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                using (MySqlCommand comm = new MySqlCommand(sql, conn))
                {

                    comm.Parameters.AddWithValue("@userId", user.UniqueId);
                    // Both hashes follow GetPassHash's recipe, password then login, computed
                    // inline here.
                    comm.Parameters.AddWithValue("@oldPassHash", GetSHA256Hash(oldPass + user.UserLogin));
                    comm.Parameters.AddWithValue("@newPassHash", GetSHA256Hash(newPass + user.UserLogin));
                    comm.Connection.Open();
                    var reader = comm.ExecuteReader();
                    if (reader.Read())
                    {
                        return_value = ParseChangeResult(reader);
                    }
                    else throw new Exception("Empty response from authentication server.");
                    conn.Close();
                }
            }
            return return_value;
        }

        public override void AssignToRole(User user, string roleName)
        {
            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            // The role is looked up by name inside the insert, and the affected-row count is not
            // checked, unlike in the user methods.
            query.Query = "INSERT INTO auth_user_role_ SET user_idf=@userId, role_idf = (SELECT role_id FROM auth_role WHERE role_name=@roleName);";
            query.AddParameter("@userId", user.UniqueId);
            query.AddParameter("@roleName", roleName);
            query.ExecuteNonQuery();
        }

        public override void RemoveFromRole(User user, string roleName)
        {
            MySqlNonQuery query = new MySqlNonQuery(ConnectionString);
            // LIMIT 1 removes at most one link row for that user and role, and a missing link is
            // not reported.
            query.Query = "DELETE FROM auth_user_role_ WHERE user_idf=@userId AND role_idf = (SELECT role_id FROM auth_role WHERE role_name=@roleName ) LIMIT 1";
            query.AddParameter("@userId", user.UniqueId);
            query.AddParameter("@roleName", roleName);
            query.ExecuteNonQuery();
        }

        public override UserRoles LoadUserRoles(User user)
        {
            MySqlUserRoles rolesList = new MySqlUserRoles();
            MySqlSelectQueryBuilder builder = new MySqlSelectQueryBuilder();
            // The join brings in the link table so that the user_idf filter keeps only roles
            // linked to this user.
            builder.BaseQuery = rolesList.SelectQuery + " LEFT JOIN auth_user_role_ ur ON ur.role_idf = auth_role.role_id";
            builder.Filtering = new FilterItem("user_idf", Comparsion.Equals, user.UniqueId);

            MySqlReaderQuery query = new MySqlReaderQuery(ConnectionString);
            query.Query = builder.BuildQuery();
            query.AddParameters(builder.QueryParams);
            query.ExecuteReader(rolesList);
            return rolesList;
        }

        public override UserRoles LoadAllRoles(bool onlyVisible)
        {
            MySqlUserRoles rolesList = new MySqlUserRoles();
            MySqlSelectQueryBuilder builder = new MySqlSelectQueryBuilder();
            builder.BaseQuery = rolesList.SelectQuery;
            if (onlyVisible)
            {
                // Without the flag, hidden roles are listed too; the results are sorted by role
                // name either way.
                builder.Filtering = new FilterItem("role_visible", Comparsion.Equals, true);
            }
            builder.Sorting = new MySqlSortingTuple("role_name");

            MySqlReaderQuery query = new MySqlReaderQuery(ConnectionString);
            query.Query = builder.BuildQuery();
            query.AddParameters(builder.QueryParams);
            query.ExecuteReader(rolesList);
            return rolesList;
        }

        /// <summary>
        /// Gives the base class an unopened connection on the same connection string.
        /// </summary>
        protected override DbConnection BuildConnection()
        {
            return new MySqlConnection(ConnectionString);
        }
    }
}
