/*
 * Gives AuthController its constructor-injected UserAuthService and the constant cookie key "jwt".
 */
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Services;

namespace PowerCoach.Controllers
{
    public partial class AuthController : Controller
    {
        public const string JWT_COOKIE_KEY = "jwt";

        private UserAuthService UserAuthService { get; }

        public AuthController(UserAuthService userAuthService)
        {
            UserAuthService = userAuthService;
        }
    }
}
