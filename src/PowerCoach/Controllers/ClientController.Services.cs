/*
 * Gives the sign-in-only ClientController its injected ClientService and a helper that reads the
 * current user's id from the NameIdentifier claim. Its CoachList action sends users on to the
 * community list instead of building its own page.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Models;
using PowerCoach.Services;

namespace PowerCoach.Controllers
{
    [Authorize]
    public partial class ClientController : Controller
    {
        private ClientService ClientService { get; }

        public ClientController(ClientService clientService)
        {
            ClientService = clientService;
        }

        /// <summary>
        /// Guid.Parse throws when the claim is absent or is not a GUID string.
        /// </summary>
        private Guid GetUserId() => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier));

        // The community list filtered to coaches serves as the coach list.
        [HttpGet]
        public IActionResult CoachList()
        {
            // The role goes into the query string as the integer value of UserRole.Coach.
            return RedirectToAction("Users", "Community", new { role = (int)UserRole.Coach });
        }
    }
}
