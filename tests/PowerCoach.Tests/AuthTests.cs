using System.Net;
using PowerCoach.Models;

namespace PowerCoach.Tests
{
    /// <summary>Registration, e-mail confirmation, login, passwords, logout, account deletion and coach subscriptions.</summary>
    public class AuthTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public AuthTests(AppFactory app) => _app = app;

        private static async Task<string> Text(HttpResponseMessage r) => WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync());

        private static string PathOf(string link) => new Uri(link).PathAndQuery;

        private static Dictionary<string, string> Registration(string username, string email, string role) => new()
        {
            ["Username"] = username, ["FirstName"] = "Jana", ["LastName"] = "Nováková", ["Email"] = email,
            ["Gender"] = "Female", ["Password"] = "Heslo1234", ["ConfirmPassword"] = "Heslo1234", ["Role"] = role
        };

        private static Task<HttpResponseMessage> Login(HttpClient client, string email, string password) =>
            client.PostForm("/Auth/Login", "/Auth/Login", new() { ["Email"] = email, ["Password"] = password });

        [Fact]
        public async Task ClientRegistersConfirmsTheEmailAndSignsIn()
        {
            var client = _app.Browser();
            var email = "reg_client@test.local";
            // A team is chosen by a click on its entry; none is preselected.
            var form = await client.GetStringAsync("/Auth/RegisterClient");
            Assert.Contains("onclick=\"selectTeam(this.textContent, this)\">TestTeam<", form);
            Assert.Contains("name=\"SelectedTeam\" value=\"\"", form);
            var registered = await client.PostForm("/Auth/RegisterClient", "/Auth/RegisterClient", Registration("reg_client", email, "Client"));
            Assert.Equal("/Auth/RegistrationSuccess", registered.Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Auth/RegistrationSuccess")).StatusCode);
            Assert.Equal(Gender.Female, _app.Db(db => db.Users.Single(u => u.Email == email).Gender));

            var duplicate = await client.PostForm("/Auth/RegisterClient", "/Auth/RegisterClient", Registration("reg_client2", email, "Client"));
            Assert.Equal(HttpStatusCode.OK, duplicate.StatusCode);
            Assert.Contains("Tento email už je v našem systému zaregistrován.", await Text(duplicate));

            var unconfirmed = await Login(client, email, "Heslo1234");
            Assert.Equal(HttpStatusCode.OK, unconfirmed.StatusCode);
            Assert.Contains("Nejprve potvrďte svůj email", await Text(unconfirmed));

            var link = PathOf(AppFactory.Mail.LastLinkTo(email));
            var confirmed = await client.GetAsync(link);
            Assert.Equal("/Auth/EmailConfirmationSuccess", confirmed.Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Auth/EmailConfirmationSuccess")).StatusCode);

            var signedIn = await Login(client, email, "Heslo1234");
            Assert.Equal("/Account/UserHome", signedIn.Headers.Location?.OriginalString);
            var home = await client.GetAsync("/Account/UserHome");
            Assert.Equal(HttpStatusCode.OK, home.StatusCode);
            Assert.Contains("reg_client", await Text(home));
        }

        [Fact]
        public async Task BadOrUsedConfirmationLinksShowAnError()
        {
            var client = _app.Browser();
            var email = "reg_token@test.local";
            await client.PostForm("/Auth/RegisterClient", "/Auth/RegisterClient", Registration("reg_token", email, "Client"));
            var link = PathOf(AppFactory.Mail.LastLinkTo(email));
            var userId = _app.Db(db => db.Users.Single(u => u.Email == email).Id);

            var wrong = await client.GetAsync($"/Auth/ConfirmEmail?userId={userId}&token=WRONG");
            Assert.Contains("Nepodařilo se potvrdit váš email.", await Text(wrong));
            Assert.Contains("Neplatný identifikátor uživatele.", await Text(await client.GetAsync("/Auth/ConfirmEmail?userId=nope&token=x")));

            Assert.Equal("/Auth/EmailConfirmationSuccess", (await client.GetAsync(link)).Headers.Location?.OriginalString);
            var reused = await client.GetAsync(link);
            Assert.Equal(HttpStatusCode.OK, reused.StatusCode);
            Assert.Contains("Nepodařilo se potvrdit váš email.", await Text(reused));
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordAndAnUnknownUser()
        {
            var user = _app.AddUser("login_refused");
            var client = _app.Browser();
            foreach (var (email, password) in new[] { (user.Email, "Spatne1234"), ("nikdo@test.local", "Heslo1234") })
            {
                var response = await Login(client, email, password);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("Neplatný email nebo heslo.", await Text(response));
                Assert.DoesNotContain(response.Headers, h => h.Key == "Set-Cookie" && h.Value.Any(v => v.StartsWith("jwt=")));
            }
        }

        [Fact]
        public async Task ForgottenPasswordIsResetOnlyWithTheMailedToken()
        {
            var user = _app.AddUser("forgot_user");
            var client = _app.Browser();
            var sent = await client.PostForm("/Auth/ForgotPassword", "/Auth/ForgotPassword", new() { ["Email"] = user.Email });
            Assert.Equal("/Auth/ForgotPasswordSuccess", sent.Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Auth/ForgotPasswordSuccess")).StatusCode);
            var link = PathOf(AppFactory.Mail.LastLinkTo(user.Email));

            Dictionary<string, string> Reset(string token) => new()
            {
                ["UserId"] = user.Id.ToString(), ["Token"] = token, ["Password"] = "NoveHeslo99", ["ConfirmPassword"] = "NoveHeslo99"
            };
            var bad = await client.PostForm(link, "/Auth/ResetPassword", Reset("WRONG"));
            Assert.Contains("Nepodařilo se resetovat heslo.", await Text(bad));

            var token = _app.Db(db => db.Users.Single(u => u.Id == user.Id).PasswordResetToken);
            Assert.Equal("/Auth/Login", (await client.PostForm(link, "/Auth/ResetPassword", Reset(token))).Headers.Location?.OriginalString);
            Assert.Contains("Nepodařilo se resetovat heslo.", await Text(await client.PostForm(link, "/Auth/ResetPassword", Reset(token))));

            Assert.Equal(HttpStatusCode.OK, (await Login(client, user.Email, "Heslo1234")).StatusCode);
            await _app.LoginAs(user, "NoveHeslo99");
        }

        [Fact]
        public async Task PasswordChangeNeedsTheCurrentPasswordAndLogoutClearsTheCookie()
        {
            var user = _app.AddUser("change_pw");
            var client = await _app.LoginAs(user);
            Dictionary<string, string> Change(string current) => new()
            {
                ["CurrentPassword"] = current, ["NewPassword"] = "JineHeslo77", ["ConfirmNewPassword"] = "JineHeslo77"
            };
            var wrong = await client.PostForm("/Account/ChangePassword", "/Account/ChangePassword", Change("Spatne1234"));
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Contains("Současné heslo není správné.", await Text(wrong));

            var changed = await client.PostForm("/Account/ChangePassword", "/Account/ChangePassword", Change("Heslo1234"));
            Assert.Equal("/Account/Profile", changed.Headers.Location?.OriginalString);

            var logout = await client.PostForm("/Account/UserHome", "/Account/Logout", new());
            Assert.Equal("/", logout.Headers.Location?.OriginalString);
            Assert.StartsWith("/Auth/Login", (await client.GetAsync("/Account/UserHome")).Headers.Location?.OriginalString);
            await _app.LoginAs(user, "JineHeslo77");
        }

        [Fact]
        public async Task UsersDeleteTheirOwnAccountButACoachWithClientsCannot()
        {
            var user = _app.AddUser("delete_me");
            var client = await _app.LoginAs(user);
            var deleted = await client.PostForm("/Account/UserHome", "/Account/DeleteAccount", new() { ["userId"] = user.Id.ToString() });
            Assert.Equal("/", deleted.Headers.Location?.OriginalString);
            Assert.False(_app.Db(db => db.Users.Any(u => u.Id == user.Id)));
            Assert.StartsWith("/Auth/Login", (await client.GetAsync("/Account/ChangePassword")).Headers.Location?.OriginalString);

            var coach = _app.AddUser("delete_coach", UserRole.Coach);
            var trainee = _app.AddUser("delete_trainee");
            _app.Db(db =>
            {
                db.Users.Find(trainee.Id).CoachId = coach.Id;
                db.TrainingDays.Add(new TrainingDay { Id = Guid.NewGuid(), ClientId = trainee.Id, CreatedByUserId = coach.Id, Date = DateTime.Today.AddDays(-2) });
                return db.SaveChanges();
            });
            var coachClient = await _app.LoginAs(coach);
            var home = await coachClient.GetAsync("/Account/UserHome");
            Assert.Contains("delete_trainee", await Text(home));

            var refused = await coachClient.PostForm("/Account/UserHome", "/Account/DeleteAccount", new() { ["userId"] = coach.Id.ToString() });
            Assert.Equal("/Account/Profile", refused.Headers.Location?.OriginalString);
            Assert.True(_app.Db(db => db.Users.Any(u => u.Id == coach.Id)));
        }

        [Fact]
        public async Task CoachRegistrationGoesToCheckoutAndOnlyAPaidSessionActivatesThePlan()
        {
            var client = _app.Browser();
            var email = "reg_coach@test.local";
            var step1 = await client.PostForm("/Auth/RegisterCoach", "/Auth/RegisterCoach", Registration("reg_coach", email, "Coach"));
            Assert.Equal("/Manage/SubscriptionForm", step1.Headers.Location?.OriginalString);
            var form = await client.GetAsync("/Manage/SubscriptionForm");
            var html = await Text(form);
            Assert.Contains("value=\"reg_coach\"", html);
            Assert.Contains("Premium", html);

            var fields = Registration("reg_coach", email, "Coach");
            fields["SubscriptionPlan"] = "0";
            var noPlan = await client.PostForm("/Auth/RegisterCoach", "/Manage/SubscriptionForm", fields);
            Assert.Contains("Vyberte předplatné.", await Text(noPlan));

            fields["SubscriptionPlan"] = "3";
            var checkout = await client.PostForm("/Auth/RegisterCoach", "/Manage/SubscriptionForm", fields);
            var sessionId = _app.Db(db => db.Users.Single(u => u.Email == email).PendingPaymentSessionId);
            Assert.Equal("https://checkout.test/" + sessionId, checkout.Headers.Location?.OriginalString);

            var unpaid = await client.GetAsync("/Auth/SubscriptionSuccess/" + sessionId);
            Assert.Equal("/Auth/SubscriptionFailed", unpaid.Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Auth/SubscriptionFailed")).StatusCode);
            Assert.Null(_app.Db(db => db.Users.Single(u => u.Email == email).SubscriptionId));

            AppFactory.Stripe.Paid.Add(sessionId);
            var paid = await client.GetAsync("/Auth/SubscriptionSuccess/" + sessionId);
            Assert.Equal(HttpStatusCode.OK, paid.StatusCode);
            var coach = _app.Db(db => db.Users.Single(u => u.Email == email));
            Assert.Equal((3, UserRole.Coach), (coach.SubscriptionId.Value, coach.Role));
            Assert.True(coach.SubscriptionEndDate > DateTime.UtcNow.AddDays(27));
        }

        [Fact]
        public async Task CoachWithAnExpiredPlanIsSentToRenewal()
        {
            var coach = _app.AddUser("expired_coach", UserRole.Coach);
            _app.Db(db => { db.Users.Find(coach.Id).SubscriptionEndDate = DateTime.UtcNow.AddDays(-1); return db.SaveChanges(); });
            var client = _app.Browser();
            var response = await Login(client, coach.Email, "Heslo1234");
            Assert.Equal("/Account/RenewSubscription", response.Headers.Location?.OriginalString);
            var page = await client.GetAsync("/Account/RenewSubscription");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("Obnovení předplatného", await Text(page));
        }
    }
}
