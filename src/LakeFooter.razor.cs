/*
 * Renders a footer row of links from a fixed table, using AntDesign Space with a vertical divider
 * between items. Each link's href is passed through ToLower from the base component before it
 * reaches the NavLink.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using OneOf;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class LakeFooter : CommonComponent
{
    /// <summary>
    /// The array order is the display order. Each entry holds the link target and its visible text.
    /// </summary>
    private static readonly (string Href, string Text)[] FooterLinks =
    {
        ("/web/terms", "服务协议"),
        ("/web/privacy", "隐私声明"),
        ("https://www.vendor.example", "晨星工作室"),
        ("https://shopify.vendor.example", "shopify开发"),
        ("https://mobilegis.vendor.example", "移动gis"),
        ("https://kezhang.vendor.example", "重庆刻章"),
        ("https://dev.vendor.example", ".net开发"),
        ("https://gis.vendor.example", "gis开发"),
        ("https://qingxie.vendor.example", "重庆倾斜摄影"),
    };

    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The value is declared as the OneOf union so that the value handed to Size matches the
        // parameter's type rather than being the bare enum.
        OneOf<SpaceSize, string, (string, string)> size = SpaceSize.Small;

        __builder.OpenComponent<Space>(0);
        __builder.AddComponentParameter(1, "Size", size);
        __builder.AddComponentParameter(2, "Align", SpaceAlign.Baseline);
        // Space renders this fragment between adjacent items, giving nine links eight dividers.
        __builder.AddAttribute(3, "Split", (RenderFragment)(split =>
        {
            split.OpenComponent<Divider>(4);
            split.AddComponentParameter(5, "Type", DividerType.Vertical);
            split.CloseComponent();
        }));
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            // Each tuple becomes its own SpaceItem wrapping one NavLink.
            foreach (var (href, text) in FooterLinks)
            {
                content.OpenComponent<SpaceItem>(7);
                content.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<NavLink>(9);
                    item.AddComponentParameter(10, "href", ToLower(href));
                    item.AddAttribute(11, "ChildContent", (RenderFragment)(link => link.AddContent(12, text)));
                    item.CloseComponent();
                }));
                content.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
}
