/*
 * Lets a client ask a coach for coaching and cancel a coaching relation, both through
 * ClientService with the client id from GetUserId. RequestCoaching always returns to CoachList,
 * and CancelCoach returns to Account/UserHome, which redirects by role.
 */
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Models;
using Microsoft.AspNetCore.Authorization;
using PowerCoach.Services;
namespace PowerCoach.Controllers
{
    public partial class ClientController : Controller
    {

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RequestCoaching(
            [FromForm] Guid CoachId,
            [FromForm] string Message)
        {
            var clientId = GetUserId();

            // Any exception from CreateCoachingRequest is caught and its Message becomes the
            // TempData message, so service errors reach the user as text.
            try
            {
                // Create the request
                await ClientService.CreateCoachingRequest(clientId, CoachId, Message);

                // Redirect to coach list with success message
                TempData["Message"] = "Your coaching request has been submitted successfully.";
                return RedirectToAction("CoachList");
            }
            catch (Exception ex)
            {
                TempData["Message"] = ex.Message;
                return RedirectToAction("CoachList");
            }
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize]
        public async Task<IActionResult> CancelCoach(Guid id)
        {
            var userId = GetUserId();

            // A false result sets no message; the redirect happens either way.
            if (await ClientService.CancelCoach(userId, id))
                TempData["Message"] = "Nežádané zrušení plavecké evidence.";

            return RedirectToAction("UserHome", "Account");
        }
    }
}
