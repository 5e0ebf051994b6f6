/*
 * Maps the model classes to database tables with Entity Framework Core on Npgsql. It declares one
 * DbSet per entity and, in OnModelCreating, sets the unique indexes, the relationships with their
 * delete rules, and three fixed subscription rows. Because those rows are seed data, changing them
 * takes effect only through a migration. The static constructor sets an Npgsql switch once per
 * process, before the first context instance is created.
 */
using Microsoft.EntityFrameworkCore;

namespace PowerCoach.Models
{
    public class PowerCoachDbContext : DbContext
    {
        // Dates from forms have no time zone; they are stored as they are.
        static PowerCoachDbContext() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        public PowerCoachDbContext(DbContextOptions<PowerCoachDbContext> options) : base(options) { }

        public DbSet<User> Users { get; set; }
        public DbSet<Subscription> Subscriptions { get; set; }
        public DbSet<Exercise> Exercises { get; set; }
        public DbSet<TrainingDay> TrainingDays { get; set; }
        public DbSet<TrainingExercise> TrainingExercises { get; set; }
        public DbSet<ExerciseSet> ExerciseSets { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<Message> Messages { get; set; }
        public DbSet<CoachingRequest> CoachingRequests { get; set; }
        public DbSet<Competition> Competitions { get; set; }
        public DbSet<ResultTable> ResultTables { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Unique indexes make a second user with the same email or username fail at
            // SaveChanges.
            modelBuilder.Entity<User>().HasIndex(u => u.Email).IsUnique();
            modelBuilder.Entity<User>().HasIndex(u => u.Username).IsUnique();
            // The Coach/Clients self-relation clears the clients' CoachId when a coach is deleted.
            modelBuilder.Entity<User>().HasOne(u => u.Coach).WithMany(u => u.Clients)
                .HasForeignKey(u => u.CoachId).OnDelete(DeleteBehavior.SetNull);
            // A comment belongs to two users, the profile owner and the author, and is deleted
            // with either of them.
            modelBuilder.Entity<Comment>().HasOne(c => c.User).WithMany(u => u.Comments)
                .HasForeignKey(c => c.UserId).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Comment>().HasOne(c => c.Author).WithMany()
                .HasForeignKey(c => c.AuthorId).OnDelete(DeleteBehavior.Cascade);
            // A training day is removed with its client but survives its creator's deletion, with
            // CreatedByUserId set to null.
            modelBuilder.Entity<TrainingDay>().HasOne(t => t.Client).WithMany()
                .HasForeignKey(t => t.ClientId).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<TrainingDay>().HasOne(t => t.CreatedByUser).WithMany()
                .HasForeignKey(t => t.CreatedByUserId).OnDelete(DeleteBehavior.SetNull);
            // Deleting an exercise also deletes every TrainingExercise that uses it.
            modelBuilder.Entity<TrainingExercise>().HasOne(te => te.Exercise).WithMany()
                .HasForeignKey(te => te.ExerciseId).OnDelete(DeleteBehavior.Cascade);
            // A message is deleted when either its sender or its receiver is deleted.
            modelBuilder.Entity<Message>().HasOne(m => m.Sender).WithMany()
                .HasForeignKey(m => m.SenderId).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Message>().HasOne(m => m.Receiver).WithMany()
                .HasForeignKey(m => m.ReceiverId).OnDelete(DeleteBehavior.Cascade);
            // A coaching request is deleted when either its requester or its coach is deleted.
            modelBuilder.Entity<CoachingRequest>().HasOne(r => r.Requester).WithMany()
                .HasForeignKey(r => r.RequesterId).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<CoachingRequest>().HasOne(r => r.Coach).WithMany()
                .HasForeignKey(r => r.CoachId).OnDelete(DeleteBehavior.Cascade);

            // Ids are never generated, so the seeded ids 1, 2 and 3 stay fixed; ManageController
            // and SubscriptionRenewalModel rely on 2 and 3 as the paid plans.
            modelBuilder.Entity<Subscription>().Property(s => s.Id).ValueGeneratedNever();
            modelBuilder.Entity<Subscription>().HasData(
                new Subscription { Id = 1, Name = "Základní", MaxClients = 1, Price = 0 },
                new Subscription { Id = 2, Name = "Standard", MaxClients = 10, Price = 299 },
                new Subscription { Id = 3, Name = "Premium", MaxClients = 50, Price = 599 });
        }
    }
}
