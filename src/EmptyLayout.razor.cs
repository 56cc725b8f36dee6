/*
 * Renders only the routed page body, with no header, menus, drawer or footer around it; the whole
 * render tree is that single content frame.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class EmptyLayout : LayoutComponentBase
{
    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Body);
    }
    #endregion

    #region Injection
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;
    #endregion
}
