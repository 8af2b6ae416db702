/*
 * Adapts user records for the reader-based query helpers. Each of the two user classes carries the
 * shared user SELECT text and parses rows through MySqlAuthenticator.ParseUser, one into a single
 * user and the other into a collection. The remaining classes are small id/name and name/info
 * holders.
 */
using System.Data.Common;
using MySql.Data.JP;

namespace SOLRENEX.Authentication
{
    public class MySqlUser : User, IParseReader
    {
        public MySqlUser()
        {
            // The static query text is copied at construction, so a later change to
            // UserSelectQuery affects only users created afterwards.
            SelectQuery = UserSelectQuery;
        }

        public string SelectQuery { get; private set; }

        public void ParseReader(DbDataReader reader)
        {
            // Every row overwrites this object through SetByUser, so with several rows the last
            // one wins; LoadUserById limits the query to one row.
            while (reader.Read())
            {
                User user = MySqlAuthenticator.ParseUser(reader);
                this.SetByUser(user);
            }
        }

        /// <summary>
        /// Columns are aliased to the names ParseUser reads, such as user_f_name as fname, so a
        /// rename on either side must be made on both.
        /// </summary>
        public static string UserSelectQuery = "SELECT user_id, user_login userlogin, user_email email, user_gender gender, user_sms_phone_number phone, user_f_name fname, user_l_name lname, user_image image, user_last_success_login lsldate, user_prelast_success_login plsldate, user_create_date creationdate, user_login_failed_attempts lfattempts, user_last_failed_date lfdate, user_disabled disabled, user_visible visible FROM auth_user";
    }

    public class MySqlUserCollection : UserCollection, IParseReader
    {
        public MySqlUserCollection()
        {
            SelectQuery = MySqlUser.UserSelectQuery;
        }

        public string SelectQuery { get; private set; }

        public void ParseReader(DbDataReader reader)
        {
            while (reader.Read())
            {
                User user = MySqlAuthenticator.ParseUser(reader);
                this.Add(user);
            }
        }
    }

    public class NameInfoEntity
    {
        public NameInfoEntity(string name, string info)
        {
            this.Name = name;
            this.Info = info;
        }

        public string Name { get; set; }

        public string Info { get; set; }
    }

    public class IdNameEntity
    {
        public IdNameEntity(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string Name { get; set; }

        public int Id { get; set; }
    }

    public class RoleId : IdNameEntity
    {
        public RoleId(int id, string name)
            : base(id, name) { }
    }
    public class GroupId : IdNameEntity
    {
        public GroupId(int id, string name)
            : base(id, name) { }
    }
}
