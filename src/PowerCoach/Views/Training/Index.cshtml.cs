/*
 * Page model for the training index page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Training;

public class Index : PageModel
{
    public void OnGet()
    {
    }
}
