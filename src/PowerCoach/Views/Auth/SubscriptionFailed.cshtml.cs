/*
 * Page model for the subscription-failed page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class SubscriptionFailed : PageModel
{
    public void OnGet()
    {
    }
}
