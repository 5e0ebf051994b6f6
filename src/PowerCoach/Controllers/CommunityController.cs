/*
 * Serves the logged-in community area: a filtered list of other users, a public profile page, and
 * two admin-only actions that delete a user or detach a user's coach. Every action uses the
 * injected database context directly. The profile page also asks the exercise history service for
 * lift records. Both admin actions report their outcome through TempData["Success"] or
 * TempData["Error"] and then redirect to the user list, where the messages are shown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using PowerCoach.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PowerCoach.Controllers
{
    [Authorize]
    public class CommunityController : Controller
    {
        /// <summary>
        /// Request-scoped EF Core context; all reads and deletions in this controller go through
        /// it.
        /// </summary>
        private readonly PowerCoachDbContext _context;
        /// <summary>
        /// Supplies personal bests and history series for the three lifts on a profile page.
        /// </summary>
        private readonly ExerciseHistoryService _exerciseHistoryService;

        public CommunityController(PowerCoachDbContext context, ExerciseHistoryService exerciseHistoryService)
        {
            _context = context;
            _exerciseHistoryService = exerciseHistoryService;
        }

        [HttpGet]
        public async Task<IActionResult> Users(string search, int? role)
        {
            // The viewer is found by matching the identity name to Username; if no row matches,
            // the list below simply includes everyone.
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            // Filters are stacked on this IQueryable, and nothing runs until ToListAsync, so all
            // conditions become one database query.
            var users = _context.Users.AsQueryable();

            // Apply search filter if provided
            if (!string.IsNullOrEmpty(search))
            {
                users = users.Where(u => u.Username.Contains(search));
            }

            // Apply role filter if provided
            if (role.HasValue)
            {
                // The raw int is cast without range checks; a value outside the enum just matches
                // no users instead of failing.
                users = users.Where(u => u.Role == (UserRole)role.Value);
            }

            // Don't show current user in the community
            if (currentUser != null)
            {
                // Admins are not filtered out here, even though their profile pages answer
                // NotFound.
                users = users.Where(u => u.Id != currentUser.Id);
            }

            var userList = await users.OrderByDescending(u => u.CreatedAt).ToListAsync();

            // Add search term and selected role to ViewBag for persistence
            ViewBag.Search = search;
            // Echoing the inputs lets the view refill the search box and role selector after the
            // round trip.
            ViewBag.SelectedRole = role;

            return View(userList);
        }

        [HttpGet("[controller]/[action]/{username?}")]
        public async Task<IActionResult> UserProfile(string username)
        {
            // Get current user info
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);

            // Get user by username
            var user = await _context.Users
                .Include(u => u.Subscription)
                .Include(u => u.Clients)
                .Include(u => u.Comments)
                    .ThenInclude(c => c.Author)
                .FirstOrDefaultAsync(u => u.Username == username);

            // Admin accounts are hidden behind the same 404 as a missing username, so the two
            // cases look identical from outside.
            if (user == null || user.Role == UserRole.Admin)
                return NotFound();

            // IsCurrentUserCoach is true only when the viewer's CoachId points at this profile's
            // owner. A null viewer yields a null comparison, which reads as false.
            var viewModel = new UserProfileViewModel
            {
                User = user,
                ReceivedComments = user.Comments.OrderByDescending(c => c.CreatedAt),
                CurrentUser = currentUser,
                IsCurrentUserCoach = currentUser?.CoachId == user.Id
            };

            // Najít cviky pro všechny tři hlavní sportovní disciplíny
            var exercises = _context.Exercises.ToList();

            // Bench press
            var benchPressExercise = exercises.FirstOrDefault(e => e.Name != null && e.Name.Contains("Bench press", StringComparison.OrdinalIgnoreCase));
            // The whole Exercises table is loaded so the case-insensitive Contains runs in memory.
            // If several names contain the text, the first row returned wins. With no match, every
            // related view-model property keeps its default.
            if (benchPressExercise != null)
            {
                // Each lift gets five sequential calls: personal best, max history, and set
                // histories keyed by repetition counts 1, 3 and 5. These counts line up with the
                // Set1Rep, Set3Rep and Set5Rep properties.
                viewModel.BenchPressRecord = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, benchPressExercise.Id);
                viewModel.BenchPressMaxHistory = await _exerciseHistoryService.GetExerciseHistory(user.Id, benchPressExercise.Id);
                viewModel.BenchPressSet1Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 1);
                viewModel.BenchPressSet3Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 3);
                viewModel.BenchPressSet5Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, benchPressExercise.Id, 5);
            }

            // Deadlift
            var deadliftExercise = exercises.FirstOrDefault(e => e.Name != null && e.Name.Contains("Mrtvý tah", StringComparison.OrdinalIgnoreCase));
            // Same lookup pattern as the bench press block, but the name is matched against the
            // Czech text in the literal.
            if (deadliftExercise != null)
            {
                viewModel.DeadliftRecord = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, deadliftExercise.Id);
                viewModel.DeadliftMaxHistory = await _exerciseHistoryService.GetExerciseHistory(user.Id, deadliftExercise.Id);
                viewModel.DeadliftSet1Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 1);
                viewModel.DeadliftSet3Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 3);
                viewModel.DeadliftSet5Rep = await _exerciseHistoryService.GetExerciseSetHistory(user.Id, deadliftExercise.Id, 5);
            }

            // Squat
            var squatExercise = exercises.FirstOrDefault(e => e.Name != null && e.Name.Contains("Dřep", StringComparison.OrdinalIgnoreCase));
            // Same lookup pattern again for the third lift.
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

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> DeleteUser(string id)
        {
            // A missing id and an id that is not a GUID both answer NotFound, the same as an
            // unknown user.
            if (string.IsNullOrEmpty(id) || !Guid.TryParse(id, out Guid guidId))
            {
                return NotFound();
            }

            var user = await _context.Users.FindAsync(guidId);
            if (user == null)
            {
                return NotFound();
            }

            // Prevent deleting yourself
            var currentUserName = User.Identity.Name;
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == currentUserName);
            // Blocks an admin from deleting their own account. If the viewer's row cannot be
            // found, this check is skipped.
            if (currentUser != null && currentUser.Id == guidId)
            {
                TempData["Error"] = "Nemůžete smazat svůj vlastní účet.";
                return RedirectToAction(nameof(Users));
            }

            // Dependent rows are removed first, and the user row last, all staged on the context.
            // The single SaveChangesAsync at the end then commits them together, so a failure
            // leaves nothing half-deleted.
            try
            {
                // First, clear any CoachId references
                var clientsWithCoach = await _context.Users.Where(u => u.CoachId == guidId).ToListAsync();
                // Users coached by the deleted account are kept and only lose their coach link.
                foreach (var client in clientsWithCoach)
                {
                    client.CoachId = null;
                    _context.Users.Update(client);
                }

                // Delete associated comments
                var commentsAsAuthor = await _context.Comments.Where(c => c.AuthorId == guidId).ToListAsync();
                _context.Comments.RemoveRange(commentsAsAuthor);

                // A comment both written by and addressed to this user shows up in both lists. It
                // is the same tracked entity, so removing it twice is harmless.
                var commentsAsTarget = await _context.Comments.Where(c => c.UserId == guidId).ToListAsync();
                _context.Comments.RemoveRange(commentsAsTarget);

                // Delete training days and their exercises
                var trainings = await _context.TrainingDays.Where(t => t.ClientId == guidId).ToListAsync();
                foreach (var training in trainings)
                {
                    // Exercises are gathered per training day, one query each, and removed
                    // together with their days.
                    var exercises = await _context.TrainingExercises.Where(te => te.TrainingDayId == training.Id).ToListAsync();
                    _context.TrainingExercises.RemoveRange(exercises);
                }
                _context.TrainingDays.RemoveRange(trainings);

                // Delete messages
                var messages = await _context.Messages.Where(m => m.SenderId == guidId || m.ReceiverId == guidId).ToListAsync();
                _context.Messages.RemoveRange(messages);

                // Delete coaching requests
                var coachingRequests = await _context.CoachingRequests
                    .Where(r => r.RequesterId == guidId || r.CoachId == guidId)
                    .ToListAsync();
                _context.CoachingRequests.RemoveRange(coachingRequests);

                // Delete user
                _context.Users.Remove(user);

                // Any exception from the deletions lands in the catch below. Its message is shown
                // to the admin, and the redirect happens either way.
                await _context.SaveChangesAsync();
                TempData["Success"] = $"Uživatel {user.Username} byl úspěšně smazán.";
            }
            catch (Exception ex)
            {
                TempData["Error"] = $"Nastala chyba při mazání uživatele: {ex.Message}";
            }

            return RedirectToAction(nameof(Users));
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveCoachFromUser(Guid id)
        {
            try
            {
                // The id arrives already model-bound as a Guid, so no parsing step is needed here.
                var user = await _context.Users.FindAsync(id);

                if (user == null)
                {
                    TempData["Error"] = "Uživatel nebyl nalezen.";
                    return RedirectToAction(nameof(Users), "Community");
                }

                // Only this user's CoachId is cleared; coaching requests and the coach account
                // stay as they are. Saving a user who had no coach still reports success.
                user.CoachId = null;
                await _context.SaveChangesAsync();

                TempData["Success"] = "Trenér byl úspěšně odebrán z uživatele.";
                return RedirectToAction(nameof(Users), "Community");
            }
            catch (Exception ex)
            {
                // Errors, like success and not-found, all lead back to the user list with a
                // TempData message.
                TempData["Error"] = $"Při odebírání trenéra došlo k chybě: {ex.Message}";
                return RedirectToAction(nameof(Users), "Community");
            }
        }
    }
}
