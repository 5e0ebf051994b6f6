/*
 * Defines the gender and user-role enumerations, with gender members carrying display labels read
 * through DataAnnotations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PowerCoach.Models
{
    public enum Gender
    {
        [Display(Name = "Muž")]
        Male,

        [Display(Name = "Žena")]
        Female
    }

    public enum UserRole
    {
        /// <summary>
        /// Members take values 0, 1 and 2 in declaration order, so reordering changes their
        /// numbers.
        /// </summary>
        User,
        Coach,
        Admin
    }
}
