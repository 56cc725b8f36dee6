/*
 * Renders a button showing the current top-level menu group. The button toggles a panel with an
 * all-groups entry plus one button per group found in AllMenus, and a backdrop that closes the
 * panel. The active key is read from the shared LayoutState, where an empty or null key means the
 * aggregated all-groups view. Picking an entry closes the panel and passes the key, or null for
 * all groups, to SwitchTopLevelGroup. The component re-renders on LayoutState.OnChange from
 * OnInitialized until Dispose removes the handler.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    public class MenuGroupSwitcher : CommonComponent, IDisposable
    {
        /// <summary>
        /// Used both as the panel's first entry and as the button label whenever no group key is
        /// active.
        /// </summary>
        private const string AllGroupsText = "全部模块";

        [Parameter] public IEnumerable<MenuInfoModel> AllMenus { get; set; }
        [Parameter] public bool Dark { get; set; }
        [Parameter] public string Class { get; set; }

        [Inject] NavigationManager NavManager { get; set; }
        [Inject] LayoutStateService LayoutState { get; set; }

        private bool _expanded;

        /// <summary>
        /// Rebuilt on every access, so each panel render reflects the current AllMenus; a null
        /// AllMenus yields an empty list.
        /// </summary>
        List<MenuInfoModel> Groups => (AllMenus ?? Enumerable.Empty<MenuInfoModel>()).GetTopLevelGroups().ToList();

        string ActiveKey => LayoutState.ActiveMenuGroupKey;

        // 空 = 全部模块（聚合视图）
        bool IsAllGroupsSelected => string.IsNullOrEmpty(ActiveKey);

        /// <summary>
        /// Group keys are display names, so the active key can be shown directly as the label.
        /// </summary>
        string CurrentGroupName => IsAllGroupsSelected ? AllGroupsText : ActiveKey;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // A false Dark or a null Class interpolates as empty text, e.g. Dark true and Class
            // null gives "menu-group-switcher menu-group-switcher-dark ".
            builder.AddAttribute(1, "class", $"menu-group-switcher {(Dark ? "menu-group-switcher-dark" : null)} {Class}");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "menu-group-switcher-btn");
            builder.AddAttribute(5, "title", "切换一级分组");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "menu-group-switcher-label");
            builder.AddContent(9, CurrentGroupName);
            builder.CloseElement();
            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", $"menu-group-switcher-arrow {(_expanded ? "is-expanded" : null)}");
            builder.CloseElement();
            builder.CloseElement();

            if (_expanded)
            {
                // The panel goes inside the wrapper div, and its sequence numbers 13 to 31 sit
                // between 12 and 32 so the sequence order holds.
                RenderPanel(builder);
            }

            builder.CloseElement();

            // The backdrop is a sibling after the wrapper, so a click outside the switcher reaches
            // Close rather than the panel.
            if (_expanded)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "menu-group-switcher-backdrop");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.CloseElement();
            }
        }

        void RenderPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "menu-group-switcher-panel");

            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", $"menu-group-switcher-item {(IsAllGroupsSelected ? "is-active" : null)}");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGroup(null)));
            builder.OpenComponent<MenuGroupIcon>(19);
            builder.AddComponentParameter(20, "IsAllGroups", true);
            builder.CloseComponent();
            builder.AddMarkupContent(21, " ");
            builder.AddMarkupContent(22, "<span class=\"menu-group-option-label\">" + AllGroupsText + "</span>");
            builder.CloseElement();

            // Each iteration captures its own groupKey for the click lambda. Groups sharing a
            // display name would share one key, so they highlight and select together.
            foreach (var group in Groups)
            {
                var groupKey = group.DisplayName;
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "class", $"menu-group-switcher-item {(IsSelected(groupKey) ? "is-active" : null)}");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGroup(groupKey)));
                builder.OpenComponent<MenuGroupIcon>(27);
                builder.CloseComponent();
                builder.AddMarkupContent(28, " ");
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "menu-group-option-label");
                builder.AddContent(31, groupKey);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        void Toggle()
        {
            _expanded = !_expanded;
        }

        void Close()
        {
            _expanded = false;
        }

        bool IsSelected(string groupKey)
        {
            // An empty key never matches here, so the all-groups entry gets its highlight only
            // from IsAllGroupsSelected; the comparison is case-sensitive.
            return !string.IsNullOrEmpty(groupKey) && string.Equals(groupKey, ActiveKey, StringComparison.Ordinal);
        }

        void SelectGroup(string groupKey)
        {
            // The panel is closed first so the render that follows the click shows it collapsed.
            _expanded = false;
            AllMenus.SwitchTopLevelGroup(LayoutState, NavManager, groupKey);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Lets a group change made elsewhere, such as in another switcher instance, refresh
            // this label and highlight.
            LayoutState.OnChange += StateHasChanged;
        }

        public void Dispose()
        {
            // Detaches from the service so it stops calling a disposed component.
            LayoutState.OnChange -= StateHasChanged;
        }
    }
}
