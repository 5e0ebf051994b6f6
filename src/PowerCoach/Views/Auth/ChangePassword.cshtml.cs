/*
 * Page model for the change-password page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class ChangePassword : PageModel
{
    public void OnGet()
    {
    }
}
