/*
 * Declares the user store as an abstract base, together with the user and role records it passes
 * around. Subclasses supply loading, saving, deleting, password and role operations, and the base
 * adds asynchronous role wrappers around the synchronous versions. The MySql role types read rows
 * of the auth_role query through IParseReader: SelectQuery gives the SQL and ParseReader consumes
 * the resulting reader.
 */
using MySql.Data.JP;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace SOLRENEX.Authentication
{
    public abstract class SqlUserManagement : DbConnector, IUserManagement
    {
        #region Abstract methods


        public SqlUserManagement() : base() { }
        /// <summary>
        /// The connection string is assigned through ConnectionString after base() runs, instead of
        /// being passed to the base constructor.
        /// </summary>
        public SqlUserManagement(String connectionString) : base() { ConnectionString = connectionString; }
        public abstract UserCollection LoadUsers(bool onlyVisibleUsers);

        public abstract User LoadUserById(int id);

        public abstract void UpdateUser(User user);

        public abstract void ResetFailedLoginCounter(User user);
        
        public abstract ChangePassResult SetPassword(User user, String newPass);

        public abstract ChangePassResult ChangePassword(User user, String oldPass, String newPass);

        public abstract void SaveUser(User newUser, String password);

        public abstract void DeleteUser(User user);

        public abstract void AssignToRole(User user, String roleName);
        /// <summary>
        /// Task.Factory.StartNew queues the work on the current task scheduler, so the call returns
        /// at once. Any exception from AssignToRole surfaces only when the returned task is awaited
        /// or inspected; RemoveFromRoleAsync below works the same way.
        /// </summary>
        public Task AssignToRoleAsync(User user, String roleName) { return Task.Factory.StartNew(() => { AssignToRole(user, roleName); }); }

        public abstract void RemoveFromRole(User user, String roleName);
        public Task RemoveFromRoleAsync(User user, String roleName) { return Task.Factory.StartNew(() => { RemoveFromRole(user, roleName); }); }

        public abstract UserRoles LoadUserRoles(User user);

        public abstract UserRoles LoadAllRoles(bool onlyVisible);
        
        #endregion
    }

    public class User : UniqueRecord
    {
        /// <summary>
        /// UniqueId and LoginFailedAttempts start at -1 rather than 0, CreateDate starts at
        /// DateTime.MinValue, the nullable dates start at null, and Visible starts at true.
        /// </summary>
        public User()
        {
            UniqueId = -1;
            UserLogin = String.Empty;
            FirstName = String.Empty;
            LastName = String.Empty;
            Gender = Gender.NotKnown;
            GenderPicture = null;
            Email = String.Empty;
            SmsPhoneNumber = String.Empty;
            CreateDate = DateTime.MinValue;
            Disabled = false;
            LastLogin = null;
            PreLastLogin = null;
            LastFailedDate = null;
            LoginFailedAttempts = -1;
            Visible = true;
            Avatar = null;
        }

        /// <summary>
        /// Nome de Login do usuário utilizado tambem em todo o sistema
        /// </summary>
        public String UserLogin { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public Gender Gender { get; set; }
        public Image GenderPicture { get; set; }
        public Image Avatar { get; set; }
        public String Email { get; set; }
        public String SmsPhoneNumber { get; set; }
        public DateTime CreateDate { get; set; }
        public bool Disabled { get; set; }
        /// <summary>
        /// Active has no storage of its own and is the inverse of Disabled, so setting Active to
        /// false sets Disabled to true.
        /// </summary>
        public bool Active { get { return !Disabled; } set { Disabled = !value; } }
        public DateTime? LastLogin { get; set; }
        public DateTime? PreLastLogin { get; set; }
        public DateTime? LastFailedDate { get; set; }
        public int LoginFailedAttempts { get; set; }
        public bool Visible {get; internal set;}

        public String GetFullName(bool lastNameFirst)
        {
            // The space is added only when both names are non-empty, so a user with only one name
            // gets that name alone, with no stray space.
            String separator = String.IsNullOrEmpty(FirstName) || String.IsNullOrEmpty(LastName) ? String.Empty : " ";
            // With FirstName "Ana" and LastName "Lima", false yields "Ana Lima" and true yields
            // "Lima Ana"; with LastName empty, both yield "Ana".
            return String.Format((lastNameFirst ? "{1}{2}{0}" : "{0}{2}{1}"), FirstName, LastName, separator);
        }

        public bool IsSameUserById(User user)
        {
            return IsSameUserById(user.UniqueId);
        }

        public bool IsSameUserById(int userId)
        {
            return UniqueId == userId;
        }

        /// <summary>
        /// Both images are duplicated with Image.Clone, so disposing one user's pictures leaves the
        /// copy's pictures intact.
        /// </summary>
        public User Clone()
        {
            User newUser = new User();
            newUser.UniqueId = UniqueId;
            newUser.UserLogin = this.UserLogin;
            newUser.FirstName = this.FirstName;
            newUser.LastName = this.LastName;
            newUser.Gender = this.Gender;
            newUser.GenderPicture = this.GenderPicture == null ? null : (Image)this.GenderPicture.Clone();
            newUser.Avatar = this.Avatar == null ? null : (Image)this.Avatar.Clone();
            newUser.Email = this.Email;
            newUser.SmsPhoneNumber = this.SmsPhoneNumber;
            newUser.CreateDate = this.CreateDate;
            newUser.Disabled = this.Disabled;
            newUser.LastLogin = this.LastLogin;
            newUser.PreLastLogin = this.PreLastLogin;
            newUser.LoginFailedAttempts = this.LoginFailedAttempts;
            newUser.LastFailedDate = this.LastFailedDate;
            newUser.Visible = this.Visible;
            return newUser;
        }

        /// <summary>
        /// Overwrites this instance in place with the same fields that Clone copies, cloning the
        /// images the same way. A property added to User needs a line both here and in Clone.
        /// </summary>
        internal void SetByUser(User user)
        {
            UniqueId = user.UniqueId;
            UserLogin = user.UserLogin;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Gender = user.Gender;
            GenderPicture = user.GenderPicture == null ? null : (Image)user.GenderPicture.Clone();
            Avatar = user.Avatar == null ? null : (Image)user.Avatar.Clone();
            Email = user.Email;
            SmsPhoneNumber = user.SmsPhoneNumber;
            CreateDate = user.CreateDate;
            Disabled = user.Disabled;
            LastLogin = user.LastLogin;
            PreLastLogin = user.PreLastLogin;
            LoginFailedAttempts = user.LoginFailedAttempts;
            LastFailedDate = user.LastFailedDate;
            Visible = user.Visible;
        }

    }

    public class UserCollection : System.Collections.Generic.List<User>
    {
        public UserCollection() : base() { }
    }
    public class UserRole : UniqueRecord
    {
        public UserRole() { Name = String.Empty; Info = String.Empty; Visible = true; }

        public String Name {get; set;}
        public String Info {get; set; }
        public bool Visible {get; set;}
    }

    public class MySqlUserRole : UserRole, IParseReader
    {
        /// <summary>
        /// ParseUserRole reads these four columns by name, so the select list must keep those
        /// names.
        /// </summary>
        public static readonly String BASE_QUERY = "SELECT role_id, role_name, role_info, role_visible " +
                "FROM auth_role";

        /// <summary>
        /// Fills a role from the reader's current row, so the caller must already have advanced the
        /// reader with Read.
        /// </summary>
        public static void ParseUserRole(UserRole role, System.Data.Common.DbDataReader reader)
        {
            role.UniqueId = reader.GetInt32("role_id");
            role.Name = reader.GetString("role_name");
            role.Info = reader.GetString("role_info");
            role.Visible = reader.GetBoolean("role_visible");
        }


        public string SelectQuery
        {
            get { return BASE_QUERY; }
        }

        public void ParseReader(System.Data.Common.DbDataReader reader)
        {
            // Each row overwrites the same instance, so this object ends with the last row's
            // values, and an empty result leaves the UserRole defaults.
            while (reader.Read())
            {
                ParseUserRole(this, reader);
            }
        }
    }

    public class UserRoles : System.Collections.Generic.List<UserRole>
    {
        public UserRoles() : base() { }
    }

    public class MySqlUserRoles : UserRoles, IParseReader
    {
        public string SelectQuery
        {
            get { return MySqlUserRole.BASE_QUERY; }
        }

        public void ParseReader(System.Data.Common.DbDataReader reader)
        {
            // Each row becomes a new UserRole appended to the list. Existing entries are not
            // cleared, so parsing a second reader adds to what the list already holds.
            while (reader.Read())
            {
                UserRole role = new UserRole();
                MySqlUserRole.ParseUserRole(role, reader);
                Add(role);
            }
        }
    }
}
