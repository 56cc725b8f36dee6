/*
 * While the renderer is not interactive, emits a single CSS-only status bar. Once RendererInfo
 * reports interactive rendering, the same component emits no markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// 服务端预渲染阶段（尚未进入交互页面）在布局顶部显示一条不确定态进度条，
/// 提示「正在初始化、请稍候」；一旦切换到交互渲染即不再渲染，换成真实页面。
/// </summary>
public class SsrInitBar : ComponentBase
{
    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (RendererInfo.IsInteractive)
        {
            return;
        }

        // 静态预渲染（非交互）阶段：仅渲染一个纯 CSS 不确定态进度条
        __builder.AddMarkupContent(0, "<div class=\"oblalix-init-bar\" role=\"status\" aria-label=\"Initializing\"></div>");
    }
}
