/*
 * Supplies static builders that a subclass uses inside ContributeAsync to assemble a menu tree.
 * Group and Sub create nodes whose MenuType is the Group enum name and which hold the given child
 * list. Leaf creates a node with a URL and no children. Sub is Group without a sort order, home
 * URL or system name.
 */
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// 业务模块菜单贡献者基类：提供构建树形菜单的通用方法，建议子类在此基础上重写 `ContributeAsync` 方法。
/// </summary>
public abstract class AppMenuContributorBase : IAppMenuContributor
{
    /// <summary>
    /// An implementation adds its nodes to the shared collection. Every registered contributor
    /// fills the same collection in turn.
    /// </summary>
    public abstract Task ContributeAsync(ICollection<MenuInfoModel> menus);

    protected static MenuInfoModel Group(
        string displayName,
        List<MenuInfoModel> children,
        int? sortOrder = default,
        string? requiredPermissionName = default,
        string? homeUrl = default,
        string? systemName = default) =>
        new MenuInfoModel
        {
            DisplayName = displayName,
            MenuType = MenuType.Group.ToString(),
            ChildMenus = children,
            SortOrder = sortOrder,
            RequiredPermissionName = requiredPermissionName,
            HomeUrl = homeUrl,
            SystemName=systemName
        };

    /// <summary>
    /// Only the permission name is passed on, so the node gets no SortOrder, HomeUrl or SystemName.
    /// </summary>
    protected static MenuInfoModel Sub(
        string displayName,
        List<MenuInfoModel> children,
        string? requiredPermissionName = default) =>
        Group(displayName, children, requiredPermissionName: requiredPermissionName);

    protected static MenuInfoModel Leaf(
        string displayName,
        string url,
        string? requiredPermissionName = default) =>
        new MenuInfoModel
        {
            DisplayName = displayName,
            Url = url,
            MenuType = MenuType.Leaf.ToString(),
            RequiredPermissionName = requiredPermissionName,
        };
}
