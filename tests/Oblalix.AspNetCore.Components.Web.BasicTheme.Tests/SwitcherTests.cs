/*
 * Drives the menu group switcher, the branding group switcher and the branding header against a
 * loaded menu, and checks the layout state and navigation they change. Active reads the group key
 * and module name from LayoutState as one pair. Choosing a group sets both values and navigates to
 * that group's home, and the 全部模块 entry resets both to null. The branding switcher imports a
 * JavaScript module whose init answer is registered before StartTheme and before rendering.
 */
using Bunit.TestDoubles;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

public class SwitcherTests : ThemeTestContext
{
    /// <summary>
    /// The module path must match the one the branding switcher imports, or the setups below would
    /// not answer its calls.
    /// </summary>
    private const string BrandingScript = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/branding-group-switcher.js";

    private (string?, string?) Active => (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName);

    /// <summary>Job 10.</summary>
    [Fact]
    public async Task Menu_group_switcher_switches_modules_and_goes_home()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        var cut = Render<MenuGroupSwitcher>(p => p.Add(x => x.AllMenus, menus));

        // The panel is opened before each choice. Single fails the test if the text matches no
        // item or more than one.
        void Choose(string text)
        {
            cut.Find(".menu-group-switcher-btn").Click();
            cut.FindAll(".menu-group-switcher-item").Single(x => x.TextContent.Contains(text)).Click();
        }

        Choose("Admin");
        Assert.Equal(("Admin", "Admin Center"), Active);
        // Choosing Admin navigates to its home, /admin/users, and the panel is gone afterwards.
        Assert.Equal("http://localhost/admin/users", Nav.Uri);
        Assert.Equal("Admin", cut.Find(".menu-group-switcher-label").TextContent);
        Assert.Empty(cut.FindAll(".menu-group-switcher-panel"));

        Choose("Workbench");
        Assert.Equal("http://localhost/workbench/home", Nav.Uri);

        Choose("全部模块");
        Assert.Equal((null, null), Active);

        // A backdrop click closes an open panel without choosing anything.
        cut.Find(".menu-group-switcher-btn").Click();
        cut.Find(".menu-group-switcher-backdrop").Click();
        Assert.Empty(cut.FindAll(".menu-group-switcher-panel"));
    }

    [Fact]
    public async Task Branding_switcher_switches_modules_and_opens_on_alt_m()
    {
        var script = JSInterop.SetupModule(BrandingScript);
        script.Setup<bool>("init", _ => true).SetResult(true);
        StartTheme();
        await LoadMenuAsync();
        LayoutState.ActiveMenuGroupKey = "Admin";
        var cut = Render<BrandingGroupSwitcher>();

        // The shortcut handler runs on the renderer's dispatcher. It expands the switcher, marks
        // the active group and calls focusSelectedItem with the container id as its only argument.
        await cut.InvokeAsync(cut.Instance.OnShortcutAsync);

        Assert.Contains("is-expanded", cut.Find("#mx-branding-group-switcher").ClassName);
        Assert.Equal("Admin", cut.Find(".branding-group-switcher-item.is-active").TextContent.Trim());
        Assert.Equal(["mx-branding-group-switcher"], script.VerifyInvoke("focusSelectedItem").Arguments);

        cut.FindAll(".branding-group-switcher-item").Single(x => x.TextContent.Contains("Workbench")).Click();
        Assert.Equal(("Workbench", "Workbench Suite"), Active);
        Assert.Equal("http://localhost/workbench/home", Nav.Uri);
        Assert.DoesNotContain("is-expanded", cut.Find("#mx-branding-group-switcher").ClassName);

        cut.FindAll(".branding-group-switcher-item").Single(x => x.TextContent.Contains("全部模块")).Click();
        Assert.Equal((null, null), Active);
    }

    [Fact]
    public async Task Branding_switcher_script_starts_once_menus_arrive()
    {
        var script = JSInterop.SetupModule(BrandingScript);
        var init = script.Setup<bool>("init", _ => true);
        init.SetResult(false); // as the script answers while the container is missing
        StartTheme();
        var cut = Render<BrandingGroupSwitcher>();

        // The first render saw init answer false. With init now answering true, the menus load on
        // the dispatcher, and the later focusSelectedItem call confirms that the script started
        // after they arrived.
        init.SetResult(true);
        await cut.InvokeAsync(LoadMenuAsync);
        await cut.InvokeAsync(cut.Instance.OnShortcutAsync);

        script.VerifyInvoke("focusSelectedItem");
    }

    /// <summary>Job 11.</summary>
    [Fact]
    public async Task Branding_shows_the_active_module_and_reloads_its_home()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        LayoutState.AppTitle = "My App";
        var cut = Render<CommonBranding>();

        Assert.Single(cut.FindAll(".common-branding-logo"));
        Assert.Equal("My App", cut.Find(".common-branding-title").TextContent);

        // Switching the top-level group replaces the app title with the module name, Admin Center.
        await cut.InvokeAsync(() => menus.SwitchTopLevelGroup(LayoutState, Nav, "Admin"));
        Assert.Equal("Admin Center", cut.Find(".common-branding-title").TextContent);

        cut.Find(".common-branding-link").Click();
        // History keeps the newest entry first, so First is the branding link's navigation: a
        // force-loaded /Admin/Users.
        var last = ((BunitNavigationManager)Nav).History.First();
        Assert.Equal(("/Admin/Users", true), (last.Uri, last.Options.ForceLoad));
    }

    [Fact]
    public void Branding_can_hide_the_logo_and_the_switcher()
    {
        StartTheme();

        var cut = Render<CommonBranding>(p => p.Add(x => x.ShowTrademark, false).Add(x => x.ShowGroupSwitcher, false));

        Assert.Empty(cut.FindAll(".common-branding-logo"));
        Assert.False(cut.HasComponent<BrandingGroupSwitcher>());
    }
}
