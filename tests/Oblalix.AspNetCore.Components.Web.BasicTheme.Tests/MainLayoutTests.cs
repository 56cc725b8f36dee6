/*
 * Tests MainLayout as a whole. It checks the menu the layout loads into LayoutState and trims by
 * permission, the shell it picks from the display-mode setting or the mobile check, how the mobile
 * choice is carried from the static render to the interactive one, its handling of a throwing
 * IMenuManager, and the active group it tracks from navigation. Each test sets Auth, Settings or
 * services around StartTheme, then renders the layout with a fixed text body.
 */
using System.Security.Claims;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

public class MainLayoutTests : ThemeTestContext
{
    /// <summary>
    /// A plain text body lets the tests check that the chosen shell still renders the page.
    /// </summary>
    private IRenderedComponent<MainLayout> RenderLayout() => Render<MainLayout>(p => p.Add(x => x.Body, Text("page body")));

    /// <summary>
    /// Nameless items such as dividers appear as "-", and a null list gives an empty array.
    /// </summary>
    private static string[] Names(IEnumerable<MenuInfoModel>? menus) => [.. (menus ?? []).Select(x => x.DisplayName ?? "-")];

    /// <summary>Job 3.</summary>
    [Fact]
    public void Menu_is_trimmed_to_the_users_permissions()
    {
        // With only the Audit.Security claim, Workbench is expected to keep just Overview and the
        // divider, and Audit to keep just Security logs.
        Auth.SetAuthorized("alice");
        Auth.SetClaims(new Claim("Permission", "Audit.Security"));
        StartTheme();

        RenderLayout();

        var menus = LayoutState.MenuInfos;
        Assert.Equal(["Overview", "-"], Names(menus[0].ChildMenus));
        Assert.Equal(["Security logs"], Names(menus[1].ChildMenus![1].ChildMenus));
    }

    [Fact]
    public void Anonymous_users_lose_permission_bound_items_and_emptied_groups()
    {
        // With no signed-in user, the second top-level group is expected to keep only Users.
        StartTheme();

        RenderLayout();

        Assert.Equal(["Users"], Names(LayoutState.MenuInfos[1].ChildMenus));
    }

    /// <summary>Job 4: the display mode setting.</summary>
    [Theory]
    [InlineData("Top", typeof(TopLayout))]
    [InlineData("RightSide", typeof(RightSideLayout))]
    [InlineData("Sideways", typeof(LeftSideLayout))]
    public void Setting_chooses_the_shell(string mode, Type shell)
    {
        // An unmatched value such as Sideways gives LeftSideLayout, which is also the shell a
        // render with no mode setting gets.
        Settings["Settings:App.MenuDisplay.Mode"] = mode;
        StartTheme();

        var cut = RenderLayout();

        // The one layout component other than MainLayout itself is the chosen shell.
        Assert.IsType(shell, cut.FindComponents<LayoutComponentBase>().Select(x => x.Instance).Single(x => x is not MainLayout));
        Assert.Contains("page body", cut.Markup);
    }

    [Fact]
    public void Mobile_user_agent_gets_the_mobile_shell_and_persists_it()
    {
        Settings["Settings:App.MenuDisplay.Mode"] = "Top";
        StartTheme();
        // A static, non-interactive render cannot call JS, so the mobile choice has to come from
        // the request's user agent, and this iPhone string must count as mobile.
        SetRendererInfo(new RendererInfo("Static", isInteractive: false));
        Get<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { Request = { Headers = { UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0)" } } };

        var cut = RenderLayout();
        // Triggering persistence stores the choice under LayoutMobile for the later interactive
        // render.
        Persisted.TriggerOnPersisting();

        Assert.True(cut.HasComponent<MobileLayout>());
        Assert.True(Persisted.TryTake<bool>("LayoutMobile", out var isMobile) && isMobile);
    }

    [Fact]
    public void Interactive_pass_takes_the_persisted_choice_over_the_probe()
    {
        StartTheme();
        // The persisted true wins even though the probe would answer false, and the probe is never
        // called.
        Persisted.Persist("LayoutMobile", true);
        JSInterop.Setup<bool>("isMobileDevice").SetResult(false);

        Assert.True(RenderLayout().HasComponent<MobileLayout>());
        JSInterop.VerifyNotInvoke("isMobileDevice");
    }

    [Fact]
    public void Interactive_pass_without_persisted_state_asks_the_browser()
    {
        StartTheme();
        // With nothing persisted, the layout asks the browser through isMobileDevice.
        JSInterop.Setup<bool>("isMobileDevice").SetResult(true);

        Assert.True(RenderLayout().HasComponent<MobileLayout>());
    }

    [Fact]
    public void Failing_menu_manager_leaves_an_empty_menu_and_the_page_working()
    {
        // Both IMenuManager calls throw HttpRequestException. The layout must absorb it, leave
        // MenuInfos empty and still render LeftSideLayout with the body.
        StartTheme(services => services.AddSingleton<IMenuManager, FailingMenuManager>());

        var cut = RenderLayout();

        Assert.Empty(LayoutState.MenuInfos);
        Assert.True(cut.HasComponent<LeftSideLayout>());
        Assert.Contains("page body", cut.Markup);
    }

    /// <summary>Job 5.</summary>
    [Fact]
    public void Active_module_follows_the_url()
    {
        StartTheme();
        var cut = RenderLayout();

        // An address under an Admin leaf makes Admin active and sets its SystemName as the module
        // name.
        cut.InvokeAsync(() => Nav.NavigateTo("/admin/users/42"));
        Assert.Equal(("Admin", "Admin Center"), (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName));

        // An address that matches no leaf leaves the previous group active.
        cut.InvokeAsync(() => Nav.NavigateTo("/nowhere"));
        Assert.Equal(("Admin", "Admin Center"), (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName));

        // Matching ignores case, so /Workbench/Overview selects Workbench.
        cut.InvokeAsync(() => Nav.NavigateTo("/Workbench/Overview"));
        Assert.Equal(("Workbench", "Workbench Suite"), (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName));
    }

    private class FailingMenuManager : IMenuManager
    {
        public Task<MenuInfoModel> GetAsync(string name) => throw new HttpRequestException();

        public Task<List<MenuInfoModel>> GetMainMenuAsync() => throw new HttpRequestException();
    }
}
