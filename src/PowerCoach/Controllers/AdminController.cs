/*
 * Lets administrators list every user account, sorted by username, with each user's coach loaded
 * in the same query so the view can show who coaches whom.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Controllers
{
    [Authorize(Roles = "Admin")]
    public class AdminController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public AdminController(PowerCoachDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IActionResult> UsersList()
        {
            // Users without a coach get a null Coach.
            var users = await _context.Users.Include(u => u.Coach).OrderBy(u => u.Username).ToListAsync();
            return View(users);
        }
    }
}
