/*
 * Declares asynchronous sending of account confirmation and password-reset emails, each given the
 * recipient address and a caller-built link.
 */
using System.Threading.Tasks;

namespace PowerCoach.Service
{
    public interface IEmailService
    {
        Task SendConfirmationEmailAsync(string toEmail, string confirmationLink);
        Task SendResetPasswordEmailAsync(string toEmail, string resetPasswordLink);
    }
}
