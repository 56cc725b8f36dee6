using Microsoft.AspNetCore.Components;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public static class MenuInfoModelExtensions
{
    /// <summary>
    /// 递归收集所有 Group 类型菜单（DFS 遍历）。
    ///
    /// 例：
    ///   var groups = contributed.GetGroupMenus().ToList();
    /// </summary>
    public static IEnumerable<MenuInfoModel> GetGroupMenus(this IEnumerable<MenuInfoModel> menus)
    {
        foreach (var menu in menus)
        {
            // The match is an ordinal, case-sensitive comparison with the enum name. A matching
            // group is yielded before its descendants, so nested groups follow their parent in
            // pre-order.
            if (string.Equals(menu.MenuType, MenuType.Group.ToString()))
                yield return menu;

            if (menu.ChildMenus is not null)
            {
                foreach (var m in GetGroupMenus(menu.ChildMenus))
                    yield return m;
            }
        }
    }

    /// <summary>
    /// Only nodes typed exactly "Leaf" are returned. Every other node, including groups and
    /// dividers, is searched through and never returned.
    /// </summary>
    public static IEnumerable<MenuInfoModel> GetLeafMnues(this IEnumerable<MenuInfoModel> menus)
    {
        foreach (var menu in menus)
        {
            if (!string.Equals(menu.MenuType, "Leaf"))
            {
                if (menu.ChildMenus is not null)
                {
                    foreach (var m in GetLeafMnues(menu.ChildMenus))
                        yield return m;
                }
            }
            else
            {
                yield return menu;
            }
        }
    }

    /// <summary>
    /// 按 RequiredPermissionName 递归裁剪菜单树。
    /// 无权限的节点被移除；子节点全部不可见的节点也被移除。
    /// 同名权限只检查一次，结果缓存复用。
    /// </summary>
    /// <param name="menus"></param>
    /// <param name="hasPermission"></param>
    /// <returns></returns>
    public static async Task<List<MenuInfoModel>> FilterByRequiredPermissionAsync(
        this IEnumerable<MenuInfoModel> menus,
        Func<string, Task<bool>> hasPermission)
    {
        ArgumentNullException.ThrowIfNull(menus);
        ArgumentNullException.ThrowIfNull(hasPermission);

        // The cache lasts for one call and uses ordinal keys. Each distinct permission name is
        // checked once across the whole tree, but names that differ only in case are checked
        // separately.
        var grantedCache = new Dictionary<string, bool>(StringComparer.Ordinal);
        var result = new List<MenuInfoModel>();

        foreach (var menu in menus)
        {
            // Kept nodes are the caller's own instances. Their ChildMenus may already have been
            // replaced by the trimmed lists.
            if (await IsMenuVisibleAsync(menu, hasPermission, grantedCache))
                result.Add(menu);
        }

        return result;
    }

    private static async Task<bool> IsMenuVisibleAsync(
        MenuInfoModel menu,
        Func<string, Task<bool>> hasPermission,
        Dictionary<string, bool> grantedCache)
    {
        // A blank permission name means the node needs no check.
        if (!string.IsNullOrWhiteSpace(menu.RequiredPermissionName))
        {
            if (!grantedCache.TryGetValue(menu.RequiredPermissionName, out var granted))
            {
                granted = await HasPermissionSafelyAsync(menu.RequiredPermissionName, hasPermission);
                grantedCache[menu.RequiredPermissionName] = granted;
            }

            // A denied node hides its whole subtree, and its children are never checked.
            if (!granted)
                return false;
        }

        // A node with null or empty children is visible on its own permission alone, so a
        // childless group stays.
        if (menu.ChildMenus is not { Count: > 0 })
            return true;

        var visibleChildren = new List<MenuInfoModel>(menu.ChildMenus.Count);
        foreach (var child in menu.ChildMenus)
        {
            if (await IsMenuVisibleAsync(child, hasPermission, grantedCache))
                visibleChildren.Add(child);
        }

        // A parent whose children are all hidden is dropped, even when its own permission was
        // granted.
        if (visibleChildren.Count == 0)
            return false;

        // This mutates the node in place. Anything else holding this tree afterwards sees only the
        // visible children.
        menu.ChildMenus = visibleChildren;
        return true;
    }

    private static async Task<bool> HasPermissionSafelyAsync(string permissionName, Func<string, Task<bool>> hasPermission)
    {
        try
        {
            return await hasPermission(permissionName);
        }
        catch (Exception)
        {
            // 权限检查失败等价于“不可访问”，避免未登录/异常时泄露菜单。
            return false;
        }
    }

    /// <summary>
    /// URL 归一化（用于路由命中比较）。
    /// 
    /// 归一化目标：
    ///   1. 去掉首尾空白
    ///   2. 解析 `url.AbsolutePath` 获取相对路径（忽略域名变化，如跨端时的域名不同）
    ///   3. 去掉 Query String（`?` 及之后部分）
    ///   4. 去掉 Hash（`#` 及之后部分）
    ///   5. 去掉尾部 `/`（保证 `/users` 和 `/users/` 视为相同）
    ///   6. 转为小写（比较时忽略大小写）
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string NormalizeUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return string.Empty;

        var s = url.Trim();

        // On Unix a rooted path such as "/users?x=1" parses as a file URI that keeps "?" and "#"
        // in its path, so only non-file absolute URLs are reduced to their path.
        if (Uri.TryCreate(s, UriKind.Absolute, out var abs) && !abs.IsFile)
            s = abs.AbsolutePath;

        var q = s.IndexOf('?');
        if (q >= 0) s = s.Substring(0, q);

        var h = s.IndexOf('#');
        if (h >= 0) s = s.Substring(0, h);

        // Example: "/Users/" gives "/users". The root "/" gives an empty string, which callers
        // treat as "no address".
        return s.TrimEnd('/').ToLowerInvariant();
    }

    /// <summary>
    /// 取所有系统菜单项（用于 Top App Bar 渲染）。
    /// 只取带子节点的顶层 Group 节点。
    /// </summary>
    public static IEnumerable<MenuInfoModel> GetTopLevelGroups(this IEnumerable<MenuInfoModel> menus)
    {
        // Only the given level is scanned, not the whole tree. A null sequence counts as empty.
        return (menus ?? Enumerable.Empty<MenuInfoModel>())
               .Where(x => string.Equals(x.MenuType, MenuType.Group.ToString())
                           && x.ChildMenus is { Count: > 0 });
    }

    /// <summary>
    /// 顶层 Group 的 DisplayName 序列（Top App Bar 按钮文字用）。
    /// 顺序跟随原始 menus 列表。
    /// </summary>
    public static string[] GetTopLevelGroupKeys(this IEnumerable<MenuInfoModel> menus)
    {
        // Groups without a DisplayName are dropped here. Positions in this array therefore need
        // not line up with GetTopLevelGroups.
        return GetTopLevelGroups(menus)
               .Select(x => x.DisplayName!)
               .Where(x => !string.IsNullOrEmpty(x))
               .ToArray();
    }

    /// <summary>
    /// 返回当前激活顶层菜单组的子节点。
    /// 找不到时退化为整个 menus（首次渲染兜底）。
    /// </summary>
    public static IEnumerable<MenuInfoModel> SelectActiveTopLevelItems(
        this IEnumerable<MenuInfoModel> menus,
        string? groupKey)
    {
        var list = (menus ?? Enumerable.Empty<MenuInfoModel>()).ToList();
        if (string.IsNullOrEmpty(groupKey)) return list;

        // Unlike GetTopLevelGroups, children are not required here. When names repeat, the first
        // group wins. A group with null children falls back to the whole list.
        var group = list.FirstOrDefault(x =>
            string.Equals(x.MenuType, MenuType.Group.ToString())
            && string.Equals(x.DisplayName, groupKey, StringComparison.Ordinal));

        return group?.ChildMenus ?? list;
    }

    /// <summary>
    /// 在所有顶层 Group 下，查找路由最匹配当前 URL 的 Leaf 菜单，
    /// 返回它所属顶层 Group 的 DisplayName。
    /// 避免跨分区深链（如 /setting/identity/users）默认停在第一个菜单组。
    /// 命中策略：精确匹配优先；否则选 URL 前缀匹配且最长的那一项。
    /// </summary>
    public static string? FindActiveTopLevelGroupKey(this IEnumerable<MenuInfoModel> menus, string? currentUrl)
    {
        var match = FindLeafMatch(menus, currentUrl);
        if (match is null) return null;

        // ancestorKeys[0] 就是命中 Leaf 所属的顶层 Group（详见 EnumerateLeaves 实现）
        var ancestors = match.Value.Ancestors;
        // A leaf at the root has no ancestors, which yields null. A top-level group without a
        // DisplayName adds no key, so this can be a deeper group's name.
        return ancestors.Count > 0 ? ancestors[0] : null;
    }

    /// <summary>
    /// 为兼容旧代码保留；语义请以 <see cref="FindActiveTopLevelGroupKey"/> 为准。
    /// </summary>
    public static string[] FindOpenKeysForUrl(this IEnumerable<MenuInfoModel> menus, string? currentUrl)
    {
        var match = FindLeafMatch(menus, currentUrl);
        return match?.Ancestors.ToArray() ?? Array.Empty<string>();
    }

    /// <summary>
    /// 当前地址是否有菜单 Leaf 覆盖（精确命中或其子路径），规则同 <see cref="FindActiveTopLevelGroupKey"/>。
    /// </summary>
    public static bool HasMenuLeafForUrl(this IEnumerable<MenuInfoModel> menus, string? url)
    {
        return FindLeafMatch(menus, url) is not null;
    }

    /// <summary>
    /// 按 SortOrder 排序顶层菜单；排序稳定，SortOrder 相同的菜单保持贡献顺序，子菜单不动。
    /// </summary>
    public static List<MenuInfoModel> SortTopLevel(this List<MenuInfoModel> menus)
    {
        // Items without a SortOrder go last.
        return menus.OrderBy(x => x.SortOrder ?? int.MaxValue).ToList();
    }

    /// <summary>
    /// 深入本 Group 的第一个子节点，直到找到一个 Leaf 菜单，
    /// 返回其 URL。
    /// 用于首次进入本分区时跳到第一个真实页面。
    /// 找不到 Leaf 时返回 null。
    /// </summary>
    public static string? GetFirstLeafUrl(this MenuInfoModel menu)
    {
        if (menu is null)
            return null;

        // Any node that is neither a divider nor a group with children counts as a leaf, including
        // the node itself. The first non-empty URL in depth-first order wins.
        return EnumerateLeaves(new[] { menu })
               .Select(x => x.Leaf.Url)
               .FirstOrDefault(x => !string.IsNullOrEmpty(x));
    }

    /// <summary>
    /// 按 DisplayName 查找顶层 Group，找不到时返回 null。
    /// </summary>
    public static MenuInfoModel? GetTopLevelGroup(this IEnumerable<MenuInfoModel> menus, string? groupKey)
    {
        if (string.IsNullOrEmpty(groupKey)) return null;
        return (menus ?? Enumerable.Empty<MenuInfoModel>())
               .GetTopLevelGroups()
               .FirstOrDefault(x => string.Equals(x.DisplayName, groupKey, StringComparison.Ordinal));
    }

    /// <summary>
    /// 顶层 Group 切换后跳转用的 URL：
    ///   1. 优先使用资源目录里显式配置的 `HomeUrl`；
    ///   2. 如果没有显式配置，再退回到第一个 Leaf，兼容历史菜单数据。
    /// </summary>
    public static string? GetHomeUrl(this MenuInfoModel? group)
    {
        if (group is null)
            return null;

        // A HomeUrl made only of whitespace counts as unset.
        if (!string.IsNullOrWhiteSpace(group.HomeUrl))
            return group.HomeUrl;

        return group.GetFirstLeafUrl();
    }

    public static string? GetSystemName(this MenuInfoModel? group)
    {
        if (string.IsNullOrWhiteSpace(group?.SystemName))
            return null;

        return group!.SystemName;
    }

    public static void SwitchTopLevelGroup(
        this IEnumerable<MenuInfoModel> menus,
        LayoutStateService layoutState,
        NavigationManager navManager,
        string? groupKey)
    {
        // The group is null when the key is unknown. State is still updated with that key and a
        // null module name, and no navigation happens.
        var group = menus.GetTopLevelGroup(groupKey);
        layoutState.ActiveMenuGroupKey = groupKey;
        layoutState.ActiveModuleName = group.GetSystemName();

        var target = group.GetHomeUrl();
        if (!string.IsNullOrEmpty(target))
        {
            // The URL is lowercased to agree with NormalizeUrl. This also lowercases any query
            // string.
            navManager.NavigateTo(target.ToLowerInvariant(), forceLoad: false, replace: false);
        }
    }

    /// <summary>
    /// 在给定节点集合中按 URL 查找“最匹配当前页面的 Leaf 节点”。
    ///
    /// 匹配规则：
    ///   - 路由带尾斜杠不影响匹配（归一化为去尾斜杠）；
    ///   - 同时支持精确相等与“当前路径是某个菜单 URL 的下级子路径”两种命中方式；
    ///   - 如果多个菜单同时命中，优先选择最长的那一个，尽量靠近当前页面的真实分区。
    /// </summary>
    private static (MenuInfoModel Leaf, List<string> Ancestors, int UrlLength)? FindLeafMatch(
        IEnumerable<MenuInfoModel> menus,
        string? currentUrl)
    {
        var current = NormalizeUrl(currentUrl);
        if (current.Length == 0)
            return null;

        (MenuInfoModel Leaf, List<string> Ancestors, int UrlLength)? best = null;

        // The first exact match returns at once, so when URLs repeat, the earlier leaf in tree
        // order wins.
        foreach (var (leaf, ancestors) in EnumerateLeaves(menus))
        {
            var url = NormalizeUrl(leaf.Url);
            if (url.Length == 0)
                continue;

            // 1. 当前页面正好等于菜单地址：最高优先级命中
            if (string.Equals(url, current, StringComparison.Ordinal))
                return (leaf, ancestors, url.Length);

            // 2. 当前页面是某个菜单地址下的子页面，且该命中比之前更长：更新候选
            if (current.StartsWith(url + "/", StringComparison.Ordinal)
                && (best is null || url.Length > best.Value.UrlLength))
            {
                // The appended "/" makes "/users" match "/users/5" but not "/users2". With equal
                // lengths the earlier leaf stays, because the comparison is strictly greater.
                best = (leaf, ancestors, url.Length);
            }
        }

        return best;
    }

    /// <summary>
    /// 递归枚举树上所有 Leaf 节点，并同时返回它的祖先 Group key 列表。
    ///
    /// ancestorKeys 是从根到父节点的 DisplayName 列表：
    ///   - 顶层 Group 的 key = displayName；
    ///   - 根节点应传空列表。
    ///
    /// FindActiveTopLevelGroupKey 取 ancestors[0] 作为命中的顶层 Group。
    /// </summary>
    private static IEnumerable<(MenuInfoModel Leaf, List<string> Ancestors)> EnumerateLeaves(
        IEnumerable<MenuInfoModel> menus,
        List<string>? ancestorKeys = null)
    {
        ancestorKeys ??= new List<string>();

        foreach (var menu in menus ?? Enumerable.Empty<MenuInfoModel>())
        {
            if (string.Equals(menu.MenuType, MenuType.Group.ToString())
                && menu.ChildMenus is { Count: > 0 })
            {
                // The list is copied so that siblings never share a path. Leaves under the same
                // parent do share one list instance, which callers must not change.
                var nextAncestors = new List<string>(ancestorKeys);
                if (!string.IsNullOrEmpty(menu.DisplayName))
                    nextAncestors.Add(menu.DisplayName);

                foreach (var child in EnumerateLeaves(menu.ChildMenus, nextAncestors))
                    yield return child;

                // A group with children is never yielded itself.
                continue;
            }

            if (string.Equals(menu.MenuType, MenuType.Divider.ToString()))
                continue;

            yield return (menu, ancestorKeys);
        }
    }
}
