/*
 * Page model for the forgot-password success page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class ForgotPasswordSuccess : PageModel
{
    public void OnGet()
    {
    }
}
