/*
 * Lets signed-in users view and extend an exercise library. Both actions find the current user by
 * matching User.Identity.Name against Username and send the visitor to login when no such user
 * exists. Index filters exercises by who created them. Add stores a new exercise with the current
 * user as its creator, so it shows up in that user's own list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Exercise library: the user's own exercises, their coach's and the admins' (the same rule as
    /// the exercise list on the training form).
    /// </summary>
    [Authorize]
    public class LibraryController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public LibraryController(PowerCoachDbContext context)
        {
            _context = context;
        }

        public async Task<IActionResult> Index()
        {
            // The user record is looked up by username, not by the id claim.
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                return RedirectToAction("Login", "Auth");
            }

            // The filter runs in one SQL query: exercises created by this user, by this user's
            // coach, or by any user with the Admin role (checked through a subquery on Users).
            var exercises = await _context.Exercises
                .Where(e => e.CreatedByUserId == currentUser.Id ||
                    e.CreatedByUserId == currentUser.CoachId ||
                    _context.Users.Any(u => u.Id == e.CreatedByUserId && u.Role == UserRole.Admin))
                .OrderBy(e => e.Name)
                .ToListAsync();
            return View(exercises);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Add(string name, string description)
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                return RedirectToAction("Login", "Auth");
            }

            // A blank name produces an error message and a redirect to the list instead of a save.
            if (string.IsNullOrWhiteSpace(name))
            {
                TempData["Error"] = "Zadejte název cviku.";
                return RedirectToAction(nameof(Index));
            }

            // A null description is stored as an empty string, and both texts are trimmed.
            _context.Exercises.Add(new Exercise
            {
                Id = Guid.NewGuid(),
                Name = name.Trim(),
                Description = description?.Trim() ?? "",
                CreatedByUserId = currentUser.Id
            });
            await _context.SaveChangesAsync();
            TempData["Success"] = "Cvik byl přidán.";
            return RedirectToAction(nameof(Index));
        }
    }
}
