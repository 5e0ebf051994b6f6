/*
 * Page model for the messages inbox page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Messages;

public class Inbox : PageModel
{
    public void OnGet()
    {
    }
}
