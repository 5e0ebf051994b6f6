/*
 * Page model for the subscription success page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Auth;

public class SubscriptionSuccess : PageModel
{
    public void OnGet()
    {
    }
}
