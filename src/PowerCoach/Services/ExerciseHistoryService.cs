/*
 * Reads a client's training log through the injected database context to report single-rep
 * strength figures for one exercise. Each query starts from the user's completed training days,
 * joins their exercise entries for the given exercise, and then joins the sets of those entries.
 * One method returns the heaviest one-rep weight, another builds a day-by-day line of new one-rep
 * highs, and a third lists every set done at a chosen rep count.
 */
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;

namespace PowerCoach.Services
{
    public class ExerciseHistoryService
    {
        private readonly PowerCoachDbContext _context;

        public ExerciseHistoryService(PowerCoachDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the heaviest weight among one-rep sets; the cast to nullable makes
        /// FirstOrDefaultAsync yield null, not 0, when the user has no such set.
        /// </summary>
        public async Task<double?> GetPersonalBestForExercise(Guid userId, Guid exerciseId)
        {
            return await (from td in _context.TrainingDays
                          where td.ClientId == userId && td.IsCompleted
                          join te in _context.TrainingExercises
                              on td.Id equals te.TrainingDayId
                          where te.ExerciseId == exerciseId
                          join es in _context.ExerciseSets
                              on te.Id equals es.TrainingExerciseId
                          where es.Repetitions == 1
                          orderby es.Weight descending
                          select (double?)es.Weight)
                          .FirstOrDefaultAsync();
        }

        public async Task<List<ExerciseProgressRecord>> GetExerciseHistory(Guid userId, Guid exerciseId)
        {
            // Get all relevant records, ordered by date
            var rawData = await (from td in _context.TrainingDays
                                 where td.ClientId == userId && td.IsCompleted
                                 orderby td.Date
                                 join te in _context.TrainingExercises on td.Id equals te.TrainingDayId
                                 where te.ExerciseId == exerciseId
                                 join es in _context.ExerciseSets on te.Id equals es.TrainingExerciseId
                                 select new { TrainingDay = td, Set = es })
                                 .Where(x => x.Set.Repetitions == 1)
                                 .GroupBy(x => x.TrainingDay.Date.Date)
                                 .Select(g => new ExerciseProgressRecord
                                 {
                                     Date = g.Key,
                                     Weight = g.Max(x => x.Set.Weight)
                                 })
                                 .OrderBy(r => r.Date)
                                 .ToListAsync();

            // Keep only the days on which the best weight went up
            var progression = new List<ExerciseProgressRecord>();
            // Starting at 0 means a day only counts if its weight is above zero and above every
            // earlier kept day.
            double currentMax = 0;

            foreach (var record in rawData)
            {
                // Strictly greater, so a tie with the current best is dropped; daily bests of 100,
                // 95, 100 and 105 keep only the days with 100 and 105.
                if (record.Weight > currentMax)
                {
                    progression.Add(record);
                    currentMax = record.Weight;
                }
            }

            return progression;
        }        

        /// <summary>
        /// Gets the progress history for a specific exercise and a specific number of reps.
        /// </summary>
        public async Task<List<ExerciseProgressRecord>> GetExerciseSetHistory(Guid userId, Guid exerciseId, int repetitions)
        {
            // No grouping happens here, so each matching set becomes its own record, newest day
            // first, and the Date keeps its time of day.
            return await (from td in _context.TrainingDays
                          where td.ClientId == userId && td.IsCompleted
                          orderby td.Date descending
                          join te in _context.TrainingExercises on td.Id equals te.TrainingDayId
                          where te.ExerciseId == exerciseId
                          join es in _context.ExerciseSets on te.Id equals es.TrainingExerciseId
                          where es.Repetitions == repetitions
                          select new { TrainingDay = td, Set = es })
                          .Select(x => new ExerciseProgressRecord
                          {
                              Date = x.TrainingDay.Date,
                              Weight = x.Set.Weight
                          })
                          .ToListAsync();
        }
    }
}
