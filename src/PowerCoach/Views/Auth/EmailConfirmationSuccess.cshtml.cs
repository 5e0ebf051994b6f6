/*
 * Page model for the email-confirmation success page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class EmailConfirmationSuccess : PageModel
{
    public void OnGet()
    {
    }
}
