/*
 * Page model for the shared renew-subscription layout; GET does nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PowerCoach.Views.Shared;

public class _LayoutRenewSubscription : PageModel
{
    public void OnGet()
    {
    }
}
