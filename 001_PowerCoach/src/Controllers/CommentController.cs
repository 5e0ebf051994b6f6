/*
 * Adds and deletes notes on a user. AddComment takes the target userId and content from a form,
 * passes the author id from GetUserId to CommentService, and redirects to Manage/SwimmerDetail for
 * that user. DeleteComment answers an HTTP DELETE with a bare status code.
 */
using PowerCoach.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

namespace PowerCoach.Controllers
{
    [Authorize]
    public partial class CommentController : Controller
    {
        [HttpPost("/Comment/Add")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddComment(
            Guid userId,
            string content)
        {
            var currentUserId = GetUserId();

            var success = await CommentService.AddComment(
                currentUserId,
                userId,
                content
            );

            // Success and failure use different TempData keys, Message and ErrorMessage, so the
            // detail page has to read both.
            if (success)
            {
                TempData["Message"] = "Poznámka přidána.";
            }
            else
            {
                TempData["ErrorMessage"] = "Nelze přidat poznámku.";
            }

            return RedirectToAction("SwimmerDetail", "Manage", new { id = userId });
        }

        [HttpDelete("/Comment/{id}")]
        public async Task<IActionResult> DeleteComment(Guid id)
        {
            var currentUserId = GetUserId();

            var success = await CommentService.DeleteComment(currentUserId, id);

            // Answers 200 or 404 with no body; the service receives the current user's id
            // alongside the comment id.
            return success ? Ok() : NotFound();
        }
    }
}
