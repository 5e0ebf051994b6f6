/*
 * Page model for the shared logged-in layout; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Shared;

public class _LoggedInLayout : PageModel
{
    public void OnGet()
    {
    }
}
