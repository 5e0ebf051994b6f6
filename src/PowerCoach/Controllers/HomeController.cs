/*
 * Shows the landing page to anonymous visitors and sends signed-in users to the UserHome action of
 * Account.
 */
using Microsoft.AspNetCore.Mvc;

namespace PowerCoach.Controllers
{
    public class HomeController : Controller
    {
        [HttpGet]
        public IActionResult Index()
        {
            if (User.Identity?.IsAuthenticated == true)
                return RedirectToAction("UserHome", "Account");
            return View();
        }
    }
}
