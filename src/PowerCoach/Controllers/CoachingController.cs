/*
 * Lets a signed-in coach work through pending coaching requests and manage the client list that
 * results from them. Each action finds the caller by matching the Username column to the identity
 * name, then checks that the request or client belongs to that user before changing anything.
 * Accepting a request sets the requester's CoachId. Clients reads that same link through the
 * coach's Clients navigation, and RemoveClient clears it. A request counts as pending only while
 * IsAccepted and IsRejected are both false, so Accept and Reject each remove it from the Requests
 * list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Anonymous callers never reach these actions; role checks are made inside each action or on
    /// RemoveClient.
    /// </summary>
    [Authorize]
    public class CoachingController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public CoachingController(PowerCoachDbContext context)
        {
            _context = context;
        }

        

        // Notifikace - žádosti o koučování
        [HttpGet]
        public async Task<IActionResult> Requests()
        {
            // Users whose Role is User are sent home; every other role sees the requests in which
            // it is named as CoachId.
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null || currentUser.Role == UserRole.User)
            {
                return RedirectToAction("Index", "Home");
            }

            // Requester is included so the view can show who asked.
            var coachingRequests = await _context.CoachingRequests
                .Include(r => r.Requester)
                .Where(r => r.CoachId == currentUser.Id && !r.IsAccepted && !r.IsRejected)    
                .ToListAsync();

            return View(coachingRequests);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Accept(Guid id)
        {
            // Any exception from the lookups or the save is caught below and turned into a
            // TempData error and a redirect.
            try
            {
                // Najdi žádost podle ID
                var request = await _context.CoachingRequests.Include(r => r.Requester)
                        .FirstOrDefaultAsync(r => r.Id == id);

                var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);

                // A request addressed to another coach gets the same "not found" message as a
                // missing id.
                if (request == null || currentUser == null || request.CoachId != currentUser.Id)
                {
                    TempData["Error"] = "Žádost nebyla nalezena.";
                    return RedirectToAction("Requests");
                }
                // Reloaded with its Subscription and a Coach role filter, so a caller whose role
                // is not Coach stops here even when the request names them.
                var coach = await _context.Users.Include(u => u.Subscription).FirstOrDefaultAsync(u => u.Id == request.CoachId && u.Role == UserRole.Coach);
                if (coach == null) 
                {                    
                    TempData["Error"] = "Trenér nebyl nalezen.";
                    return RedirectToAction("Requests"); 
                }

                // Clients are counted as users whose CoachId points to this coach. With no
                // subscription the limit is 0, so nothing can be accepted; with MaxClients 5 and 5
                // current clients, 5 >= 5 refuses a sixth.
                int currentClientCount = await _context.Users.CountAsync(u => u.CoachId == coach.Id);
                var maxAllowedClients = coach.Subscription?.MaxClients ?? 0;
                if (currentClientCount >= maxAllowedClients)
                {
                    TempData["Error"] = "Trenér již má maximální počet klientů pro své předplatné.";
                    return RedirectToAction("Requests");
                }

                // Nastavení IsAccepted na true
                request.IsAccepted = true;

                // Uložení změn do databáze pro CoachingRequest
                _context.Update(request);

                // Aktualizace uživatele (żadatelé), aby měl nastaveného trenéra
                var requester = await _context.Users.FindAsync(request.RequesterId);
                // If the requester row is missing, the method returns before SaveChangesAsync, so
                // the IsAccepted change made above is not saved by this call.
                if (requester != null)
                {
                    requester.CoachId = request.CoachId;
                    _context.Update(requester);  // Aktualizace uživatele
                }
                else
                {
                    TempData["Error"] = "Žadatel nenalezen.";
                    return RedirectToAction("Requests");
                }

                // Uložení všech změn do databáze
                int changesCount = await _context.SaveChangesAsync();

                // Zpráva pro debugging (pokud byly provedeny změny nebo ne)
                if (changesCount > 0)
                {
                    // A positive count means at least one of the request or requester rows was
                    // written in the single save.
                    TempData["Success"] = "Žádost byla úspěšně přijata a uživatel byl přidán mezi vaše klienty.";
                }
                else
                {
                    TempData["Warning"] = "Požadavek byl zpracován, ale nebyly provedeny žádné změny v databázi.";
                }

                // Přesměrování po úspěšném přijetí
                return RedirectToAction("Requests");
            }
            catch (Exception ex)
            {
                TempData["Error"] = "Došlo k chybě: " + ex.Message;
                return RedirectToAction("Requests");
            }
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Reject(Guid id)
        {
            // Unlike Accept, a missing id here returns a plain 404 instead of a TempData message.
            var request = await _context.CoachingRequests.FindAsync(id);
            if (request == null) return NotFound();

            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            // Only the coach named in the request may reject it; anyone else gets the same 404 as
            // a missing id.
            if (currentUser == null || request.CoachId != currentUser.Id) return NotFound();

            // The row stays in the table flagged as rejected, which is enough to hide it from
            // Requests.
            request.IsRejected = true;
            await _context.SaveChangesAsync();

            return RedirectToAction("Requests");
        }

        

        [HttpGet]
        public async Task<IActionResult> Clients()
        {
            
            // The Role filter in the query treats any non-coach as a missing user, which is
            // answered with 401.
            var currentUser = await _context.Users
                .Include(u => u.Clients)  // Načítáme klienty
                .FirstOrDefaultAsync(u => u.Username == this.User.Identity.Name && u.Role == UserRole.Coach);  // Filtrujeme pouze trenéry


            if (currentUser == null)
            {
                return Unauthorized();
            }
            
            // Clients holds the users whose CoachId is this coach.
            return View(currentUser.Clients); // Předáme klienty do view
        }

        /// <summary>
        /// The Coach role claim is required here. The CoachId comparison below then limits removal
        /// to the caller's own clients.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Coach")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveClient(Guid id)
        {

            try
            {
                // Najdeme klienta podle jeho ID
                var client = await _context.Users.FindAsync(id);

                if (client == null)
                {
                    TempData["Error"] = "Klient nebyl nalezen.";
                    return RedirectToAction("Clients", "Coaching");
                }

                // Ověření, že aktuální uživatel je trenér a klient je jeho client
                var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);

                // Refused unless the client's CoachId matches the caller. On success only CoachId
                // is set to null, which keeps the user record and frees one slot in Accept's
                // capacity count.
                if (currentUser == null || client.CoachId != currentUser.Id)
                {
                    TempData["Error"] = "Nemáte oprávnění odebrat tohoto klienta.";
                    return RedirectToAction("Clients", "Coaching");
                }

                // Pokud je uživatel trenérem a je jeho client, proveďte odebrání
                client.CoachId = null;


                // Uložení změn do databáze
                await _context.SaveChangesAsync();

                // Nastavení zprávy o úspěchu
                TempData["Success"] = "Klient byl úspěšně odebrán z vašeho seznamu klientů.";
                return RedirectToAction("Clients", "Coaching");
            }
            catch (Exception ex)
            {
                // Pokud dojde k chybě, nastavte chybovou zprávu
                TempData["Error"] = $"Při odebírání klienta došlo k chybě: {ex.Message}";
                return RedirectToAction("Clients", "Coaching");
            }
                
            
        }
    }
}
