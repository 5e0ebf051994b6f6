/*
 * Page model for the registration success page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class RegistrationSuccess : PageModel
{
    public void OnGet()
    {
    }
}
