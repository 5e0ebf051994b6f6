/*
 * Tests messaging, competitions with their result tables, and user deletion from the admin list
 * through HTTP requests. Each test checks status codes, redirect targets, page text and the stored
 * rows. All tests share one AppFactory, so every user and competition label gets a random suffix
 * from Unique, and assertions count only rows tied to those names or ids. Refused posts are
 * expected to store nothing: message sends answer 400, while competition forms answer 200 and show
 * the form again.
 */
using System.Net;
using PowerCoach.Models;

namespace PowerCoach.Tests
{
    public class MessagesCompetitionTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public MessagesCompetitionTests(AppFactory app) => _app = app;

        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        [Fact]
        public async Task TwoUsersExchangeMessagesShownInInboxesAndChat()
        {
            var anna = _app.AddUser(Unique("anna"));
            var bob = _app.AddUser(Unique("bob"));
            var annaClient = await _app.LoginAs(anna);
            var bobClient = await _app.LoginAs(bob);

            // Sending answers 200 rather than redirecting; each user sends one message to the
            // other.
            var sent = await annaClient.PostForm($"/Messages/Chat/{bob.Id}", "/Messages/Send", new() { ["receiverId"] = bob.Id.ToString(), ["content"] = "Ahoj Bobe" });
            Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
            var reply = await bobClient.PostForm($"/Messages/Chat/{anna.Id}", "/Messages/Send", new() { ["receiverId"] = anna.Id.ToString(), ["content"] = "Ahoj Anno" });
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);

            // The test expects the reply, the later message, in both inboxes next to the partner's
            // name, whichever side sent it.
            var annaInbox = await annaClient.GetStringAsync("/Messages/Inbox");
            Assert.Contains(bob.Username, annaInbox);
            Assert.Contains("Ahoj Anno", annaInbox);
            var bobInbox = await bobClient.GetStringAsync("/Messages/Inbox");
            Assert.Contains(anna.Username, bobInbox);
            Assert.Contains("Ahoj Anno", bobInbox);

            var chat = await annaClient.GetStringAsync($"/Messages/Chat/{bob.Id}");
            // The chat lists messages oldest first: the first message sent appears before the
            // reply in the HTML.
            Assert.True(chat.IndexOf("Ahoj Bobe") < chat.IndexOf("Ahoj Anno"));
            // Counting by either sender works because both users are new to this test, so only the
            // two messages sent here match.
            Assert.Equal(2, _app.Db(db => db.Messages.Count(m => m.SenderId == anna.Id || m.SenderId == bob.Id)));
        }

        [Fact]
        public async Task EmptyMessageAndUnknownChatPartnerAreRefused()
        {
            var carl = _app.AddUser(Unique("carl"));
            var dana = _app.AddUser(Unique("dana"));
            var client = await _app.LoginAs(carl);

            // Whitespace-only content is rejected with 400 and nothing is stored.
            var empty = await client.PostForm($"/Messages/Chat/{dana.Id}", "/Messages/Send", new() { ["receiverId"] = dana.Id.ToString(), ["content"] = "  " });
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.False(_app.Db(db => db.Messages.Any(m => m.SenderId == carl.Id)));
            // A chat with a random GUID that belongs to no user gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Messages/Chat/{Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task CompetitionIsCreatedEditedAndShownButNotWithoutLabel()
        {
            var client = await _app.LoginAs(_app.AddUser(Unique("comp")));
            // The trailing space keeps the random suffix apart from the readable part of the
            // label.
            var label = Unique("Praha Open ");

            // Create redirects to the details page of the new competition, whose id is read back
            // by its unique label.
            var created = await client.PostForm("/Competition/Create", "/Competition/Create", new() { ["Label"] = label, ["Date"] = "2027-03-01", ["Address"] = "Praha 4" });
            var competition = _app.Db(db => db.Competitions.Single(c => c.Label == label));
            Assert.Equal($"/Competition/Details/{competition.Id}", created.Headers.Location?.OriginalString);
            Assert.Contains(label, await client.GetStringAsync("/Competition"));

            // Editing changes label, date and address and answers with a redirect. The details
            // page then shows the new label and address.
            var edited = await client.PostForm($"/Competition/Edit/{competition.Id}", "/Competition/Edit", new() { ["Id"] = competition.Id.ToString(), ["Label"] = label + " 2027", ["Date"] = "2027-03-02", ["Address"] = "Brno" });
            Assert.Equal(HttpStatusCode.Redirect, edited.StatusCode);
            var details = await client.GetStringAsync($"/Competition/Details/{competition.Id}");
            Assert.Contains(label + " 2027", details);
            Assert.Contains("Brno", details);

            // The counts before and after must match. An empty Label shows the form again with
            // status 200 instead of redirecting.
            var before = _app.Db(db => db.Competitions.Count());
            var refused = await client.PostForm("/Competition/Create", "/Competition/Create", new() { ["Label"] = "", ["Date"] = "2027-03-01" });
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Contains("name=\"Label\"", await refused.Content.ReadAsStringAsync());
            Assert.Equal(before, _app.Db(db => db.Competitions.Count()));
        }

        [Fact]
        public async Task ResultTableIsStoredAndShownButNotWithoutName()
        {
            var client = await _app.LoginAs(_app.AddUser(Unique("res")));
            // The competition is stored directly, so the test covers only the result-table form.
            var competition = new Competition { Id = Guid.NewGuid(), Label = Unique("Pohár "), Date = new DateTime(2027, 5, 1) };
            _app.Db(db => { db.Competitions.Add(competition); return db.SaveChanges(); });
            var form = $"/Competition/CreateResult/{competition.Id}";

            // Indexed keys ColumnHeaders[i] and Rows[r][c] bind to a list of headers and a list of
            // rows of cells. Row 1 is left entirely blank.
            var stored = await client.PostForm(form, "/Competition/CreateResult", new()
            {
                ["CompetitionId"] = competition.Id.ToString(), ["TableName"] = "Muži do 83 kg",
                ["ColumnHeaders[0]"] = "Jméno", ["ColumnHeaders[1]"] = "Total",
                ["Rows[0][0]"] = "Petr Silný", ["Rows[0][1]"] = "650",
                ["Rows[1][0]"] = "", ["Rows[1][1]"] = ""
            });
            Assert.Equal($"/Competition/Details/{competition.Id}", stored.Headers.Location?.OriginalString);
            // Rows are stored as JSON, a list of rows that are each a list of cell strings. The
            // blank row is dropped, so deserializing gives the single row "Petr Silný", "650".
            var table = _app.Db(db => db.ResultTables.Single(t => t.CompetitionId == competition.Id));
            var rows = System.Text.Json.JsonSerializer.Deserialize<List<List<string>>>(table.RowsJson);
            Assert.Equal(new[] { "Petr Silný", "650" }, Assert.Single(rows));
            // Razor encodes non-ASCII letters as entities.
            var details = WebUtility.HtmlDecode(await client.GetStringAsync($"/Competition/Details/{competition.Id}"));
            Assert.Contains("Muži do 83 kg", details);
            Assert.Contains("<th>Total</th>", details);
            Assert.Contains("650", details);

            // A table without a name returns the form with 200 and stores nothing, so the
            // competition still has exactly one table.
            var refused = await client.PostForm(form, "/Competition/CreateResult", new() { ["CompetitionId"] = competition.Id.ToString(), ["TableName"] = "", ["ColumnHeaders[0]"] = "Jméno", ["Rows[0][0]"] = "Eva" });
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Equal(1, _app.Db(db => db.ResultTables.Count(t => t.CompetitionId == competition.Id)));
        }

        [Fact]
        public async Task AdminDeletesUserFromUsersListWhileOthersAreRefused()
        {
            var admin = _app.AddUser(Unique("adm"), UserRole.Admin);
            var victim = _app.AddUser(Unique("victim"));
            var client = await _app.LoginAs(admin);

            // The admin's own id is not offered as a value on the list, so the admin cannot pick
            // their own account for deletion.
            var list = await client.GetStringAsync("/Admin/UsersList");
            Assert.Contains(victim.Username, list);
            Assert.DoesNotContain($"value=\"{admin.Id}\"", list);

            // Posting userId to DeleteAccount as an admin deletes the other user and redirects
            // back to the list.
            var deleted = await client.PostForm("/Admin/UsersList", "/Account/DeleteAccount", new() { ["userId"] = victim.Id.ToString() });
            Assert.Equal("/Admin/UsersList", deleted.Headers.Location?.OriginalString);
            Assert.False(_app.Db(db => db.Users.Any(u => u.Id == victim.Id)));

            var user = await _app.LoginAs(_app.AddUser(Unique("plain")));
            // A user without the admin role gets 403 for the list.
            Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/Admin/UsersList")).StatusCode);
        }
    }
}
