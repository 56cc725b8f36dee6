/*
 * Renders the page frame for a layout with a left side menu. The frame is a header bar with
 * branding, quick search, login display and a menu toggle; then a body split into a 220px light
 * sider holding SideMenu and a main area holding ChildContent; then a left drawer holding
 * MobileMenu; then a footer. The tree is built by hand through RenderTreeBuilder, and each render
 * reads its menu, zen-mode and footer values from the injected LayoutStateService. OnInitialized
 * subscribes StateHasChanged to the service's OnChange and Dispose removes it, so a change in the
 * shared state redraws the layout. The drawer's open state is a private flag set by OpenMenu and
 * cleared by CloseMenu.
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
    /// IDisposable lets the renderer call Dispose when the layout leaves the tree, which is where
    /// the OnChange subscription from OnInitialized is undone.
    /// </summary>
    public class LeftSideLayout : LayoutComponentBase, IDisposable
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
            // Sequence numbers are fixed literals per call site so Blazor's diff can match the
            // same frames across renders; numbers inside nested fragments continue one shared
            // series.
            builder.OpenComponent<Layout>(0);
            // The two declarations act as a CSS fallback. A browser that knows dvh takes the later
            // 100dvh, while one that does not drops it and keeps 100vh.
            builder.AddComponentParameter(1, "Style", "min-height: 100vh; min-height: 100dvh;");
            // With zen mode off the class is null, so no extra class is added; IsZenMode is read
            // during rendering, so a change shows once OnChange triggers a re-render.
            builder.AddComponentParameter(2, "Class", LayoutState.IsZenMode ? "zen-mode" : null);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(layout =>
            {
                layout.OpenComponent<Header>(4);
                layout.AddComponentParameter(5, "Style", "padding: 0; width: 100%; background-color: transparent;");
                layout.AddAttribute(6, "ChildContent", new RenderFragment(header =>
                {
                    header.OpenComponent<SsrInitBar>(7);
                    header.CloseComponent();

                    // Header row: a 16px column on each side is a fixed gutter and the auto column
                    // between them takes the rest; Wrap false keeps every item on one line.
                    header.OpenComponent<GridRow>(9);
                    header.AddComponentParameter(10, "Class", "primary-layout-background");
                    header.AddComponentParameter(11, "Align", RowAlign.Middle);
                    header.AddComponentParameter(12, "Wrap", false);
                    header.AddAttribute(13, "ChildContent", new RenderFragment(outerRow =>
                    {
                        outerRow.OpenComponent<GridCol>(14);
                        // Flex is a OneOf<string, int>, and FromT0 selects the string case so the
                        // value passes as CSS text such as "16px" rather than a number.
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
                                    col.CloseComponent();
                                }));
                                innerRow.CloseComponent();

                                // This empty auto column grows to fill free width, pushing the
                                // search, login and menu-button columns (all flex none) to the
                                // right edge while branding stays left.
                                innerRow.OpenComponent<GridCol>(30);
                                innerRow.AddComponentParameter(31, "Flex", OneOf<string, int>.FromT0("auto"));
                                innerRow.CloseComponent();

                                innerRow.OpenComponent<GridCol>(33);
                                innerRow.AddComponentParameter(34, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(35, "ChildContent", new RenderFragment(col =>
                                {
                                    col.OpenComponent<MenuQuickSearch>(36);
                                    col.CloseComponent();
                                }));
                                innerRow.CloseComponent();

                                innerRow.OpenComponent<GridCol>(38);
                                innerRow.AddComponentParameter(39, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(40, "ChildContent", new RenderFragment(col =>
                                {
                                    col.OpenComponent<LoginDisplay>(41);
                                    col.AddComponentParameter(42, "Class", "header-action-gap");
                                    col.CloseComponent();
                                }));
                                innerRow.CloseComponent();

                                innerRow.OpenComponent<GridCol>(44);
                                innerRow.AddComponentParameter(45, "Flex", OneOf<string, int>.FromT0("none"));
                                innerRow.AddAttribute(46, "ChildContent", new RenderFragment(col =>
                                {
                                    // The toggle is wrapped in a div with the mobile-only class,
                                    // the same class the drawer it opens carries.
                                    col.OpenElement(47, "div");
                                    col.AddAttribute(48, "class", "mobile-only header-action-gap");
                                    col.OpenComponent<FluentButton>(49);
                                    col.AddComponentParameter(50, "Appearance", "primary");
                                    col.AddComponentParameter(51, "Style", "width:32px;padding:0;");
                                    // The callback is bound to this component, so after OpenMenu
                                    // runs Blazor re-renders the layout and the drawer receives
                                    // Visible true.
                                    col.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenMenu()));
                                    col.AddAttribute(53, "ChildContent", new RenderFragment(button =>
                                    {
                                        button.OpenComponent<Icon>(54);
                                        button.AddComponentParameter(55, "Type", IconType.Outline.Menu);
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

                        outerRow.OpenComponent<GridCol>(57);
                        outerRow.AddComponentParameter(58, "Flex", OneOf<string, int>.FromT0("16px"));
                        outerRow.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<Content>(60);
                layout.AddComponentParameter(61, "Style", "display: flex; flex-direction: column;");
                layout.AddAttribute(62, "ChildContent", new RenderFragment(content =>
                {
                    content.OpenComponent<Layout>(63);
                    content.AddComponentParameter(64, "Style", "min-height: 100%; flex: 1 1 auto;");
                    content.AddComponentParameter(65, "Class", "layout-bg");
                    content.AddAttribute(66, "ChildContent", new RenderFragment(innerLayout =>
                    {
                        // The 220px sider carries desktop-only while the drawer carries
                        // mobile-only; both show LayoutState.MenuInfos, as SideMenu here and
                        // MobileMenu in the drawer.
                        innerLayout.OpenComponent<Sider>(67);
                        innerLayout.AddComponentParameter(68, "Width", 220);
                        innerLayout.AddComponentParameter(69, "Class", "desktop-only sider-divider-right");
                        innerLayout.AddComponentParameter(70, "Theme", SiderTheme.Light);
                        innerLayout.AddAttribute(71, "ChildContent", new RenderFragment(sider =>
                        {
                            sider.OpenComponent<SideMenu>(72);
                            sider.AddComponentParameter(73, "DataSource", LayoutState.MenuInfos);
                            sider.CloseComponent();
                        }));
                        innerLayout.CloseComponent();

                        innerLayout.OpenComponent<Content>(75);
                        innerLayout.AddComponentParameter(76, "Class", "main-content-area");
                        innerLayout.AddAttribute(77, "ChildContent", new RenderFragment(main =>
                        {
                            // Renders the ChildContent parameter declared on this class as the
                            // page body; Body from LayoutComponentBase is not placed anywhere in
                            // this tree.
                            main.AddContent(78, ChildContent);
                        }));
                        innerLayout.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                layout.CloseComponent();

                // Visible comes from the component's own MenuVisibility, so the drawer changes
                // state only when this layout re-renders after OpenMenu or CloseMenu.
                layout.OpenComponent<Drawer>(80);
                layout.AddComponentParameter(81, "Visible", MenuVisibility);
                layout.AddComponentParameter(82, "Class", "mobile-only");
                layout.AddComponentParameter(83, "Placement", DrawerPlacement.Left);
                // When the drawer closes itself, CloseMenu clears the flag; without it
                // MenuVisibility would stay true and be passed back as Visible on the next render.
                layout.AddComponentParameter(84, "OnClose", EventCallback.Factory.Create(this, CloseMenu));
                layout.AddComponentParameter(85, "HeaderStyle", "display: none;");
                layout.AddComponentParameter(86, "BodyStyle", "background: #001529; padding:0; padding-top:12px;");
                layout.AddAttribute(87, "ChildContent", new RenderFragment(drawer =>
                {
                    drawer.OpenComponent<MobileMenu>(88);
                    drawer.AddComponentParameter(89, "DataSource", LayoutState.MenuInfos);
                    drawer.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<CommonFooter>(91);
                // The null-conditional reads mean a missing WebsiteProfile passes null for all
                // three footer values instead of throwing.
                layout.AddComponentParameter(92, "WebsiteHost", LayoutState.WebsiteProfile?.WebsiteHost);
                layout.AddComponentParameter(93, "WebsiteDomain", LayoutState.WebsiteProfile?.WebsiteDomain);
                layout.AddComponentParameter(94, "WebsiteFortherecord", LayoutState.WebsiteProfile?.WebsiteFortherecord);
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Once subscribed, every OnChange raised by LayoutStateService calls StateHasChanged and
        /// redraws zen mode, menus and footer from the new state.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // 订阅状态更改事件
            LayoutState.OnChange += StateHasChanged;
        }

        /// <summary>
        /// Removes the same handler added in OnInitialized; without this the service's event would
        /// keep referencing the disposed component and keep calling StateHasChanged on it.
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
            // Only sets the flag; the re-render that shows the drawer comes from the EventCallback
            // bound to this component.
            MenuVisibility = true;
        }

        /// <summary>
        /// 关闭菜单
        /// </summary>
        private void CloseMenu()
        {
            // Reached through the drawer's OnClose callback, which also triggers the re-render
            // that passes Visible false.
            MenuVisibility = false;
        }
    }
}
