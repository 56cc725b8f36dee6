/*
 * Gives the top menu the same group-filtered top-level items as the side menu.
 */
using AntDesign;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using Oblalix.Web.UI;

using System.Collections.Generic;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public partial class TopMenu : CommonComponent
{
    /// <summary>
    /// 数据源
    /// </summary>
    [Parameter] public IEnumerable<MenuInfoModel>? DataSource { get; set; }

    /// <summary>
    /// The active group key is read from this shared service each time VisibleDataSource is
    /// evaluated.
    /// </summary>
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>
    /// 顶栏同样按当前菜单分组过滤。
    /// </summary>
    private IEnumerable<MenuInfoModel> VisibleDataSource
        => (DataSource ?? []).SelectActiveTopLevelItems(LayoutState.ActiveMenuGroupKey);
}
