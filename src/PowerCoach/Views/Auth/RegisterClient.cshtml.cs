/*
 * Page model for the client registration page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class RegisterClient : PageModel
{
    public void OnGet()
    {
    }
}
