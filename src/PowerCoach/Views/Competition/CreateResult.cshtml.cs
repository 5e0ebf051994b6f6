/*
 * Page model for the competition result creation page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Competition;

public class CreateResult : PageModel
{
    public void OnGet()
    {
    }
}
