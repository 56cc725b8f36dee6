/*
 * Renders one menu entry, either top-level or nested, for the side or top menu, and navigates when
 * an item with a URL is chosen.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public partial class SideMenuItem : CommonComponent
{
    [Parameter]
    public MenuInfoModel? DataItem { get; set; }

    /// <summary>
    /// 是否是用于渲染顶层菜单
    /// </summary>
    [Parameter]
    public bool IsTopLevel { get; set; }

    /// <summary>
    /// 是否在顶部菜单（TopMenu）中渲染
    /// </summary>
    [Parameter]
    public bool InTopMenu { get; set; }

    /// <summary>
    /// 当前租户名（级联传入）；分组的 ParentId 与之相同时，标题使用 titleTemplate 渲染
    /// </summary>
    [CascadingParameter(Name = "CurrentTenantName")]
    public string? CurrentTenantName { get; set; }

    /// <summary>
    /// 分组标题模板：分组图标 + 标题文本
    /// </summary>
    private readonly RenderFragment<string> titleTemplate = title => builder =>
    {
        // Wraps an icon span and the title text in an inline-flex span; the sequence numbers 0 to
        // 3 are fixed for each call site.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "style", "display: inline-flex; align-items: center; gap: 6px;");
        builder.AddMarkupContent(2, "<span class=\"menu-group-icon\"></span>");
        builder.AddContent(3, title);
        builder.CloseElement();
    };

    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;

    private void NavigateToItem(MenuInfoModel item)
    {
        // Items without a URL do nothing. Otherwise the URL goes through ToLower and then
        // NavigateTo without forcing a reload.
        if (!string.IsNullOrEmpty(item.Url))
        {
            NavManager.NavigateTo(ToLower(item.Url), false);
        }
    }
}
