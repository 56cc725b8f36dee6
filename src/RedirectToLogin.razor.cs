/*
 * Redirects to the login page with a full page load on initialization, passing the current address
 * as returnUrl.
 */
using System;
using Microsoft.AspNetCore.Components;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private LayoutStateService LayoutState { get; set; }

        protected override void OnInitialized()
        {
            // Percent-encoding keeps the current URI's own '?' and '&' inside the single returnUrl
            // value.
            var returnUrl = Uri.EscapeDataString(Navigation.Uri); 
            Navigation.NavigateTo($"account/login?returnUrl={returnUrl}", forceLoad: true);
        }
    }
}
