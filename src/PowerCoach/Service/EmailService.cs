/*
 * Sends plain-text account emails (email confirmation and password reset) over SMTP with MailKit,
 * using the host, port and sender address from SmtpSettings. Both methods run the same steps:
 * build the MimeMessage, open a new SMTP connection, send, disconnect cleanly, then log the
 * recipient. Only the subject and body differ. Any failure propagates to the caller before the log
 * line is reached.
 */
using PowerCoach.Models;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;
using System.Threading.Tasks;
using System;


namespace PowerCoach.Service
{
    public class EmailService : IEmailService
    {
        private readonly SmtpSettings _settings;
        private readonly Microsoft.Extensions.Logging.ILogger<EmailService> _logger;

        public EmailService(IOptions<SmtpSettings> options, Microsoft.Extensions.Logging.ILogger<EmailService> logger)
        {
            _settings = options.Value;
            _logger = logger;
        }

        public async Task SendConfirmationEmailAsync(string toEmail, string confirmationLink)
        {
            var message = new MimeMessage();
            // MailboxAddress.Parse throws ParseException for an unparseable address, before any
            // connection is opened.
            message.From.Add(MailboxAddress.Parse(_settings.SenderEmail));
            message.To.Add(MailboxAddress.Parse(toEmail));
            message.Subject = "Potvrzení emailu - PowerCoach";

            message.Body = new TextPart("plain")
            {
                Text = $"Dobrý den,\n\npotvrďte svůj email kliknutím na tento odkaz:\n\n{confirmationLink}\n\n"
            };

            // The using declaration disposes the client at the end of the method, including when a
            // step throws.
            using var client = new SmtpClient();
            
            // Passing false means the connection does not start with SSL.
            await client.ConnectAsync(_settings.Host, _settings.Port, false);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);

            _logger.LogInformation("Confirmation email sent to {Email}", toEmail);
        }
        public async Task SendResetPasswordEmailAsync(string toEmail, string confirmationLink)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(_settings.SenderEmail));
            message.To.Add(MailboxAddress.Parse(toEmail));
            message.Subject = "Změna hesla - PowerCoach";

            message.Body = new TextPart("plain")
            {
                Text = $"Dobrý den,\n\nNastavte si nové heslo na tomto Odkazu::\n\n{confirmationLink}\n\n"
            };

            using var client = new SmtpClient();

            // This is the same connect, send and disconnect sequence as the confirmation email,
            // with a fresh client on each call.
            await client.ConnectAsync(_settings.Host, _settings.Port, false);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);

            _logger.LogInformation("Confirmation email sent to {Email}", toEmail);
        }
    }
}
