/*
 * Renders a single-column page frame: a header bar with branding, login display and a menu button,
 * a padded main area holding ChildContent, a left drawer with MobileMenu, and a footer. Unlike the
 * side-menu layout there is no sider or quick search, so the menu is rendered only inside the
 * drawer, and branding is told to hide its group switcher. The tree is built by hand with
 * RenderTreeBuilder from values in the injected LayoutStateService. The OnChange subscription made
 * in OnInitialized and removed in Dispose redraws it when that state changes, and a private flag
 * toggled by OpenMenu and CloseMenu drives the drawer.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;
using OneOf;
using System;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    /// <summary>
    /// Disposal is needed to detach StateHasChanged from LayoutState.OnChange; the renderer calls
    /// Dispose when the layout is removed.
    /// </summary>
    public class MobileLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// 内容区块
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// 布局状态服务的依赖注入
        /// </summary>
        [Inject]
        private LayoutStateService LayoutState { get; set; }

        /// <summary>
        /// 构建布局
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each sequence number is a fixed literal for its call site so Blazor's diff pairs the
            // same frames across renders; nested fragments continue the same series.
            builder.OpenComponent<Layout>(0);
            builder.AddComponentParameter(1, "Style", "min-height: 100vh;");
            // A null class adds nothing when zen mode is off; IsZenMode is read during rendering,
            // so a toggle appears only after the OnChange subscription re-renders.
            builder.AddComponentParameter(2, "Class", LayoutState.IsZenMode ? "zen-mode" : null);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(layout =>
            {
                layout.OpenComponent<Header>(4);
                layout.AddComponentParameter(5, "Style", "padding: 0; width: 100%; background-color: transparent;");
                layout.AddAttribute(6, "ChildContent", new RenderFragment(header =>
                {
                    header.OpenComponent<SsrInitBar>(7);
                    header.CloseComponent();

                    header.OpenComponent<GridRow>(9);
                    header.AddComponentParameter(10, "Class", "primary-layout-background");
                    header.AddComponentParameter(11, "Align", RowAlign.Middle);
                    header.AddComponentParameter(12, "Wrap", false);
                    header.AddAttribute(13, "ChildContent", new RenderFragment(outerRow =>
                    {
                        outerRow.OpenComponent<GridCol>(14);
                        outerRow.AddComponentParameter(15, "Flex", OneOf<string, int>.FromT0("16px"));
                        outerRow.CloseComponent();

                        outerRow.OpenComponent<GridCol>(17);
                        outerRow.AddComponentParameter(18, "Flex", OneOf<string, int>.FromT0("auto"));
                        outerRow.AddAttribute(19, "ChildContent", new RenderFragment(outerCol =>
                        {
                            outerCol.OpenComponent<GridRow>(20);
                            outerCol.AddComponentParameter(21, "Align", RowAlign.Middle);
                            outerCol.AddComponentParameter(22, "Wrap", false);
                            outerCol.AddAttribute(23, "ChildContent", new RenderFragment(innerRow =>
                            {
                                innerRow.OpenComponent<GridCol>(24);
                                innerRow.AddComponentParameter(25, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(26, "ChildContent", new RenderFragment(col =>
                                {
                                    col.OpenComponent<CommonBranding>(27);
                                    col.AddComponentParameter(28, "ShowTrademark", true);
                                    // Branding shows its trademark but is passed ShowGroupSwitcher
                                    // false, a parameter the side-menu layout leaves unset.
                                    col.AddComponentParameter(29, "ShowGroupSwitcher", false);
                                    col.CloseComponent();
                                }));
                                innerRow.CloseComponent();

                                // Empty auto spacer column: it absorbs free width so the login and
                                // menu-button columns (flex none) sit at the right edge, and Wrap
                                // false on the row keeps them on one line.
                                innerRow.OpenComponent<GridCol>(31);
                                innerRow.AddComponentParameter(32, "Flex", OneOf<string, int>.FromT0("auto"));
                                innerRow.CloseComponent();

                                innerRow.OpenComponent<GridCol>(34);
                                innerRow.AddComponentParameter(35, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(36, "ChildContent", new RenderFragment(col =>
                                {
                                    col.OpenComponent<LoginDisplay>(37);
                                    col.AddComponentParameter(38, "Class", "header-action-gap");
                                    col.CloseComponent();
                                }));
                                innerRow.CloseComponent();

                                innerRow.OpenComponent<GridCol>(40);
                                innerRow.AddComponentParameter(41, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(42, "ChildContent", new RenderFragment(col =>
                                {
                                    col.OpenElement(43, "div");
                                    col.AddAttribute(44, "class", "mobile-only header-action-gap");
                                    col.OpenComponent<FluentButton>(45);
                                    col.AddComponentParameter(46, "Appearance", "primary");
                                    col.AddComponentParameter(47, "Style", "width:32px;padding:0;");
                                    // Bound to this component, so after OpenMenu sets the flag
                                    // Blazor re-renders and passes Visible true to the drawer.
                                    col.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenMenu()));
                                    col.AddAttribute(49, "ChildContent", new RenderFragment(button =>
                                    {
                                        button.OpenComponent<Icon>(50);
                                        button.AddComponentParameter(51, "Type", IconType.Outline.Menu);
                                        button.CloseComponent();
                                    }));
                                    col.CloseComponent();
                                    col.CloseElement();
                                }));
                                innerRow.CloseComponent();
                            }));
                            outerCol.CloseComponent();
                        }));
                        outerRow.CloseComponent();

                        outerRow.OpenComponent<GridCol>(53);
                        outerRow.AddComponentParameter(54, "Flex", OneOf<string, int>.FromT0("16px"));
                        outerRow.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                layout.CloseComponent();

                // The body gets 10px padding and a column flex box, and renders the ChildContent
                // parameter declared on this class rather than Body from LayoutComponentBase.
                layout.OpenComponent<Content>(56);
                layout.AddComponentParameter(57, "Class", "main-content-area");
                layout.AddComponentParameter(58, "Style", "padding:10px; display:flex; flex-direction:column;");
                layout.AddAttribute(59, "ChildContent", new RenderFragment(content =>
                {
                    content.AddContent(60, ChildContent);
                }));
                layout.CloseComponent();

                // This drawer carries no mobile-only class and is the only place this layout
                // renders MenuInfos.
                layout.OpenComponent<Drawer>(62);
                layout.AddComponentParameter(63, "Visible", MenuVisibility);
                layout.AddComponentParameter(64, "Placement", DrawerPlacement.Left);
                // CloseMenu clears the flag when the drawer closes itself; without it
                // MenuVisibility would stay true and be passed back as Visible on the next render.
                layout.AddComponentParameter(65, "OnClose", EventCallback.Factory.Create(this, CloseMenu));
                layout.AddComponentParameter(66, "HeaderStyle", "display: none;");
                layout.AddComponentParameter(67, "BodyStyle", "background: #001529; padding:0; padding-top:12px;");
                layout.AddAttribute(68, "ChildContent", new RenderFragment(drawer =>
                {
                    drawer.OpenComponent<MobileMenu>(69);
                    drawer.AddComponentParameter(70, "DataSource", LayoutState.MenuInfos);
                    drawer.CloseComponent();
                }));
                layout.CloseComponent();

                // WebsiteProfile is read with ?. so a null profile yields null for all three
                // footer values rather than an exception.
                layout.OpenComponent<CommonFooter>(72);
                layout.AddComponentParameter(73, "WebsiteHost", LayoutState.WebsiteProfile?.WebsiteHost);
                layout.AddComponentParameter(74, "WebsiteDomain", LayoutState.WebsiteProfile?.WebsiteDomain);
                layout.AddComponentParameter(75, "WebsiteFortherecord", LayoutState.WebsiteProfile?.WebsiteFortherecord);
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// After base initialization, each OnChange raised by the injected service calls
        /// StateHasChanged, redrawing zen mode, menu data and footer.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // 订阅状态更改事件
            LayoutState.OnChange += StateHasChanged;
        }

        /// <summary>
        /// Detaches the handler added in OnInitialized; otherwise the service would keep a
        /// reference to this disposed layout and keep invoking StateHasChanged on it.
        /// </summary>
        public void Dispose()
        {
            // 释放资源时取消事件订阅
            LayoutState.OnChange -= StateHasChanged;
        }

        /// <summary>
        /// 菜单是否可见
        /// </summary>
        private bool MenuVisibility { get; set; } = false;
        
        /// <summary>
        /// 打开菜单
        /// </summary>
        private void OpenMenu()
        {
            // Only flips the flag; the drawer opens on the re-render triggered by the button's
            // EventCallback.
            MenuVisibility = true;
        }

        /// <summary>
        /// 关闭菜单
        /// </summary>
        private void CloseMenu()
        {
            // Reached through the drawer's OnClose callback, which also re-renders with Visible
            // false.
            MenuVisibility = false;
        }
    }
}
