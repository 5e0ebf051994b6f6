/*
 * Page model for the competition details page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Competition;

public class Details : PageModel
{
    public void OnGet()
    {
    }
}
