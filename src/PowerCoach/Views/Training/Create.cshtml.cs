/*
 * Page model for the training creation page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Training;

public class Create : PageModel
{
    public void OnGet()
    {
    }
}
