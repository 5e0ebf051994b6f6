/*
 * Page model for the user profile page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.User;

public class Profile : PageModel
{
    public void OnGet()
    {
    }
}
