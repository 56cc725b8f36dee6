/*
 * Renders the branding bar: an optional logo, a title showing the active module name or the app
 * title, and an optional group switcher. The title click performs a full-reload navigation to the
 * active group's home URL. The bar re-renders on every LayoutState change, from subscribing in
 * OnInitialized until Dispose.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class CommonBranding : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager NavManager { get; set; } = null!;

    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>是否显示 logo 商标。隐藏后品牌区仅显示标题（且可导航）。</summary>
    [Parameter]
    public bool ShowTrademark { get; set; } = true;

    /// <summary>是否显示模块切换下拉（标题右侧的下拉箭头）。手机等窄屏可不显示以让出空间。</summary>
    [Parameter]
    public bool ShowGroupSwitcher { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // The no-group-switcher class is what the narrow-screen rule below matches to give the
        // title more width.
        __builder.AddAttribute(1, "class", "common-branding " + (ShowGroupSwitcher ? null : "no-group-switcher"));
        __builder.AddAttribute(2, "style", "color:#000000; font-size: 24px; font-weight: bold; display:flex; align-items:center; line-height:normal; gap:8px; white-space: nowrap;");

        if (ShowTrademark)
        {
            __builder.AddMarkupContent(3, "<span class=\"common-branding-logo\"></span>");
        }

        // 标题：点击后跳到当前模块首页
        __builder.OpenComponent<NavLink>(4);
        __builder.AddComponentParameter(5, "class", "common-branding-link");
        __builder.AddComponentParameter(6, "style", "color: black;");
        // No href is passed to the link, and navigation happens in OnTitleClick.
        __builder.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTitleClick));
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenElement(9, "span");
            title.AddAttribute(10, "class", "common-branding-title");
            title.AddContent(11, DisplayTitle);
            title.CloseElement();
        }));
        __builder.CloseComponent();

        if (ShowGroupSwitcher)
        {
            // The switcher receives no parameters, so its Expanded value starts false and is
            // tracked inside the switcher.
            __builder.OpenComponent<BrandingGroupSwitcher>(12);
            __builder.CloseComponent();
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n\r\n");
        __builder.AddMarkupContent(14, "<style>@media (max-width: 768px) {\r\n        .common-branding-link {\r\n            display: flex;\r\n            align-items: center;\r\n            line-height: normal;\r\n        }\r\n\r\n        .common-branding-title {\r\n            max-width: calc(100vw - 270px);\r\n            overflow: hidden;\r\n            text-overflow: ellipsis;\r\n            white-space: nowrap;\r\n        }\r\n\r\n        /* 不显示分组下拉时（移动端），把箭头按钮让出的 28px + 8px 间距还给标题 */\r\n        .common-branding.no-group-switcher .common-branding-title {\r\n            max-width: calc(100vw - 234px);\r\n        }\r\n    }\r\n</style>");
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Both the title text and the link target come from LayoutState, so its changes must
        // trigger a re-render.
        LayoutState.OnChange += StateHasChanged;
    }

    public void Dispose()
    {
        LayoutState.OnChange -= StateHasChanged;
    }

    /// <summary>标题文本：优先显示当前应用（模块）的名称，无模块时回退为应用标题（应用名）。</summary>
    private string DisplayTitle => string.IsNullOrWhiteSpace(LayoutState.ActiveModuleName)
        ? LayoutState.AppTitle
        : LayoutState.ActiveModuleName;

    /// <summary>标题的链接目标：当前模块的物理顶层首页；无明确激活分组时不生成首页链接。</summary>
    private string TitleNavUrl => LayoutState.MenuInfos.GetTopLevelGroup(LayoutState.ActiveMenuGroupKey)
        .GetHomeUrl() ?? string.Empty;

    private void OnTitleClick()
    {
        NavigateToUri(TitleNavUrl);
    }

    protected void NavigateToUri(string uri)
    {
        // forceLoad makes the browser request the page from the server instead of using
        // client-side routing.
        NavManager.NavigateTo(uri, forceLoad: true);
    }
}
