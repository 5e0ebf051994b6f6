/*
 * Page model for the Liederboard index page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Liederboard;

public class Index : PageModel
{
    public void OnGet()
    {
    }
}
