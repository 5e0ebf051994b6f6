/*
 * Defines the stored entities: users with their subscription, coach, tokens and comments, the
 * exercise library, training days built from exercises and sets, messages, coaching requests,
 * competitions with result tables, and SMTP settings. Relationships, delete rules, unique indexes
 * and the subscription seed rows are set in PowerCoachDbContext rather than here. Ids are GUIDs,
 * except for Subscription, whose ids are fixed integers.
 */
using System.ComponentModel.DataAnnotations;

namespace PowerCoach.Models
{
    public class User
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Username and Email are also unique through indexes in PowerCoachDbContext.
        /// </summary>
        [Required]
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        [Required]
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public UserRole Role { get; set; }
        public Gender Gender { get; set; }
        public double? Weight { get; set; }
        public string ProfileDescription { get; set; }
        public string ProfilePictureUrl { get; set; }
        /// <summary>
        /// The default is the UTC time at which the object is constructed, unless the value is set
        /// later.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public bool EmailConfirmed { get; set; }
        public string EmailConfirmationToken { get; set; }
        public string PasswordResetToken { get; set; }
        public DateTime? PasswordResetTokenExpires { get; set; }

        /// <summary>
        /// This points to one of the seeded plans, 1 to 3.
        /// </summary>
        public int? SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }
        public DateTime? SubscriptionEndDate { get; set; }
        // The plan and Stripe checkout session awaiting payment; set when checkout starts.
        public int? PendingSubscriptionId { get; set; }
        /// <summary>
        /// The checkout session id is recorded next to PendingSubscriptionId when ManageController
        /// starts a checkout.
        /// </summary>
        public string PendingPaymentSessionId { get; set; }

        /// <summary>
        /// Self-reference to the coach; deleting the coach sets this to null instead of deleting
        /// the client.
        /// </summary>
        public Guid? CoachId { get; set; }
        public User Coach { get; set; }
        /// <summary>
        /// This is the inverse of Coach, holding the users whose CoachId is this user.
        /// </summary>
        public ICollection<User> Clients { get; set; } = new List<User>();
        // Comments written on this user's profile.
        public ICollection<Comment> Comments { get; set; } = new List<Comment>();
    }

    /// <summary>
    /// Plan ids are given explicitly and never generated by the database.
    /// </summary>
    public class Subscription
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MaxClients { get; set; }
        public decimal Price { get; set; }
    }

    public class Exercise
    {
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable; LibraryController compares it with the user's id, the coach's id and admin ids
        /// to choose what to show.
        /// </summary>
        public Guid? CreatedByUserId { get; set; }
    }

    public class TrainingDay
    {
        public Guid Id { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Training days are deleted with their client, while deleting the creator only clears
        /// CreatedByUserId.
        /// </summary>
        public Guid ClientId { get; set; }
        public User Client { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public User CreatedByUser { get; set; }
        public bool IsCompleted { get; set; }
        public string Notes { get; set; }
        public ICollection<TrainingExercise> TrainingExercises { get; set; } = new List<TrainingExercise>();
    }

    public class TrainingExercise
    {
        public Guid Id { get; set; }
        public Guid TrainingDayId { get; set; }
        public TrainingDay TrainingDay { get; set; }
        public Guid ExerciseId { get; set; }
        public Exercise Exercise { get; set; }
        public string Notes { get; set; }
        public ICollection<ExerciseSet> Sets { get; set; } = new List<ExerciseSet>();
    }

    public class ExerciseSet
    {
        public Guid Id { get; set; }
        public Guid TrainingExerciseId { get; set; }
        /// <summary>
        /// This is the position of the set within its exercise.
        /// </summary>
        public int SetOrder { get; set; }
        public int Repetitions { get; set; }
        public double Weight { get; set; }
        public int RestTime { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// UserId is the user whose profile carries the comment and AuthorId is the writer; deleting
    /// either user deletes the comment.
    /// </summary>
    public class Comment
    {
        public Guid Id { get; set; }
        public string Content { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid UserId { get; set; }
        public User User { get; set; }
        public Guid AuthorId { get; set; }
        public User Author { get; set; }
    }

    public class Message
    {
        public Guid Id { get; set; }
        public Guid SenderId { get; set; }
        public User Sender { get; set; }
        public Guid ReceiverId { get; set; }
        public User Receiver { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// MessagesController.Send sets this explicitly to UtcNow as well.
        /// </summary>
        public DateTime SentAt { get; set; } = DateTime.UtcNow;
    }

    public class CoachingRequest
    {
        public Guid Id { get; set; }
        public Guid RequesterId { get; set; }
        public User Requester { get; set; }
        public Guid CoachId { get; set; }
        public User Coach { get; set; }
        public string Message { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// These are two separate flags, so a request with both false is neither accepted nor
        /// rejected.
        /// </summary>
        public bool IsAccepted { get; set; }
        public bool IsRejected { get; set; }
    }

    public class Competition
    {
        public Guid Id { get; set; }
        [Required]
        public string Label { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// This is filled only when a query includes it, as CompetitionController.Details does.
        /// </summary>
        public ICollection<ResultTable> ResultTables { get; set; } = new List<ResultTable>();
    }

    // Column headers and rows are kept as JSON text.
    public class ResultTable
    {
        public Guid Id { get; set; }
        public Guid CompetitionId { get; set; }
        [Required]
        public string TableName { get; set; }
        public string ColumnHeadersJson { get; set; }
        public string RowsJson { get; set; }
    }

    /// <summary>
    /// Holds the SMTP host, port and sender address for outgoing email.
    /// </summary>
    public class SmtpSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string SenderEmail { get; set; }
    }
}
