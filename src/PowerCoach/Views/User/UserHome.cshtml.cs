/*
 * Page model for the user home page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.User;

public class UserHome : PageModel
{
    public void OnGet()
    {
    }
}
