/*
 * Lets signed-in users list, create and edit competitions, view one competition with its result
 * tables, and add a result table. Create and Edit share one view model and the Apply helper, so
 * both copy the same fields. A result table arrives as a header list and a list of rows of
 * strings. CreateResult trims them, drops blank rows and stores both as JSON text on a ResultTable
 * row. Details reads that text back through Parse and rebuilds the same view model for display,
 * with empty lists wherever the JSON is missing or unreadable.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using PowerCoach.Models.ViewModels;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Competitions and their result tables; a table's headers and rows are stored as JSON.
    /// </summary>
    [Authorize]
    public class CompetitionController : Controller
    {
        private readonly PowerCoachDbContext _context;

        public CompetitionController(PowerCoachDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IActionResult> Index()
        {
            var competitions = await _context.Competitions.OrderBy(c => c.Date).ToListAsync();
            // The view file is lower-case (Views/Competition/index.cshtml); name it exactly.
            return View("index", competitions);
        }

        [HttpGet]
        public IActionResult Create()
        {
            // A new form starts with today's date and every other field empty.
            return View(new CreateCompetitionViewModel { Date = DateTime.Today });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CreateCompetitionViewModel model)
        {
            // An invalid form is shown again with its validation messages, and nothing is saved.
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // The id is set here rather than by the database, so the redirect below can use it
            // once the save has run.
            var competition = new Competition { Id = Guid.NewGuid() };
            Apply(model, competition);
            _context.Competitions.Add(competition);
            await _context.SaveChangesAsync();
            TempData["Success"] = "Závod byl vytvořen.";
            return RedirectToAction(nameof(Details), new { id = competition.Id });
        }

        [HttpGet]
        public async Task<IActionResult> Edit(Guid id)
        {
            // FindAsync returns null for an unknown id, which becomes a 404.
            var c = await _context.Competitions.FindAsync(id);
            if (c == null)
            {
                return NotFound();
            }
            // The entity is copied into the create view model, and Id travels with the form so the
            // POST can find the same row again.
            return View(new CreateCompetitionViewModel
            {
                Id = c.Id, Label = c.Label, Date = c.Date, Description = c.Description, Url = c.Url, Address = c.Address
            });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(CreateCompetitionViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // If the competition was deleted after the form was opened, the lookup returns null
            // and the request ends in a 404.
            var competition = await _context.Competitions.FindAsync(model.Id);
            if (competition == null)
            {
                return NotFound();
            }
            Apply(model, competition);
            // FindAsync returns a tracked entity, so the changes Apply made are written without
            // calling Update.
            await _context.SaveChangesAsync();
            TempData["Success"] = "Závod byl upraven.";
            return RedirectToAction(nameof(Details), new { id = competition.Id });
        }

        [HttpGet]
        public async Task<IActionResult> Details(Guid id)
        {
            // Include loads the result tables in the same query as the competition.
            var competition = await _context.Competitions
                .Include(c => c.ResultTables)
                .FirstOrDefaultAsync(c => c.Id == id);
            if (competition == null)
            {
                return NotFound();
            }

            // Tables are sorted by name and their JSON is turned back into lists. For example,
            // headers stored as ["A","B"] become a two-item list, while null or malformed JSON
            // becomes an empty list, so the page still renders.
            ViewBag.Tables = competition.ResultTables
                .OrderBy(t => t.TableName)
                .Select(t => new ResultTableViewModel
                {
                    CompetitionId = competition.Id,
                    CompetitionLabel = competition.Label,
                    TableName = t.TableName,
                    ColumnHeaders = Parse<List<string>>(t.ColumnHeadersJson) ?? new List<string>(),
                    Rows = Parse<List<List<string>>>(t.RowsJson) ?? new List<List<string>>()
                })
                .ToList();
            return View(competition);
        }

        [HttpGet]
        public async Task<IActionResult> CreateResult(Guid id)
        {
            var competition = await _context.Competitions.FindAsync(id);
            if (competition == null)
            {
                return NotFound();
            }
            // The form starts with three default column headers and one empty row with one cell
            // per header.
            return View(new ResultTableViewModel
            {
                CompetitionId = competition.Id,
                CompetitionLabel = competition.Label,
                ColumnHeaders = new List<string> { "Jméno", "Kategorie", "Výsledek" },
                Rows = new List<List<string>> { new() { "", "", "" } }
            });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CreateResult(ResultTableViewModel model)
        {
            // The posted CompetitionId must point to an existing competition, or the request ends
            // in a 404.
            var competition = await _context.Competitions.FindAsync(model.CompetitionId);
            if (competition == null)
            {
                return NotFound();
            }

            // The label is shown on the form only; it is not posted.
            ModelState.Remove(nameof(ResultTableViewModel.CompetitionLabel));
            // The label is reloaded from the database so a redisplayed form still shows it.
            model.CompetitionLabel = competition.Label;
            // Headers are trimmed and null headers become "", so " Total " is stored as "Total".
            model.ColumnHeaders = (model.ColumnHeaders ?? new List<string>()).Select(h => h?.Trim() ?? "").ToList();
            model.Rows = model.Rows ?? new List<List<string>>();
            if (!ModelState.IsValid)
            {
                // If a form with errors came back with no rows, one blank row with one cell per
                // header is added so there is still an input row; four headers give a row of four
                // empty strings.
                if (model.Rows.Count == 0)
                {
                    model.Rows.Add(model.ColumnHeaders.Select(_ => "").ToList());
                }
                return View(model);
            }

            // Rows that are null or hold only blank cells are dropped, and the cells of the rest
            // are trimmed. For example, ["", " "] is dropped and [" Jan ", ""] becomes ["Jan",
            // ""]. Rows are not padded or cut to the header count.
            var rows = model.Rows
                .Where(r => r != null && r.Any(cell => !string.IsNullOrWhiteSpace(cell)))
                .Select(r => r.Select(cell => cell?.Trim() ?? "").ToList())
                .ToList();

            // Headers and cleaned rows are stored as JSON strings, which Details later reads back
            // through Parse.
            _context.ResultTables.Add(new ResultTable
            {
                Id = Guid.NewGuid(),
                CompetitionId = competition.Id,
                TableName = model.TableName.Trim(),
                ColumnHeadersJson = JsonSerializer.Serialize(model.ColumnHeaders),
                RowsJson = JsonSerializer.Serialize(rows)
            });
            await _context.SaveChangesAsync();
            TempData["Success"] = "Tabulka výsledků byla uložena.";
            return RedirectToAction(nameof(Details), new { id = competition.Id });
        }

        /// <summary>
        /// Copies the form onto the entity for both Create and Edit. Only Label is trimmed; the
        /// other fields are stored as they were posted.
        /// </summary>
        private static void Apply(CreateCompetitionViewModel model, Competition competition)
        {
            competition.Label = model.Label.Trim();
            competition.Date = model.Date;
            competition.Description = model.Description;
            competition.Url = model.Url;
            competition.Address = model.Address;
        }

        /// <summary>
        /// Returns null for null or empty text and for text the serializer rejects with a
        /// JsonException, so callers can fall back to an empty list. The JSON literal null also
        /// yields null.
        /// </summary>
        private static T Parse<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonSerializer.Deserialize<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
