/*
 * Looks up a user's progress records for one exercise and finds the personal best by taking the
 * volume of the record flagged as one, so the result depends entirely on what GetExerciseHistory
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Data;
using PowerCoach.Models;

namespace PowerCoach.Services
{
    public class ExerciseHistoryService
    {
        public async Task<double?> GetPersonalBestForExercise(Guid userId, Guid exerciseId)
        {
            var records = await GetExerciseHistory(userId, exerciseId);
            // A null or empty history gives null instead of a value.
            if (records == null || !records.Any())
                return null;

            // The first flagged record in list order wins; if no record is flagged, the method
            // also returns null.
            var personalBest = records.FirstOrDefault(r => r.IsPersonalBest);
            return personalBest?.Volume;
        }

        public async Task<List<ExerciseProgressRecord>> GetExerciseHistory(Guid userId, Guid exerciseId)
        {
            return new List<ExerciseProgressRecord>();
        }

        public async Task<List<ExerciseProgressRecord>> GetExerciseSetHistory(Guid userId, Guid exerciseId, int repetitions)
        {
            return new List<ExerciseProgressRecord>();
        }
    }
}
