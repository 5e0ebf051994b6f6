/*
 * Page model for the messages chat page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Messages;

public class Chat : PageModel
{
    public void OnGet()
    {
    }
}
