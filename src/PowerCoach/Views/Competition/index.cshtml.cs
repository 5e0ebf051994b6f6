/*
 * Page model for the competition index page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Competition;

public class index : PageModel
{
    public void OnGet()
    {
    }
}
