/*
 * Builds the mobile side menu in three rows: a dark group switcher fed the full DataSource, a
 * toolbar with expand-all and collapse-all buttons, and an inline dark AntDesign Menu. The Menu
 * renders one SideMenuItem for each item of VisibleDataSource, filtered by the active group key.
 * The Menu is controlled through _openKeys: the field is passed in as OpenKeys and written back by
 * OnOpenChange and the toolbar actions. ApplyOpenKeys recomputes the open keys on initialization,
 * when OnParametersSet sees a new DataSource reference or group key, and after navigation while a
 * group is active. It records the source and key it last used so that these change checks work.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;
using OneOf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    public class MobileMenu : CommonComponent, IDisposable
    {
        /// <summary>
        /// Shared inline style for both toolbar buttons.
        /// </summary>
        private const string ToolbarButtonStyle = "background: rgba(0, 0, 0, 0.3); border-color: rgba(255, 255, 255, 0.08); color: rgba(255, 255, 255, 0.85);";

        [Parameter] public IEnumerable<MenuInfoModel> DataSource { get; set; }
        [Inject] NavigationManager NavManager { get; set; }
        [Inject] LayoutStateService LayoutState { get; set; }

        /// <summary>
        /// The group key and source instance that ApplyOpenKeys last worked from; comparing them
        /// with current values detects changes.
        /// </summary>
        private string _appliedGroupKey;
        private IEnumerable<MenuInfoModel> _appliedDataSource;
        /// <summary>
        /// Keys of the expanded submenus. The array is always replaced, never changed in place, and
        /// starts empty.
        /// </summary>
        private string[] _openKeys = Array.Empty<string>();

        /// <summary>
        /// Re-evaluated on each access against the current active group key.
        /// </summary>
        IEnumerable<MenuInfoModel> VisibleDataSource => (DataSource ?? Enumerable.Empty<MenuInfoModel>()).SelectActiveTopLevelItems(LayoutState.ActiveMenuGroupKey);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridRow>(0);
            builder.AddComponentParameter(1, "Class", "side-menu-group-switcher");
            builder.AddComponentParameter(2, "Align", RowAlign.Bottom);
            builder.AddComponentParameter(3, "Wrap", false);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<GridCol>(5);
                row.AddComponentParameter(6, "Flex", (OneOf<string, int>)"auto");
                row.AddAttribute(7, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<MenuGroupSwitcher>(8);
                    // The switcher gets the unfiltered DataSource so it can list every group, not
                    // only the visible one.
                    col.AddComponentParameter(9, "AllMenus", DataSource);
                    col.AddComponentParameter(10, "Dark", true);
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridRow>(12);
            builder.AddComponentParameter(13, "Class", "side-menu-toolbar side-menu-toolbar-dark");
            builder.AddComponentParameter(14, "Style", "background: transparent; border-bottom: 1px solid rgba(255, 255, 255, 0.04);");
            builder.AddComponentParameter(15, "Align", RowAlign.Bottom);
            builder.AddComponentParameter(16, "Wrap", false);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<GridCol>(18);
                row.AddComponentParameter(19, "Flex", (OneOf<string, int>)"none");
                row.AddAttribute(20, "ChildContent", (RenderFragment)(col =>
                    RenderToolbarButton(col, "展开全部菜单", "side-menu-expand-icon", "展开", ExpandAll)));
                row.CloseComponent();

                row.OpenComponent<GridCol>(30);
                row.AddComponentParameter(31, "Flex", (OneOf<string, int>)"none");
                row.AddAttribute(32, "ChildContent", (RenderFragment)(col =>
                    RenderToolbarButton(col, "折叠全部菜单", "side-menu-collapse-icon", "折叠", CollapseAll)));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Menu>(42);
            builder.AddComponentParameter(43, "Theme", MenuTheme.Dark);
            builder.AddComponentParameter(44, "Mode", MenuMode.Inline);
            builder.AddComponentParameter(45, "Multiple", false);
            builder.AddComponentParameter(46, "InlineIndent", 16);
            builder.AddComponentParameter(47, "OpenKeys", _openKeys);
            builder.AddComponentParameter(48, "OnOpenChange", EventCallback.Factory.Create<string[]>(this, OnOpenChange));
            builder.AddComponentParameter(49, "Style", "");
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(menu =>
            {
                foreach (var item in VisibleDataSource)
                {
                    menu.OpenComponent<SideMenuItem>(51);
                    menu.AddComponentParameter(52, "DataItem", item);
                    // Keying by item reference lets the diff keep SideMenuItem instances when the
                    // filtered list changes.
                    menu.SetKey(item);
                    menu.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        void RenderToolbarButton(RenderTreeBuilder builder, string title, string iconClass, string text, Action onClick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "side-menu-toolbar-btn");
            builder.AddAttribute(3, "style", ToolbarButtonStyle);
            builder.AddAttribute(4, "title", title);
            // The component re-renders after this callback runs, which is how the new _openKeys
            // reaches the Menu.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "side-menu-toolbar-ic " + iconClass);
            builder.CloseElement();
            builder.AddMarkupContent(8, " ");
            builder.OpenElement(9, "span");
            builder.AddContent(10, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            NavManager.LocationChanged += OnLocationChanged;
            // This runs before the first OnParametersSet and records the applied source and key,
            // so that call skips a second recompute unless something changed.
            ApplyOpenKeys();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // This runs on every parent render. A new collection instance with identical content
            // still counts as changed, and a group switch is only noticed here or on navigation
            // because the key lives in LayoutState.
            if (!ReferenceEquals(_appliedDataSource, DataSource) ||
                !string.Equals(_appliedGroupKey, LayoutState.ActiveMenuGroupKey, StringComparison.Ordinal))
            {
                ApplyOpenKeys();
            }
        }

        void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            // 侧边菜单健态由用户手动展开/折叠，仅在用户主动选择顶层分组时重算。
            if (string.IsNullOrEmpty(LayoutState.ActiveMenuGroupKey)) return;

            ApplyOpenKeys();
            // The event can arrive outside the renderer's context, so the re-render is dispatched
            // through InvokeAsync and the task is not awaited.
            _ = InvokeAsync(StateHasChanged);
        }

        void ApplyOpenKeys()
        {
            // Both change flags must be taken before the applied fields are overwritten below.
            var groupChanged = !string.Equals(_appliedGroupKey, LayoutState.ActiveMenuGroupKey, StringComparison.Ordinal);
            var dataSourceChanged = !ReferenceEquals(_appliedDataSource, DataSource);
            _appliedDataSource = DataSource;
            _appliedGroupKey = LayoutState.ActiveMenuGroupKey;

            if (!string.IsNullOrEmpty(_appliedGroupKey))
            {
                var source = DataSource ?? Enumerable.Empty<MenuInfoModel>();
                if (!source.HasMenuLeafForUrl(NavManager.Uri) && !groupChanged && !dataSourceChanged)
                {
                    // 当前页面仍属于上一个视图时保留现有展开状态，避免用户操作被组数据同步覆盖。
                    return;
                }

                // The first key is dropped. For example, ["A","B","C"] opens ["B","C"], and a
                // result of one key or none leaves everything collapsed.
                var keys = source.FindOpenKeysForUrl(NavManager.Uri);
                _openKeys = keys.Length > 1 ? keys.Skip(1).ToArray() : Array.Empty<string>();
                return;
            }

            // All-groups view: at most the first top-level group item is opened.
            _openKeys = FirstLevelKeys ?? Array.Empty<string>();
        }

        /// <summary>
        /// Keeps parentless items whose MenuType string equals the Group enum name. Because of
        /// Take(1), the result has zero or one display name.
        /// </summary>
        private string[] FirstLevelKeys =>
            VisibleDataSource.Where(x => x.ParentId == null && x.MenuType == MenuType.Group.ToString())
                .Select(x => x.DisplayName)
                .Where(m => m != null)
                .Take(1)
                .Cast<string>()
                .ToArray();

        /// <summary>
        /// Distinct, non-empty display names from GetGroupMenus over the visible items. They use
        /// the same display-name keys as FirstLevelKeys.
        /// </summary>
        private string[] AllGroupKeys =>
            VisibleDataSource.GetGroupMenus()
                .Select(x => x.DisplayName)
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .Cast<string>()
                .ToArray();

        void ExpandAll()
        {
            _openKeys = AllGroupKeys;
        }

        void CollapseAll()
        {
            _openKeys = Array.Empty<string>();
        }

        void OnOpenChange(string[] openKeys)
        {
            // A null from the Menu is stored as an empty array so _openKeys is never null.
            _openKeys = openKeys ?? Array.Empty<string>();
        }

        public void Dispose()
        {
            // Detaches from NavigationManager so later navigations don't call into the disposed
            // component.
            NavManager.LocationChanged -= OnLocationChanged;
        }
    }
}
