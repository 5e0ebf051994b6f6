/*
 * Page model for the shared exercise charts partial; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Shared;

public class _ExerciseCharts : PageModel
{
    public void OnGet()
    {
    }
}
