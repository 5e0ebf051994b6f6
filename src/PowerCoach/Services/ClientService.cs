using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Services
{
    /// <summary>
    /// The client's side of coaching: asking a coach and ending the coaching.
    /// </summary>
    public class ClientService
    {
        private readonly PowerCoachDbContext _context;

        public ClientService(PowerCoachDbContext context)
        {
            _context = context;
        }

        public async Task CreateCoachingRequest(Guid clientId, Guid coachId, string message)
        {
            var coach = await _context.Users.FirstOrDefaultAsync(u => u.Id == coachId && u.Role == UserRole.Coach);
            if (coach == null)
                throw new InvalidOperationException("Vybraný uživatel není trenér.");

            if (await _context.CoachingRequests.AnyAsync(r => r.RequesterId == clientId && r.CoachId == coachId && !r.IsAccepted && !r.IsRejected))
                throw new InvalidOperationException("U tohoto trenéra už máte čekající žádost.");

            _context.CoachingRequests.Add(new CoachingRequest
            {
                Id = Guid.NewGuid(),
                RequesterId = clientId,
                CoachId = coachId,
                Message = message
            });
            await _context.SaveChangesAsync();
        }

        public async Task<bool> CancelCoach(Guid userId, Guid coachId)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null || user.CoachId != coachId)
                return false;

            user.CoachId = null;
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
