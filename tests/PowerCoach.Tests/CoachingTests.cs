/*
 * Runs the community and coaching workflows end to end over HTTP and checks status codes, redirect
 * targets, page text and the rows stored afterwards. Every test in the class shares one AppFactory
 * instance, so each test creates its own users with random name suffixes and asserts only on
 * those. Page fetches a page and HTML-decodes it so text with Czech diacritics can be matched, and
 * Post sends forms to actions reached from the users list. Redirect targets are read from the
 * Location header, so the responses must not be followed automatically.
 */
using System.Net;
using PowerCoach.Models;

namespace PowerCoach.Tests
{
    public class CoachingTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public CoachingTests(AppFactory app) => _app = app;

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, e.g. "srch" becomes a 12-character name,
        /// so names don't collide with users made by other tests on the shared fixture.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        private static async Task<string> Page(HttpClient client, string url) => WebUtility.HtmlDecode(await client.GetStringAsync(url));

        private static Task<HttpResponseMessage> Post(HttpClient client, string action, Dictionary<string, string> fields) =>
            client.PostForm("/Community/Users", action, fields);

        [Fact]
        public async Task UsersAreSearchedByTextAndRole()
        {
            // One tag is the common prefix of both names, so a search for it finds both users made
            // here and none from other tests.
            var tag = Unique("srch");
            var plain = _app.AddUser(tag + "klient");
            var coach = _app.AddUser(tag + "trener", UserRole.Coach);
            var client = await _app.LoginAs(_app.AddUser(Unique("viewer")));

            var all = await Page(client, $"/Community/Users?search={tag}");
            Assert.Contains(plain.Username, all);
            Assert.Contains(coach.Username, all);
            // Coaches get a link to their profile page in the list.
            Assert.Contains($"/Community/UserProfile/{coach.Username}", all);

            // role=1 is the coach filter: the coach stays and the plain user drops out. The page
            // keeps the search text in its input and marks option 1 selected.
            var coaches = await Page(client, $"/Community/Users?search={tag}&role=1");
            Assert.Contains(coach.Username, coaches);
            Assert.DoesNotContain(plain.Username, coaches);
            Assert.Contains($"value=\"{tag}\"", coaches);
            Assert.Contains("<option value=\"1\" selected=\"selected\">", coaches);
        }

        [Fact]
        public async Task ClientRequestsCoachAndCoachAcceptsRejectsAndRemoves()
        {
            // The second acceptance below expects this plan to allow only one client.
            var coach = _app.AddUser(Unique("coach"), UserRole.Coach, plan: 1);
            var first = _app.AddUser(Unique("first"));
            var second = _app.AddUser(Unique("second"));
            var firstClient = await _app.LoginAs(first);
            var profile = $"/Community/UserProfile/{coach.Username}";
            // Before any request, the coach's profile offers the request-coaching button.
            Assert.Contains("Požádat o koučování", await Page(firstClient, profile));

            // A successful request redirects to /Client/CoachList, which itself redirects to the
            // coach-filtered users list.
            var sent = await firstClient.PostForm(profile, "/Client/RequestCoaching", new() { ["CoachId"] = coach.Id.ToString(), ["Message"] = "Prosím o vedení" });
            Assert.Equal("/Client/CoachList", sent.Headers.Location?.OriginalString);
            Assert.Equal("/Community/Users?role=1", (await firstClient.GetAsync("/Client/CoachList")).Headers.Location?.OriginalString);
            Assert.True(_app.Db(db => db.CoachingRequests.Any(r => r.RequesterId == first.Id && r.CoachId == coach.Id && r.Message == "Prosím o vedení")));

            // Two requests are refused with a notice shown on the users list: a second one to the
            // same coach, and one to a user who is not a coach. Only the first request stays
            // stored.
            await firstClient.PostForm(profile, "/Client/RequestCoaching", new() { ["CoachId"] = coach.Id.ToString(), ["Message"] = "Znovu" });
            Assert.Contains("U tohoto trenéra už máte čekající žádost.", await Page(firstClient, "/Community/Users?role=1"));
            await firstClient.PostForm(profile, "/Client/RequestCoaching", new() { ["CoachId"] = second.Id.ToString(), ["Message"] = "X" });
            Assert.Contains("Vybraný uživatel není trenér.", await Page(firstClient, "/Community/Users?role=1"));
            Assert.Equal(1, _app.Db(db => db.CoachingRequests.Count(r => r.RequesterId == first.Id)));

            var coachClient = await _app.LoginAs(coach);
            var requests = await Page(coachClient, "/Coaching/Requests");
            Assert.Contains(first.Username, requests);
            Assert.Contains("Prosím o vedení", requests);
            // The request id is read from the stored row, because the requests page is checked
            // only for text.
            var firstRequest = _app.Db(db => db.CoachingRequests.Single(r => r.RequesterId == first.Id)).Id;
            var accepted = await coachClient.PostForm("/Coaching/Requests", "/Coaching/Accept", new() { ["id"] = firstRequest.ToString() });
            Assert.Equal("/Coaching/Requests", accepted.Headers.Location?.OriginalString);
            // Accepting links the client to the coach by setting the requester's CoachId.
            Assert.Equal(coach.Id, _app.Db(db => db.Users.Find(first.Id).CoachId));

            var secondClient = await _app.LoginAs(second);
            // With one client already linked, accepting the second request is refused with a
            // capacity notice and leaves the requester's CoachId null.
            await secondClient.PostForm(profile, "/Client/RequestCoaching", new() { ["CoachId"] = coach.Id.ToString(), ["Message"] = "Také" });
            var secondRequest = _app.Db(db => db.CoachingRequests.Single(r => r.RequesterId == second.Id)).Id;
            await coachClient.PostForm("/Coaching/Requests", "/Coaching/Accept", new() { ["id"] = secondRequest.ToString() });
            Assert.Contains("Trenér již má maximální počet klientů", await Page(coachClient, "/Coaching/Requests"));
            Assert.Null(_app.Db(db => db.Users.Find(second.Id).CoachId));

            // Rejecting marks the request IsRejected instead of deleting it, and the rejected
            // requester no longer appears on the requests page.
            await coachClient.PostForm("/Coaching/Requests", "/Coaching/Reject", new() { ["id"] = secondRequest.ToString() });
            Assert.True(_app.Db(db => db.CoachingRequests.Find(secondRequest).IsRejected));
            Assert.DoesNotContain(second.Username, await Page(coachClient, "/Coaching/Requests"));

            // Only the accepted client is listed. Removing them redirects back to the clients page
            // and clears their CoachId.
            var clients = await Page(coachClient, "/Coaching/Clients");
            Assert.Contains(first.Username, clients);
            Assert.DoesNotContain(second.Username, clients);
            var removed = await coachClient.PostForm("/Coaching/Clients", "/Coaching/RemoveClient", new() { ["id"] = first.Id.ToString() });
            Assert.Equal("/Coaching/Clients", removed.Headers.Location?.OriginalString);
            Assert.Null(_app.Db(db => db.Users.Find(first.Id).CoachId));
        }

        [Fact]
        public async Task ClientCancelsCoaching()
        {
            var coach = _app.AddUser(Unique("coach"), UserRole.Coach);
            var user = _app.AddUser(Unique("client"));
            // The coaching link is set directly on the stored user, skipping the request flow.
            _app.Db(db => { db.Users.Find(user.Id).CoachId = coach.Id; return db.SaveChanges(); });
            var client = await _app.LoginAs(user);
            // Uses the query-string form of the profile URL rather than the path form used above.
            var profile = $"/Community/UserProfile?username={coach.Username}";
            var page = await Page(client, profile);
            // A linked client sees the cancel button instead of the request button.
            Assert.Contains("Ukončit koučování", page);
            Assert.DoesNotContain("Požádat o koučování", page);

            // Cancelling clears CoachId and redirects to the user's home page.
            var response = await client.PostForm(profile, "/Client/CancelCoach", new() { ["id"] = coach.Id.ToString() });
            Assert.Equal("/Account/UserHome", response.Headers.Location?.OriginalString);
            Assert.Null(_app.Db(db => db.Users.Find(user.Id).CoachId));
        }

        [Fact]
        public async Task CommentsAreAddedAndDeletedOnlyByAuthorOrAdmin()
        {
            var author = _app.AddUser(Unique("author"));
            var target = _app.AddUser(Unique("target"));
            var other = _app.AddUser(Unique("other"));
            var authorClient = await _app.LoginAs(author);
            var profile = $"/Community/UserProfile?username={target.Username}";

            // Adding a comment answers 200 with a success message in the body rather than
            // redirecting. Whitespace-only content is refused with 400.
            var added = await authorClient.PostForm(profile, "/Comment/Add", new() { ["userId"] = target.Id.ToString(), ["content"] = "Skvělý výkon" });
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);
            Assert.Contains("Komentář byl úspěšně přidán.", await added.Content.ReadAsStringAsync());
            var empty = await authorClient.PostForm(profile, "/Comment/Add", new() { ["userId"] = target.Id.ToString(), ["content"] = " " });
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

            var page = await Page(authorClient, profile);
            Assert.Contains("Skvělý výkon", page);
            Assert.Contains(author.Username, page);
            // Single also confirms that the blank comment was not stored.
            var commentId = _app.Db(db => db.Comments.Single(c => c.UserId == target.Id)).Id;

            var otherClient = await _app.LoginAs(other);
            // A user who is not the author gets 403 and the comment stays. The author's delete
            // answers 200 and removes it.
            Assert.Equal(HttpStatusCode.Forbidden, (await otherClient.DeleteAsync($"/Comment/{commentId}")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await authorClient.DeleteAsync($"/Comment/{commentId}")).StatusCode);
            Assert.False(_app.Db(db => db.Comments.Any(c => c.UserId == target.Id)));
        }

        [Fact]
        public async Task AdminRemovesCoachAndDeletesUserButOthersCannot()
        {
            var coach = _app.AddUser(Unique("coach"), UserRole.Coach);
            var user = _app.AddUser(Unique("member"));
            _app.Db(db => { db.Users.Find(user.Id).CoachId = coach.Id; return db.SaveChanges(); });

            var plainClient = await _app.LoginAs(_app.AddUser(Unique("plain")));
            // A non-admin's DeleteUser post is refused with 403, and the user still exists.
            var refused = await Post(plainClient, "/Community/DeleteUser", new() { ["id"] = user.Id.ToString() });
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.True(_app.Db(db => db.Users.Any(u => u.Id == user.Id)));

            var admin = await _app.LoginAs(_app.AddUser(Unique("admin"), UserRole.Admin));
            // For an admin, the users list shows the remove-coach control next to a user who has a
            // coach.
            Assert.Contains("Odebrat trenéra", await Page(admin, $"/Community/Users?search={user.Username}"));
            var removed = await Post(admin, "/Community/RemoveCoachFromUser", new() { ["id"] = user.Id.ToString() });
            Assert.Equal("/Community/Users", removed.Headers.Location?.OriginalString);
            Assert.Null(_app.Db(db => db.Users.Find(user.Id).CoachId));

            // Deletion redirects to the users list, and the success notice appears on the next
            // page load.
            var deleted = await Post(admin, "/Community/DeleteUser", new() { ["id"] = user.Id.ToString() });
            Assert.Equal("/Community/Users", deleted.Headers.Location?.OriginalString);
            Assert.False(_app.Db(db => db.Users.Any(u => u.Id == user.Id)));
            Assert.Contains($"Uživatel {user.Username} byl úspěšně smazán.", await Page(admin, "/Community/Users"));
        }
    }
}
