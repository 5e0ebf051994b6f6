/*
 * Page model for the login page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class Login : PageModel
{
    public void OnGet()
    {
    }
}
