/*
 * Renders the header's account area. An AuthorizeView shows a login link to anonymous visitors.
 * Signed-in users get an Ant Design dropdown whose button shows their name and whose menu shows
 * their account details above four navigation actions. The render tree is built by hand: each
 * Build method adds one piece, and the AuthorizeView context is handed down to the button. The
 * authentication state is also read by the component itself, and that cached copy wins over the
 * AuthorizeView context when the display name is computed.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Oblalix.Web.Foundation;
using Oblalix.Web.UI;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    public class LoginDisplay : ComponentBase
    {
        /// <summary>
        /// Inline SVG strings handed to BuildMenuAction and written with AddMarkupContent, so they
        /// reach the DOM as raw markup rather than HTML-encoded text.
        /// </summary>
        private const string ProfileIcon = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#1677ff\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\"></path><circle cx=\"12\" cy=\"7\" r=\"4\"></circle></svg>\r\n";

        private const string ChangePasswordIcon = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#1677ff\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect><path d=\"M7 11V7a5 5 0 0 1 10 0v4\"></path></svg>\r\n";

        private const string NotificationsIcon = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#52c41a\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M18 8A6 6 0 0 0 6 8c0 7-3 9-3 9h18s-3-2-3-9\"></path><path d=\"M13.73 21a2 2 0 0 1-3.46 0\"></path></svg>\r\n";

        private const string LogoutIcon = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#ff4d4f\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 21H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h4\"></path><polyline points=\"16 17 21 12 16 7\"></polyline><line x1=\"21\" y1=\"12\" x2=\"9\" y2=\"12\"></line></svg>\r\n";

        /// <summary>
        /// Cached by OnInitializedAsync and replaced by OnAfterRenderAsync when a later query finds
        /// the user authenticated. It is null until the first query completes, which is why readers
        /// use ?..
        /// </summary>
        private AuthenticationState _authenticationState;

        /// <summary>
        /// Forwarded to the Dropdown when signed in and to the login FluentButton otherwise.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>
        /// Forwarded only to the Dropdown; the login button does not receive it.
        /// </summary>
        [Parameter]
        public string Style { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private IStringLocalizer<BaseLocalizationResource> L { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IMenuManager MenuManager { get; set; }

        [Inject]
        private ICurrentTenant CurrentTenant { get; set; }

        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        [Inject]
        private LayoutStateService LayoutState { get; set; }

        /// <summary>
        /// AuthorizeView picks the fragment from its own cascaded authentication state. Authorized
        /// passes that state on as context to BuildUserDropdown, while NotAuthorized ignores it and
        /// renders the login button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content => BuildUserDropdown(content, context)));
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => BuildLoginButton));
            builder.CloseComponent();
        }

        /// <summary>
        /// Context is not used here beyond being passed on to BuildUserButton as a fallback source
        /// for the user's name.
        /// </summary>
        private void BuildUserDropdown(RenderTreeBuilder builder, AuthenticationState context)
        {
            builder.OpenComponent<AntDesign.Dropdown>(0);
            builder.AddComponentParameter(1, "Class", Class);
            builder.AddComponentParameter(2, "Style", Style);
            // Opens on a left click on the user button, as its down arrow suggests, and on
            // right-click (ContextMenu).
            builder.AddComponentParameter(3, "Trigger", new AntDesign.Trigger[] { AntDesign.Trigger.Click, AntDesign.Trigger.ContextMenu });
            builder.AddAttribute(4, "Overlay", (RenderFragment)BuildUserMenu);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => BuildUserButton(content, context)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first item is disabled, so the user info block is shown but does not act as a
        /// clickable action, and a divider separates it from the actions.
        /// </summary>
        private void BuildUserMenu(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Menu>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<AntDesign.MenuItem>(2);
                items.AddComponentParameter(3, "Disabled", true);
                items.AddAttribute(4, "ChildContent", (RenderFragment)BuildUserInfo);
                items.CloseComponent();
                items.OpenComponent<AntDesign.MenuDivider>(5);
                items.CloseComponent();
                // Each base leaves room for the nine numbers, base to base+8, that BuildMenuAction
                // uses: Profile takes 10–18 and ChangePassword 20–28. This keeps the numbers in
                // this fragment distinct from each other and from 2–5.
                BuildMenuAction(items, 10, NavigateToProfile, ProfileIcon, "Profile");
                BuildMenuAction(items, 20, NavigateToChangePassword, ChangePasswordIcon, "ChangePassword");
                BuildMenuAction(items, 30, NavigateToNotifications, NotificationsIcon, "Notifications");
                BuildMenuAction(items, 40, Logout, LogoutIcon, "Logout");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Name, email and tenant come straight from ICurrentUser and ICurrentTenant rather than
        /// from the authentication state, so they can differ from the button's name, which prefers
        /// the Surname and GivenName claims.
        /// </summary>
        private void BuildUserInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "padding: 4px 8px; cursor: default; display: flex; flex-direction: column; gap: 2px;");

            builder.OpenComponent<AntDesign.Text>(2);
            builder.AddComponentParameter(3, "Strong", true);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, CurrentUser.UserName)));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Text>(6);
            builder.AddComponentParameter(7, "Style", "font-size: 12px; color: #888;");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, CurrentUser.Email)));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Text>(10);
            builder.AddComponentParameter(11, "Style", "font-size: 12px; color: #888;");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(13, "租户: ");
                // A null tenant name shows a fixed placeholder after the label instead of an empty
                // value.
                text.AddContent(14, CurrentTenant.Name ?? "无");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Adds one menu item whose click runs onClick and whose label is the raw icon markup
        /// followed by the localized text for textKey. It uses sequence numbers sequence through
        /// sequence+8, so callers must space their bases at least nine apart.
        /// </summary>
        private void BuildMenuAction(RenderTreeBuilder builder, int sequence, Action onClick, string iconMarkup, string textKey)
        {
            builder.OpenComponent<AntDesign.MenuItem>(sequence);
            // Using this as the callback receiver makes the component re-render after the handler
            // runs.
            builder.AddComponentParameter(sequence + 1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentButton>(sequence + 3);
                item.AddComponentParameter(sequence + 4, "Appearance", "link");
                item.AddComponentParameter(sequence + 5, "Class", "login-menu-icon-btn");
                item.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(sequence + 7, iconMarkup);
                    label.AddContent(sequence + 8, L[textKey].Value);
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows a user icon, the display name and a down arrow. The name comes from the cached
        /// _authenticationState when present, and from the AuthorizeView context before
        /// OnInitializedAsync has stored one.
        /// </summary>
        private void BuildUserButton(RenderTreeBuilder builder, AuthenticationState context)
        {
            builder.OpenComponent<FluentButton>(0);
            builder.AddComponentParameter(1, "Appearance", "text");
            builder.AddComponentParameter(2, "Style", "color: inherit;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(4);
                content.AddComponentParameter(5, "Type", "user");
                content.AddComponentParameter(6, "Theme", AntDesign.IconThemeType.Outline);
                content.CloseComponent();
                content.AddMarkupContent(7, " ");
                content.OpenComponent<AntDesign.Text>(8);
                content.AddComponentParameter(9, "Style", "margin-left: 8px;");
                content.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(11, GetDisplayName(_authenticationState?.User ?? context.User))));
                content.CloseComponent();
                content.AddMarkupContent(12, " ");
                content.OpenComponent<AntDesign.Icon>(13);
                content.AddComponentParameter(14, "Type", "down");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildLoginButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentButton>(0);
            builder.AddComponentParameter(1, "Appearance", "link");
            builder.AddComponentParameter(2, "Class", Class);
            // forceLoad makes the browser request Account/Login from the server instead of routing
            // inside the Blazor app; the relative path resolves against the base URI.
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("Account/Login", true)));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, L["Login"].Value)));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // AuthorizeView receives its state separately through cascading, so this copy only
            // feeds the display name.
            _authenticationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only after the first render and only if the cached state is missing or
            // unauthenticated. A newly authenticated result replaces the cache and re-renders; an
            // anonymous result costs one extra query and no re-render.
            if (firstRender && !(_authenticationState?.User.Identity?.IsAuthenticated ?? false))
            {
                var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                if (state.User.Identity?.IsAuthenticated ?? false)
                {
                    _authenticationState = state;
                    StateHasChanged();
                }
            }
        }

        private void Logout()
        {
            // Unlike the other three actions, logout forces a full page load so the request
            // reaches the server rather than the client-side router.
            Navigation.NavigateTo("/account/logout", true);
        }

        private void NavigateToChangePassword()
        {
            Navigation.NavigateTo("/administration/change-password");
        }

        private void NavigateToProfile()
        {
            Navigation.NavigateTo("/administration/profile");
        }

        private void NavigateToNotifications()
        {
            Navigation.NavigateTo("/platform/my-notification");
        }

        /// <summary>
        /// Joins the trimmed Surname and GivenName claims with no separator: surname "Doe" and
        /// given name "Jane" give "DoeJane", and a missing surname gives just "Jane". With both
        /// missing, concatenating two nulls yields an empty string, so the result falls back to
        /// CurrentUser.UserName, then to "Unknown".
        /// </summary>
        private string GetDisplayName(ClaimsPrincipal user)
        {
            var givenName = user.FindFirst(ClaimTypes.GivenName)?.Value?.Trim();
            var displayName = user.FindFirst(ClaimTypes.Surname)?.Value?.Trim() + givenName;
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }
            return CurrentUser.UserName ?? "Unknown";
        }
    }
}
