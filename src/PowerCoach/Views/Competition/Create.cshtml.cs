/*
 * Page model for the competition creation page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Competition;

public class Create : PageModel
{
    public void OnGet()
    {
    }
}
