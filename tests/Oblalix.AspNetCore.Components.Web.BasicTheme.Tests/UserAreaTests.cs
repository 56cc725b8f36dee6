/*
 * Checks the login display for anonymous and signed-in users, the fallbacks for the display name,
 * and the redirect to login. Most tests set the identity through bUnit's test authorization before
 * StartTheme. The fallback theory instead registers FixedAuthenticationState, so it can supply an
 * identity built from any mix of claims. Navigation is checked through the newest history entry,
 * whose URI and force-load flag show a full page load.
 */
using System.Security.Claims;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

public class UserAreaTests : ThemeTestContext
{
    private NavigationHistory LastNavigation => ((BunitNavigationManager)Nav).History.First();

    /// <summary>Job 13: anonymous.</summary>
    [Fact]
    public void Anonymous_user_gets_the_login_link()
    {
        StartTheme();
        var cut = Render<LoginDisplay>();

        // A click on the anonymous Login button force-loads the relative Account/Login path.
        cut.Find("button").Click();

        Assert.Equal("Login", cut.Find("button").TextContent);
        Assert.Equal(("Account/Login", true), (LastNavigation.Uri, LastNavigation.Options.ForceLoad));
    }

    /// <summary>Job 13: signed in.</summary>
    [Fact]
    public void Signed_in_user_gets_the_name_and_the_right_click_menu()
    {
        // Surname and given name build the display name. The email and tenantname claims appear in
        // the header item of the menu.
        Auth.SetAuthorized("alice");
        Auth.SetClaims(new Claim(ClaimTypes.Surname, "Li"), new Claim(ClaimTypes.GivenName, "Wei"),
            new Claim(ClaimTypes.Email, "alice@example.test"), new Claim("tenantname", "Acme"));
        StartTheme();
        var cut = Render<LoginDisplay>();

        // The display name is the surname followed directly by the given name, with no space
        // between them.
        Assert.Contains("LiWei", cut.Find(".antblazor-overlay-trigger-wrapper").TextContent);
        cut.Find(".antblazor-overlay-trigger-wrapper").ContextMenu();

        // The dropdown renders after the context-menu event, so the test waits up to ten seconds
        // for five items: one header item and four actions.
        cut.WaitForState(() => cut.FindAll(".ant-dropdown-menu-item").Count == 5, TimeSpan.FromSeconds(10));

        var items = cut.FindAll(".ant-dropdown-menu-item");
        Assert.Equal(["alice", "alice@example.test", "租户: Acme"], items[0].QuerySelectorAll(".ant-typography").Select(x => x.TextContent));
        Assert.Equal(["Profile", "ChangePassword", "Notifications", "Logout"], items.Skip(1).Select(x => x.TextContent.Trim()));
        // The fifth item, Logout, force-loads /account/logout.
        items[4].Click();
        Assert.Equal(("/account/logout", true), (LastNavigation.Uri, LastNavigation.Options.ForceLoad));
    }

    [Fact]
    public void Left_click_on_the_user_button_opens_the_menu()
    {
        Auth.SetAuthorized("alice");
        StartTheme();
        var cut = Render<LoginDisplay>();

        // A plain left click opens the same five-item menu as the right click.
        cut.Find(".antblazor-overlay-trigger-wrapper").Click();

        cut.WaitForState(() => cut.FindAll(".ant-dropdown-menu-item").Count == 5, TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("Li", "Wei", "alice", "LiWei")]
    [InlineData(" ", null, "alice", "alice")]
    [InlineData(null, null, null, "Unknown")]
    public void Display_name_falls_back_to_user_name_then_unknown(string? surname, string? givenName, string? userName, string expected)
    {
        // A null value leaves its claim out entirely, while the whitespace surname is a claim that
        // is present but blank. Without a usable surname and given name, the user name is shown,
        // and with none of the three the text is Unknown.
        var claims = new[] { (ClaimTypes.Surname, surname), (ClaimTypes.GivenName, givenName), (ClaimTypes.Name, userName) }
            .Where(x => x.Item2 is not null).Select(x => new Claim(x.Item1, x.Item2!));
        var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
        // The fixed provider replaces the default authentication state, so the identity holds
        // exactly these claims.
        StartTheme(services => services.AddSingleton<AuthenticationStateProvider>(new FixedAuthenticationState(user)));

        Assert.Contains(expected, Render<LoginDisplay>().Find(".antblazor-overlay-trigger-wrapper").TextContent);
    }

    /// <summary>Job 14.</summary>
    [Fact]
    public void Redirect_to_login_carries_the_escaped_current_url()
    {
        StartTheme();
        // NavigateTo sets the current URI, which RedirectToLogin reads when it renders.
        Nav.NavigateTo("/reports?year=2026");

        Render<RedirectToLogin>();

        // The whole absolute current URL is escaped into returnUrl, and the relative login path is
        // force-loaded.
        Assert.Equal(("account/login?returnUrl=http%3A%2F%2Flocalhost%2Freports%3Fyear%3D2026", true),
            (LastNavigation.Uri, LastNavigation.Options.ForceLoad));
    }

    /// <summary>
    /// Returns the same principal on every call and never raises a change notification.
    /// </summary>
    private class FixedAuthenticationState(ClaimsPrincipal user) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(user));
    }
}
