/*
 * Holds a named result table for a competition as a header list plus rows of string cells; only
 * TableName carries validation, as a required field.
 */
using System.ComponentModel.DataAnnotations;

namespace PowerCoach.Models.ViewModels
{
    public class ResultTableViewModel
    {
        public Guid CompetitionId { get; set; }
        public string CompetitionLabel { get; set; }

        [Required]
        [Display(Name = "Název tabulky")]
        public string TableName { get; set; }

        // Column headers
        public List<string> ColumnHeaders { get; set; }

        // All rows
        public List<List<string>> Rows { get; set; }
    }
}
