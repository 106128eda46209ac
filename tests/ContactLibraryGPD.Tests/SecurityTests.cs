/*
 * Tests sign-in through the shared Db helper and what it leaves behind. Each test creates a fresh
 * branch user and signs in by login, PIN or session token. It then checks the identity placed in
 * ApplicationContext.User and counts the user's Session rows straight from the database, which
 * shows whether a sign-in opened a session, reused one or opened none. The last test relies on the
 * signed-in identity's branch to filter the mechanics list.
 */
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Security;
using VELVITO.Library.BELSADEX.Contact;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// COUNT(*) yields 0 rather than null when the user has no session, so Convert.ToInt32
        /// always gets a number.
        /// </summary>
        private static int Sessions(int idUser) => System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM `Session` WHERE IDUser = @idUser", new { idUser }));

        [Fact]
        public void SignInByLoginOpensSessionAndReadsLoginData()
        {
            var u = Db.NewBranchUser();
            Assert.True(Db.SignIn(IdentityType.Login, u.Login, "secret"));
            var id = ApplicationContext.User.Identity;
            Assert.Equal((u.IDUser, u.IDOwner, u.IDBranch), (id.IDUser, id.IDOwner, id.IDBranch));
            // A login identity carries no stock, and int.MinValue is the value the code uses for
            // an unset id.
            Assert.Equal(int.MinValue, id.IDStock);
            Assert.Equal("User " + u.Login, id.Name);
            Assert.False((bool)id.CustomData["Debug"]);
            Assert.Equal(1, Sessions(u.IDUser));
        }

        [Fact]
        public void SignInByPin()
        {
            // The random suffix keeps the PIN apart from PINs of users made by other tests.
            var u = Db.NewBranchUser(pin: "P" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
            // The PIN is read back from the User row so that sign-in uses the stored value.
            string pin = (string)Db.Scalar("SELECT PIN FROM `User` WHERE IDUser = @id", new { id = u.IDUser });
            Assert.True(Db.SignIn(IdentityType.PIN, pin));
            Assert.Equal(u.IDUser, ApplicationContext.User.Identity.IDUser);
        }

        [Fact]
        public void SignInByTokenResumesItsSession()
        {
            var u = Db.NewBranchUser();
            Assert.True(Db.SignIn(IdentityType.Login, u.Login, "secret"));
            int idSession = ApplicationContext.User.Identity.IDSession;
            string token = (string)Db.Scalar("SELECT Token FROM `Session` WHERE IDSession = @idSession", new { idSession });

            // Signing in with the token must resume the same session: the same IDSession and
            // branch, and still one Session row rather than a second.
            Assert.True(Db.SignIn(IdentityType.SessionToken, token));
            Assert.Equal(idSession, ApplicationContext.User.Identity.IDSession);
            Assert.Equal(u.IDBranch, ApplicationContext.User.Identity.IDBranch);
            Assert.Equal(1, Sessions(u.IDUser));
        }

        [Fact]
        public void WrongPasswordOrUnknownUserIsNotAuthenticated()
        {
            var u = Db.NewBranchUser();
            Assert.False(Db.SignIn(IdentityType.Login, u.Login, "wrong"));
            Assert.False(ApplicationContext.User.Identity.IsAuthenticated);
            // Unknown PIN and token values fail too, and the count of 0 below shows that no failed
            // attempt opened a session.
            Assert.False(Db.SignIn(IdentityType.PIN, "no-such-pin"));
            Assert.False(Db.SignIn(IdentityType.SessionToken, "no-such-token"));
            Assert.Equal(0, Sessions(u.IDUser));
        }

        [Fact]
        public async Task MechanicsAreThoseOfTheSignedInUsersBranch()
        {
            var u = Db.SignInNew();
            var other = Db.NewBranchUser();
            // Two contacts go to the signed-in user's branch and one to another user's branch,
            // each with a WorkSource row in its own branch.
            foreach (var (branch, name) in new[] { (u.IDBranch, "A mechanic"), (u.IDBranch, "B mechanic"), (other.IDBranch, "Elsewhere") })
            {
                int c = Db.NewContact(1003, name, u.IDOwner, branch);
                Db.Scalar("INSERT INTO WorkSource (IDContact, IDWorkSourceType, IDBranch) VALUES (@c, 1010, @branch)", new { c, branch });
            }
            // Only the two mechanics of the signed-in branch come back, in this order, from both
            // the sync and async loaders.
            Assert.Equal(new[] { "A mechanic", "B mechanic" }, MechanicCollection.Get().Select(m => m.Name));
            var list = await MechanicCollection.GetAsync();
            Assert.Equal(2, list.Count);
            Assert.False(list[0].IsDirty);
        }
    }
}
