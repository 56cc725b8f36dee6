/*
 * Renders the dropdown beside the branding title that switches the active top-level menu group,
 * reading groups and the active key from LayoutState and writing the choice back through
 * SwitchTopLevelGroup. Expanded is a two-way parameter that changes only through SetExpandedAsync,
 * which also notifies the parent. Keyboard support comes from a script module that is imported
 * after the first interactive render whose container exists, and is bound to that container by its
 * id. Toggle and the script's Alt+M callback set a pending-focus flag, and OnAfterRenderAsync
 * consumes it after the next render. DisposeAsync unsubscribes from LayoutState and releases the
 * script binding and the .NET reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// 标题处的模块切换下拉：列出菜单的顶层分组（模块）和「全部模块」入口，
/// hover、获得焦点或点击箭头按钮时展开，点选一项后切换到该模块。
///
/// 浏览器键盘交互（JS）已抽到 <c>wwwroot/js/branding-group-switcher.js</c> 的独立静态脚本，
/// 这里只在首次交互渲染后动态导入并初始化一次；脚本通过 .NET 委托回调
/// <see cref="OnShortcutAsync"/> 传回 Alt+M 快捷键（打开下拉）。
/// 脚本加载失败时仅丧失键盘交互，hover/点击功能不受影响。
/// </summary>
public class BrandingGroupSwitcher : CommonComponent, IAsyncDisposable
{
    /// <summary>
    /// The same id is rendered on the container and passed to the script's init, focusSelectedItem
    /// and dispose, so all four must agree.
    /// </summary>
    private const string ContainerElementId = "mx-branding-group-switcher";
    private const string ScriptPath = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/branding-group-switcher.js";

    [Inject]
    private ILogger<BrandingGroupSwitcher> Logger { get; set; } = null!;
    [Inject]
    private IJSRuntime JS { get; set; } = null!;
    [Inject]
    private NavigationManager NavManager { get; set; } = null!;

    [Inject]
    private LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>
    /// Imported once and reused, because the ??= assignment below keeps an existing module across
    /// retries.
    /// </summary>
    private IJSObjectReference? _module;
    private DotNetObjectReference<BrandingGroupSwitcher>? _selfReference;
    /// <summary>
    /// True only after init returns true, and nothing sets it back to false, so init runs at most
    /// once successfully.
    /// </summary>
    private bool _scriptReady;
    /// <summary>
    /// Set by Toggle and OnShortcutAsync, and cleared only in OnAfterRenderAsync when a focus call
    /// is actually sent.
    /// </summary>
    private bool _focusSelectedPending;

    /// <summary>
    /// Computed again on every read, so each render and each after-render check sees the current
    /// menu.
    /// </summary>
    private List<MenuInfoModel> Groups => LayoutState.MenuInfos.GetTopLevelGroups().ToList();
    private string? ActiveKey => LayoutState.ActiveMenuGroupKey;

    /// <summary>当前没有任何模块被选中时，“全部模块”条目高亮。</summary>
    private bool IsAllGroupsSelected => string.IsNullOrEmpty(ActiveKey);

    /// <summary>
    /// An empty key never counts as selected, and the comparison is case-sensitive, so an active
    /// key of "Sales" does not match a group named "sales".
    /// </summary>
    private bool IsSelected(string groupKey) =>
        !string.IsNullOrEmpty(groupKey) && string.Equals(groupKey, ActiveKey, StringComparison.Ordinal);

    /// <summary>下拉是否展开（主容器 hover 时由 CSS 展开；点击按钮也可切换此值）。</summary>
    [Parameter]
    public bool Expanded { get; set; }

    [Parameter]
    public EventCallback<bool> ExpandedChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Emitted before the empty check, so the rules are present even when no switcher is drawn.
        // The panel is hidden by default and shown by hover, by focus inside the container, or by
        // the is-expanded class.
        __builder.AddMarkupContent(0, "<style>\r\n    .branding-group-switcher-panel-wrap {\r\n        position: absolute;\r\n        z-index: 1100;\r\n        top: 100%;\r\n        left: 0;\r\n        padding-top: 6px;\r\n        display: none;\r\n    }\r\n\r\n    .branding-group-switcher:hover .branding-group-switcher-panel-wrap,\r\n    .branding-group-switcher:focus-within .branding-group-switcher-panel-wrap,\r\n    .branding-group-switcher.is-expanded .branding-group-switcher-panel-wrap {\r\n        display: block;\r\n    }\r\n</style>");

        // With no groups there is no container element, and OnAfterRenderAsync also skips script
        // init in that case.
        if (Groups.Count == 0)
        {
            return;
        }

        var expandedClass = Expanded ? "is-expanded" : null;

        __builder.OpenElement(1, "div");
        // When collapsed, expandedClass is null and the class becomes "branding-group-switcher "
        // with a trailing space.
        __builder.AddAttribute(2, "class", "branding-group-switcher " + expandedClass);
        __builder.AddAttribute(3, "id", ContainerElementId);
        // Leaving the container collapses the panel, and Close does nothing if it is already
        // collapsed.
        __builder.AddAttribute(4, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, Close));

        // 展开/收起下拉的箭头按钮
        __builder.OpenElement(5, "button");
        __builder.AddAttribute(6, "type", "button");
        __builder.AddAttribute(7, "class", "branding-group-switcher-btn");
        __builder.AddAttribute(8, "title", "切换模块（Alt + M）");
        __builder.AddAttribute(9, "aria-haspopup", "true");
        __builder.AddAttribute(10, "aria-expanded", Expanded ? "true" : "false");
        __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "branding-group-switcher-arrow " + expandedClass);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n\r\n        ");

        // 下拉面板：「全部模块」+ 各顶层分组
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "branding-group-switcher-panel-wrap");
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "branding-group-switcher-panel");

        __builder.OpenElement(19, "button");
        __builder.AddAttribute(20, "type", "button");
        __builder.AddAttribute(21, "class", "branding-group-switcher-item " + (IsAllGroupsSelected ? "is-active" : null));
        // Passes null as the key for the all-modules entry, which matches IsAllGroupsSelected
        // treating an empty active key as that entry.
        __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGroup(null)));
        __builder.OpenComponent<MenuGroupIcon>(23);
        __builder.AddComponentParameter(24, nameof(MenuGroupIcon.IsAllGroups), true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(25, "\r\n                    ");
        __builder.AddMarkupContent(26, "<span class=\"menu-group-option-label\">全部模块</span>");
        __builder.CloseElement();

        foreach (var group in Groups)
        {
            // The display name serves both as the visible label and as the key compared with
            // ActiveMenuGroupKey.
            var groupKey = group.DisplayName;

            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "class", "branding-group-switcher-item " + (IsSelected(groupKey) ? "is-active" : null));
            // The lambda captures the per-iteration local, so each button selects its own group.
            __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGroup(groupKey)));
            __builder.OpenComponent<MenuGroupIcon>(31);
            __builder.CloseComponent();
            __builder.AddMarkupContent(32, "\r\n                        ");
            __builder.OpenElement(33, "span");
            __builder.AddAttribute(34, "class", "menu-group-option-label");
            __builder.AddContent(35, groupKey);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Only expanding requests focus. StateHasChanged forces a render, so OnAfterRenderAsync runs
    /// and can move focus into the list.
    /// </summary>
    private async Task Toggle()
    {
        var expand = !Expanded;
        await SetExpandedAsync(expand);
        if (expand)
        {
            _focusSelectedPending = true;
            StateHasChanged();
        }
    }

    private Task Close() => SetExpandedAsync(false);

    private async Task SetExpandedAsync(bool expanded)
    {
        // Returning early means ExpandedChanged fires only on a real change, for example once per
        // Alt+M even when the key is repeated.
        if (Expanded == expanded)
        {
            return;
        }

        // The local value is set before the parent is notified, so the component shows the new
        // state even when the parent does not bind Expanded.
        Expanded = expanded;
        await ExpandedChanged.InvokeAsync(expanded);
    }

    private async Task SelectGroup(string? groupKey)
    {
        // The panel collapses before the switch, so it is already closed when the layout changes.
        await SetExpandedAsync(false);
        LayoutState.MenuInfos.SwitchTopLevelGroup(LayoutState, NavManager, groupKey);
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Any layout change re-renders the switcher. DisposeAsync removes this handler.
        LayoutState.OnChange += StateHasChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // 静态预渲染（非交互）阶段不触碰 JS 运行时；组件进入交互页面后会再触发一次渲染
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        // 脚本尚未就绪且已渲染出容器（有模块分组）时执行 init
        if (!_scriptReady && Groups.Count > 0)
        {
            try
            {
                // If import or init throws, or init returns false, _scriptReady stays false, focus
                // requests are not sent, and the next render tries again.
                _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ScriptPath);
                // The created reference is kept so that a retry does not create a second one.
                _selfReference ??= DotNetObjectReference.Create(this);
                _scriptReady = await _module.InvokeAsync<bool>("init", ContainerElementId, _selfReference);
            }
            catch (Exception ex)
            {
                // 脚本或绑定失败时仅丧失键盘交互，hover/点击功能不受影响
                Logger.LogWarning(ex, "初始化模块切换下拉的键盘脚本失败（方向键与 Alt+M 将不可用）。");
            }
        }

        // 下拉打开后把键盘焦点送进选中项；必须在渲染完成后执行
        if (_focusSelectedPending && _scriptReady && _module is not null)
        {
            // The flag is cleared before the call, so a failing focus call is logged once and not
            // retried on every render.
            _focusSelectedPending = false;
            try
            {
                await _module.InvokeVoidAsync("focusSelectedItem", ContainerElementId);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "聚焦模块切换下拉的选中项失败。");
            }
        }
    }

    /// <summary>脚本转发的 Alt+M：展开下拉，并置起聚焦意图，由 OnAfterRenderAsync 把键盘焦点送进选中项。</summary>
    [JSInvokable]
    public async Task OnShortcutAsync()
    {
        // Focus is requested even when the panel was already open, because SetExpandedAsync
        // returns early but the next lines still run.
        await SetExpandedAsync(true);
        _focusSelectedPending = true;
        StateHasChanged();
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribed first, so no re-render is queued while teardown continues.
        LayoutState.OnChange -= StateHasChanged;

        try
        {
            if (_module is not null)
            {
                // The script releases its container bindings before the module reference itself is
                // disposed.
                await _module.InvokeVoidAsync("dispose", ContainerElementId);
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "释放模块切换下拉的键盘脚本失败。");
        }

        // This is outside the try block, so the .NET reference is released even when the JS calls
        // throw.
        _selfReference?.Dispose();
    }
}
