/*
 * Tests MenuQuickSearch with a mocked menu-quick-search.js module. It covers the init and
 * registerShortcut calls, searching the active group's leaves as text is typed, keyboard selection
 * and navigation, the cap on results, and clearing.
 */
using Microsoft.AspNetCore.Components.Web;
using static Oblalix.AspNetCore.Components.Web.BasicTheme.Tests.SampleMenuContributor;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

/// <summary>Job 12.</summary>
public class MenuQuickSearchTests : ThemeTestContext
{
    private const string SearchScript = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/menu-quick-search.js";

    [Fact]
    public async Task Search_finds_the_active_groups_pages_and_navigates()
    {
        var script = JSInterop.SetupModule(SearchScript);
        // init answers true for any arguments, so the component goes on to register the shortcut.
        script.Setup<bool>("init", _ => true).SetResult(true);
        StartTheme();
        await LoadMenuAsync();
        LayoutState.ActiveMenuGroupKey = "Admin";
        var cut = Render<MenuQuickSearch>();

        // init receives the wrap id, the panel id and 224, while registerShortcut receives only
        // the wrap id.
        Assert.Equal(["mx-menu-search-wrap", "mx-menu-search-panel", 224], script.VerifyInvoke("init").Arguments);
        Assert.Equal(["mx-menu-search-wrap"], script.VerifyInvoke("registerShortcut").Arguments);

        var input = cut.Find("input");
        // With Admin active, only Admin's pages are searched. Typing O matches the lowercase o in
        // both log titles, and each match is wrapped in em.
        input.Input("O");
        Assert.Equal(["Audit logs", "Security logs"], cut.FindAll(".mx-qs-item").Select(x => x.TextContent));
        Assert.Equal(["o", "o"], cut.FindAll(".mx-qs-item em").Select(x => x.TextContent));
        Assert.Contains("mx-qs-panel-open", cut.Find("#mx-menu-search-panel").ClassName);

        // After two ArrowDown presses the second result is active. Enter then navigates to it and
        // empties the box.
        input.KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        input.KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        Assert.Equal("Security logs", cut.Find(".mx-qs-item-active").TextContent);
        input.KeyDown(new KeyboardEventArgs { Key = "Enter" });

        Assert.Equal("http://localhost/admin/audit/security", Nav.Uri);
        Assert.Equal(string.Empty, cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task Script_starts_once_menus_arrive_after_the_first_render()
    {
        var script = JSInterop.SetupModule(SearchScript);
        var init = script.Setup<bool>("init", _ => true);
        init.SetResult(false); // as the script answers while the wrap element is missing
        StartTheme();
        var cut = Render<MenuQuickSearch>();

        // When init succeeds only after the first render, menus arriving later must retry it and
        // then register the shortcut.
        init.SetResult(true);
        await cut.InvokeAsync(LoadMenuAsync);

        Assert.Equal(["mx-menu-search-wrap"], script.VerifyInvoke("registerShortcut").Arguments);
    }

    [Fact]
    public void Search_caps_results_and_clears()
    {
        StartTheme();
        // Sixty pages match "page", but at most 50 results are listed.
        LayoutState.MenuInfos = [G("Big", [.. Enumerable.Range(1, 60).Select(i => L($"Page {i}", $"/p/{i}"))])];
        var cut = Render<MenuQuickSearch>();
        var input = cut.Find("input");

        input.Input("page");
        Assert.Equal(50, cut.FindAll(".mx-qs-item").Count);
        // Escape empties the box and closes the panel, whitespace-only input finds nothing and
        // keeps it closed, and the clear button empties the box as well.
        input.KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal(string.Empty, cut.Find("input").GetAttribute("value"));
        Assert.DoesNotContain("mx-qs-panel-open", cut.Find("#mx-menu-search-panel").ClassName);

        input.Input("  ");
        Assert.Empty(cut.FindAll(".mx-qs-item"));
        Assert.DoesNotContain("mx-qs-panel-open", cut.Find("#mx-menu-search-panel").ClassName);

        input.Input("page 7");
        cut.Find(".mx-qs-clear").Click();
        Assert.Equal(string.Empty, cut.Find("input").GetAttribute("value"));
    }
}
