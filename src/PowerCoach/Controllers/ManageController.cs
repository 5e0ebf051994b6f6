/*
 * Completes a coach's registration by choosing a paid plan. The GET action rebuilds the
 * registration form from JSON left in TempData and offers every plan except Id 1. The POST action
 * registers the user through UserAuthService with the role forced to Coach. It then opens a Stripe
 * checkout session through StripeService and records the chosen plan and session id on the new
 * user as pending. Finally it redirects the browser to the checkout URL.
 */
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Models;
using PowerCoach.Service;
using PowerCoach.Services;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// The subscription step of a coach's registration: the coach is stored, then sent to the
    /// Stripe checkout of the chosen plan.
    /// </summary>
    public class ManageController : Controller
    {
        private readonly UserAuthService _userAuthService;
        private readonly StripeService _stripeService;
        private readonly PowerCoachDbContext _context;

        public ManageController(UserAuthService userAuthService, StripeService stripeService, PowerCoachDbContext context)
        {
            _userAuthService = userAuthService;
            _stripeService = stripeService;
            _context = context;
        }

        [HttpGet]
        public IActionResult SubscriptionForm()
        {
            // TempData is read once, so opening or reloading the page without fresh registration
            // data sends the visitor back to RegisterCoach.
            var data = TempData["ModelData"] as string;
            if (string.IsNullOrEmpty(data))
                return RedirectToAction("RegisterCoach", "Auth");

            var model = System.Text.Json.JsonSerializer.Deserialize<CoachRegistrationModel>(data);
            // Plan Id 1 is the seeded free plan and is left out; the rest are shown in id order.
            ViewBag.Plans = _context.Subscriptions.Where(s => s.Id != 1).OrderBy(s => s.Id).ToList();
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SubscriptionForm(CoachRegistrationModel model)
        {
            // Role is set on the server, whatever the form posted.
            model.Role = "Coach";
            // The plans are loaded again so a form shown again after an error still has its
            // choices.
            ViewBag.Plans = _context.Subscriptions.Where(s => s.Id != 1).OrderBy(s => s.Id).ToList();
            // Only the seeded paid plans, 2 and 3, are accepted.
            if (model.SubscriptionPlan != 2 && model.SubscriptionPlan != 3)
                ModelState.AddModelError("SubscriptionPlan", "Vyberte předplatné.");
            if (!ModelState.IsValid)
                return View(model);

            var result = await _userAuthService.Register(model);
            // Any failed registration is reported as an email that is already registered.
            if (!result.Succeed || result.User == null)
            {
                ModelState.AddModelError("Email", "Tento email už je v našem systému zaregistrován.");
                return View(model);
            }

            try
            {
                // The pending fields record the plan and the checkout session on the user, and
                // SubscriptionId is left as it is.
                var (checkoutUrl, paymentSessionId) = _stripeService.CreateCheckoutSession(model.SubscriptionPlan);
                var user = await _context.Users.FindAsync(result.User.Id);
                user.PendingSubscriptionId = model.SubscriptionPlan;
                user.PendingPaymentSessionId = paymentSessionId;
                await _context.SaveChangesAsync();
                return Redirect(checkoutUrl);
            }
            catch (Exception)
            {
                return RedirectToAction("SubscriptionFailed", "Auth");
            }
        }
    }
}
