/*
 * Page model for the forgot-password page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class ForgotPassword : PageModel
{
    public void OnGet()
    {
    }
}
