/*
 * Draws a 14-pixel stroked SVG glyph inside a chip span: a four-square grid when IsAllGroups is
 * true, and a chip shape otherwise. The stroke uses currentColor, so the glyph takes the text
 * color of its surroundings, for example the active-item styling in the group switcher.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// 菜单顶层模块的图标：放在小方块里的内置 SVG 字形。
/// 「全部模块」条目显示四宫格，其余模块显示统一的芯片图标。
/// </summary>
public class MenuGroupIcon : ComponentBase
{
    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>是否为「全部模块」条目：是则显示四宫格，否则显示内置芯片图标。</summary>
    [Parameter]
    public bool IsAllGroups { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "menu-group-icon-chip");

        __builder.OpenElement(2, "svg");
        __builder.AddAttribute(3, "width", "14");
        __builder.AddAttribute(4, "height", "14");
        // The shapes use 24-unit coordinates, which the viewBox scales down to the 14-pixel box.
        __builder.AddAttribute(5, "viewBox", "0 0 24 24");
        __builder.AddAttribute(6, "fill", "none");
        __builder.AddAttribute(7, "stroke", "currentColor");
        __builder.AddAttribute(8, "stroke-width", "1.8");
        __builder.AddAttribute(9, "stroke-linecap", "round");
        __builder.AddAttribute(10, "stroke-linejoin", "round");
        // The glyph is decorative. The label text beside it carries the meaning.
        __builder.AddAttribute(11, "aria-hidden", "true");

        // Only this flag chooses the shape, so every group entry gets the same chip glyph.
        if (IsAllGroups)
        {
            // 四宫格
            __builder.AddMarkupContent(12, "<rect x=\"3\" y=\"3\" width=\"7.5\" height=\"7.5\" rx=\"1.8\"></rect>\r\n            <rect x=\"13.5\" y=\"3\" width=\"7.5\" height=\"7.5\" rx=\"1.8\"></rect>\r\n            <rect x=\"3\" y=\"13.5\" width=\"7.5\" height=\"7.5\" rx=\"1.8\"></rect>\r\n            <rect x=\"13.5\" y=\"13.5\" width=\"7.5\" height=\"7.5\" rx=\"1.8\"></rect>");
        }
        else
        {
            // 芯片
            __builder.AddMarkupContent(13, "<rect x=\"6.5\" y=\"6.5\" width=\"11\" height=\"11\" rx=\"2.2\"></rect>\r\n            <path d=\"M10 3v3.5M14 3v3.5M10 17.5V21M14 17.5V21M3 10h3.5M3 14h3.5M17.5 10H21M17.5 14H21\"></path>");
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }
}
