/*
 * Ranks users by their personal bests in bench press, squat or deadlift, or by the sum of all
 * three. The first call on an instance finds those exercises by name and caches their ids. Users
 * are then filtered in the database by gender and weight class, and each user's best comes from
 * ExerciseHistoryService one at a time. Non-positive results are dropped and the rest are sorted
 * heaviest first.
 */
using Microsoft.EntityFrameworkCore;
using PowerCoach.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PowerCoach.Services
{
    public class LeaderboardService
    {
        private readonly PowerCoachDbContext _context;
        private readonly ExerciseHistoryService _exerciseHistoryService;
        /// <summary>
        /// Maps "bench", "squat" and "deadlift" to exercise ids; a key exists only for an exercise
        /// that was found.
        /// </summary>
        private Dictionary<string, Guid> _exerciseIds = new Dictionary<string, Guid>();


        public LeaderboardService(PowerCoachDbContext context, ExerciseHistoryService exerciseHistoryService)
        {
            _context = context;
            _exerciseHistoryService = exerciseHistoryService;
        }

        public async Task<List<LeaderboardEntry>> GetLeaderboards(string category, string gender, string weightClass)
        {
            // Initialize exercise IDs if they aren't already
            if (_exerciseIds == null || !_exerciseIds.Any())
            {
                // If nothing matched, the dictionary stays empty and these lookups run again on
                // the next call.
                _exerciseIds = new Dictionary<string, Guid>(); // Clear any existing
                
                // Find bench press exercise
                var benchPress = await _context.Exercises
                    .FirstOrDefaultAsync(e => e.Name.Contains("Bench press") || e.Name.Contains("bench press"));
                
                // Find squat exercise
                var squat = await _context.Exercises
                    .FirstOrDefaultAsync(e => e.Name.Contains("Dřep") || e.Name.Contains("Dřep"));
                
                // Find deadlift exercise
                var deadlift = await _context.Exercises
                    .FirstOrDefaultAsync(e => e.Name.Contains("Mrtvý tah") || e.Name.Contains("Mrtvý tah"));
                
                // Add exercises to dictionary if found
                if (benchPress != null) _exerciseIds["bench"] = benchPress.Id;
                if (squat != null) _exerciseIds["squat"] = squat.Id;
                if (deadlift != null) _exerciseIds["deadlift"] = deadlift.Id;
            }
            
            // Start with all users matching the gender and weight class filters
            var users = await GetFilteredUsers(gender, weightClass);
            
            var leaderboard = new List<LeaderboardEntry>();
            
            foreach (var user in users)
            {
                // Non-Male genders get the female label. BodyWeight is 0 only for a null weight,
                // which the query already excludes.
                var entry = new LeaderboardEntry
                {
                    UserId = user.Id,
                    UserName = user.Username,
                    Gender = user.Gender == Gender.Male ? "Muž" : "Žena",
                    WeightClass = GetWeightClass(user.Weight, user.Gender),
                    BodyWeight = user.Weight ?? 0
                };
                
                // Categories match exactly: "total" or a cached key. Any other value leaves Weight
                // at 0, so every user is dropped and the result is empty.
                if (category == "total")
                {
                    // Calculate total weight for bench, squat, deadlift
                    await CalculateTotalForUser(entry);
                }
                else if (_exerciseIds.ContainsKey(category))
                {
                    var maxWeight = await _exerciseHistoryService.GetPersonalBestForExercise(user.Id, _exerciseIds[category]);
                    entry.Weight = maxWeight ?? 0;
                }
                
                // Users without a best get 0 and are not ranked; the stable sort below keeps equal
                // weights in query order.
                if (entry.Weight > 0)
                {
                    leaderboard.Add(entry);
                }
            }
            
            // Sort by weight (descending)
            return leaderboard.OrderByDescending(l => l.Weight).ToList();
        }
        
        private async Task<List<User>> GetFilteredUsers(string gender, string weightClass)
        {
            var query = _context.Users.AsQueryable();
            
            // Filter by gender
            if (gender != "all")
            {
                // "male" in any letter case selects Male and every other string selects Female. A
                // null gender passes the "all" check and throws NullReferenceException on ToLower.
                var genderEnum = gender.ToLower() == "male" ? Gender.Male : Gender.Female;
                query = query.Where(u => u.Gender == genderEnum);
            }
            
            // Filter by weight class
            if (weightClass != "all")
            {
                var (minWeight, maxWeight) = GetWeightClassRange(weightClass);
                // Both limits are inclusive and ignore gender, so with gender "all" a label like
                // "59kg" also matches women in that range.
                query = query.Where(u => u.Weight >= minWeight && u.Weight <= maxWeight);
            }
            
            // Users whose weight is null or not above 0 are never listed.
            return await query.Where(u => u.Weight > 0).ToListAsync();
        }
        
        private async Task CalculateTotalForUser(LeaderboardEntry entry)
        {
            double total = 0;
            
            // Sums bests over the cached exercises only, so an exercise that was not found is left
            // out of the total. A user lacking a best in any cached exercise gets 0; for example,
            // bench 100, squat 150 and no deadlift gives 0, not 250.
            foreach (var exerciseId in _exerciseIds.Values)
            {
                var maxWeight = await _exerciseHistoryService.GetPersonalBestForExercise(entry.UserId, exerciseId);
                if (maxWeight.HasValue)
                {
                    total += maxWeight.Value;
                }
                else
                {
                    entry.Weight = 0;
                    return;
                }
            }
            
            entry.Weight = total;
        }
        
        private string GetWeightClass(double? weight, Gender gender)
        {
            if (!weight.HasValue) return "N/A";
            
            var weightValue = weight.Value;
            
            // Each limit is an inclusive upper bound: 74 gives "74kg", 80 gives "83kg", and
            // anything above 120 gives "120kg+". Any non-Male gender uses the female limits.
            if (gender == Gender.Male)
            {
                if (weightValue <= 59) return "59kg";
                else if (weightValue <= 66) return "66kg";
                else if (weightValue <= 74) return "74kg";
                else if (weightValue <= 83) return "83kg";
                else if (weightValue <= 93) return "93kg";
                else if (weightValue <= 105) return "105kg";
                else if (weightValue <= 120) return "120kg";
                else return "120kg+";
            }
            else
            {
                if (weightValue <= 47) return "47kg";
                else if (weightValue <= 52) return "52kg";
                else if (weightValue <= 57) return "57kg";
                else if (weightValue <= 63) return "63kg";
                else if (weightValue <= 69) return "69kg";
                else if (weightValue <= 76) return "76kg";
                else if (weightValue <= 84) return "84kg";
                else return "84kg+";
            }
        }
        
        private (double MinWeight, double MaxWeight) GetWeightClassRange(string weightClass)
        {
            // Each label spans from the previous limit plus 0.01 up to its own limit, e.g. "83kg"
            // is 74.01 to 83. An unknown label falls back to 0 to 999.
            return weightClass switch
            {
                "59kg" => (0, 59),
                "66kg" => (59.01, 66),
                "74kg" => (66.01, 74),
                "83kg" => (74.01, 83),
                "93kg" => (83.01, 93),
                "105kg" => (93.01, 105),
                "120kg" => (105.01, 120),
                "120kg+" => (120.01, 999),
                "47kg" => (0, 47),
                "52kg" => (47.01, 52),
                "57kg" => (52.01, 57),
                "63kg" => (57.01, 63),
                "69kg" => (63.01, 69),
                "76kg" => (69.01, 76),
                "84kg" => (76.01, 84),
                "84kg+" => (84.01, 999),
                _ => (0, 999)
            };
        }
    }
    
    /// <summary>
    /// Weight is the ranked value, either a single best or the total, while BodyWeight is the
    /// user's own weight.
    /// </summary>
    public class LeaderboardEntry
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Gender { get; set; }
        public string WeightClass { get; set; }
        public double BodyWeight { get; set; }
        public double Weight { get; set; }
    }
}
