/*
 * Defines the view models behind the profile page, subscription renewal, password change and
 * training pages. The profile model combines the viewed user, the viewer, received comments,
 * editable profile fields and progress series for bench press, squat and deadlift. The training
 * models nest a training day, its exercises and their sets for the create form, and group training
 * items into four lists for the overview. Every list property starts as an empty list, so views
 * can loop over them without null checks.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace PowerCoach.Models
{
    /// <summary>
    /// User is the profile being shown and CurrentUser is the viewer.
    /// </summary>
    public class UserProfileViewModel
    {
        public User User { get; set; }
        public User CurrentUser { get; set; }
        public IEnumerable<Comment> ReceivedComments { get; set; } = new List<Comment>();
        public bool IsCurrentUserCoach { get; set; }

        [Display(Name = "Popis profilu")]
        public string NewProfileDescription { get; set; }
        [Display(Name = "Váha (kg)")]
        public string WeightString { get; set; }
        [Display(Name = "Pohlaví")]
        public Gender? Gender { get; set; }
        [Display(Name = "Profilový obrázek")]
        public IFormFile ProfilePicture { get; set; }

        /// <summary>
        /// Each lift has a best value, which is null when there is none, plus a max history and
        /// series for 1, 3 and 5 repetitions as date-weight points.
        /// </summary>
        public double? BenchPressRecord { get; set; }
        public List<ExerciseProgressRecord> BenchPressMaxHistory { get; set; } = new();
        public List<ExerciseProgressRecord> BenchPressSet1Rep { get; set; } = new();
        public List<ExerciseProgressRecord> BenchPressSet3Rep { get; set; } = new();
        public List<ExerciseProgressRecord> BenchPressSet5Rep { get; set; } = new();
        public double? SquatRecord { get; set; }
        public List<ExerciseProgressRecord> SquatMaxHistory { get; set; } = new();
        public List<ExerciseProgressRecord> SquatSet1Rep { get; set; } = new();
        public List<ExerciseProgressRecord> SquatSet3Rep { get; set; } = new();
        public List<ExerciseProgressRecord> SquatSet5Rep { get; set; } = new();
        public double? DeadliftRecord { get; set; }
        public List<ExerciseProgressRecord> DeadliftMaxHistory { get; set; } = new();
        public List<ExerciseProgressRecord> DeadliftSet1Rep { get; set; } = new();
        public List<ExerciseProgressRecord> DeadliftSet3Rep { get; set; } = new();
        public List<ExerciseProgressRecord> DeadliftSet5Rep { get; set; } = new();
    }

    public class ExerciseProgressRecord
    {
        public DateTime Date { get; set; }
        public double Weight { get; set; }
    }

    /// <summary>
    /// Range(2, 3) limits the choice to the two seeded paid plans; CurrentSubscriptionPlan carries
    /// no validation.
    /// </summary>
    public class SubscriptionRenewalModel
    {
        public int CurrentSubscriptionPlan { get; set; }
        [Required(ErrorMessage = "Vyberte předplatné.")]
        [Range(2, 3, ErrorMessage = "Vyberte předplatné.")]
        [Display(Name = "Předplatné")]
        public int SubscriptionPlan { get; set; }
    }

    public class ChangePasswordModel
    {
        [Required(ErrorMessage = "Zadejte současné heslo.")]
        [DataType(DataType.Password)]
        [Display(Name = "Současné heslo")]
        public string CurrentPassword { get; set; }
        [Required(ErrorMessage = "Zadejte nové heslo.")]
        [StringLength(100, MinimumLength = 8, ErrorMessage = "Heslo musí mít alespoň 8 znaků.")]
        [DataType(DataType.Password)]
        [Display(Name = "Nové heslo")]
        public string NewPassword { get; set; }
        [Compare("NewPassword", ErrorMessage = "Hesla se neshodují.")]
        [DataType(DataType.Password)]
        [Display(Name = "Potvrzení nového hesla")]
        public string ConfirmNewPassword { get; set; }
    }

    /// <summary>
    /// The form holds a training day for one client, with its exercises and their sets nested below
    /// it.
    /// </summary>
    public class CreateTrainingViewModel
    {
        public Guid Id { get; set; }
        [Display(Name = "Datum")]
        public DateTime Date { get; set; }
        [Display(Name = "Klient")]
        public Guid ClientId { get; set; }
        [Display(Name = "Poznámky")]
        public string Notes { get; set; }
        public List<CreateExerciseViewModel> Exercises { get; set; } = new();
    }

    public class CreateExerciseViewModel
    {
        public Guid ExerciseId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// ExerciseDetails holds the library entry for ExerciseId.
        /// </summary>
        public Exercise ExerciseDetails { get; set; }
        public List<CreateExerciseSetViewModel> ExerciseSets { get; set; } = new();
    }

    public class CreateExerciseSetViewModel
    {
        public int SetOrder { get; set; }
        public int Repetitions { get; set; }
        /// <summary>
        /// Weight may be left empty on the form, while ExerciseSet.Weight cannot be null.
        /// </summary>
        public double? Weight { get; set; }
        public int RestTime { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// The four lists are today's trainings, upcoming ones, completed ones and past trainings not
    /// completed.
    /// </summary>
    public class TrainingIndexViewModel
    {
        public List<TrainingItemViewModel> TodayTrainings { get; set; } = new();
        public List<TrainingItemViewModel> UpcomingTrainings { get; set; } = new();
        public List<TrainingItemViewModel> CompletedTrainings { get; set; } = new();
        public List<TrainingItemViewModel> PastIncompletedTrainings { get; set; } = new();
    }

    public class TrainingItemViewModel
    {
        public Guid Id { get; set; }
        public DateTime Date { get; set; }
        public Guid ClientId { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// This is the whole User entity of the creator, not just an id.
        /// </summary>
        public User CreatedByUser { get; set; }
        public bool IsCompleted { get; set; }
        public string Notes { get; set; }
        public List<TrainingExercise> TrainingExercises { get; set; } = new();
    }
}
