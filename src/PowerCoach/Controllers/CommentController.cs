/*
 * Adds and deletes comments that one user writes about another user, answering with JSON status
 * results instead of views. Adding takes the target user's id and the text, while the author is
 * always the signed-in caller. Deleting is allowed to that author or to an Admin. Both actions
 * find the caller by matching Username to the identity name before touching the Comments set.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using System;
using System.Threading.Tasks;

namespace PowerCoach.Controllers
{
    [Authorize]
    public class CommentController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public CommentController(PowerCoachDbContext context)
        {
            _context = context;
        }

        // POST: /Comment/Add
        [HttpPost("/Comment/Add")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddComment(Guid userId, string content)
        {
            // Checked first, so blank or whitespace-only text gets a 400 before any database
            // lookup.
            if (string.IsNullOrWhiteSpace(content))
            {
                return BadRequest(new { message = "Komentář nesmí být prázdný." });
            }

            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                return Unauthorized(new { message = "Musíte být přihlášení, abyste mohli přidat komentář." });
            }

            // userId names the user the comment is about, which may differ from the author; an
            // unknown id gives 404.
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return NotFound(new { message = "Uživatel pro přidání komentáře nebyl nalezen." });
            }

            // The id and UTC timestamp are set on the server, not taken from the request.
            var comment = new Comment
            {
                Id = Guid.NewGuid(),
                Content = content,
                CreatedAt = DateTime.UtcNow,
                UserId = userId,
                AuthorId = currentUser.Id 
            };

            try
            {
                _context.Comments.Add(comment);
                await _context.SaveChangesAsync();
                return Ok(new { message = "Komentář byl úspěšně přidán." });
            }
            catch (Exception ex)
            {
                // Save failures are written to the console and reported as a generic 500 message
                // without the exception text.
                Console.WriteLine("Chyba při ukládání komentáře: " + ex.Message);
                return StatusCode(500, new { message = "Došlo k chybě při přidání komentáře." });
            }
        }

        // DELETE: /Comment/{id}
        [HttpDelete("/Comment/{id}")]
        public async Task<IActionResult> DeleteComment(Guid id)
        {
            // The comment is looked up before the caller, so an unknown comment id gives 404 even
            // when the caller cannot be found.
            var comment = await _context.Comments.FindAsync(id);

            if (comment == null)
            {
                return NotFound(new { message = "Komentář nebyl nalezen." });
            }

            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                return Unauthorized(new { message = "Musíte být přihlášení." });
            }

            // Pokud není autor komentáře nebo admin
            if (comment.AuthorId != currentUser.Id && currentUser.Role != UserRole.Admin)
            {
                // Built with StatusCode so the 403 response carries a JSON message body.
                return StatusCode(403, new { message = "Nemáte oprávnění smazat tento komentář." });
            }


            
            _context.Comments.Remove(comment);
            await _context.SaveChangesAsync();
            // Success returns an empty 200 with no message.
            return Ok();
        }
    }
}
