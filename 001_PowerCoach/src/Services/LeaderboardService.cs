/*
 * Builds a ranked leaderboard for one category. GetFilteredUsersAsync loads every user and keeps
 * clients that match the gender and the inclusive weight range from LBHelpers. Each remaining
 * user's category entries with a positive value are collected. They are then sorted ascending for
 * marathon, compared without regard to case, and descending for every other category. Ranks are
 * 1-based positions in that order.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using PowerCoach.Data;
using PowerCoach.Helpers;
using PowerCoach.Models;
using PowerCoach.Models.Request;

namespace PowerCoach.Services
{
    public partial class LeaderboardService
    {
        /// <summary>
        /// Category must not be null, because it is lower-cased to pick the sort direction.
        /// </summary>
        public async Task<List<LeaderboardEntry>> GetLeaderboards(string category, string gender, string weightClass)
        {
            // Filtering happens first, so every entry below already belongs to a client in the
            // requested gender and weight class.
            var users = await GetFilteredUsersAsync(gender, weightClass);

            // Create query based on category
            var leaderboardEntries = new List<LeaderboardEntry>();

            foreach (var user in users)
            {
                // One user can contribute several entries, one per exercise returned for the
                // category, and each is ranked against all other entries rather than per user.
                var entries = GetUserLeaderboardEntries(user, category);
                foreach (var entry in entries)
                {
                    // Only include entries that meet minimum weight threshold
                    if (entry.Value > 0)
                    {
                        // Values of zero or less are dropped for marathon times as well as lifts,
                        // so an empty result can never take first place in the ascending marathon
                        // sort.
                        leaderboardEntries.Add(new LeaderboardEntry
                        {
                            UserId = user.Id,
                            UserName = $"{user.FirstName} {user.LastName}",
                            Category = category,
                            Exercise = entry.Exercise,
                            Value = entry.Value,
                            Rank = 0, // Will be set below
                            UnitType = entry.UnitType
                        });
                    }
                }
            }

            // Sort and assign ranks based on category type
            if (category.ToLower() == "marathon")
            {
                // For marathon, lower time is better (ascending order)
                leaderboardEntries = leaderboardEntries
                    .OrderBy(e => e.Value)
                    .Select((e, index) => new LeaderboardEntry
                    {
                        UserId = e.UserId,
                        UserName = e.UserName,
                        Category = e.Category,
                        Exercise = e.Exercise,
                        Value = e.Value,
                        Rank = index + 1,
                        UnitType = e.UnitType
                    })
                    .ToList();
            }
            else
            {
                // For other exercises, higher weight is better (descending order)
                leaderboardEntries = leaderboardEntries
                    .OrderByDescending(e => e.Value)
                    .Select((e, index) => new LeaderboardEntry
                    {
                        UserId = e.UserId,
                        UserName = e.UserName,
                        Category = e.Category,
                        Exercise = e.Exercise,
                        Value = e.Value,
                        Rank = index + 1,
                        UnitType = e.UnitType
                    })
                    .ToList();
            }

            // Ranks follow sorted position with no shared places. For example, lift values 150,
            // 200 and 180 get ranks 3, 1 and 2. Because LINQ OrderBy is stable, equal values keep
            // their collection order and still receive consecutive, distinct ranks.
            return leaderboardEntries;
        }

        private async Task<List<User>> GetFilteredUsersAsync(string gender, string weightClass)
        {
            // The whole Users table is loaded and filtered in memory, which is why the role,
            // gender and weight tests run as plain C# with ToLower.
            var allUsers = await _context.Users.ToListAsync();

            // The range is resolved once from gender and weight class and applies to all users.
            var weightClassRange = LBHelpers.GetWeightClassRange(gender, weightClass);

            // Only clients pass. A null or empty gender skips the gender test, while a user with
            // no Gender never matches a non-empty one. Both weight bounds are inclusive, so a
            // range of 60 to 70 admits users weighing exactly 60 or 70.
            return allUsers.Where(user =>
                user.RoleType == RoleType.client &&
                (string.IsNullOrEmpty(gender) || user.Gender?.ToLower() == gender.ToLower()) &&
                user.WeightInKG >= weightClassRange.MinWeight &&
                user.WeightInKG <= weightClassRange.MaxWeight
            ).ToList();
        }
    }
}
