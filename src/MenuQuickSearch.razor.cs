/*
 * Shows a menu search box that flattens the active menu group into navigable items and filters
 * them by a case-insensitive substring of their display name. The results support keyboard and
 * mouse selection. A JS module decides whether there is enough width, registers a focus shortcut
 * and positions the result panel. Until that module's init succeeds, the panel is not positioned
 * and no shortcut exists. The component subscribes to LayoutState changes to rebuild its list, and
 * DisposeAsync unsubscribes and disposes the module.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Oblalix.Web.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class MenuQuickSearch : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The cap applies after filtering: if a keyword matches 80 menus, the first 50 in collection
    /// order are shown.
    /// </summary>
    private const int MaxResults = 50;

    /// <summary>
    /// 搜索框所需的宽度，交由 JS 判断空间是否充足。
    /// </summary>
    private const int RequiredSpace = 224;
    private const string ScriptPath = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/menu-quick-search.js";

    /// <summary>
    /// 外层包裹层的元素 ID（JS 据此判断可用宽度并绑定快捷键）。
    /// </summary>
    private const string WrapElementId = "mx-menu-search-wrap";

    /// <summary>
    /// 浮层元素 ID（JS 据此定位其视口坐标）。
    /// </summary>
    private const string PanelElementId = "mx-menu-search-panel";

    /// <summary>
    /// This is an index into Results. Input resets it to 0, arrow keys and hovering move it, and
    /// Enter clamps it before use.
    /// </summary>
    private int _activeIndex;
    private string _keyword = string.Empty;
    private bool _panelOpen;
    private IJSObjectReference _module;
    /// <summary>
    /// This becomes true only when init returns true. It stops further init attempts and enables
    /// PositionPanelAsync.
    /// </summary>
    private bool _scriptReady;
    /// <summary>
    /// Guards HandleLayoutStateChanged, which LayoutState can invoke while DisposeAsync is running.
    /// </summary>
    private bool _disposed;

    [Inject]
    private NavigationManager NavManager { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private ILogger<MenuQuickSearch> Logger { get; set; }

    [Inject]
    private LayoutStateService LayoutState { get; set; }

    /// <summary>
    /// Holds the flattened navigable items. ReloadMenus rebuilds it in place and Results filters
    /// it.
    /// </summary>
    private readonly List<MenuInfoModel> _menus = [];

    /// <summary>
    /// Results is recomputed on every access. A blank keyword gives no results, and the keyword is
    /// not trimmed. For example, "user" matches both "User List" and "Add user", but " user" with a
    /// leading space matches only names that contain a space before "user".
    /// </summary>
    private List<MenuInfoModel> Results =>
        string.IsNullOrWhiteSpace(_keyword)
            ? []
            : _menus
                .Where(m => (m.DisplayName ?? string.Empty).Contains(_keyword, StringComparison.OrdinalIgnoreCase))
                .Take(MaxResults)
                .ToList();

    protected override void OnInitialized()
    {
        // The subscription is made before the first load so that later layout changes refresh the
        // list; DisposeAsync removes it.
        LayoutState.OnChange += HandleLayoutStateChanged;
        ReloadMenus();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script loads on the first interactive render that has menus, because only then do
        // the wrap and panel elements exist. If init returns false or throws, _scriptReady stays
        // false and the next render tries again; until then no shortcut is registered and
        // PositionPanelAsync does nothing.
        if (_menus.Count == 0 || !RendererInfo.IsInteractive || _scriptReady)
        {
            return;
        }

        try
        {
            // The imported module is kept across failed init attempts, so a retry calls init again
            // without importing the script again.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ScriptPath);

            // 交给 JS 以约定的固定宽度判定空间是否充足
            _scriptReady = await _module.InvokeAsync<bool>("init", WrapElementId, PanelElementId, RequiredSpace);

            if (_scriptReady)
            {
                // 由 JS 注册聚焦搜索框的快捷键
                await _module.InvokeVoidAsync("registerShortcut", WrapElementId);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "初始化菜单搜索脚本失败（自适应显隐将不可用）。");
        }
    }

    private void HandleLayoutStateChanged()
    {
        if (_disposed)
        {
            return;
        }

        // The keyword and _activeIndex are kept. Results then reflects the new list, and Enter
        // clamps the stale index into its range.
        ReloadMenus();

        // 菜单组可能在此期间切换（权限加载 / 路由变更）
        _ = InvokeAsync(StateHasChanged);
    }

    private void ReloadMenus()
    {
        _menus.Clear();
        // A null MenuInfos is treated as empty. Only the items returned for the current
        // ActiveMenuGroupKey are flattened.
        CollectLeaves(MenuInfoModelExtensions.SelectActiveTopLevelItems(LayoutState.MenuInfos ?? Enumerable.Empty<MenuInfoModel>(), LayoutState.ActiveMenuGroupKey), _menus);
    }

    /// <summary>
    /// 收集全部可跳转的菜单：
    /// 菜单组（Group）只是折叠标题，不作为结果；其余菜单
    /// 只要自身带目标页 URL 即作为结果收录，并继续收集其子菜单。
    /// </summary>
    private static void CollectLeaves(IEnumerable<MenuInfoModel> nodes, List<MenuInfoModel> into)
    {
        if (nodes is null)
        {
            return;
        }

        foreach (var node in nodes)
        {
            // The MenuType comparison ignores case. For example, a Group node with a URL is
            // skipped but its children are still walked, and a non-group node with a blank URL is
            // skipped while its children may still be added. A non-group node with a URL is added
            // together with any of its qualifying descendants.
            if (!string.Equals(node.MenuType, MenuType.Group.ToString(), StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(node.Url))
            {
                into.Add(node);
            }

            // A null ChildMenus returns at the null check above.
            CollectLeaves(node.ChildMenus, into);
        }
    }

    private async Task OnInputAsync(ChangeEventArgs args)
    {
        // A null input value becomes an empty keyword, which closes the panel on the next line.
        _keyword = args.Value?.ToString() ?? string.Empty;
        _activeIndex = 0;
        _panelOpen = !string.IsNullOrWhiteSpace(_keyword);

        // Runs after the state update so the panel is positioned for the new results; it does
        // nothing until the script is ready.
        await PositionPanelAsync();
    }

    private void OnFocus()
    {
        // Focusing the box again reopens the panel for the keyword it still holds, without any new
        // input.
        if (!string.IsNullOrWhiteSpace(_keyword))
        {
            _panelOpen = true;
        }
    }

    private void OnBlur()
    {
        // Closing on blur does not block picking an item, because items navigate on mousedown,
        // which the browser fires before blur.
        _panelOpen = false;
    }

    private async Task OnKeyDownAsync(KeyboardEventArgs args)
    {
        switch (args.Key)
        {
            case "Escape":
                Clear();
                break;
            case "ArrowDown":
                if (Results.Count > 0)
                {
                    // For example, with 3 results and the index at 2, ArrowDown keeps it at 2;
                    // ArrowUp at 0 keeps it at 0.
                    _activeIndex = Math.Min(_activeIndex + 1, Results.Count - 1);
                }
                break;
            case "ArrowUp":
                if (Results.Count > 0)
                {
                    _activeIndex = Math.Max(_activeIndex - 1, 0);
                }
                break;
            case "Enter":
                if (Results.Count > 0)
                {
                    // Clamping covers a list that shrank after the index was set, for example
                    // after a layout change rebuilt the menus.
                    await NavigateAsync(Results[Math.Clamp(_activeIndex, 0, Results.Count - 1)]);
                }
                break;
        }
    }

    private void Clear()
    {
        _keyword = string.Empty;
        _panelOpen = false;
        _activeIndex = 0;
    }

    private async Task NavigateAsync(MenuInfoModel menu)
    {
        // Clearing first empties the box and closes the panel even when the URL is blank or
        // navigation throws.
        Clear();

        var url = menu.Url;
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        try
        {
            // With forceLoad false, the navigation goes through the app's router instead of
            // reloading the page.
            NavManager.NavigateTo(url, forceLoad: false);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "菜单搜索跳转失败：{Url}", url);
        }

        await Task.CompletedTask;
    }

    private async Task PositionPanelAsync()
    {
        if (!_scriptReady || _module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("position", WrapElementId, PanelElementId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "菜单搜索结果浮层定位失败。");
        }
    }

    /// <summary>
    /// 将菜单名称中的匹配片段以高亮包裹输出（仅渲染期树构建，无字符串拼接）。
    /// </summary>
    private RenderFragment RenderHighlighted(string text) => builder =>
    {
        // Example: text "User List" with keyword "list" gives start 5. This renders "User ", then
        // "List" in an em element, then an empty tail. With no match, or an empty keyword, the
        // text is output unchanged.
        var start = string.IsNullOrEmpty(_keyword) ? -1 : text.IndexOf(_keyword, StringComparison.OrdinalIgnoreCase);

        if (start < 0)
        {
            builder.AddContent(0, text);
            return;
        }

        builder.AddContent(0, text[..start]);
        builder.OpenElement(1, "em");
        builder.AddContent(2, text.Substring(start, _keyword.Length));
        builder.CloseElement();
        builder.AddContent(3, text[(start + _keyword.Length)..]);
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders without menus, so the wrap and panel elements do not exist;
        // OnAfterRenderAsync waits for menus for this reason.
        if (_menus.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", WrapElementId);
        builder.AddAttribute(2, "class", "mx-quick-search");
        builder.AddMarkupContent(3,
            "<span class=\"mx-qs-icon\" aria-hidden=\"true\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\"><circle cx=\"11\" cy=\"11\" r=\"7\"></circle>" +
            "<path d=\"m20 20-3.5-3.5\"></path></svg></span> ");

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "mx-quick-search-input");
        builder.AddAttribute(6, "type", "text");
        builder.AddAttribute(7, "placeholder", "搜索菜单");
        builder.AddAttribute(8, "title", "搜索菜单（Ctrl + M）");
        builder.AddAttribute(9, "autocomplete", "off");
        builder.AddAttribute(10, "spellcheck", "false");
        builder.AddAttribute(11, "aria-label", "搜索菜单（Ctrl + M）");
        // The value is written on every render, which lets Clear and navigation empty the box.
        builder.AddAttribute(12, "value", _keyword);
        builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.AddAttribute(14, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
        builder.AddAttribute(15, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_keyword))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "mx-qs-clear");
            builder.AddAttribute(19, "title", "清空");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            builder.AddMarkupContent(21, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\"><path d=\"M6 6l12 12M18 6L6 18\"></path></svg>");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "id", PanelElementId);
        // The panel is always rendered so that script code can find it by ID; the open class alone
        // toggles it.
        builder.AddAttribute(24, "class", "mx-quick-search-panel " + (_panelOpen ? "mx-qs-panel-open" : null));

        // The empty-state message is also rendered for a blank keyword, but the panel is closed in
        // that case.
        if (Results.Count == 0)
        {
            builder.AddMarkupContent(25, "<div class=\"mx-qs-empty\">没有匹配的菜单</div>");
        }
        else
        {
            // Each item is paired with its position so it can be compared with _activeIndex and
            // used by hover.
            foreach (var (menu, index) in Results.Select((m, i) => (m, i)))
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "mx-qs-item " + (index == _activeIndex ? "mx-qs-item-active" : null));
                // Hovering moves the keyboard highlight to this item, and the EventCallback
                // re-renders the list.
                builder.AddAttribute(28, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _activeIndex = index; }));
                // Mousedown is used instead of click so navigation happens before the input's blur
                // closes the panel.
                builder.AddAttribute(29, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateAsync(menu)));
                builder.AddContent(30, RenderHighlighted(menu.DisplayName ?? string.Empty));
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // Setting _disposed and unsubscribing first stops layout changes from reloading menus or
        // queuing renders during teardown.
        LayoutState.OnChange -= HandleLayoutStateChanged;

        try
        {
            if (_module is not null)
            {
                // The module's own dispose function runs before the module reference is released;
                // failures are only logged.
                await _module.InvokeVoidAsync("dispose");
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "释放菜单搜索脚本失败。");
        }
    }
}
