/*
 * Defines the forms and results of the sign-in flows, meaning registration, login, forgotten
 * password and password reset, with Czech validation messages and display names.
 * CoachRegistrationModel extends the user form with a plan number. The LoginStatus, LoginResult
 * and RegistrationResult types carry outcomes back from the authentication service to the
 * controllers.
 */
using System.ComponentModel.DataAnnotations;

namespace PowerCoach.Models
{
    public class UserRegistrationModel
    {
        /// <summary>
        /// A username must be 3 to 50 characters long.
        /// </summary>
        [Required(ErrorMessage = "Zadejte uživatelské jméno.")]
        [StringLength(50, MinimumLength = 3, ErrorMessage = "Uživatelské jméno musí mít 3 až 50 znaků.")]
        [Display(Name = "Uživatelské jméno")]
        public string Username { get; set; }
        [Required(ErrorMessage = "Zadejte jméno.")]
        [Display(Name = "Jméno")]
        public string FirstName { get; set; }
        [Required(ErrorMessage = "Zadejte příjmení.")]
        [Display(Name = "Příjmení")]
        public string LastName { get; set; }
        [Required(ErrorMessage = "Zadejte email.")]
        [EmailAddress(ErrorMessage = "Neplatný email.")]
        [Display(Name = "Email")]
        public string Email { get; set; }
        /// <summary>
        /// A password must be 8 to 100 characters long.
        /// </summary>
        [Required(ErrorMessage = "Zadejte heslo.")]
        [StringLength(100, MinimumLength = 8, ErrorMessage = "Heslo musí mít alespoň 8 znaků.")]
        [DataType(DataType.Password)]
        [Display(Name = "Heslo")]
        public string Password { get; set; }
        /// <summary>
        /// Compare fails unless this matches Password exactly.
        /// </summary>
        [Required(ErrorMessage = "Potvrďte heslo.")]
        [Compare("Password", ErrorMessage = "Hesla se neshodují.")]
        [DataType(DataType.Password)]
        [Display(Name = "Potvrzení hesla")]
        public string ConfirmPassword { get; set; }
        [Display(Name = "Pohlaví")]
        public Gender Gender { get; set; }
        /// <summary>
        /// Role has no validation; ManageController overwrites it with "Coach" before registering.
        /// </summary>
        public string Role { get; set; }
    }

    /// <summary>
    /// SubscriptionPlan has no attribute of its own; ManageController accepts only 2 or 3, the
    /// seeded paid plans.
    /// </summary>
    public class CoachRegistrationModel : UserRegistrationModel
    {
        [Display(Name = "Předplatné")]
        public int SubscriptionPlan { get; set; }
    }

    public class LoginModel
    {
        [Required(ErrorMessage = "Zadejte email.")]
        [EmailAddress(ErrorMessage = "Neplatný email.")]
        [Display(Name = "Email")]
        public string Email { get; set; }
        [Required(ErrorMessage = "Zadejte heslo.")]
        [DataType(DataType.Password)]
        [Display(Name = "Heslo")]
        public string Password { get; set; }
        [Display(Name = "Zapamatovat si mě")]
        public bool RememberMe { get; set; }
        public string ReturnUrl { get; set; }
    }

    public class ForgotPasswordModel
    {
        [Required(ErrorMessage = "Zadejte email.")]
        [EmailAddress(ErrorMessage = "Neplatný email.")]
        [Display(Name = "Email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// UserId and Token have no validation attributes; they come back with the form together with
    /// the new password.
    /// </summary>
    public class ResetPasswordModel
    {
        public Guid UserId { get; set; }
        public string Token { get; set; }
        [Required(ErrorMessage = "Zadejte nové heslo.")]
        [StringLength(100, MinimumLength = 8, ErrorMessage = "Heslo musí mít alespoň 8 znaků.")]
        [DataType(DataType.Password)]
        [Display(Name = "Nové heslo")]
        public string Password { get; set; }
        /// <summary>
        /// This is not marked Required, yet Compare still fails when it is empty and Password is
        /// not.
        /// </summary>
        [Compare("Password", ErrorMessage = "Hesla se neshodují.")]
        [DataType(DataType.Password)]
        [Display(Name = "Potvrzení hesla")]
        public string ConfirmPassword { get; set; }
    }

    public enum LoginStatus
    {
        Success,
        EmailNotConfirmed,
        SubscriptionExpired,
        Failed
    }

    /// <summary>
    /// UserId is nullable, so a result can be returned without a known user.
    /// </summary>
    public class LoginResult
    {
        public LoginStatus Status { get; set; }
        public string Token { get; set; }
        public string Message { get; set; }
        public Guid? UserId { get; set; }
    }

    /// <summary>
    /// ManageController treats Succeed false or a null User as an email that is already registered.
    /// </summary>
    public class RegistrationResult
    {
        public bool Succeed { get; set; }
        public User User { get; set; }
        public string Token { get; set; }
    }
}
