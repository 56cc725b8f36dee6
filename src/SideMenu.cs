/*
 * Tracks which submenus of the side menu are expanded and keeps those keys in _openKeys.
 * ApplyOpenKeys recomputes the keys in three cases: on initialization, when OnParametersSet sees a
 * new data source reference or a different active group key, and on navigation while a group is
 * active. OnInitialized subscribes to NavigationManager.LocationChanged, and Dispose removes that
 * handler. Expand all, collapse all and the menu's own open-change callback overwrite _openKeys
 * directly, and those keys stay until the next recomputation.
 */
using AntDesign;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

using Oblalix.Web.UI;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public partial class SideMenu : CommonComponent, IDisposable
{
    /// <summary>
    /// 数据源
    /// </summary>
    [Parameter] public IEnumerable<MenuInfoModel>? DataSource { get; set; }

    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>
    /// Every assignment falls back to an empty array, so this is never null.
    /// </summary>
    private string[] _openKeys = [];

    /// <summary>
    /// These hold the group key and data source reference from the last ApplyOpenKeys run, so later
    /// calls can detect a change.
    /// </summary>
    private string? _appliedGroupKey;
    private IEnumerable<MenuInfoModel>? _appliedDataSource;

    /// <summary>
    /// 按当前菜单分组（LayoutState.ActiveMenuGroupKey）筛选后的一级菜单。
    /// </summary>
    private IEnumerable<MenuInfoModel> VisibleDataSource
        => (DataSource ?? []).SelectActiveTopLevelItems(LayoutState.ActiveMenuGroupKey);

    protected override void OnInitialized()
    {
        base.OnInitialized();
        NavManager.LocationChanged += OnLocationChanged;
        ApplyOpenKeys();
    }

    /// <summary>
    /// 数据源或菜单分组变化时重新推导展开状态。
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // 按引用判等，宿主传入新的集合对象时也会重新推导。
        if (!ReferenceEquals(_appliedDataSource, DataSource)
            || !string.Equals(_appliedGroupKey, LayoutState.ActiveMenuGroupKey, StringComparison.Ordinal))
        {
            ApplyOpenKeys();
        }
    }

    /// <summary>
    /// 监听内部导航。仅在 LayoutState.ActiveMenuGroupKey 非空时刷新展开状态。
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(LayoutState.ActiveMenuGroupKey))
        {
            return;
        }
        ApplyOpenKeys();
        // The event may be raised outside the renderer's context, so the re-render goes through
        // InvokeAsync and its task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 推导展开的子菜单：有分组时，仅在当前路由属于该分组、或分组/数据源发生变化时按当前地址重算；
    /// 无分组时展开第一个一级分组。
    /// </summary>
    private void ApplyOpenKeys()
    {
        // Both change flags must be computed before the stored values are overwritten below;
        // otherwise they would always be false.
        var groupChanged = !string.Equals(_appliedGroupKey, LayoutState.ActiveMenuGroupKey, StringComparison.Ordinal);
        var sourceChanged = !ReferenceEquals(_appliedDataSource, DataSource);

        _appliedDataSource = DataSource;
        _appliedGroupKey = LayoutState.ActiveMenuGroupKey;

        if (!string.IsNullOrEmpty(_appliedGroupKey))
        {
            var menus = DataSource ?? [];
            var currentRouteBelongsCurrentGroup = menus.HasMenuLeafForUrl(NavManager.Uri);
            // If the current URL has no leaf here and nothing changed, return early and keep the
            // user's current expansion.
            if (!currentRouteBelongsCurrentGroup && !groupChanged && !sourceChanged)
            {
                return;
            }

            var keys = menus.FindOpenKeysForUrl(NavManager.Uri);
            // The first returned key is dropped: ["A","B","C"] becomes ["B","C"], and a single key
            // gives an empty array.
            _openKeys = keys.Length > 1 ? [.. keys.Skip(1)] : [];
        }
        else
        {
            // With no active group, only the first visible top-level group is opened.
            _openKeys = FirstLevelKeys ?? [];
        }
    }

    /// <summary>
    /// 第一个一级分组的键。
    /// </summary>
    private string[] FirstLevelKeys =>
        [.. VisibleDataSource
            .Where(x => x.ParentId == null && string.Equals(x.MenuType, MenuType.Group.ToString()))
            .Select(x => x.DisplayName)
            .Where(x => x != null)
            .Cast<string>()
            .Take(1)];

    /// <summary>
    /// 所有分组菜单的键。
    /// </summary>
    private string[] AllGroupKeys =>
        [.. VisibleDataSource
            .GetGroupMenus()
            .Select(x => x.DisplayName)
            .Where(x => !string.IsNullOrEmpty(x))
            .Cast<string>()
            .Distinct()];

    /// <summary>
    /// Keys are display names, so groups sharing a title are opened and closed together.
    /// </summary>
    private void ExpandAll()
    {
        _openKeys = AllGroupKeys;
    }

    private void CollapseAll()
    {
        _openKeys = [];
    }

    /// <summary>
    /// The menu passes its new set of open keys here; null is stored as empty.
    /// </summary>
    private void OnOpenChange(string[] openKeys)
    {
        _openKeys = openKeys ?? [];
    }

    public void Dispose()
    {
        // Without this, the navigation manager keeps calling into a disposed component.
        NavManager.LocationChanged -= OnLocationChanged;
    }
}
