/*
 * Serves the leaderboard page: it reads the category, gender and weight-class filters from the
 * request, falls back to defaults, and passes them to LeaderboardService.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PowerCoach.Services;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Leaderboard of the best single-repetition lifts (or their total), filtered by gender and
    /// weight class. The ranking itself is LeaderboardService's.
    /// </summary>
    [Authorize]
    public class LiederboardController : Controller
    {
        private readonly LeaderboardService _leaderboardService;

        public LiederboardController(LeaderboardService leaderboardService)
        {
            _leaderboardService = leaderboardService;
        }

        public async Task<IActionResult> Index(string category = "bench", string gender = "all", string weightClass = "all")
        {
            // Default parameter values apply only when a value is absent, so an empty value (for
            // example ?category=) is also reset here, to "bench", "all" and "all".
            category = string.IsNullOrEmpty(category) ? "bench" : category;
            gender = string.IsNullOrEmpty(gender) ? "all" : gender;
            weightClass = string.IsNullOrEmpty(weightClass) ? "all" : weightClass;

            // The resolved filters go back to the view so it can show which options are selected.
            ViewBag.Category = category;
            ViewBag.Gender = gender;
            ViewBag.WeightClass = weightClass;

            var entries = await _leaderboardService.GetLeaderboards(category, gender, weightClass);
            return View(entries);
        }
    }
}
