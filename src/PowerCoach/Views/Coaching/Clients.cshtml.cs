/*
 * Page model for the coaching clients page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Coaching;

public class Clients : PageModel
{
    public void OnGet()
    {
    }
}
