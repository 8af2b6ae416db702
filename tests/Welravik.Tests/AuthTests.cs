using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MySql.Data.JP;
using MySql.Data.JP.QueryBuilding;
using SOLRENEX.Authentication;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Tcp;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Server.Services.Kerberos;
using Xunit;

namespace Welravik.Tests
{
	public class AuthTests
	{
		/// <summary>The users service as WelravikKerberos builds it: passwords.sdf in the server's folder</summary>
		class Users : Kerberos.Server.KerberosService<FytoPermision>
		{
			/// <summary>
			/// A PoolService built with a null server lets the store work with no bus at all. The
			/// second constructor joins a real pool, so its service can answer commands sent over
			/// TCP.
			/// </summary>
			public Users(string path) : base(new PoolService(null), "Data Source=" + Path.Combine(path, "passwords.sdf")) { }
			public Users(PoolService pool, string path) : base(pool, "Data Source=" + Path.Combine(path, "passwords.sdf")) { }
		}

		class UsersClient : Kerberos.Client.KerberosService<FytoPermision>
		{
			public UsersClient(IChannel<Message> channel) : base(channel) { }
		}

		/// <summary>
		/// Turns the bool-plus-out result into one value: the permission array when the name and
		/// password pass, null when they are refused.
		/// </summary>
		static FytoPermision[] Check(Users users, string name, string password)
		{
			FytoPermision[] permissions;
			return users.CheckUser(name, password, out permissions) ? permissions : null;
		}

		[Fact]
		public void AddedUserReplacesSysrootAndPassesCheckUserWithItsPermissionsAlsoInANewServiceInstance()
		{
			var path = Bus.NewDir();
			var users = new Users(path);
			// With no user stored yet, sysroot with an empty password passes and gets System.
			Assert.Equal(new[] { FytoPermision.System }, Check(users, "sysroot", ""));
			users.AddUser("anna", "secret", new[] { FytoPermision.Control, FytoPermision.Security });

			Assert.Equal(new[] { FytoPermision.Control, FytoPermision.Security }, Check(users, "anna", "secret"));
			Assert.Null(Check(users, "anna", "Secret"));
			// Once a real user exists, the sysroot fallback no longer passes.
			Assert.Null(Check(users, "sysroot", ""));
			// A second instance over the same folder reads anna back from the file.
			Assert.Equal(new[] { FytoPermision.Control, FytoPermision.Security }, Check(new Users(path), "anna", "secret"));

			// a users file that can't be read is no empty table: sysroot stays out
			var broken = Bus.NewDir();
			File.WriteAllText(Path.Combine(broken, "passwords.sdf"), "not a database");
			Assert.Null(Check(new Users(broken), "sysroot", ""));
		}

		[Fact]
		public void PermissionEditReachesCheckUserAndRemovedUserFails()
		{
			var users = new Users(Bus.NewDir());
			users.AddUser("anna", "secret", new[] { FytoPermision.View });
			users.AddUser("boris", "pw", new[] { FytoPermision.View });

			// Without a password argument only the permissions change, so "secret" still passes
			// below.
			users.UpdateUser("anna", new[] { FytoPermision.View, FytoPermision.System });
			Assert.Equal(new[] { FytoPermision.View, FytoPermision.System }, Check(users, "anna", "secret"));
			// This overload replaces the password and the permissions together.
			users.UpdateUser("anna", "new", new[] { FytoPermision.Control });
			Assert.Null(Check(users, "anna", "secret"));
			Assert.Equal(new[] { FytoPermision.Control }, Check(users, "anna", "new"));

			users.RemoveUser("anna");
			Assert.Null(Check(users, "anna", "new"));
			// Only boris is left, and sysroot is not listed as a stored user.
			Assert.Equal(new[] { "boris" }, users.GetUsers().Select(u => u.Name));
		}

		[Fact]
		public void CheckUserCommandOverTheBusAnswersWithThePermissions()
		{
			var port = Bus.FreePort();
			var server = new MessageServer(new TcpServer(port));
			var pool = new PoolService(server);
			// The user is stored before the server and pool start.
			new Users(pool, Bus.NewDir()).AddUser("anna", "secret", new[] { FytoPermision.View, FytoPermision.System });
			server.Start();
			pool.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var client = new UsersClient(channel);
				channel.Start();
				// Waits, up to ten seconds by default, until the client has opened the service;
				// only then is a command sent.
				Bus.WaitUntil(() => client.Openned);

				// Over the bus the client's CheckUser returns the permission array itself, or null
				// for a wrong password.
				Assert.Equal(new[] { FytoPermision.View, FytoPermision.System }, client.CheckUser("anna", "secret"));
				Assert.Null(client.CheckUser("anna", "wrong"));
			}
			finally
			{
				// Runs even when an assertion fails, so the channel and the port are released.
				channel.Stop();
				server.Stop();
			}
		}

		static string Port(string name, int def)
		{
			// The environment variable wins, for example WELRAVIK_MYSQL_PORT=3307 gives "3307";
			// when it is unset the default gives "13306".
			return Environment.GetEnvironmentVariable(name) ?? def.ToString();
		}

		/// <summary>The "login" service built from its config section, with the device's dbAccess beside it</summary>
		static LoginService NewLoginService()
		{
			// The same port goes into dbPort here and into the connection string below, so the
			// login service and the test helpers reach one database. Single throws unless the
			// document holds exactly one service element.
			var doc = XDocument.Parse(string.Format(
				"<configuration><device name='test' port='1'><dbAccess><dbName>welravik</dbName><dbAddress>127.0.0.1</dbAddress>" +
				"<dbPort>{0}</dbPort><userName>welravik</userName><password>welravik</password></dbAccess>" +
				"<service name='login' classid='SOLRENEX.Welravik.Server.Services.Kerberos.LoginService'/></device></configuration>",
				Port("WELRAVIK_MYSQL_PORT", 13306)));
			var cfg = new KerberosConfig(doc.Descendants("service").Single());
			return new LoginService(new PoolService(null), cfg, Bus.NewDir());
		}

		/// <summary>
		/// Built once for the class, from the same port lookup as the login config.
		/// </summary>
		static readonly string MySql = MySqlAuthenticator.GetMySqlConnectionString("127.0.0.1", uint.Parse(Port("WELRAVIK_MYSQL_PORT", 13306)), "welravik", "welravik", "welravik");

		/// <summary>A user made through MySqlUserManagement: saved, given a password and a role</summary>
		static string NewMySqlUser(string password, string role)
		{
			var users = new MySqlUserManagement(MySql);
			// "u" plus the first 12 hex digits of a new Guid gives a 13-character login. Runs that
			// share one database therefore don't meet each other's users.
			var login = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
			// "first" is later tried as a password in the wrong-password test, where it must fail
			// once SetPassword has run.
			users.SaveUser(new User { UserLogin = login, FirstName = "Test", LastName = login, CreateDate = DateTime.Now }, "first");
			// Reloads the users to get the stored record. Single throws if the login matched none
			// or several.
			var user = users.LoadUsers(true).Single(u => u.UserLogin == login);
			Assert.True(users.SetPassword(user, password).ChangeFlag);
			users.AssignToRole(user, role);
			return login;
		}

		[Fact]
		public void MySqlUserLogsInWithThePermissionsOfItsRole()
		{
			var login = NewMySqlUser("pass", "operator");

			var result = NewLoginService().Login(login, "pass");

			Assert.True(result.Verified);
			Assert.Equal(login, result.UserTicket.User.UserLogin);
			Assert.True(result.UserTicket.VerifyPermission("server", "login"));
			Assert.False(result.UserTicket.VerifyPermission("server", "shutdown"));
			Assert.True(result.UserTicket.IsInRole("operator"));

			// A separate authenticator renews the ticket and keeps both the user and its
			// permissions.
			var renewed = new MySqlAuthenticator(MySql).RefreshTicket(result.UserTicket);
			Assert.Equal(login, renewed.User.UserLogin);
			Assert.True(renewed.VerifyPermission("server", "login"));
		}

		[Fact]
		public void MySqlLoginRefusesWrongPasswordAndUnknownUserWithTheirMessages()
		{
			var login = NewMySqlUser("pass", "admin");
			var service = NewLoginService();

			var wrong = service.Login(login, "first");
			Assert.True(wrong.AccountExists);
			Assert.False(wrong.Verified);
			Assert.Equal("Wrong password", wrong.VerifyMessage);
			// One wrong password counts one failed attempt; the successful login below reads 0
			// again.
			Assert.Equal(1, wrong.FailedAttemps);
			Assert.Null(wrong.UserTicket);

			var unknown = service.Login(login + "x", "pass");
			Assert.False(unknown.AccountExists);
			Assert.False(unknown.Verified);
			Assert.Equal("Unknown user", unknown.VerifyMessage);

			// The admin role, unlike operator, grants server/shutdown.
			var admin = service.Login(login, "pass");
			Assert.Equal(0, admin.FailedAttemps);
			Assert.True(admin.UserTicket.VerifyPermission("server", "shutdown"));
		}

		[Fact]
		public void QueryBuilderSelectsUserByLikeFilterBesideAnEmptyInClause()
		{
			var login = NewMySqlUser("pass", "operator");
			var builder = new MySqlSelectQueryBuilder("SELECT COUNT(*) FROM auth_user");
			// The Like pattern login + "%" matches this user alone, because logins begin with
			// unique Guid digits. The count must therefore stay 1 with an IN clause that has no
			// values beside it.
			builder.Filtering = new SqlFilterCollection(LogicOperator.And) { new FilterItem("user_login", Comparsion.Like, login + "%"), new FilterInClause("user_id") };
			var query = new MySqlScalarQuery(MySql);
			query.Query = builder.BuildQuery();
			// The builder's parameters are added after the query text they belong to.
			query.AddParameters(builder.QueryParams);
			// Convert.ToInt64 accepts whatever numeric type the driver returns for COUNT(*).
			Assert.Equal(1L, Convert.ToInt64(query.ExecuteScalar()));
		}
	}
}
