/*
 * Builds a full-height page shell in code. The header row holds branding, quick search, login and
 * a mobile menu button. Below it, the page content sits beside a side menu on its right, and a
 * drawer that slides down from the top serves small screens, followed by a footer. Menu data, zen
 * mode and footer site details come from the injected LayoutStateService, and the layout
 * re-renders whenever that service raises OnChange. The only local state is whether the drawer is
 * open, set by the header button and cleared by the drawer's close callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;
using OneOf;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// Implements IDisposable so the renderer calls Dispose when the layout leaves the tree, which
/// detaches the OnChange handler added in OnInitialized.
/// </summary>
public class RightSideLayout : LayoutComponentBase, IDisposable
{
    #region Rendering
    /// <summary>
    /// Sequence numbers 0 to 83 are hard-coded, unique and increasing in source order; the renderer
    /// diffs frames by them, so a new frame needs an unused number and an existing number must not
    /// be moved to different content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.Layout>(0);
        builder.AddComponentParameter(1, "Style", "min-height: 100vh; min-height: 100dvh;");
        // With zen mode on, the root gets the zen-mode class; otherwise null adds no class.
        // OnChange triggers a re-render, so flipping the service flag shows up on the next render.
        builder.AddComponentParameter(2, "Class", LayoutState.IsZenMode ? "zen-mode" : null);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<AntDesign.Header>(4);
            layout.AddComponentParameter(5, "Style", "padding: 0; width: 100%; background-color: transparent;");
            layout.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<SsrInitBar>(7);
                header.CloseComponent();

                // Wrap false keeps the header on one line: a 16px spacer column, an auto-width
                // center column holding the actions, and another 16px spacer at sequence 50.
                header.OpenComponent<AntDesign.GridRow>(8);
                header.AddComponentParameter(9, "Class", "primary-layout-background");
                header.AddComponentParameter(10, "Align", AntDesign.RowAlign.Middle);
                header.AddComponentParameter(11, "Wrap", false);
                header.AddAttribute(12, "ChildContent", (RenderFragment)(outerRow =>
                {
                    outerRow.OpenComponent<AntDesign.GridCol>(13);
                    // The cast boxes the value as OneOf<string, int>, so it matches the column's
                    // Flex parameter type instead of arriving as a plain string.
                    outerRow.AddComponentParameter(14, "Flex", (OneOf<string, int>)"16px");
                    outerRow.CloseComponent();

                    outerRow.OpenComponent<AntDesign.GridCol>(15);
                    outerRow.AddComponentParameter(16, "Flex", (OneOf<string, int>)"auto");
                    outerRow.AddAttribute(17, "ChildContent", (RenderFragment)(centerCol =>
                    {
                        centerCol.OpenComponent<AntDesign.GridRow>(18);
                        centerCol.AddComponentParameter(19, "Align", AntDesign.RowAlign.Middle);
                        centerCol.AddComponentParameter(20, "Wrap", false);
                        // Inner row order is branding, an auto column that absorbs spare width and
                        // pushes the rest right, then quick search, login and the menu button,
                        // each sized to its content with Flex none.
                        centerCol.AddAttribute(21, "ChildContent", (RenderFragment)(innerRow =>
                        {
                            innerRow.OpenComponent<AntDesign.GridCol>(22);
                            innerRow.AddComponentParameter(23, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(24, "ChildContent", (RenderFragment)(col =>
                            {
                                col.OpenComponent<CommonBranding>(25);
                                col.AddComponentParameter(26, "ShowTrademark", true);
                                col.CloseComponent();
                            }));
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(27);
                            innerRow.AddComponentParameter(28, "Flex", (OneOf<string, int>)"auto");
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(29);
                            innerRow.AddComponentParameter(30, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(31, "ChildContent", (RenderFragment)(col =>
                            {
                                col.OpenComponent<MenuQuickSearch>(32);
                                col.CloseComponent();
                            }));
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(33);
                            innerRow.AddComponentParameter(34, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(35, "ChildContent", (RenderFragment)(col =>
                            {
                                col.OpenComponent<LoginDisplay>(36);
                                col.AddComponentParameter(37, "Class", "header-action-gap");
                                col.CloseComponent();
                            }));
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(38);
                            innerRow.AddComponentParameter(39, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(40, "ChildContent", (RenderFragment)(col =>
                            {
                                // The button sits in a mobile-only wrapper, like the drawer it
                                // opens, while the side menu is desktop-only; both menus are
                                // always rendered and the stylesheet classes decide which one
                                // shows.
                                col.OpenElement(41, "div");
                                col.AddAttribute(42, "class", "mobile-only header-action-gap");
                                col.OpenComponent<FluentButton>(43);
                                col.AddComponentParameter(44, "Appearance", "primary");
                                col.AddComponentParameter(45, "Style", "width:32px;padding:0;");
                                // Creating the callback with this as receiver re-renders this
                                // component after OpenMenu runs, so the drawer then receives
                                // Visible true.
                                col.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMenu));
                                col.AddAttribute(47, "ChildContent", (RenderFragment)(button =>
                                {
                                    button.OpenComponent<AntDesign.Icon>(48);
                                    button.AddComponentParameter(49, "Type", AntDesign.IconType.Outline.Menu);
                                    button.CloseComponent();
                                }));
                                col.CloseComponent();
                                col.CloseElement();
                            }));
                            innerRow.CloseComponent();
                        }));
                        centerCol.CloseComponent();
                    }));
                    outerRow.CloseComponent();

                    outerRow.OpenComponent<AntDesign.GridCol>(50);
                    outerRow.AddComponentParameter(51, "Flex", (OneOf<string, int>)"16px");
                    outerRow.CloseComponent();
                }));
                header.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<AntDesign.Content>(52);
            // A flex column here lets the inner layout, with flex 1 1 auto and min-height 100%,
            // stretch over the height left between header and footer.
            layout.AddComponentParameter(53, "Style", "display: flex; flex-direction: column;");
            layout.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Layout>(55);
                content.AddComponentParameter(56, "Style", "min-height: 100%; flex: 1 1 auto;");
                content.AddComponentParameter(57, "Class", "layout-bg");
                content.AddAttribute(58, "ChildContent", (RenderFragment)(innerLayout =>
                {
                    innerLayout.OpenComponent<AntDesign.Content>(59);
                    innerLayout.AddComponentParameter(60, "Class", "main-content-area");
                    innerLayout.AddAttribute(61, "ChildContent", (RenderFragment)(main =>
                    {
                        // Renders the ChildContent parameter; when it is null nothing is added and
                        // the main area stays empty.
                        main.AddContent(62, ChildContent);
                    }));
                    innerLayout.CloseComponent();

                    // Declared after the content, so the 220px light sider appears to the right of
                    // the page content.
                    innerLayout.OpenComponent<AntDesign.Sider>(63);
                    innerLayout.AddComponentParameter(64, "Width", 220);
                    innerLayout.AddComponentParameter(65, "Class", "desktop-only sider-divider-left");
                    innerLayout.AddComponentParameter(66, "Theme", AntDesign.SiderTheme.Light);
                    innerLayout.AddAttribute(67, "ChildContent", (RenderFragment)(sider =>
                    {
                        sider.OpenComponent<SideMenu>(68);
                        // The side menu and the drawer's mobile menu read the same MenuInfos, so
                        // both list the same entries.
                        sider.AddComponentParameter(69, "DataSource", LayoutState.MenuInfos);
                        sider.CloseComponent();
                    }));
                    innerLayout.CloseComponent();
                }));
                content.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<AntDesign.Drawer>(70);
            layout.AddComponentParameter(71, "Visible", MenuVisibility);
            layout.AddComponentParameter(72, "Class", "mobile-only");
            layout.AddComponentParameter(73, "Placement", AntDesign.DrawerPlacement.Top);
            // OnClose sets MenuVisibility back to false so the parameter agrees with the closed
            // drawer; the receiver again triggers a re-render.
            layout.AddComponentParameter(74, "OnClose", EventCallback.Factory.Create(this, CloseMenu));
            layout.AddComponentParameter(75, "HeaderStyle", "display: none;");
            layout.AddComponentParameter(76, "BodyStyle", "background: #001529; padding:0; padding-top:12px;");
            layout.AddAttribute(77, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<MobileMenu>(78);
                drawer.AddComponentParameter(79, "DataSource", LayoutState.MenuInfos);
                drawer.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<CommonFooter>(80);
            // When WebsiteProfile is null, all three footer values are passed as null instead of
            // throwing.
            layout.AddComponentParameter(81, "WebsiteHost", LayoutState.WebsiteProfile?.WebsiteHost);
            layout.AddComponentParameter(82, "WebsiteDomain", LayoutState.WebsiteProfile?.WebsiteDomain);
            layout.AddComponentParameter(83, "WebsiteFortherecord", LayoutState.WebsiteProfile?.WebsiteFortherecord);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
    #endregion

    #region Methods
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Every change announced by LayoutStateService re-renders this layout, picking up new
        // menus, zen mode or site details.
        LayoutState.OnChange += StateHasChanged;
    }

    public void Dispose()
    {
        // Mirrors the subscription in OnInitialized; left attached, the service would keep
        // referencing the disposed component and keep calling StateHasChanged on it.
        LayoutState.OnChange -= StateHasChanged;
    }
    #endregion

    #region Parameters
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    #endregion

    #region private
    /// <summary>
    /// Open state of the mobile drawer; it starts false, so the drawer is closed on first render.
    /// </summary>
    private bool MenuVisibility { get; set; }

    private void OpenMenu() => MenuVisibility = true;

    private void CloseMenu() => MenuVisibility = false;
    #endregion

    #region Injection
    /// <summary>
    /// Filled by injection before OnInitialized, its first use; the null! initializer only quiets
    /// nullable warnings.
    /// </summary>
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;
    #endregion
}
