/*
 * Builds a full-height page shell with all navigation in the header. The header's center column
 * carries branding, a desktop-only top menu that takes the spare width, login, and a mobile-only
 * button that opens a drawer sliding in from the left. Below it come a padded content area, the
 * drawer and a footer. Menu entries, zen mode and footer site details come from the injected
 * LayoutStateService, whose OnChange event re-renders the layout, and drawer visibility is the
 * only local state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;
using OneOf;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// IDisposable lets the renderer call Dispose on removal, which detaches the OnChange handler.
/// </summary>
public class TopLayout : LayoutComponentBase, IDisposable
{
    #region Rendering
    /// <summary>
    /// Sequence numbers 0 to 72 are fixed, unique and ascending; the renderer matches frames across
    /// renders by them, so new frames need fresh numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.Layout>(0);
        builder.AddComponentParameter(1, "Style", "min-height: 100vh; min-height: 100dvh;");
        // Passing null when zen mode is off adds no class at all, rather than an empty one.
        builder.AddComponentParameter(2, "Class", LayoutState.IsZenMode ? "zen-mode" : null);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<AntDesign.Header>(4);
            layout.AddComponentParameter(5, "Style", "padding: 0; width: 100%; background-color: transparent;");
            layout.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<SsrInitBar>(7);
                header.CloseComponent();

                header.OpenComponent<AntDesign.GridRow>(8);
                header.AddComponentParameter(9, "Class", "primary-layout-background");
                header.AddComponentParameter(10, "Align", AntDesign.RowAlign.Middle);
                header.AddComponentParameter(11, "Wrap", false);
                // One unwrapped line: a 16px spacer, the auto center column and a closing 16px
                // spacer at sequence 52.
                header.AddAttribute(12, "ChildContent", (RenderFragment)(outerRow =>
                {
                    outerRow.OpenComponent<AntDesign.GridCol>(13);
                    // Wrapped as OneOf<string, int> so the boxed value fits the column's Flex
                    // parameter type.
                    outerRow.AddComponentParameter(14, "Flex", (OneOf<string, int>)"16px");
                    outerRow.CloseComponent();

                    outerRow.OpenComponent<AntDesign.GridCol>(15);
                    outerRow.AddComponentParameter(16, "Flex", (OneOf<string, int>)"auto");
                    outerRow.AddAttribute(17, "ChildContent", (RenderFragment)(centerCol =>
                    {
                        centerCol.OpenComponent<AntDesign.GridRow>(18);
                        centerCol.AddComponentParameter(19, "Align", AntDesign.RowAlign.Middle);
                        centerCol.AddComponentParameter(20, "Wrap", false);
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

                            // This auto column fills the width between branding and the fixed-size
                            // login and button columns, giving the top menu its room.
                            innerRow.OpenComponent<AntDesign.GridCol>(27);
                            innerRow.AddComponentParameter(28, "Flex", (OneOf<string, int>)"auto");
                            innerRow.AddComponentParameter(29, "Class", "top-menu-col");
                            innerRow.AddAttribute(30, "ChildContent", (RenderFragment)(col =>
                            {
                                // The desktop-only wrapper pairs with the mobile-only button and
                                // drawer; both menus are always rendered and stylesheet classes
                                // pick which one is visible.
                                col.OpenElement(31, "div");
                                col.AddAttribute(32, "class", "desktop-only menu-group-switcher-top-row");
                                col.OpenComponent<TopMenu>(33);
                                // TopMenu and the drawer's MobileMenu share the same MenuInfos, so
                                // they list the same entries.
                                col.AddComponentParameter(34, "DataSource", LayoutState.MenuInfos);
                                col.CloseComponent();
                                col.CloseElement();
                            }));
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(35);
                            innerRow.AddComponentParameter(36, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(37, "ChildContent", (RenderFragment)(col =>
                            {
                                col.OpenComponent<LoginDisplay>(38);
                                col.AddComponentParameter(39, "Class", "header-action-gap");
                                col.CloseComponent();
                            }));
                            innerRow.CloseComponent();

                            innerRow.OpenComponent<AntDesign.GridCol>(40);
                            innerRow.AddComponentParameter(41, "Flex", (OneOf<string, int>)"none");
                            innerRow.AddAttribute(42, "ChildContent", (RenderFragment)(col =>
                            {
                                col.OpenElement(43, "div");
                                col.AddAttribute(44, "class", "mobile-only header-action-gap");
                                col.OpenComponent<FluentButton>(45);
                                col.AddComponentParameter(46, "Appearance", "primary");
                                col.AddComponentParameter(47, "Style", "width:32px;padding:0;");
                                // With this as receiver, the component re-renders after OpenMenu,
                                // passing Visible true to the drawer.
                                col.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMenu));
                                col.AddAttribute(49, "ChildContent", (RenderFragment)(button =>
                                {
                                    button.OpenComponent<AntDesign.Icon>(50);
                                    button.AddComponentParameter(51, "Type", AntDesign.IconType.Outline.Menu);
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

                    outerRow.OpenComponent<AntDesign.GridCol>(52);
                    outerRow.AddComponentParameter(53, "Flex", (OneOf<string, int>)"16px");
                    outerRow.CloseComponent();
                }));
                header.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<AntDesign.Content>(54);
            layout.AddComponentParameter(55, "Class", "main-content-area");
            // Unlike the header, the content area pads its children by 10px and lays them out as a
            // flex column.
            layout.AddComponentParameter(56, "Style", "padding:10px; display:flex; flex-direction:column;");
            layout.AddAttribute(57, "ChildContent", (RenderFragment)(content =>
            {
                // A null ChildContent adds nothing, leaving the content area empty.
                content.AddContent(58, ChildContent);
            }));
            layout.CloseComponent();

            layout.OpenComponent<AntDesign.Drawer>(59);
            layout.AddComponentParameter(60, "Visible", MenuVisibility);
            layout.AddComponentParameter(61, "Class", "mobile-only");
            // The drawer slides in from the left edge.
            layout.AddComponentParameter(62, "Placement", AntDesign.DrawerPlacement.Left);
            // OnClose clears MenuVisibility and re-renders, so the Visible parameter matches the
            // closed drawer.
            layout.AddComponentParameter(63, "OnClose", EventCallback.Factory.Create(this, CloseMenu));
            layout.AddComponentParameter(64, "HeaderStyle", "display: none;");
            layout.AddComponentParameter(65, "BodyStyle", "background: #001529; padding:0; padding-top:12px;");
            layout.AddAttribute(66, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<MobileMenu>(67);
                drawer.AddComponentParameter(68, "DataSource", LayoutState.MenuInfos);
                drawer.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<CommonFooter>(69);
            // A null WebsiteProfile passes null for all three footer values instead of throwing.
            layout.AddComponentParameter(70, "WebsiteHost", LayoutState.WebsiteProfile?.WebsiteHost);
            layout.AddComponentParameter(71, "WebsiteDomain", LayoutState.WebsiteProfile?.WebsiteDomain);
            layout.AddComponentParameter(72, "WebsiteFortherecord", LayoutState.WebsiteProfile?.WebsiteFortherecord);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
    #endregion

    #region Methods
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Any OnChange from the service re-renders this layout with current menus, zen mode and
        // site details.
        LayoutState.OnChange += StateHasChanged;
    }

    public void Dispose()
    {
        // Undoes the OnInitialized subscription; otherwise the service would keep calling
        // StateHasChanged on a disposed component.
        LayoutState.OnChange -= StateHasChanged;
    }
    #endregion

    #region Parameters
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    #endregion

    #region private
    /// <summary>
    /// Drawer open flag; false by default, so the drawer starts closed.
    /// </summary>
    private bool MenuVisibility { get; set; }

    private void OpenMenu() => MenuVisibility = true;

    private void CloseMenu() => MenuVisibility = false;
    #endregion

    #region Injection
    /// <summary>
    /// Injected before OnInitialized reads it; the null! initializer only satisfies nullable
    /// analysis.
    /// </summary>
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;
    #endregion
}
