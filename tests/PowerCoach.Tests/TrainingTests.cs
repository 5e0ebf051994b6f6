/*
 * Covers the exercise library, training planning by coaches and by clients for themselves, profile
 * editing and the bench-press leaderboard. Helpers build the data the tests need. Client adds a
 * user and sets their coach and body weight, Bench finds or creates the bench press exercise once,
 * and CompletedBench stores a finished one-set training from yesterday. TrainingFields builds the
 * indexed form fields that bind to a training's first exercise and its sets, and callers add
 * ClientId, ExerciseId or Id as each action needs. Assertions compare pages, redirects and status
 * codes with the rows stored.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using PowerCoach.Models;

namespace PowerCoach.Tests
{
    public class TrainingTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;
        /// <summary>
        /// Static, so the bench exercise id survives between tests: xUnit creates a new instance of
        /// the class for every test, while all of them share one fixture's data.
        /// </summary>
        private static Guid? _benchId;

        public TrainingTests(AppFactory app) => _app = app;

        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        /// <summary>The app uses the first exercise whose name contains "Bench press"; made once.</summary>
        private Guid Bench() => _benchId ??= _app.Db(db =>
        {
            // ToList loads every exercise first, so the case-insensitive Contains runs in memory
            // on the loaded list.
            var existing = db.Exercises.ToList().FirstOrDefault(e => e.Name.Contains("Bench press", StringComparison.OrdinalIgnoreCase));
            if (existing != null) return existing.Id;
            // When none exists, the new exercise is credited to the first admin, like the other
            // admin exercises.
            var bench = new Exercise { Id = Guid.NewGuid(), Name = "Bench press", Description = "", CreatedByUserId = db.Users.First(u => u.Role == UserRole.Admin).Id };
            db.Exercises.Add(bench);
            db.SaveChanges();
            return bench.Id;
        });

        private User Client(string prefix, Guid? coachId = null, double? weight = null)
        {
            var user = _app.AddUser(Unique(prefix));
            // CoachId and Weight are written even when null, so the defaults leave the user
            // without a coach or body weight.
            _app.Db(db => { var u = db.Users.Find(user.Id); u.CoachId = coachId; u.Weight = weight; return db.SaveChanges(); });
            return user;
        }

        /// <summary>Stores a completed training of one bench set for the client.</summary>
        private void CompletedBench(Guid clientId, double weight, int reps = 1) => _app.Db(db =>
        {
            // The training is dated yesterday, is marked IsCompleted and uses the Bench()
            // exercise. The profile record and leaderboard tests rely on exactly these three
            // facts.
            var day = new TrainingDay { Id = Guid.NewGuid(), Date = DateTime.Today.AddDays(-1), ClientId = clientId, IsCompleted = true, Notes = "" };
            var te = new TrainingExercise { Id = Guid.NewGuid(), TrainingDayId = day.Id, ExerciseId = Bench(), Notes = "" };
            te.Sets.Add(new ExerciseSet { Id = Guid.NewGuid(), SetOrder = 1, Repetitions = reps, Weight = weight, Notes = "" });
            day.TrainingExercises.Add(te);
            db.TrainingDays.Add(day);
            return db.SaveChanges();
        });

        /// <summary>
        /// Example: sets (1, "100") and (3, "90") give ExerciseSets[0] with SetOrder "1",
        /// Repetitions "1" and Weight "100", and ExerciseSets[1] with "2", "3" and "90". Weight
        /// stays a string so callers choose its text form.
        /// </summary>
        private static Dictionary<string, string> TrainingFields(string date, params (int Reps, string Weight)[] sets)
        {
            var fields = new Dictionary<string, string> { ["Date"] = date, ["Notes"] = "Těžký den" };
            for (var j = 0; j < sets.Length; j++)
            {
                // Indices run 0, 1, 2 without gaps, since MVC model binding of an indexed list
                // stops at the first missing index.
                var p = $"Exercises[0].ExerciseSets[{j}].";
                fields[p + "SetOrder"] = (j + 1).ToString();
                fields[p + "Repetitions"] = sets[j].Reps.ToString();
                fields[p + "Weight"] = sets[j].Weight;
                fields[p + "RestTime"] = "120";
                fields[p + "Notes"] = "";
            }
            return fields;
        }

        [Fact]
        public async Task LibraryAddsOwnExercisesAndListsOnlyOwnCoachsAndAdmins()
        {
            var coach = _app.AddUser(Unique("libcoach"), UserRole.Coach);
            var user = Client("libuser", coach.Id);
            var other = Client("libother");
            // Exercises are created for the admin, for the user's coach and for an unrelated user;
            // the user then adds one of their own.
            string adminName = Unique("AdminCvik"), coachName = Unique("TrenerCvik"), otherName = Unique("CiziCvik"), ownName = Unique("MujCvik");
            _app.Db(db =>
            {
                var adminId = db.Users.First(u => u.Role == UserRole.Admin).Id;
                db.Exercises.AddRange(
                    new Exercise { Id = Guid.NewGuid(), Name = adminName, CreatedByUserId = adminId },
                    new Exercise { Id = Guid.NewGuid(), Name = coachName, CreatedByUserId = coach.Id },
                    new Exercise { Id = Guid.NewGuid(), Name = otherName, CreatedByUserId = other.Id });
                return db.SaveChanges();
            });
            var client = await _app.LoginAs(user);

            // A blank name is refused by redirecting back to the library with an error shown
            // there, and no exercise is stored for the user.
            var empty = await client.PostForm("/Library", "/Library/Add", new() { ["Name"] = " ", ["Description"] = "x" });
            Assert.Equal("/Library", empty.Headers.Location?.OriginalString);
            Assert.Contains("Zadejte název cviku.", WebUtility.HtmlDecode(await client.GetStringAsync("/Library")));
            Assert.False(_app.Db(db => db.Exercises.Any(e => e.CreatedByUserId == user.Id)));

            await client.PostForm("/Library", "/Library/Add", new() { ["Name"] = ownName, ["Description"] = "Popis" });
            Assert.Equal(user.Id, _app.Db(db => db.Exercises.Single(e => e.Name == ownName).CreatedByUserId));

            // The library lists the user's own exercises, the admin's and their own coach's, but
            // not another user's.
            var page = await client.GetStringAsync("/Library/Index");
            Assert.Contains(ownName, page);
            Assert.Contains(adminName, page);
            Assert.Contains(coachName, page);
            Assert.DoesNotContain(otherName, page);
        }

        [Fact]
        public async Task CoachPlansTrainingForClientWhoSeesAndCompletesItWhileStrangerGets404()
        {
            var coach = _app.AddUser(Unique("trcoach"), UserRole.Coach);
            var user = Client("trclient", coach.Id);
            var stranger = Client("trstranger");
            var coachClient = await _app.LoginAs(coach);

            // The coach's training form offers the coach's client as a selectable value.
            var form = await coachClient.GetStringAsync("/Training/Create");
            Assert.Contains($"value=\"{user.Id}\"", form);
            // Two sets dated today: 1 rep at 100, then 3 reps at 90.
            var fields = TrainingFields(DateTime.Today.ToString("yyyy-MM-dd"), (1, "100"), (3, "90"));
            fields["ClientId"] = user.Id.ToString();
            fields["Exercises[0].ExerciseId"] = Bench().ToString();
            fields["Exercises[0].Notes"] = "Pauza na hrudi";
            var created = await coachClient.PostForm("/Training/Create", "/Training/Create", fields);
            Assert.Equal("/Training", created.Headers.Location?.OriginalString);
            // Neither the coach nor another user may plan a training for someone who is not theirs.
            fields["ClientId"] = stranger.Id.ToString();
            Assert.Equal(HttpStatusCode.Forbidden, (await coachClient.PostForm("/Training/Create", "/Training/Create", fields)).StatusCode);
            fields["ClientId"] = user.Id.ToString();
            Assert.Equal(HttpStatusCode.Forbidden, (await (await _app.LoginAs(stranger)).PostForm("/Training/Create", "/Training/Create", fields)).StatusCode);
            // Neither refused post stored a training for the stranger. The user has only the
            // training created above, so Single finds it.
            Assert.False(_app.Db(db => db.TrainingDays.Any(t => t.ClientId == stranger.Id)));

            var training = _app.Db(db => db.TrainingDays.Single(t => t.ClientId == user.Id));
            // CreatedByUserId records the coach who planned the training, not the client.
            Assert.Equal(coach.Id, training.CreatedByUserId);
            // Sets are read back ordered by SetOrder, so 100 then 90 matches the posted order.
            Assert.Equal(new[] { 100.0, 90.0 }, _app.Db(db => db.ExerciseSets.Where(s => db.TrainingExercises.Any(te => te.Id == s.TrainingExerciseId && te.TrainingDayId == training.Id)).OrderBy(s => s.SetOrder).Select(s => s.Weight).ToList()));
            var coachIndex = await coachClient.GetStringAsync("/Training/Index");
            Assert.Contains(user.Username, coachIndex);
            Assert.Contains(training.Id.ToString(), coachIndex);

            var userClient = await _app.LoginAs(user);
            Assert.Contains(training.Id.ToString(), await userClient.GetStringAsync("/Training"));
            Assert.Contains("Bench press", await userClient.GetStringAsync($"/Training/Details/{training.Id}"));
            var strangerClient = await _app.LoginAs(stranger);
            // The stranger gets 404 rather than 403 for another client's training, and the
            // training is absent from their list.
            Assert.Equal(HttpStatusCode.NotFound, (await strangerClient.GetAsync($"/Training/Details/{training.Id}")).StatusCode);
            Assert.DoesNotContain(training.Id.ToString(), await strangerClient.GetStringAsync("/Training"));

            // Completing as the client sets IsCompleted and redirects to the training list.
            var completed = await userClient.PostForm($"/Training/Details/{training.Id}", "/Training/CompleteTraining", new() { ["id"] = training.Id.ToString() });
            Assert.Equal("/Training", completed.Headers.Location?.OriginalString);
            Assert.True(_app.Db(db => db.TrainingDays.Single(t => t.Id == training.Id).IsCompleted));
        }

        [Fact]
        public async Task UpdateTrainingReplacesSetsAndDeleteTrainingRemovesIt()
        {
            // A user without a coach may plan for themselves, with ClientId set to their own id.
            var user = Client("upduser");
            var client = await _app.LoginAs(user);
            var fields = TrainingFields("2027-01-10", (1, "100"), (1, "105"));
            fields["ClientId"] = user.Id.ToString();
            fields["Exercises[0].ExerciseId"] = Bench().ToString();
            await client.PostForm("/Training/Create", "/Training/Create", fields);
            var id = _app.Db(db => db.TrainingDays.Single(t => t.ClientId == user.Id).Id);
            // The details page is an edit form with indexed field names, so a field for the second
            // set's weight shows that both sets were loaded.
            Assert.Contains("Exercises[0].ExerciseSets[1].Weight", await client.GetStringAsync($"/Training/Details/{id}"));

            // The update posts one set of 5 reps at 80 and a date one day later. The stored sets
            // are replaced, so exactly one set remains and the date moves.
            var update = TrainingFields("2027-01-11", (5, "80"));
            update["Id"] = id.ToString();
            update["Exercises[0].ExerciseId"] = Bench().ToString();
            var updated = await client.PostForm($"/Training/Details/{id}", "/Training/UpdateTraining", update);
            Assert.Equal("/Training", updated.Headers.Location?.OriginalString);
            var sets = _app.Db(db => db.ExerciseSets.Where(s => db.TrainingExercises.Any(te => te.Id == s.TrainingExerciseId && te.TrainingDayId == id)).ToList());
            Assert.Equal((5, 80.0), (sets.Single().Repetitions, sets.Single().Weight));
            Assert.Equal(new DateTime(2027, 1, 11), _app.Db(db => db.TrainingDays.Single(t => t.Id == id).Date));

            // An update that fails on an unknown exercise keeps the stored exercises and sets.
            update["Exercises[0].ExerciseId"] = Guid.NewGuid().ToString();
            await client.PostForm($"/Training/Details/{id}", "/Training/UpdateTraining", update);
            // After the failed update, the single stored set is still there.
            Assert.Equal(1, _app.Db(db => db.ExerciseSets.Count(s => db.TrainingExercises.Any(te => te.Id == s.TrainingExerciseId && te.TrainingDayId == id))));

            // Deleting removes the training day together with its training exercises.
            await client.PostForm($"/Training/Details/{id}", "/Training/DeleteTraining", new() { ["id"] = id.ToString() });
            Assert.False(_app.Db(db => db.TrainingDays.Any(t => t.Id == id) || db.TrainingExercises.Any(te => te.TrainingDayId == id)));
        }

        [Fact]
        public async Task ProfileSavesWeightAndGenderRefusesBadPicturesAndShowsBenchRecord()
        {
            var user = Client("profuser");
            // Two completed trainings: 117.5 for one rep and 130 for three reps. The test expects
            // the profile record to be 117.5 kg, so the three-rep set does not count.
            CompletedBench(user.Id, 117.5);
            CompletedBench(user.Id, 130, reps: 3);
            var client = await _app.LoginAs(user);

            var page = await client.GetStringAsync("/Account/Profile");
            // Replace turns a decimal comma into a point, so the check holds in whichever culture
            // the number is formatted.
            Assert.Contains("117.5 kg", page.Replace(",", "."));
            Assert.DoesNotContain("130 kg", page);

            // "82,46" uses a decimal comma and is expected to be stored as 82.5, rounded to one
            // decimal. Gender binds from its enum name.
            var saved = await client.PostForm("/Account/Profile", "/Account/UpdateProfile", new() { ["NewProfileDescription"] = "Silák", ["WeightString"] = "82,46", ["Gender"] = "Female" });
            Assert.Equal("/Account/Profile", saved.Headers.Location?.OriginalString);
            var stored = _app.Db(db => db.Users.Find(user.Id));
            Assert.Equal((82.5, Gender.Female, "Silák"), (stored.Weight, stored.Gender, stored.ProfileDescription));

            // Two uploads are rejected: a .txt name, and a .jpg of 5 * 1024 * 1024 + 1 = 5,242,881
            // bytes, one byte over 5 MB. Neither sets a picture URL.
            Assert.Contains("Povolené jsou pouze obrázky", await UploadPicture(client, "notes.txt", 10));
            Assert.Contains("Velikost obrázku nesmí překročit 5MB.", await UploadPicture(client, "big.jpg", 5 * 1024 * 1024 + 1));
            Assert.Null(_app.Db(db => db.Users.Find(user.Id).ProfilePictureUrl));
        }

        /// <summary>
        /// Builds the multipart body by hand. The antiforgery token is taken from the profile page
        /// with a regex and sent as a field next to ProfilePicture. The file always has the given
        /// size and an application/octet-stream content type, so only the name and size differ
        /// between calls. Returns the decoded profile page after the redirect, so its messages can
        /// be checked.
        /// </summary>
        private static async Task<string> UploadPicture(HttpClient client, string fileName, int size)
        {
            var html = await client.GetStringAsync("/Account/Profile");
            var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var file = new ByteArrayContent(new byte[size]);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var content = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { file, "ProfilePicture", fileName } };
            var response = await client.PostAsync("/Account/UpdateProfile", content);
            Assert.Equal("/Account/Profile", response.Headers.Location?.OriginalString);
            return WebUtility.HtmlDecode(await client.GetStringAsync("/Account/Profile"));
        }

        [Fact]
        public async Task LeaderboardRanksClientsOfTheChosenWeightClass()
        {
            // Weights 80 and 82 are expected to fall in the 83 kg class and 100 to fall outside
            // it. Ranking is by bench weight, so 150 comes before 140.
            var lighter = Client("lbA", weight: 80);
            var heavier = Client("lbB", weight: 82);
            var outside = Client("lbC", weight: 100);
            CompletedBench(lighter.Id, 150);
            CompletedBench(heavier.Id, 140);
            CompletedBench(outside.Id, 200);
            var client = await _app.LoginAs(lighter);

            var page = await client.GetStringAsync("/Liederboard?category=bench&gender=male&weightClass=83kg");
            // IndexOf returns -1 for a missing name, so a > 0 also proves the first user was
            // listed, and b > a places them above the second.
            var a = page.IndexOf(lighter.Username);
            var b = page.IndexOf(heavier.Username);
            Assert.True(a > 0 && b > a, "150 kg is ranked above 140 kg");
            Assert.DoesNotContain(outside.Username, page);
            // With no gender filter, the 100 kg lifter appears in the 105kg class.
            Assert.Contains(outside.Username, await client.GetStringAsync("/Liederboard?category=bench&weightClass=105kg"));
        }
    }
}
