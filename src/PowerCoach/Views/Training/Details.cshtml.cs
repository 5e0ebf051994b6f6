/*
 * Page model for the training details page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Training;

public class Details : PageModel
{
    public void OnGet()
    {
    }
}
