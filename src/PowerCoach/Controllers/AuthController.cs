/*
 * Handles registration, email confirmation, login and password reset. Clients and swimmers
 * register through UserAuthService.Register and land on RegistrationSuccess. A coach model with
 * Role "Coach" is parked as JSON in TempData for Manage/SubscriptionForm; other coach
 * registrations go to SubscriptionSuccess when Register returns a token. Login turns LoginStatus
 * into a stored token, a message or a renewal redirect. Confirmation and reset links carry userId
 * and token as query values, which must be non-empty, and the id must parse as a Guid, before any
 * service call.
 */
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Models;
using PowerCoach.Services;
namespace PowerCoach.Controllers
{
    public partial class AuthController : Controller
    {
        [HttpGet]
        public IActionResult RegisterClient()
        {
            return View("RegisterClient");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RegisterClient(UserRegistrationModel model)
        {
            // Any role other than "Client" or "Swimmers", such as "Coach", adds an error, which
            // makes ModelState.IsValid false and redisplays the form.
            if (model.Role != "Client" && model.Role != "Swimmers")
            {
                ModelState.AddModelError("Role", "Vyberte, zda jste Klient nebo Plavec.");
            }

            if (ModelState.IsValid)
            {
                // Send confirmation email
                var result = await UserAuthService.Register(model);
                // Every failed Register result is reported with the same error on the Email field,
                // whatever caused it.
                if (!result.Succeed)
                {
                    ModelState.AddModelError("Email", "Tento email už je v našem systému zaregistrován.");
                    return View("RegisterClient", model);
                }

                return RedirectToAction("RegistrationSuccess");
            }

            // If we got this far, something failed, redisplay form
            return View("RegisterClient");
        }

        [HttpGet]
        public IActionResult RegistrationSuccess()
        {
            return View();
        }

        [HttpGet]
        public async Task<IActionResult> ConfirmEmail(string userId, string token)
        {
            // Missing parameters silently redirect to Login; a non-Guid id or a failed
            // confirmation shows the Error view instead.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
            {
                return RedirectToAction("Login");
            }

            // Convert string userId to Guid
            if (!Guid.TryParse(userId, out Guid userIdGuid))
            {
                ModelState.AddModelError("", "Neplatný identifikátor uživatele.");
                return View("Error");
            }


            var result = await UserAuthService.ConfirmEmail(userIdGuid, token);

            if (!result)
            {
                ModelState.AddModelError("", "Nepodařilo se potvrdit váš email. Můžete ho dostat znovu.");
                return View("Error");
            }


            return RedirectToAction("EmailConfirmationSuccess");
        }

        [HttpGet]
        public IActionResult EmailConfirmationSuccess()
        {

            return View();
        }

        [HttpGet]
        public IActionResult RegisterCoach()
        {
            return View("RegisterCoach");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RegisterCoach(CoachRegistrationModel model)
        {
            // This check runs before ModelState.IsValid, so any model with Role "Coach" is
            // serialized to TempData and sent to Manage/SubscriptionForm, valid or not. TempData
            // keeps it until it is read.
            if (model.Role == "Coach")
            {
                TempData["ModelData"] = System.Text.Json.JsonSerializer.Serialize(model);
                return RedirectToAction("SubscriptionForm", "Manage");
            }

            if (ModelState.IsValid)
            {
                // Process coach registration
                var result = await UserAuthService.Register(model);

                if (!result.Succeed || result.User == null)
                {
                    ModelState.AddModelError("Email", "Tento email už je v našem systému zaregistrován.");
                    return View("RegisterCoach", model);
                }

                // An empty token ends at RegistrationSuccess; a non-empty one becomes the {token}
                // route segment of SubscriptionSuccess.
                if (string.IsNullOrEmpty(result.Token))
                    return RedirectToAction("RegistrationSuccess");

                return RedirectToAction("SubscriptionSuccess", new { token = result.Token });
            }

            return View("RegisterCoach", model);
        }

        /// <summary>
        /// The token comes from the route and the session id from the session_id query value; when
        /// that value is absent, ToString yields an empty string. The service's boolean then picks
        /// this view or SubscriptionFailed.
        /// </summary>
        [HttpGet("Auth/SubscriptionSuccess/{token}")]
        public async Task<IActionResult> SubscriptionSuccess(string token)
        {
            var query = HttpContext.Request.Query;
            var stripeSessionId = query["session_id"].ToString();

            // Process coach registration
            var result = await UserAuthService.SubscriptionSuccess(token, stripeSessionId);

            return result ? View() : RedirectToAction("SubscriptionFailed");
        }

        [HttpGet]
        public IActionResult SubscriptionFailed()
        {
            return View();
        }

        [HttpGet]
        public IActionResult Login()
        {
            return View("Login");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginModel model)
        {
            if (ModelState.IsValid)
            {
                var result = await UserAuthService.Login(model);

                switch (result.Status)
                {
                    // On success the same token is written to an HttpOnly, Secure cookie and to
                    // the session under "jwt" before UserHome picks the home page by role.
                    case LoginStatus.Success:
                        // Set JWT and cookie
                        Response.Cookies.Append(
                            JWT_COOKIE_KEY,
                            result.Token,
                            new CookieOptions { HttpOnly = true, Secure = true }
                        );
                        HttpContext.Session.SetString("jwt", result.Token);
                        return RedirectToAction("UserHome", "Account");

                    case LoginStatus.EmailNotConfirmed:
                        TempData["Message"] = result.Message;
                        return View("Login");

                    // The user id is kept in the session as "RenewUserId" for the renewal flow,
                    // which is anonymous since no token was issued.
                    case LoginStatus.SubscriptionExpired:
                        TempData["Message"] = result.Message;
                        HttpContext.Session.SetString("RenewUserId", result.UserId.ToString());
                        return RedirectToAction("RenewSubscription", "Account");

                    // Any other status, like EmailNotConfirmed above, shows the service's message
                    // on the login view.
                    default:
                        TempData["Message"] = result.Message;
                        return View("Login");
                }

            }

            return View("Login");
        }

        [HttpGet]
        public IActionResult ForgotPassword()
        {
            return View("ForgotPassword");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ForgotPassword(ForgotPasswordModel model)
        {
            if (ModelState.IsValid)
            {
                await UserAuthService.ForgotPassword(model);

                // Always redirect to confirmation page to prevent email enumeration
                return RedirectToAction("ForgotPasswordSuccess");
            }

            return View("ForgotPassword");
        }

        [HttpGet]
        public IActionResult ForgotPasswordSuccess()
        {
            return View();
        }

        [HttpGet]
        public IActionResult ResetPassword(string userId, string token)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
            {
                return RedirectToAction("Login");
            }

            if (!Guid.TryParse(userId, out Guid userIdGuid))
            {
                ModelState.AddModelError("", "Neplatný identifikátor uživatele.");
                return View("Error");
            }

            // The link values are packed into ResetPasswordModel so the form can post them back to
            // the POST action.
            var model = new ResetPasswordModel
            {
                UserId = userIdGuid,
                Token = token
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ResetPassword(ResetPasswordModel model)
        {
            if (ModelState.IsValid)
            {
                // Reset password
                var succeeded = await UserAuthService.ResetPassword(model);

                // Failure shows the Error view; success sends the user to Login to sign in with
                // the new password.
                if (!succeeded)
                {
                    // For security reasons, don't reveal why the reset failed
                    ModelState.AddModelError("", "Nepodařilo se resetovat heslo. Token mohl vypršet nebo je neplatný.");
                    return View("Error");
                }

                return RedirectToAction("Login");
            }

            return View(model);
        }
    }
}
