/*
 * Page model for the reset-password page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class ResetPassword : PageModel
{
    public void OnGet()
    {
    }
}
