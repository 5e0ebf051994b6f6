/*
 * Serves the signed-in user's account pages: picking a home page by role claim, subscription
 * renewal, viewing and updating the profile, changing the password and deleting the account. A
 * profile update does not edit the coach or swimmer record in place. It retires the active record,
 * the one with a null EndDate, and inserts a new one stamped with the same UtcNow. It also copies
 * the form fields onto the user row and commits everything in one SaveChangesAsync. Results reach
 * the next request through TempData: status messages and, when a swimmer has several coaches, the
 * serialized profile model.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Controllers
{
    [Authorize]
    public partial class AccountController : Controller
    {
        /// <summary>
        /// Routes by the "role" claim alone: "Client" and "Swimmers" share the client home and
        /// "Coach" gets the coach home. A missing or empty claim goes straight to Login, while any
        /// other value, for example "Admin", first deletes the "jwt" cookie.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> UserHome()
        {
            // Get current user's claims
            var userRole = User.FindFirst("role")?.Value;

            if (string.IsNullOrEmpty(userRole))
            {
                // If role claim is missing, redirect to login
                return RedirectToAction("Login", "Auth");
            }

            // Route to appropriate home page based on role
            if (userRole == "Client" || userRole == "Swimmers")
            {
                return RedirectToAction("ClientHome", "Client");
            }
            else if (userRole == "Coach")
            {
                return RedirectToAction("CoachHome", "Coach");
            }
            // For unknown roles, drop the JWT cookie (the bearer scheme cannot sign out) and redirect to login
            Response.Cookies.Delete("jwt");
            return RedirectToAction("Login", "Auth");
        }

        /// <summary>
        /// Anonymous access matters because AuthController.Login sends users whose subscription
        /// expired here before they hold a token.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public IActionResult RenewSubscription()
        {
            return View();
        }

        [AllowAnonymous]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RenewSubscription(SubscriptionRenewalModel model)
        {
            // An invalid post redisplays the form with the posted model, so entries and validation
            // errors stay. A valid one redirects to the coach home with a TempData message.
            if (ModelState.IsValid)
            {
                TempData["Message"] = "Vaše předplatné bylo úspěšně prodlouženo.";
                return RedirectToAction("CoachHome", "Coach");
            }

            return View(model);
        }

        [Authorize]
        [HttpGet]
        public async Task<IActionResult> Profile()
        {
            // Looks the user up by the id from GetUserId and returns 404 if none is found; the
            // view model carries six of the user's fields, Role included.
            var userId = GetUserId();
            var user = await Services.UserQueryService.GetUserById(userId);

            if (user == null)
                return NotFound();

            var model = new UserProfileViewModel
            {
                UserId = user.Id,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                Phone = user.Phone,
                Role = user.Role,
            };

            return View(model);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateProfile(UserProfileViewModel model)
        {
            if (ModelState.IsValid)
            {
                var userId = GetUserId();
                User? userFromDb = null;
                // The user row is found by parsing the "userId" claim, while the coach and swimmer
                // queries below use GetUserId. A missing or non-Guid claim leaves userFromDb null
                // and yields 404.
                if (Guid.TryParse(User.FindFirst("userId")?.Value, out var userFromDbId))
                    userFromDb = ApplicationDbContext.Context.Users
                        .FirstOrDefault(u => u.Id == userFromDbId);

                if (userFromDb == null)
                    return NotFound();

                // The duplicate check runs only when the email changed and excludes the user's own
                // row. Keeping the same address skips the query; switching to an address another
                // user holds puts an error on Email and re-renders Profile without saving.
                if (userFromDb.Email != model.Email &&
                    await ApplicationDbContext.Context.Users.AnyAsync(
                        u => u.Email == model.Email && userFromDbId != u.Id))
                {
                    ModelState.AddModelError("Email", "Tento email už je v našem systému zaregistrován.");
                    return View("Profile", model);
                }

                // One timestamp is shared, so the old record's EndDate equals the new record's
                // StartDate exactly.
                var now = DateTime.UtcNow;

                // Only the "Coach" and "Swimmers" role values have a branch; every other value,
                // "Client" included, ends in 400 BadRequest.
                if (User.FindFirst("role")?.Value == "Coach")
                {
                    // The active coach record is the one with a null EndDate. Without one, the
                    // update stops with 404 before the user row is touched.
                    var coach = await ApplicationDbContext.Context.Coaches
                        .FirstOrDefaultAsync(u => u.PersonId == userId && u.EndDate == null);

                    if (coach == null) return NotFound();

                    var newCoach = new Coach
                    {
                        Id = Guid.NewGuid(),
                        PersonId = userFromDbId,
                        ClubId = null,
                        StartDate = now,
                    };

                    // The old coach profile ends where the new one starts.
                    coach.EndDate = now;
                    // These assignments only change the tracked entity; they reach the database
                    // together with the coach changes in the single SaveChangesAsync below.
                    userFromDb.FirstName = model.FirstName;
                    userFromDb.LastName = model.LastName;
                    userFromDb.Email = model.Email;
                    userFromDb.Phone = model.Phone;

                    ApplicationDbContext.Context.Coaches.Add((newCoach));
                    ApplicationDbContext.Context.Coaches.Update(coach);
                    await ApplicationDbContext.Context.SaveChangesAsync();
                }
                else if (User.FindFirst("role")?.Value == "Swimmers")
                {
                    // Coachs must be loaded here: its count chooses the branch below, and the
                    // collection is copied into the new record.
                    var swimmer = await ApplicationDbContext.Context.Swimmers
                        .Include(s => s.Coachs)
                        .Include(s => s.Club)
                        .FirstOrDefaultAsync(u => u.PersonId == userId && u.EndDate == null);
                    if (swimmer == null) return NotFound();
                    var coachCount = swimmer.Coachs.Count;
                    Coach coach;

                    // Zero coaches re-renders Profile with an error, exactly one is used directly,
                    // and two or more hand off to SelectCoach. In that last case the model travels
                    // as JSON in TempData and nothing has been saved yet, so the old swimmer
                    // record is still active.
                    if (coachCount == 0)
                    {
                        ModelState.AddModelError("Swimmers", "Nemáte přiřazeného trenéra. Nelze vytvořit nový profil.");
                        return View("Profile", model);
                    }
                    if (coachCount > 1)
                    {
                        // More than one coach - coach selection needed
                        // Store the data temporarily and redirect to coach selection
                        TempData["ProfileUpdateModel"] = System.Text.Json.JsonSerializer.Serialize(model);
                        return RedirectToAction("SelectCoach");
                    }
                    else
                    {
                        // Exactly one coach - use it
                        coach = swimmer.Coachs.First();
                    }

                    // The new record copies club, labels and the coach list from the old one; the
                    // collection spread builds a new list holding the same Coach entities.
                    var newSwimmer = new Swimmer
                    {
                        Id = Guid.NewGuid(),
                        PersonId = userFromDbId,
                        StartDate = now,
                        ClubId = swimmer.ClubId,
                        ClubLabel = swimmer.ClubLabel,
                        CoatchesClubLabel = swimmer.CoatchesClubLabel,
                        CoatchLabel = swimmer.CoatchLabel,
                        Coachs = [.. swimmer.Coachs],
                    };

                    coach.Swimmers.Add(newSwimmer);
                    userFromDb.FirstName = model.FirstName;
                    userFromDb.LastName = model.LastName;
                    userFromDb.Email = model.Email;
                    userFromDb.Phone = model.Phone;

                    // Unlike the coach branch, which ends the old record with an EndDate, this
                    // branch deletes the old swimmer record.
                    ApplicationDbContext.Context.Swimmers.Add(newSwimmer);
                    ApplicationDbContext.Context.Swimmers.Update(swimmer);
                    ApplicationDbContext.Context.Swimmers.Update(newSwimmer);
                    ApplicationDbContext.Context.Coaches.Update(coach);
                    // Removed after the updates, which would otherwise mark the old profile modified again.
                    ApplicationDbContext.Context.Remove(swimmer);
                    await ApplicationDbContext.Context.SaveChangesAsync();
                }
                else
                {
                    return BadRequest();
                }

                // Both role branches end here; redirecting to the Profile GET means a browser
                // reload does not resend the form.
                TempData["Message"] = "Osobní údaje nově vytvořeny a manažer je bude potvrzovat.";
                return RedirectToAction("Profile");
            }

            return View("Profile", model);
        }

        [Authorize]
        [HttpGet]
        public IActionResult ChangePassword()
        {
            return View();
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ChangePassword(ChangePasswordModel model)
        {
            if (ModelState.IsValid)
            {
                // Get the user id from JWT claims
                var userId = GetUserId();

                var user = await Services.UserAuthService.GetUserById(userId);

                // The current password is checked by hashing it with PasswordHelper.HashPassword
                // and comparing the result with the stored hash. An unknown user and a wrong
                // password give the same error on CurrentPassword.
                if (user == null || user.PasswordHash != PasswordHelper.HashPassword(model.CurrentPassword))
                {
                    ModelState.AddModelError("CurrentPassword", "Aktuální heslo není správné.");
                    return View(model);
                }

                // Update password
                await Services.UserAuthService.ChangePassword(userId, model);

                TempData["Message"] = "Heslo bylo úspěšně změněno.";
                return RedirectToAction("Profile");
            }

            return View(model);
        }


        /// <summary>
        /// Redirects to Login. DeleteAccount reuses this result, so its TempData message carries
        /// over to the next request.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Logout()
        {
            return RedirectToAction("Login", "Auth");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAccount(Guid userId)
        {
            await Services.UserAuthService.Delete(GetUserId());

            TempData["Message"] = "Termín odstranění účtu je nastaven.";
            return Logout();
        }
    }
}
