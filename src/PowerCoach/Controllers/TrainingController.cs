/*
 * Handles training days, each with ordered exercises and their sets, in an authenticated MVC
 * controller: create, view, update, complete, delete and a dated overview. Every action resolves
 * the signed-in user by matching User.Identity.Name to a stored Username, and the role on that
 * record (User, Coach or Admin) decides what may be read or written. Reads and changes of an
 * existing training go through AccessibleTrainings, so a training outside the user's reach answers
 * NotFound. Create checks the target client itself and answers Forbid. Create and Index fill
 * ViewBag with exercise and client lists for their views.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Controllers
{
    /// <summary>
    /// Only authenticated users reach these actions, so User.Identity.Name is expected to be set. A
    /// name with no matching Username still yields a null user, which each action handles
    /// differently.
    /// </summary>
    [Authorize]
    public class TrainingController : Controller
    {
        /// <summary>
        /// A new controller is built for each request, so every action works against this one
        /// context and its change tracker.
        /// </summary>
        private readonly PowerCoachDbContext _context;

        public TrainingController(PowerCoachDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Prepares an empty form dated today. A plain user is fixed as their own client, while a
        /// coach gets a client picker. An admin gets neither, so ClientId keeps its default.
        /// </summary>
        public async Task<IActionResult> Create()
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            var model = new CreateTrainingViewModel { Date = DateTime.Now.Date };

            // Pro běžného uživatele nastavit jeho vlastní ID jako klienta
            if (currentUser?.Role == UserRole.User)
            {
                model.ClientId = currentUser.Id;
            }

            await LoadViewBagData();

            // Pro trenéra načti jeho klienty
            if (currentUser?.Role == UserRole.Coach)
            {
                // Only users whose CoachId points at this coach and whose role is User are listed.
                // Other coaches and admins never show up, even if they have a CoachId.
                var clients = await _context.Users.Where(u => u.CoachId == currentUser.Id && u.Role == UserRole.User).Select(u => new { u.Id, u.Username }).ToListAsync();
                // Re-projecting into an anonymous type with the same property names and types
                // gives the list the same element type as the object inserted below, which is what
                // lets Insert compile.
                var clientsList = clients.Select(c => new {
                    Id = c.Id,
                    Username = c.Username
                }).ToList();

                // The coach is placed first and tagged as "(Já)", so a coach can also plan a
                // training for themselves.
                clientsList.Insert(0, new
                {
                    Id = currentUser.Id,
                    Username = $"{currentUser.Username} (Já)"
                });

                ViewBag.Clients = clientsList;
            }

            return View(model);
        }

        /// <summary>
        /// Saves a new training day with all its exercises and sets in a single SaveChangesAsync,
        /// after checking that the user may create it for model.ClientId.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CreateTrainingViewModel model)
        {
            try
            {
                // Access is allowed when the target is the user themselves, the user is an admin,
                // or the user is a coach and the target's CoachId is this coach. For example,
                // coach A sending the Id of a client whose CoachId is coach B gets Forbid. An
                // unknown user is always refused.
                var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
                // Trénink lze vytvořit jen sobě, svému klientovi (trenér) nebo komukoli (administrátor)
                if (currentUser == null || (model.ClientId != currentUser.Id && currentUser.Role != UserRole.Admin &&
                    !(currentUser.Role == UserRole.Coach && await _context.Users.AnyAsync(u => u.Id == model.ClientId && u.CoachId == currentUser.Id))))
                {
                    return Forbid();
                }
                // Ids are generated here rather than by the database, so child rows can carry
                // their parent's Id before anything is saved.
                var trainingDayId = Guid.NewGuid();
                var trainingDay = new TrainingDay
                {
                    Id = trainingDayId,
                    Date = model.Date,
                    ClientId = model.ClientId,
                    CreatedByUser = currentUser,
                    IsCompleted = false,
                    Notes = model.Notes ?? ""
                };
                _context.TrainingDays.Add(trainingDay);

                // Přidání cviků a setů
                if (model.Exercises != null && model.Exercises.Any())
                {
                    foreach (var exercise in model.Exercises)
                    {
                        var trainingExerciseId = Guid.NewGuid();
                        var trainingExercise = new TrainingExercise
                        {
                            Id = trainingExerciseId,
                            TrainingDayId = trainingDayId,
                            ExerciseId = exercise.ExerciseId,
                            Notes = exercise.Notes
                        };
                        _context.TrainingExercises.Add(trainingExercise);

                        // Přidání setů pro daný cvik
                        if (exercise.ExerciseSets != null && exercise.ExerciseSets.Any())
                        {
                            foreach (var set in exercise.ExerciseSets)
                            {
                                var exerciseSet = new ExerciseSet
                                {
                                    Id = Guid.NewGuid(),
                                    TrainingExerciseId = trainingExerciseId,
                                    SetOrder = set.SetOrder,
                                    Repetitions = set.Repetitions,
                                    Weight = set.Weight ?? 0,
                                    RestTime = set.RestTime,
                                    Notes = set.Notes ?? ""
                                };
                                _context.ExerciseSets.Add(exerciseSet);
                            }
                        }
                    }
                }

                // This single save writes the day, its exercises and their sets together. Nothing
                // is stored if an exception is thrown before it.
                await _context.SaveChangesAsync();
                TempData["Success"] = "Trénink byl úspěšně vytvořen.";
                return RedirectToAction(nameof(Index));
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user in TempData. The form is redisplayed
                // with the posted values and a reloaded exercise list.
                TempData["Error"] = $"Došlo k chybě při vytváření tréninku: {ex.Message}";
                await LoadViewBagData();
                return View(model);
            }
        }

        /// <summary>
        /// Fills ViewBag.Exercises with the exercises the user may pick: their own, their coach's,
        /// and any created by an admin. The list is sorted by name. For an unknown user it sets
        /// nothing.
        /// </summary>
        private async Task LoadViewBagData()
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser != null)
            {
                // Načtení dostupných cviků (vlastní, od trenéra a od administrátorů)
                var exercises = await _context.Exercises
                    .Where(e => e.CreatedByUserId == currentUser.Id ||
                        e.CreatedByUserId == currentUser.CoachId ||
                        _context.Users.Any(u => u.Id == e.CreatedByUserId && u.Role == UserRole.Admin))
                    .Select(e => new { e.Id, e.Name })
                    .OrderBy(e => e.Name)
                    .ToListAsync();
                ViewBag.Exercises = exercises;
            }
        }

        /// <summary>
        /// Shows one training as the same view model the create form uses. Sets are sorted by
        /// SetOrder, and each exercise is paired with its full Exercise record.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Details(Guid id)
        {
            // Filtering through AccessibleTrainings before the Id lookup means a training the user
            // may not see gives the same NotFound as a nonexistent Id.
            var accessibleTrainings = await AccessibleTrainings(_context.TrainingDays);
            var training = await accessibleTrainings
                .Include(td => td.TrainingExercises)
                    .ThenInclude(te => te.Exercise)
                .Include(td => td.TrainingExercises)
                    .ThenInclude(te => te.Sets.OrderBy(es => es.SetOrder))
                .FirstOrDefaultAsync(td => td.Id == id);

            if (training == null)
            {
                return NotFound();
            }

            // Načteme všechny cviky pro tento trénink
            var exerciseIds = training.TrainingExercises.Select(te => te.ExerciseId).ToList();
            // exerciseIds.Contains is translated into an SQL IN list. Duplicate Ids in a training
            // produce one row each, not repeats.
            var exercises = await _context.Exercises
                .Where(e => exerciseIds.Contains(e.Id))
                .ToListAsync();

            // Předáme detaily cviků do ViewBag
            ViewBag.ExerciseDetails = exercises;

            var viewModel = new CreateTrainingViewModel
            {
                Id = training.Id,
                Date = training.Date,
                ClientId = training.ClientId,
                Notes = training.Notes,
                Exercises = training.TrainingExercises.Select(te => new CreateExerciseViewModel
                {
                    ExerciseId = te.ExerciseId,
                    Notes = te.Notes,
                    ExerciseDetails = exercises.FirstOrDefault(e => e.Id == te.ExerciseId),
                    ExerciseSets = te.Sets.OrderBy(s => s.SetOrder).Select(s => new CreateExerciseSetViewModel
                    {
                        SetOrder = s.SetOrder,
                        Repetitions = s.Repetitions,
                        Weight = s.Weight,
                        RestTime = s.RestTime,
                        Notes = s.Notes ?? ""
                    }).ToList()
                }).ToList()
            };

            ViewBag.IsCompleted = training.IsCompleted;
            // Unlike Create, this list holds only the exercises already used in this training.
            ViewBag.Exercises = exercises.Select(e => new { e.Id, e.Name });
            
            return View(viewModel);
        }

        /// <summary>
        /// Replaces a training's date, notes and whole exercise list. The client is not changed.
        /// All old exercises and sets are deleted, and the posted ones are inserted with fresh Ids.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateTraining(CreateTrainingViewModel model)
        {
            try
            {
                // Obě uložení níže proběhnou v jedné transakci, takže chyba při druhém vrátí i mazání
                await using var transaction = await _context.Database.BeginTransactionAsync();
                var accessibleTrainings = await AccessibleTrainings(_context.TrainingDays);
                var existingTraining = await accessibleTrainings
                    .Include(td => td.TrainingExercises)
                        .ThenInclude(te => te.Sets)
                    .FirstOrDefaultAsync(td => td.Id == model.Id);

                if (existingTraining == null)
                {
                    return NotFound();
                }

                // Aktualizace základních informací o tréninku
                existingTraining.Date = model.Date;
                // Notes are copied as posted, so a null here is stored as null, not as an empty
                // string as in Create.
                existingTraining.Notes = model.Notes;

                // Pokud jsou předány cviky, nejdříve smažeme staré cviky a jejich sety
                if (existingTraining.TrainingExercises.Any())
                {
                    // Nejprve smazat všechny sety
                    var existingSets = existingTraining.TrainingExercises.SelectMany(te => te.Sets).ToList();
                    // Sets are marked for removal before their exercises, matching the order of
                    // parent and child rows.
                    foreach (var set in existingSets)
                    {
                        _context.ExerciseSets.Remove(set);
                    }

                    // Pak smazat všechny cviky
                    var existingExercises = existingTraining.TrainingExercises.ToList();
                    foreach (var exercise in existingExercises)
                    {
                        _context.TrainingExercises.Remove(exercise);
                    }

                    // Vyčistit kolekci
                    existingTraining.TrainingExercises.Clear();
                }

                // Uložit změny, aby EF správně zpracoval mazání
                await _context.SaveChangesAsync();

                // Nyní přidat nové cviky a sety
                if (model.Exercises != null)
                {
                    foreach (var exercise in model.Exercises)
                    {
                        var newTrainingExercise = new TrainingExercise
                        {
                            Id = Guid.NewGuid(),
                            TrainingDayId = existingTraining.Id,
                            ExerciseId = exercise.ExerciseId,
                            Notes = exercise.Notes ?? "",
                            Sets = new List<ExerciseSet>()
                        };

                        // Přidání setů
                        if (exercise.ExerciseSets != null)
                        {
                            foreach (var set in exercise.ExerciseSets)
                            {
                                var newSet = new ExerciseSet
                                {
                                    Id = Guid.NewGuid(),
                                    TrainingExerciseId = newTrainingExercise.Id,
                                    SetOrder = set.SetOrder,
                                    Repetitions = set.Repetitions,
                                    Weight = set.Weight ?? 0,
                                    RestTime = set.RestTime,
                                    Notes = set.Notes ?? ""
                                };

                                // Each set is attached through the new exercise's Sets collection,
                                // so adding the exercise below also adds its sets.
                                newTrainingExercise.Sets.Add(newSet);
                            }
                        }

                        _context.TrainingExercises.Add(newTrainingExercise);
                    }
                }

                // This save inserts the new rows. The commit after it makes the deletes and
                // inserts durable together.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
                TempData["Success"] = "Trénink byl úspěšně aktualizován.";
                return RedirectToAction(nameof(Index));
            }
            catch (Exception)
            {
                // Any failure sends the user back to the overview with a generic message, and the
                // transaction is left uncommitted.
                TempData["Error"] = "Došlo k chybě při aktualizaci tréninku.";
                await LoadViewBagData();
                return RedirectToAction(nameof(Index));
            }
        }

        /// <summary>
        /// Marks an accessible training as completed. Repeating the call leaves it completed, and
        /// nothing here sets it back to false.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CompleteTraining(Guid id)
        {
            try
            {
                var accessibleTrainings = await AccessibleTrainings(_context.TrainingDays);
                var training = await accessibleTrainings.FirstOrDefaultAsync(td => td.Id == id);
                if (training == null)
                {
                    return NotFound();
                }
                training.IsCompleted = true;
                await _context.SaveChangesAsync();
                TempData["Success"] = "Trénink byl označen jako splněný!";
                return RedirectToAction(nameof(Index));
            }
            catch (Exception)
            {
                TempData["Error"] = "Došlo k chybě při označování tréninku jako splněný.";
                return RedirectToAction(nameof(Index));
            }
        }

        /// <summary>
        /// Deletes a training with all its exercises and sets in one SaveChangesAsync. The
        /// AccessibleTrainings filter limits which trainings can be found for deletion.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteTraining(Guid id)
        {
            try
            {
                var accessibleTrainings = await AccessibleTrainings(_context.TrainingDays);
                var training = await accessibleTrainings
                    .Include(td => td.TrainingExercises)
                        .ThenInclude(te => te.Sets)
                    .FirstOrDefaultAsync(td => td.Id == id);

                if (training == null)
                {
                    return NotFound();
                }

                // Smažeme nejprve všechny sety
                foreach (var exercise in training.TrainingExercises)
                {
                    foreach (var set in exercise.Sets)
                    {
                        _context.ExerciseSets.Remove(set);
                    }
                    _context.TrainingExercises.Remove(exercise);
                }

                // Smažeme trénink
                _context.TrainingDays.Remove(training);
                await _context.SaveChangesAsync();

                TempData["Success"] = "Trénink byl úspěšně smazán.";
                return RedirectToAction(nameof(Index));
            }
            catch (Exception)
            {
                TempData["Error"] = "Došlo k chybě při mazání tréninku.";
                // On failure the user returns to that training's detail page, not to the overview.
                return RedirectToAction(nameof(Details), new { id });
            }
        }

        // Přehled tréninků (včetně nedokončených)
        public async Task<IActionResult> Index(Guid? clientId = null, DateTime? dateFrom = null, DateTime? dateTo = null)
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            var isCoach = currentUser?.Role == UserRole.Coach;
            var isAdmin = currentUser?.Role == UserRole.Admin;
            var today = DateTime.Today;

            // Základní query
            IQueryable<TrainingDay> query = _context.TrainingDays
                .Include(t => t.TrainingExercises)
                .Include(t => t.Client)
                .Include(t => t.CreatedByUser)
                .AsQueryable();

            // Filtrování podle role a klienta
            if (isAdmin)
            {
                if (clientId.HasValue)
                {
                    // An admin may filter by any client. Without a filter an admin sees every
                    // training.
                    query = query.Where(t => t.ClientId == clientId);
                }
            }
            else if (isCoach)
            {
                if (clientId.HasValue)
                {
                    // A coach asking for a client outside their reach gets an empty list rather
                    // than an error, because the client filter and the reach condition must both
                    // hold.
                    query = query.Where(t => t.ClientId == clientId &&
                        (t.ClientId == currentUser.Id ||
                        _context.Users.Any(u => u.Id == t.ClientId && u.CoachId == currentUser.Id)));
                }
                else
                {
                    // Trenér vidí svoje tréninky a tréninky svých klientů
                    query = query.Where(t => t.ClientId == currentUser.Id ||
                        _context.Users.Any(u => u.Id == t.ClientId && u.CoachId == currentUser.Id));
                }
            }
            else
            {
                // Běžný uživatel vidí pouze svoje tréninky
                query = query.Where(t => t.ClientId == currentUser.Id);
            }

            // Filtrování podle data
            if (dateFrom.HasValue)
            {
                // Both bounds are inclusive. A training dated exactly on dateFrom or dateTo is
                // kept.
                query = query.Where(t => t.Date >= dateFrom.Value);
            }
            if (dateTo.HasValue)
            {
                query = query.Where(t => t.Date <= dateTo.Value);
            }

            // Načtení tréninků
            var trainings = await query.OrderByDescending(t => t.Date).ToListAsync();

            // Mapuje na view model pomocí pomocné metody
            var trainingViewModels = trainings.Select(t => MapTrainingToViewModel(t, isCoach, isAdmin)).ToList();

            // Klasifikace
            var viewModel = new TrainingIndexViewModel
            {
                TodayTrainings = trainingViewModels.Where(t => t.Date.Date == today).ToList(),
                UpcomingTrainings = trainingViewModels.Where(t => t.Date.Date > today && !t.IsCompleted).ToList(),
                CompletedTrainings = trainingViewModels.Where(t => t.IsCompleted).OrderByDescending(t => t.Date).ToList(),
                PastIncompletedTrainings = trainingViewModels.Where(t => t.Date.Date < today && !t.IsCompleted).OrderByDescending(t => t.Date).ToList()
            };

            // Použití ViewBag pro dynamické vlastnosti
            ViewBag.IsCoach = isCoach;
            ViewBag.IsAdmin = isAdmin;
            // A fixed year-month-day pattern is used, so the value does not depend on the server
            // culture.
            ViewBag.DateFrom = dateFrom?.ToString("yyyy-MM-dd");
            ViewBag.DateTo = dateTo?.ToString("yyyy-MM-dd");

            if (isCoach || isAdmin)
            {
                // The selected client is passed back so the picker can keep its selection after
                // filtering.
                ViewBag.SelectedClientId = clientId;
                
                // Příprava dat klientů
                if (isAdmin)
                {
                    // The admin picker lists plain users and coaches sorted by username. Admins
                    // themselves are not offered.
                    var clientsData = await _context.Users
                        .Where(u => u.Role == UserRole.User || u.Role == UserRole.Coach)
                        .Select(c => new { c.Id, c.Username })
                        .OrderBy(c => c.Username)
                        .ToListAsync();
                    
                    // Konvertovat na object list pro ViewBag
                    var clientsList = clientsData.Cast<object>().ToList();
                    // Casting to object gives the same element type as the coach branch, so the
                    // view reads both lists the same way.
                    ViewBag.Clients = clientsList;
                }
                else
                {
                    // Pro trenéra zahrnout jak jeho samotného (jako "Já"), tak jeho klienty
                    var clientsData = await _context.Users
                        .Where(u => u.CoachId == currentUser.Id && u.Role == UserRole.User)
                        .Select(c => new { c.Id, c.Username })
                        .ToListAsync();
                    
                    // Konvertovat na object list pro ViewBag
                    var clientsList = clientsData.Cast<object>().ToList();
                    
                    // Přidat trenéra samotného jako první možnost
                    clientsList.Insert(0, new { 
                        Id = currentUser.Id, 
                        Username = $"{currentUser.Username} (Já)" 
                    });
                    
                    // Unlike the admin list, this one is not sorted; only the coach's own entry is
                    // forced to the top.
                    ViewBag.Clients = clientsList;
                }
            }

            return View(viewModel);
        }

        // Omezení tréninků na ty, které aktuální uživatel smí vidět
        private async Task<IQueryable<TrainingDay>> AccessibleTrainings(IQueryable<TrainingDay> query)
        {
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Username == User.Identity.Name);
            if (currentUser == null)
            {
                // An unknown user gets a filter that matches nothing, so lookups end in NotFound
                // rather than an exception.
                return query.Where(t => false);
            }
            var userId = currentUser.Id;
            if (currentUser.Role == UserRole.Admin)
            {
                // Admins get the query unchanged, so every training is reachable.
                return query;
            }
            if (currentUser.Role == UserRole.Coach)
            {
                // A coach reaches trainings where they are the client, or where the client's
                // CoachId is this coach. The client check runs as a database subquery.
                return query.Where(t => t.ClientId == userId ||
                    _context.Users.Any(u => u.Id == t.ClientId && u.CoachId == userId));
            }
            // Any other role sees only trainings where they are the client.
            return query.Where(t => t.ClientId == userId);
        }

        // Pomocná metoda pro mapování
        private TrainingItemViewModel MapTrainingToViewModel(TrainingDay t, bool isCoach, bool isAdmin)
        {
            return new TrainingItemViewModel
            {
                Id = t.Id,
                Date = t.Date,
                ClientId = t.ClientId,
                ClientName = (isCoach || isAdmin) ? t.Client?.Username ?? "Neznámý klient" : null,
                CreatedByUser = isAdmin ? t.CreatedByUser : null,
                IsCompleted = t.IsCompleted,
                Notes = t.Notes,
                TrainingExercises = t.TrainingExercises.ToList()
            };
        }
    }
}
