/*
 * Footer component that renders nothing: its render tree is left empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class NullFooter : CommonComponent
{
    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
