/*
 * Page model for the community users page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Community;

public class Users : PageModel
{
    public void OnGet()
    {
    }
}
