/*
 * Serves a coach's request queue and client list. Requests and Clients build their view models
 * from CoachingRequestService and CoachingService, using the id from GetUserId. Accept, Reject and
 * RemoveClient are coach-only POSTs whose boolean service results pick the TempData message.
 * Accept and Reject redirect back to Requests, whereas RemoveClient renders the Clients view
 * directly.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Services;

namespace PowerCoach.Controllers
{
    [Authorize]
    public partial class CoachingController : Controller
    {
        /// <summary>
        /// Only the class-level Authorize applies here, so any signed-in user can open this page,
        /// unlike the coach-only actions.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Requests()
        {
            var userId = GetUserId();

            var coachModel = await CoachingRequestService.GetPendingRequests(userId);

            return View(coachModel);
        }

        /// <summary>
        /// A false result only changes the message; the redirect to Requests happens either way.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Coach")]
        public async Task<IActionResult> Accept(Guid id)
        {
            // Only a request addressed to the signed-in coach is accepted.
            if (await CoachingRequestService.AcceptRequest(GetUserId(), id))
                TempData["Message"] = "Žádost schválena.";
            else
                TempData["Message"] = "Žádost nebyla nalezena.";

            // Redirect back to the requested pending requests page
            return RedirectToAction("Requests");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Coach")]
        public async Task<IActionResult> Reject(Guid id)
        {
            // Only a request addressed to the signed-in coach is rejected.
            if (await CoachingRequestService.RejectRequest(GetUserId(), id))
                TempData["Message"] = "Žádost odmítnuta.";
            else
                TempData["Message"] = "Žádost nebyla nalezena.";

            // Redirect back to the requested pending requests page
            return RedirectToAction("Requests");
        }

        [HttpGet]
        public async Task<IActionResult> Clients()
        {
            var userId = GetUserId();
            var coachModel = await CoachingService.GetCurrentCoachingRelations(userId);

            return View(coachModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Coach")]
        public async Task<IActionResult> RemoveClient(Guid id)
        {
            var userId = GetUserId();

            if (await CoachingService.RemoveClientFromList(userId, id))
                TempData["Message"] = $"Plavec odstraněn z plaveckýho seznamu.";
            else
                TempData["Message"] = $"Potíže při odstranování plavce z plaveckýho seznamu.";

            // The relations are reloaded after the removal attempt so the rendered list reflects
            // it, and the TempData message set above is readable in this same response.
            return View("Clients", await CoachingService.GetCurrentCoachingRelations(userId));
        }
    }
}
