/*
 * LINQ to SQL context over the users table. Creating one also creates the database if it does not
 * exist yet. UserDB.User maps one row: name as the primary key, the password hash in a column
 * named password, and the permission text.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;

namespace Kerberos.Server
{
    public class UserDB : DataContext
    {

        public Table<User> Users = null;

        public UserDB(IDbConnection conn)
            : base(conn)
        {  
            Users = GetTable<User>();
            if (!DatabaseExists())
            {
                CreateDatabase();
            }
        }


        [Table(Name = "users")]
        public class User
        {
            [Column(IsPrimaryKey = true)]
            public string name;

            [Column(Name = "password")]
            public int hash;

            [Column]
            public string permissions;

            public User()
            {

            }

            public User(string name, int hash, string permissions)
            {
                this.name = name;
                this.hash = hash;
                this.permissions = permissions;
            }

        }
    }
}
