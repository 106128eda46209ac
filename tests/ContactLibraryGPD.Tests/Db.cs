using System;
using System.Collections.Generic;
using AvalancheX;
using AvalancheX.Security;
using AvalancheX.Services;
using MySqlConnector;
using VELVITO.Library.BELSADEX.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContactLibraryGPD.Tests
{
    /// <summary>
    /// Points the connection codes at the local databases made by db/create.sh (GPD_DB_PREFIX picks a prefix),
    /// registers the module's host classes as the host does, and writes test rows.
    /// </summary>
    public static class Db
    {
        static Db()
        {
            string prefix = Environment.GetEnvironmentVariable("GPD_DB_PREFIX") ?? "";
            string cs = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=gpd;Password=gpd;Database=";
            ApplicationContext.ConfigurationManager.SetValue("ConnectionStrings:VECTONDB", cs + prefix + "vectondb");
            ApplicationContext.ConfigurationManager.SetValue("ConnectionStrings:VOISDW", cs + prefix + "vectondb");
            ApplicationContext.ConfigurationManager.SetValue("ConnectionStrings:VOIS", cs + prefix + "vois");
            ServiceProvider.Register<IIdentityFetcher>(new IdentityFetcher());
        }

        public static void Init() { }

        public static object Scalar(string sql, object args = null, string database = "VECTONDB")
        {
            Init();
            using (var conn = new MySqlConnection(ApplicationContext.ConfigurationManager.GetConnectionString(database)))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    if (args != null)
                        foreach (var p in args.GetType().GetProperties())
                            cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(args) ?? DBNull.Value);
                    var r = cmd.ExecuteScalar();
                    return r is DBNull ? null : r;
                }
            }
        }

        public static int Exec(string sql, object args = null, string database = "VECTONDB") => Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID();", args, database));

        /// <summary>A new Object row with its Contact row; returns IDContact.</summary>
        public static int NewContact(int idObjectType, string name, int idOwner = 0, int? idParent = null)
        {
            int id = Exec("INSERT INTO Object (IDObjectType) VALUES (@t)", new { t = idObjectType });
            Scalar("INSERT INTO Contact (IDContact, IDObjectType, Name, IDOwner, IDContactParent) VALUES (@id, @t, @n, @o, @p)",
                new { id, t = idObjectType, n = name, o = idOwner == 0 ? id : idOwner, p = idParent });
            return id;
        }

        /// <summary>A new owner with a branch and a user (a person of the branch) who may sign in there; returns the ids.</summary>
        public static (int IDOwner, int IDBranch, int IDUser, string Login) NewBranchUser(string password = "secret", string pin = null)
        {
            int owner = NewContact(1001, "Owner");
            int branch = NewContact(1002, "Branch", owner, owner);
            string login = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            int user = NewContact(1003, "User " + login, owner, branch);
            Scalar("INSERT INTO `User` (IDUser, Login, PasswordHash, PIN, UserFull) VALUES (@user, @login, SHA2(@password, 256), @pin, @full)",
                new { user, login, password, pin, full = "User " + login });
            Scalar("INSERT INTO UserLogin (IDUser, IDOwner, IDBranch) VALUES (@user, @owner, @branch)", new { user, owner, branch });
            return (owner, branch, user, login);
        }

        /// <summary>Signs in as the host does: through the framework and the registered IdentityFetcher.</summary>
        public static bool SignIn(IdentityType type, string first, string second = null)
        {
            Init();
            return AvalanchePrincipal.Login(new IdentityParams { IdentityType = type, FirstParam = first, SecondParam = second, IP = "127.0.0.1", HostName = "test" });
        }

        /// <summary>Signs in a new user of a new branch; returns the ids.</summary>
        public static (int IDOwner, int IDBranch, int IDUser, string Login) SignInNew()
        {
            var u = NewBranchUser();
            Assert.True(SignIn(IdentityType.Login, u.Login, "secret"));
            return u;
        }
    }
}
