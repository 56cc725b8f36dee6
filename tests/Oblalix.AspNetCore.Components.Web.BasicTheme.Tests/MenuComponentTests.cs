/*
 * Renders SideMenu, TopMenu and MobileMenu directly with the loaded menu, then checks which items
 * show, which submenus are open and where clicks navigate. The tests set the active group on
 * LayoutState and the address on Nav before rendering.
 */
using AntDesign;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

public class MenuComponentTests : ThemeTestContext
{
    /// <summary>The titles of the open submenus.</summary>
    private static string[] OpenKeys(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut) =>
        Texts(cut.FindAll("li.ant-menu-submenu-open > .ant-menu-submenu-title"));

    /// <summary>
    /// AntDesign's Menu opens the keys it was given once its submenus have registered, on the next
    /// render; in the shells the layout's own re-renders bring it.
    /// </summary>
    private static IRenderedComponent<T> Settled<T>(IRenderedComponent<T> cut) where T : Microsoft.AspNetCore.Components.IComponent
    {
        cut.Render();
        return cut;
    }

    private static string[] Texts(IEnumerable<AngleSharp.Dom.IElement> elements) => [.. elements.Select(x => x.TextContent.Trim())];

    /// <summary>Job 7.</summary>
    [Fact]
    public async Task Side_menu_shows_the_active_group_opened_from_the_url()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        // With Admin active, only Admin's children are listed, and the /admin/audit/security
        // address opens Audit, the submenu that holds that leaf.
        LayoutState.ActiveMenuGroupKey = "Admin";
        Nav.NavigateTo("/admin/audit/security");

        var cut = Settled(Render<SideMenu>(p => p.Add(x => x.DataSource, menus)));

        Assert.Equal(["Users", "Audit"], cut.FindComponents<SideMenuItem>().Take(2).Select(x => x.Instance.DataItem!.DisplayName));
        Assert.Equal(["Audit"], OpenKeys(cut));

        // Clicking a leaf navigates to its address.
        cut.FindAll("li.ant-menu-item").Single(x => x.TextContent.Contains("Users")).Click();
        Assert.Equal("http://localhost/admin/users", Nav.Uri);
    }

    [Fact]
    public async Task Side_menu_without_a_group_shows_all_and_expands_or_collapses_all()
    {
        StartTheme();
        var menus = await LoadMenuAsync();

        var cut = Settled(Render<SideMenu>(p => p.Add(x => x.DataSource, menus)));

        // The SortOrder filter picks out the top-level groups; with no active group, both are
        // shown.
        Assert.Equal(["Workbench", "Admin"], cut.FindComponents<SideMenuItem>().Where(x => x.Instance.DataItem!.SortOrder != null).Select(x => x.Instance.DataItem!.DisplayName));
        // At first only Workbench is open. The expand button then opens every submenu including
        // the nested Audit, and the collapse button closes them all.
        Assert.Equal(["Workbench"], OpenKeys(cut));
        cut.Find("button[title='展开全部菜单']").Click();
        Assert.Equal(["Workbench", "Admin", "Audit"], OpenKeys(cut));
        cut.Find("button[title='折叠全部菜单']").Click();
        Assert.Empty(OpenKeys(cut));
    }

    [Fact]
    public async Task Navigation_outside_the_group_keeps_the_users_open_branches()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        LayoutState.ActiveMenuGroupKey = "Admin";
        var cut = Settled(Render<SideMenu>(p => p.Add(x => x.DataSource, menus)));
        cut.Find("button[title='展开全部菜单']").Click();

        // An address outside the Admin group keeps the branches the user opened.
        await cut.InvokeAsync(() => Nav.NavigateTo("/elsewhere"));
        Assert.Equal(["Audit"], OpenKeys(cut));

        // An address inside the group resets the open keys to those for that address. Users sits
        // at the group's top, so none stay open.
        await cut.InvokeAsync(() => Nav.NavigateTo("/admin/users"));
        Assert.Empty(OpenKeys(cut));
    }

    /// <summary>Job 8.</summary>
    [Fact]
    public async Task Menu_items_render_leaves_group_titles_and_dividers()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        // Audit's ParentId no longer matches the null cascaded tenant.
        menus[1].ChildMenus![1].ParentId = "Admin";

        var side = Render<SideMenu>(p => p.Add(x => x.DataSource, menus));
        Assert.Single(side.FindAll(".ant-menu-item-divider"));
        // Leaves are found by their leaf icon, so the divider item is not counted among them.
        Assert.Equal(["Overview", "Reports", "Users", "Audit logs", "Security logs"], Texts(side.FindAll("li.ant-menu-item:has(.menu-leaf-icon)")));
        // Workbench and Admin take the title template (ParentId equals the cascaded tenant, both
        // null); Audit takes the default title.
        Assert.Equal(["Workbench", "Admin", "Audit"], Texts(side.FindAll(".ant-menu-submenu-title span:has(> .menu-group-icon)")));

        // TopMenu puts a caret only on the two top-level groups.
        var top = Render<TopMenu>(p => p.Add(x => x.DataSource, menus));
        Assert.Equal(["Workbench", "Admin"], Texts(top.FindAll(".menu-top-item-title:has(.menu-top-item-caret)")));
    }

    /// <summary>Job 9.</summary>
    [Fact]
    public async Task Mobile_menu_has_the_switcher_and_the_active_groups_items()
    {
        StartTheme();
        var menus = await LoadMenuAsync();
        LayoutState.ActiveMenuGroupKey = "Admin";

        var cut = Render<MobileMenu>(p => p.Add(x => x.DataSource, menus));

        // MobileMenu shows a group switcher labelled with the active group. All three Admin leaves
        // are in the markup, and expand or collapse affects only Audit.
        Assert.Equal("Admin", cut.FindComponent<MenuGroupSwitcher>().Find(".menu-group-switcher-label").TextContent);
        Assert.Equal(["Users", "Audit logs", "Security logs"], Texts(cut.FindAll("li.ant-menu-item")));
        cut.Find("button[title='展开全部菜单']").Click();
        Assert.Equal(["Audit"], OpenKeys(cut));
        cut.Find("button[title='折叠全部菜单']").Click();
        Assert.Empty(OpenKeys(cut));
    }
}
