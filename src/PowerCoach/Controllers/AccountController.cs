/*
 * Serves the signed-in account pages: a home dashboard built from training days, subscription
 * renewal that hands off to a Stripe checkout, a profile page with lift history, profile editing
 * with picture upload, password change, logout and account deletion. Most actions find the account
 * by matching the identity's name to Username in the shared EF context, while ChangePassword uses
 * the NameIdentifier claim as a GUID. Renewal runs on a session key "RenewUserId" instead of a
 * login, and its POST stores the chosen plan and payment session on the user for the later success
 * step. Logout and self-deletion sign the browser out by deleting the "jwt" cookie.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using PowerCoach.Service;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using PowerCoach.Services;
using System.Collections.Generic;
using System.Security.Claims;
using System.Globalization;
using System.IO;


namespace PowerCoach.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user except the two RenewSubscription actions, which opt
    /// out with AllowAnonymous.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        private readonly PowerCoachDbContext _context;
        private readonly StripeService _stripeService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly ExerciseHistoryService _exerciseHistoryService;

        /// <summary>
        /// All four dependencies come from dependency injection and are only read afterwards.
        /// </summary>
        public AccountController(PowerCoachDbContext context, StripeService stripeService, IWebHostEnvironment webHostEnvironment, ExerciseHistoryService exerciseHistoryService)
        {
            _context = context;
            _stripeService = stripeService;
            _webHostEnvironment = webHostEnvironment;
            _exerciseHistoryService = exerciseHistoryService;
        }

        [HttpGet]
        public async Task<IActionResult> UserHome()
        {
            // If no row matches the identity's name, the user gets an error message and is sent
            // back to the login page.
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                TempData["Error"] = "Uživatel nebyl nalezen. Přihlaste se prosím znovu.";
                return RedirectToAction("Login", "Auth");
            }

            var today = DateTime.Today;
            // Loads at most one training day for this client dated today, with its exercises and
            // their details, so the view can list them without more queries; Date.Date compares
            // only the calendar day.
            var todayTraining = await _context.TrainingDays
                .Include(td => td.TrainingExercises)
                    .ThenInclude(te => te.Exercise) 
                .FirstOrDefaultAsync(td => td.ClientId == currentUser.Id && td.Date.Date == today);
            

            // The view reads these ViewBag entries directly; TodayTraining is null when
            // HasTrainingToday is false.
            ViewBag.HasTrainingToday = todayTraining != null;
            ViewBag.TodayTraining = todayTraining;

            ViewBag.CurrentUser = currentUser;

            // Najdi trenéra, pokud existuje
            if (currentUser.CoachId != null)
            {
                // If CoachId points to no existing row, CoachUsername is set to null.
                var coach = await _context.Users.FirstOrDefaultAsync(u => u.Id == currentUser.CoachId);
                ViewBag.CoachUsername = coach?.Username;
            }

            // Pokud je uživatel trenér
            if (currentUser.Role == UserRole.Coach)
            {
                // Runs only for coaches; each client below costs one or two more queries.
                var clients = await _context.Users
                    .Where(u => u.CoachId == currentUser.Id)
                    .ToListAsync();

                var clientsWithNoFutureTraining = new List<object>();
                // A training counts as upcoming only if its date is strictly after today plus
                // three days: with today the 10th, a session on the 13th doesn't count but one on
                // the 14th does.
                var afterThreshold = today.AddDays(3);

                foreach (var client in clients)
                {
                    // Only trainings created by this coach count, so sessions from any other
                    // creator neither hide nor add a client.
                    var hasFutureTraining = await _context.TrainingDays
                        .AnyAsync(t => t.ClientId == client.Id && t.CreatedByUser.Id == currentUser.Id && t.Date > afterThreshold);

                    if (!hasFutureTraining)
                    {
                        // Clients who never had a training from this coach are left out, so the
                        // list holds only clients with at least one past session and none beyond
                        // the threshold.
                        var lastTraining = await _context.TrainingDays
                            .Where(t => t.ClientId == client.Id && t.CreatedByUser.Id == currentUser.Id)
                            .OrderByDescending(t => t.Date)
                            .FirstOrDefaultAsync();

                        if (lastTraining != null)
                        {
                            // Anonymous objects, so the view must read ClientId, Username and
                            // LastTrainingDate dynamically.
                            clientsWithNoFutureTraining.Add(new
                            {
                                ClientId = client.Id,
                                Username = client.Username,
                                LastTrainingDate = lastTraining.Date
                            });
                        }
                    }
                }

                // Despite the key name, this list holds clients without an upcoming training.
                ViewBag.ClientsWithUpcomingTrainings = clientsWithNoFutureTraining;
            }
            else
            {
                // Non-coaches get an empty list so the view can loop over it without a null check.
                ViewBag.ClientsWithUpcomingTrainings = new List<object>();
            }

            return View();
        }

        /// <summary>
        /// The caller is identified by the session value "RenewUserId", which must be a GUID
        /// string.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public IActionResult RenewSubscription()
        {
            var renewUserId = HttpContext.Session.GetString("RenewUserId");
            // A missing or malformed session value sends the visitor to the login page.
            if (string.IsNullOrEmpty(renewUserId) || !Guid.TryParse(renewUserId, out var userId))
            {
                return RedirectToAction("Login", "Auth");
            }

            var user = _context.Users.FirstOrDefault(u => u.Id == userId);
            if (user == null)
            {
                return RedirectToAction("Login", "Auth");
            }

            // A user without a subscription gets plan 1 preselected.
            SubscriptionRenewalModel model = new SubscriptionRenewalModel()
            {
                CurrentSubscriptionPlan = user.SubscriptionId ?? 1
            };

            return View(model);
        }

        [AllowAnonymous]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RenewSubscription(SubscriptionRenewalModel model)
        {
            if (!ModelState.IsValid)
                return View(model);

            var renewUserId = HttpContext.Session.GetString("RenewUserId");
            // The session is checked again on POST, since it may have expired after the GET; here
            // failure goes to Home rather than Login.
            if (string.IsNullOrEmpty(renewUserId) || !Guid.TryParse(renewUserId, out _))
                return RedirectToAction("Index", "Home");

            try
            {
                // Returns the checkout URL and the payment session id together; any exception from
                // here on lands in the catch below.
                var (checkoutUrl, paymentSessionId) = _stripeService.CreateCheckoutSession(model.SubscriptionPlan);

                // Renewal state lives in TempData, the session and the user row, so the step after
                // checkout can find it by any of these.
                TempData["IsRenewal"] = true;
                HttpContext.Session.SetString("RenewalPaymentSession", paymentSessionId);
                // Guid.Parse can't throw here because TryParse already accepted the same string.
                var renewUser = _context.Users.Find(Guid.Parse(renewUserId));
                if (renewUser != null)
                {
                    // SubscriptionSuccess finds the user by this session and activates this plan.
                    renewUser.PendingSubscriptionId = model.SubscriptionPlan;
                    renewUser.PendingPaymentSessionId = paymentSessionId;
                    // Saved before the redirect so the pending plan survives the trip to checkout;
                    // if the user row is gone, checkout still proceeds with nothing stored.
                    _context.SaveChanges();
                }

                return Redirect(checkoutUrl);
            }
            catch (Exception)
            {
                // Any failure, from Stripe or from saving, re-shows the form with one general
                // error.
                ModelState.AddModelError("", "Při zpracování obnovení předplatného došlo k chybě.");
                return View(model);
            }
        }

        [HttpGet]
        public async Task<IActionResult> Profile()
        {
            string username = User.Identity?.Name;
            if (string.IsNullOrEmpty(username))
            {
                // Without a name claim no lookup is possible, so the request gets 401.
                return Unauthorized();
            }

            // Loads the viewer with their coach; the profile shown below is the same user,
            // reloaded with more related data.
            var currentUser = await _context.Users.Include(u => u.Coach).FirstOrDefaultAsync(u => u.Username == username);
            if (currentUser == null)
            {
                return NotFound("User not found");
            }

            // Loads subscription, clients and received comments with each comment's author for the
            // profile page.
            var user = await _context.Users
                .Include(u => u.Subscription)
                .Include(u => u.Clients)
                .Include(u => u.Comments)
                .ThenInclude(c => c.Author)
                .FirstOrDefaultAsync(u => u.Id == currentUser.Id);


            if (user == null)
            {
                return NotFound();
            }
            else
            {
                // Each lift lookup reads all exercises into memory and matches a name substring
                // case-insensitively; the first match in the returned order wins.
                var benchPressExercise = _context.Exercises
                    .ToList()
                    .FirstOrDefault(e => e.Name != null && e.Name.Contains("Bench press", StringComparison.OrdinalIgnoreCase));

                var deadliftExercise = _context.Exercises
                    .ToList()
                    .FirstOrDefault(e => e.Name != null && e.Name.Contains("Mrtvý tah", StringComparison.OrdinalIgnoreCase));

                var squatExercise = _context.Exercises
                    .ToList()
                    .FirstOrDefault(e => e.Name != null && e.Name.Contains("Dřep", StringComparison.OrdinalIgnoreCase));

                // WeightString uses one decimal with a comma whatever the culture, so 80 becomes
                // "80,0"; ReceivedComments are newest first and empty when none are loaded.
                var viewModel = new UserProfileViewModel
                {
                    User = user,
                    CurrentUser = currentUser,

                    ReceivedComments = user.Comments?
                        .OrderByDescending(c => c.CreatedAt)
                        .ToList() ?? new List<Comment>(),

                    IsCurrentUserCoach = currentUser.CoachId.HasValue ? currentUser.CoachId.Value == user.Id : false,

                    NewProfileDescription = user.ProfileDescription,

                    WeightString = user.Weight.HasValue ? user.Weight.Value.ToString("F1").Replace(".", ",") : null
                };

                // Each lift gets five calls: best result, max history, and set history for 1, 3
                // and 5 reps; a lift with no matching exercise leaves those properties at their
                // defaults.
                if (benchPressExercise != null)
                {
                    viewModel.BenchPressRecord = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, benchPressExercise.Id);
                    viewModel.BenchPressMaxHistory = await _exerciseHistoryService.GetExerciseHistory(user.Id, benchPressExercise.Id);
                    viewModel.BenchPressSet1Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 1);
                    viewModel.BenchPressSet3Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 3);
                    viewModel.BenchPressSet5Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 5);
                }

                // Same five calls as above, for the deadlift exercise.
                if (deadliftExercise != null)
                {
                    viewModel.DeadliftRecord = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, deadliftExercise.Id);
                    viewModel.DeadliftMaxHistory = await _exerciseHistoryService.GetExerciseHistory(user.Id, deadliftExercise.Id);
                    viewModel.DeadliftSet1Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 1);
                    viewModel.DeadliftSet3Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 3);
                    viewModel.DeadliftSet5Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 5);
                }

                // Same five calls as above, for the squat exercise.
                if (squatExercise != null)
                {
                    viewModel.SquatRecord = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, squatExercise.Id);
                    viewModel.SquatMaxHistory = await _exerciseHistoryService.GetExerciseHistory(user.Id, squatExercise.Id);
                    viewModel.SquatSet1Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, squatExercise.Id, 1);
                    viewModel.SquatSet3Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, squatExercise.Id, 3);
                    viewModel.SquatSet5Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, squatExercise.Id, 5);
                }

                return View(viewModel);
            }

        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateProfile(UserProfileViewModel model)
        {
            string username = User.Identity?.Name;
            if (string.IsNullOrEmpty(username))
            {
                return Unauthorized();
            }

            // Unlike Profile, a missing user here gets a bare 404 with no message.
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Username == username);
            if (user == null)
            {
                return NotFound();
            }

            try
            {
                string oldImagePath = null;
                // The description is always replaced, so clearing the field clears it.
                user.ProfileDescription = model.NewProfileDescription;
                // Gender changes only when the form sends a value.
                if (model.Gender.HasValue) user.Gender = model.Gender.Value;

                if (!string.IsNullOrWhiteSpace(model.WeightString))
                {
                    // A comma is turned into a dot before an invariant parse, so "82,5" becomes
                    // 82.5 and is stored rounded to one decimal; text that fails to parse leaves
                    // the weight unchanged.
                    string normalizedWeight = model.WeightString.Replace(',', '.');
                    if (double.TryParse(normalizedWeight, NumberStyles.Any, CultureInfo.InvariantCulture, out double weightValue))
                    {
                        user.Weight = Math.Round(weightValue, 1);
                    }
                }

                if (model.ProfilePicture != null && model.ProfilePicture.Length > 0)
                {
                    // Checks only the lowercased file-name extension, so "photo.JPG" passes.
                    var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    var fileExtension = Path.GetExtension(model.ProfilePicture.FileName).ToLowerInvariant();

                    // This early return and the size check below happen before saving, so
                    // description, gender and weight edits from the same form are also discarded.
                    if (!allowedExtensions.Contains(fileExtension))
                    {
                        TempData["Error"] = "Povolené jsou pouze obrázky (jpg, jpeg, png, gif).";
                        return RedirectToAction(nameof(Profile));
                    }

                    // The limit is 5 × 1024 × 1024 = 5,242,880 bytes.
                    if (model.ProfilePicture.Length > 5 * 1024 * 1024)
                    {
                        TempData["Error"] = "Velikost obrázku nesmí překročit 5MB.";
                        return RedirectToAction(nameof(Profile));
                    }

                    // The folder under the web root is created on first upload.
                    var uploadsPath = Path.Combine(_webHostEnvironment.WebRootPath, "uploads", "profiles");
                    if (!Directory.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }

                    if (!string.IsNullOrEmpty(user.ProfilePictureUrl))
                    {
                        // The stored URL is web-root-relative, so "/uploads/profiles/a.png" maps
                        // to WebRootPath/uploads/profiles/a.png; deletion waits until after
                        // saving.
                        oldImagePath = Path.Combine(_webHostEnvironment.WebRootPath, user.ProfilePictureUrl.TrimStart('/'));
                    }

                    // User id plus a fresh GUID gives each upload a new name and URL, so it never
                    // overwrites the picture still in use.
                    var fileName = $"{user.Id}_{Guid.NewGuid()}{fileExtension}";
                    var filePath = Path.Combine(uploadsPath, fileName);

                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await model.ProfilePicture.CopyToAsync(stream);
                    }

                    // The stored URL is relative to the web root and matches the folder written
                    // above.
                    user.ProfilePictureUrl = "/uploads/profiles/" + fileName;
                }

                await _context.SaveChangesAsync();
                // The old picture is deleted only after the new one is written and its URL saved.
                if (oldImagePath != null && System.IO.File.Exists(oldImagePath))
                {
                    System.IO.File.Delete(oldImagePath);
                }
                TempData["Success"] = "Profil byl úspěšně aktualizován.";
            }
            catch (Exception ex)
            {
                // On any failure the exception message is shown with the error text and the user
                // returns to the profile page.
                TempData["Error"] = "Nastala chyba při aktualizaci profilu: " + ex.Message;
            }

            return RedirectToAction(nameof(Profile));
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
            if (!ModelState.IsValid) return View(model);

            // The NameIdentifier claim is parsed as the user's GUID primary key.
            var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
            var user = await _context.Users.FindAsync(Guid.Parse(userId));

            if (user == null)
            {
                return Unauthorized();
            }
            
            // The typed current password is checked against the stored BCrypt hash; a mismatch
            // re-shows the form without changing anything.
            if (!BCrypt.Net.BCrypt.Verify(model.CurrentPassword, user.PasswordHash))
            {
                ModelState.AddModelError("", "Současné heslo není správné.");
                return View(model);
            }

            // HashPassword makes a new salt, so the stored hash changes even if the password is
            // the same.
            user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(model.NewPassword);

            await _context.SaveChangesAsync();

            TempData["Message"] = "Heslo bylo úspěšně změněno.";
            return RedirectToAction("Profile");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Logout()
        {
            // Signing out only removes the "jwt" cookie on this browser; nothing is changed on the
            // server.
            Response.Cookies.Delete("jwt");
            return RedirectToAction("Index", "Home");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAccount(Guid userId)
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);

            // A user may delete only their own account; admins may delete any account.
            if (currentUser == null || (currentUser.Id != userId && currentUser.Role != UserRole.Admin))
            {
                return Forbid();
            }

            var userToDelete = await _context.Users.FindAsync(userId);

            if (userToDelete == null)
            {
                return NotFound();
            }

            // A coach's account is kept while any user still has them as CoachId.
            if (userToDelete.Role == UserRole.Coach)
            {
                var activeClients = await _context.Users
                    .Where(u => u.CoachId == userToDelete.Id)
                    .ToListAsync();

                if (activeClients.Any())
                {
                    TempData["Error"] = "Nelze smazat účet, protože máte aktivní klienty. Nejprve musíte ukončit spolupráci se všemi klienty.";
                    return RedirectToAction("Profile");
                }
            }

            try
            {
                // Removes the row; on failure the catch shows the exception message on the profile
                // page.
                _context.Users.Remove(userToDelete);
                await _context.SaveChangesAsync();

                // Self-deletion also removes the "jwt" cookie; an admin deleting someone else
                // returns to the admin user list.
                if (currentUser.Id == userId)
                {
                    Response.Cookies.Delete("jwt");
                    return RedirectToAction("Index", "Home");
                }

                return RedirectToAction(nameof(AdminController.UsersList), "Admin");
            }
            catch (Exception ex)
            {
                TempData["Error"] = "Nepodařilo se smazat účet: " + ex.Message;
                return RedirectToAction("Profile");
            }
        }
    }
}
