/*
 * Page model for the coaching requests page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Coaching;

public class Requests : PageModel
{
    public void OnGet()
    {
    }
}
