/*
 * Page model for the renew-subscription page; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.User;

public class RenewSubscription : PageModel
{
    public void OnGet()
    {
    }
}
