/*
 * Smoke tests run through the shared AppFactory fixture: public pages answer 200 and the seeded
 * data exists. A signed-in page sends anonymous visitors on to the login page but serves a user
 * who has logged in.
 */
using System.Net;

namespace PowerCoach.Tests
{
    public class BuildTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public BuildTests(AppFactory app) => _app = app;

        [Fact]
        public async Task LandingAndLoginPagesAnswerAndTheAdminIsSeeded()
        {
            var client = _app.Browser();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Auth/Login")).StatusCode);
            // Seeding is expected to create exactly three subscriptions and an admin named
            // "admin".
            Assert.Equal(3, _app.Db(db => db.Subscriptions.Count()));
            Assert.True(_app.Db(db => db.Users.Any(u => u.Username == "admin" && u.Role == PowerCoach.Models.UserRole.Admin)));
        }

        [Fact]
        public async Task SignedInPagesNeedTheJwtCookie()
        {
            var anonymous = await _app.Browser().GetAsync("/Account/ChangePassword");
            // The anonymous request is expected to redirect, so the test reads its Location header
            // instead of following it.
            Assert.StartsWith("/Auth/Login", anonymous.Headers.Location?.OriginalString);

            var client = await _app.LoginAs(_app.AddUser("buildclient"));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Account/ChangePassword")).StatusCode);
        }
    }
}
