/*
 * Renders an AntDesign Footer, laid out as a centred flex row with 16px gaps, that holds one span
 * per footer value that is set. The render tree is built by hand rather than from markup.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// Footer of the four shells: the website's host, domain and record line, each shown only when
/// set.
/// </summary>
public class CommonFooter : ComponentBase
{
    [Parameter]
    public string? WebsiteHost { get; set; }

    [Parameter]
    public string? WebsiteDomain { get; set; }

    /// <summary>
    /// 备案信息
    /// </summary>
    [Parameter]
    public string? WebsiteFortherecord { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Footer>(0);
        builder.AddComponentParameter(1, "Class", "common-footer");
        builder.AddComponentParameter(2, "Style", "display: flex; justify-content: center; gap: 16px;");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(footer =>
        {
            // The three values are walked in a fixed order (host, domain, record), each paired
            // with its CSS class. Null, empty and whitespace-only values emit nothing, so with all
            // three unset the Footer is rendered empty.
            foreach (var (value, className) in new[]
            {
                (WebsiteHost, "common-footer-host"),
                (WebsiteDomain, "common-footer-domain"),
                (WebsiteFortherecord, "common-footer-record"),
            })
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Sequence numbers 4 to 6 repeat on every pass, as Blazor permits inside a loop.
                // The diff then matches the spans by their position.
                footer.OpenElement(4, "span");
                footer.AddAttribute(5, "class", className);
                footer.AddContent(6, value);
                footer.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
