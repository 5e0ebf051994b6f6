/*
 * Page model for the coach registration page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class RegisterCoach : PageModel
{
    public void OnGet()
    {
    }
}
