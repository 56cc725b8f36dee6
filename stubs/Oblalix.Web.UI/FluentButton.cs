// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): a plain button
// component with the parameters the theme passes to it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Oblalix.Web.UI;

public class FluentButton : ComponentBase
{
    [Parameter] public string? Appearance { get; set; }

    [Parameter] public string? Size { get; set; }

    /// <summary>Corner radius in pixels.</summary>
    [Parameter] public string? Radius { get; set; }

    [Parameter] public string? Style { get; set; }

    [Parameter] public string? Class { get; set; }

    [Parameter] public string? Title { get; set; }

    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", $"fluent-button fluent-button-{Appearance} fluent-button-{Size} {Class}");
        builder.AddAttribute(3, "style", (Radius is null ? null : $"border-radius:{Radius}px;") + Style);
        builder.AddAttribute(4, "title", Title);
        builder.AddAttribute(5, "onclick", OnClick);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}
