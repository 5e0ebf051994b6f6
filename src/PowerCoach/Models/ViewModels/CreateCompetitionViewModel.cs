/*
 * Form model for creating a competition: Label and Date are required, the description, URL and
 * address are optional, and Display names supply the field labels.
 */
using System.ComponentModel.DataAnnotations;

namespace PowerCoach.Models.ViewModels
{
    public class CreateCompetitionViewModel
    {
        public Guid Id { get; set; }
        [Required]
        [Display(Name = "Název")]
        public string Label { get; set; }
        [Required]
        [Display(Name = "Datum")]
        public DateTime Date { get; set; }
        [Display(Name = "Popis")]
        public string? Description { get; set; }
        [Display(Name = "URL")]
        public string? Url { get; set; }
        [Display(Name = "Adresa")]
        public string? Address { get; set; }
    }
}
