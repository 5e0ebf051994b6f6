/*
 * Page model for the competition edit page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Competition;

public class Edit : PageModel
{
    public void OnGet()
    {
    }
}
