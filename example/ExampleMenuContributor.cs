/*
 * Builds the example app's main menu from two top-level groups made with the base class's Group,
 * Leaf and Sub helpers. The groups are added in the reverse of their SortOrder values (20, then
 * 10), so their final order is decided by sorting rather than by insertion.
 */
using Oblalix.AspNetCore.Components.Web.BasicTheme;
using Oblalix.Web.UI;

namespace Oblalix.BasicTheme.Example;

/// <summary>
/// Two modules, contributed out of SortOrder order: Administration has no HomeUrl, so its first
/// leaf is its home.
/// </summary>
public class ExampleMenuContributor : AppMenuContributorBase
{
    public override Task ContributeAsync(ICollection<MenuInfoModel> menus)
    {
        // Administration gets no homeUrl, and its Security logs leaf requires the Audit.Security
        // permission. The Users path is mixed case while its siblings are lowercase.
        menus.Add(Group("Administration",
        [
            Leaf("Users", "/Setting/Identity/Users"),
            Leaf("Roles", "/setting/identity/roles"),
            Sub("Audit",
            [
                Leaf("Audit logs", "/setting/audit/logs"),
                Leaf("Security logs", "/setting/audit/security", requiredPermissionName: "Audit.Security"),
            ]),
        ], sortOrder: 20, systemName: "Admin Center"));

        menus.Add(Group("Workbench",
        [
            Leaf("Overview", "/workbench/overview"),
            Leaf("Tasks", "/workbench/tasks"),
            new MenuInfoModel { MenuType = nameof(MenuType.Divider) },
            Leaf("Reports", "/workbench/reports"),
            Leaf("Protected page", "/protected"),
            Leaf("Bare page", "/bare"),
        ], sortOrder: 10, homeUrl: "/workbench/overview", systemName: "Workbench Suite"));

        return Task.CompletedTask;
    }
}
