/*
 * Stores and lists private messages between signed-in users, always identifying the current user
 * by the NameIdentifier claim. Send validates the text and the receiver, saves a Message stamped
 * with the current UTC time, and returns its id and time as JSON. Inbox builds a list with one
 * entry per conversation partner from all of the user's messages. Chat loads the full history with
 * one partner.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Conversations between users. Messages are stored here; ChatHub only relays them live.
    /// </summary>
    [Authorize]
    public class MessagesController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public MessagesController(PowerCoachDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Guid.Parse throws when the claim is missing or is not a GUID.
        /// </summary>
        private Guid CurrentUserId => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier));

        /// <summary>One row per conversation partner with the last message, newest first.</summary>
        [HttpGet]
        public async Task<IActionResult> Inbox()
        {
            var me = CurrentUserId;
            // Every message the user sent or received is loaded, newest first, and grouping then
            // happens in memory.
            var messages = await _context.Messages
                .Where(m => m.SenderId == me || m.ReceiverId == me)
                .Include(m => m.Sender)
                .Include(m => m.Receiver)
                .OrderByDescending(m => m.SentAt)
                .ToListAsync();

            // Each message is keyed by the other participant. Because the list is sorted newest
            // first and GroupBy keeps the order in which keys first appear, g.First() is the
            // latest message and the conversations also come out newest first. For example,
            // messages to B at 10:00 and from B at 9:00 give one entry, the 10:00 one.
            var conversations = messages
                .GroupBy(m => m.SenderId == me ? m.ReceiverId : m.SenderId)
                .Select(g => g.First())
                .ToList();
            ViewBag.CurrentUserId = me;
            return View(conversations);
        }

        /// <summary>History with one user, oldest first.</summary>
        [HttpGet]
        public async Task<IActionResult> Chat(Guid id)
        {
            var other = await _context.Users.FindAsync(id);
            if (other == null)
            {
                return NotFound();
            }

            var me = CurrentUserId;
            // Messages in both directions are included, oldest first, so the view can print them
            // in order.
            var messages = await _context.Messages
                .Where(m => (m.SenderId == me && m.ReceiverId == id) || (m.SenderId == id && m.ReceiverId == me))
                .OrderBy(m => m.SentAt)
                .ToListAsync();

            ViewBag.OtherUser = other;
            ViewBag.CurrentUserId = me;
            return View(messages);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Send(Guid receiverId, string content)
        {
            // Empty or whitespace-only text gets a 400 before any database call.
            if (string.IsNullOrWhiteSpace(content))
            {
                return BadRequest("Zpráva nesmí být prázdná.");
            }
            // A receiver id with no matching user gets a 404 instead of a save that breaks the
            // foreign key.
            if (!await _context.Users.AnyAsync(u => u.Id == receiverId))
            {
                return NotFound();
            }

            var message = new Message
            {
                Id = Guid.NewGuid(),
                SenderId = CurrentUserId,
                ReceiverId = receiverId,
                Content = content.Trim(),
                SentAt = DateTime.UtcNow
            };
            _context.Messages.Add(message);
            await _context.SaveChangesAsync();
            // The JSON result gives the caller the stored id and timestamp of the new message.
            return Ok(new { id = message.Id, sentAt = message.SentAt });
        }
    }
}
