/*
 * Page model for the library index page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Library;

public class Index : PageModel
{
    public void OnGet()
    {
    }
}
