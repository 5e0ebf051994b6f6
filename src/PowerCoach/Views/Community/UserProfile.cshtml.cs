/*
 * Page model for the community user profile page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Community;

public class UserProfile : PageModel
{
    public void OnGet()
    {
    }
}
