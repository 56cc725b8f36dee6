/*
 * Tests the MenuInfoModelExtensions helpers on hand-built trees and on the loaded menu. It covers
 * URL matching and normalising, permission filtering, group and home-URL fallbacks, tree walks,
 * group switching and top-level sorting. Only the switching test needs the theme started, for
 * LayoutState and Nav.
 */
using Oblalix.Web.UI;
using static Oblalix.AspNetCore.Components.Web.BasicTheme.Tests.SampleMenuContributor;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

/// <summary>Job 18: the menu tree helpers, each as its comment says.</summary>
public class MenuInfoModelExtensionsTests : ThemeTestContext
{
    /// <summary>Group A holds /users, group B the longer /users/roles.</summary>
    private static List<MenuInfoModel> Nested() =>
    [
        G("A", [L("Users", "/Users/")]),
        G("B", [G("B1", [L("Roles", "/users/roles")])]),
    ];

    [Fact]
    public void Url_matching_prefers_exact_then_the_longest_sub_path()
    {
        var menus = Nested();

        // A full URL is cut down to its path before matching, and the trailing slash on A's
        // /Users/ makes no difference.
        Assert.Equal("A", menus.FindActiveTopLevelGroupKey("http://host/users"));
        // The query is dropped, and /users/5 falls under /users as a sub-path.
        Assert.Equal("A", menus.FindActiveTopLevelGroupKey("/users/5?tab=1"));
        // /users/roles/7 lies under both leaves; the longer /users/roles wins, which gives group
        // B.
        Assert.Equal("B", menus.FindActiveTopLevelGroupKey("http://host/users/roles/7"));
        // Open keys name each group from the top down to the leaf's parent, matched without regard
        // to case.
        Assert.Equal(["B", "B1"], menus.FindOpenKeysForUrl("/Users/Roles"));
        Assert.True(menus.HasMenuLeafForUrl("/users/roles/7#top"));

        // "/users2" is not under "/users"; unknown and blank addresses match nothing.
        Assert.False(menus.HasMenuLeafForUrl("/users2"));
        Assert.Null(menus.FindActiveTopLevelGroupKey("/other"));
        // "/" normalises to an empty string, which matches no leaf.
        Assert.Empty(menus.FindOpenKeysForUrl("/"));
    }

    [Fact]
    public void NormalizeUrl_keeps_only_the_lowercased_path()
    {
        // Spaces, the query, the fragment, the scheme, host and port, and the trailing slash are
        // all removed and the rest is lowercased, so the root becomes an empty string.
        Assert.Equal("/users", MenuInfoModelExtensions.NormalizeUrl(" /Users/?x=1 "));
        Assert.Equal("/users", MenuInfoModelExtensions.NormalizeUrl("/users#list"));
        Assert.Equal("/a/b", MenuInfoModelExtensions.NormalizeUrl("https://other.example:8443/A/b/?q#h"));
        Assert.Equal(string.Empty, MenuInfoModelExtensions.NormalizeUrl("/"));
    }

    [Fact]
    public async Task Permission_filter_trims_denied_subtrees_and_empty_parents()
    {
        // Records every name the check is asked about, to show which names are checked and how
        // often.
        var checkedNames = new List<string>();
        var menus = new List<MenuInfoModel>
        {
            G("Denied", [L("Hidden child", "/d/x", "Child")], permission: "Parent"),
            G("Emptied", [L("One", "/e/1", "Child"), L("Two", "/e/2", "Throws")]),
            G("Kept", [L("Open", "/k/1"), L("Granted", "/k/2", "Granted"), L("Again", "/k/3", "Granted")]),
            G("Childless", []),
        };

        var visible = await menus.FilterByRequiredPermissionAsync(name =>
        {
            checkedNames.Add(name);
            // This throws synchronously rather than returning a faulted task.
            return name == "Throws" ? throw new InvalidOperationException() : Task.FromResult(name == "Granted");
        });

        Assert.Equal(["Kept", "Childless"], visible.Select(x => x.DisplayName));
        Assert.Equal(3, visible[0].ChildMenus!.Count);
        // The denied parent's child is never checked, and "Granted" is checked once.
        Assert.Equal(["Parent", "Child", "Throws", "Granted"], checkedNames);
    }

    [Fact]
    public async Task Group_selection_and_home_urls_fall_back()
    {
        var menus = await MenusAsync();
        var admin = menus.GetTopLevelGroup("Admin")!;

        // The matching group's own child list is returned, the same instance. An unknown or null
        // key falls back to the whole top level.
        Assert.Same(menus[0].ChildMenus, menus.SelectActiveTopLevelItems("Workbench"));
        Assert.Equal(menus, menus.SelectActiveTopLevelItems("Unknown"));
        Assert.Equal(menus, menus.SelectActiveTopLevelItems(null));

        Assert.Equal("/workbench/home", menus.GetTopLevelGroup("Workbench").GetHomeUrl());
        // A blank HomeUrl counts as unset, so the home falls back to the first leaf's URL.
        admin.HomeUrl = "  ";
        Assert.Equal("/Admin/Users", admin.GetHomeUrl());
        // Being an extension method, GetHomeUrl called on null returns null instead of throwing.
        Assert.Null(((MenuInfoModel?)null).GetHomeUrl());

        Assert.Equal("Admin Center", admin.GetSystemName());
        // A whitespace SystemName counts as unset and gives null.
        admin.SystemName = " ";
        Assert.Null(admin.GetSystemName());
    }

    [Fact]
    public async Task Tree_walks_list_groups_and_leaves()
    {
        var menus = await MenusAsync();
        // A group with an empty name and one with no children show how each walk treats them.
        menus.Add(G("", [L("Nameless", "/n")]));
        menus.Add(G("Empty", []));

        // Every group is listed depth-first, nested Audit included, whatever its name or number of
        // children.
        Assert.Equal(["Workbench", "Admin", "Audit", "", "Empty"], menus.GetGroupMenus().Select(x => x.DisplayName));
        // The leaves are listed in the same depth-first order.
        Assert.Equal(["Overview", "Reports", "Users", "Audit logs", "Security logs", "Nameless"],
            menus.GetLeafMnues().Select(x => x.DisplayName));
        // Of the four top-level items, the childless Empty is not counted as a group, while the
        // nameless one is counted but has no key. That gives 3 groups, 2 keys, and null for Empty.
        Assert.Equal(3, menus.GetTopLevelGroups().Count());
        Assert.Equal(["Workbench", "Admin"], menus.GetTopLevelGroupKeys());
        Assert.Null(menus.GetTopLevelGroup("Empty"));
        // The first leaf is searched for depth-first within the given subtree, here Admin's Audit.
        Assert.Equal("/admin/audit/logs", menus[1].ChildMenus![1].GetFirstLeafUrl());
    }

    [Fact]
    public async Task Switching_groups_sets_state_and_goes_home()
    {
        StartTheme();
        var menus = await MenusAsync();

        // Switching stores the key and the group's SystemName, then navigates to the group's home
        // URL.
        menus.SwitchTopLevelGroup(LayoutState, Nav, "Admin");
        Assert.Equal(("Admin", "Admin Center"), (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName));
        Assert.Equal("http://localhost/admin/users", Nav.Uri);

        // An unknown key is still stored, with no module name and no navigation.
        menus.SwitchTopLevelGroup(LayoutState, Nav, "Unknown");
        Assert.Equal(("Unknown", null), (LayoutState.ActiveMenuGroupKey, LayoutState.ActiveModuleName));
        Assert.Equal("http://localhost/admin/users", Nav.Uri);
    }

    [Fact]
    public void SortTopLevel_is_stable_and_puts_unsorted_items_last()
    {
        var menus = new List<MenuInfoModel>
        {
            G("None", []), G("B", [], sortOrder: 2), G("A1", [G("Z", [], 9), G("Y", [], 1)], sortOrder: 1), G("A2", [], sortOrder: 1),
        };

        // Only the top level is sorted by SortOrder. Items without one go last, ties keep their
        // input order (A1 before A2), and children keep their given order (Z before Y).
        var sorted = menus.SortTopLevel();

        Assert.Equal(["A1", "A2", "B", "None"], sorted.Select(x => x.DisplayName));
        Assert.Equal(["Z", "Y"], sorted[0].ChildMenus!.Select(x => x.DisplayName));
    }
}
