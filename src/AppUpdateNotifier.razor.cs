/*
 * Checks for a newly published front end by comparing a version tag read through a JS module
 * against a baseline tag, and shows a refresh banner when they differ. After the first interactive
 * render it starts two tasks without awaiting them: a periodic check loop and registration of a
 * tab-visibility listener. Both tasks share one module import through _moduleImport. Dismiss
 * adopts the latest tag as the new baseline, so a later release still raises the banner.
 * DisposeAsync unregisters the listener, releases the module and object reference, and cancels the
 * loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// Shows a refresh banner when the boot file's version tag differs from the first tag read after
/// checking started. It checks every five minutes and again whenever the tab becomes visible.
/// </summary>
public class AppUpdateNotifier : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The first timer tick comes one interval after the baseline read, so the first comparison
    /// happens five minutes after checking starts.
    /// </summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// 前端产物入口（dotnet.boot.js）相对路径，据其版本标记判断是否有新的发布。
    /// </summary>
    private const string BootConfigPath = "_framework/dotnet.boot.js";

    private const string ScriptPath = "./_content/Oblalix.AspNetCore.Components.Web.BasicTheme/js/oblalix-app-update.js";

    /// <summary>
    /// BuildRenderTree outputs nothing while this is false, and once it is true CheckAsync skips
    /// fetching until Dismiss clears it.
    /// </summary>
    private bool _updateAvailable;
    private string _baselineTag;
    /// <summary>
    /// Holds the last tag that was read successfully, whether or not it matched the baseline;
    /// Dismiss reads it.
    /// </summary>
    private string _latestTag;
    private int _started; // 0：未启动，1：已启动（保证整个页面生命周期只启动一次）
    private CancellationTokenSource _cts;
    private IJSObjectReference _module;
    private Task<IJSObjectReference> _moduleImport; // 轮询与可见性监听共用同一次导入
    private DotNetObjectReference<AppUpdateNotifier> _selfReference;

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private NavigationManager NavManager { get; set; }

    [Inject]
    private ILogger<AppUpdateNotifier> Logger { get; set; }

    [Inject]
    private LayoutStateService LayoutState { get; set; }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // 仅在可交互（InteractiveServer / InteractiveAuto 的交互连接）期间监测前端产物变化
        if (!firstRender || !RendererInfo.IsInteractive || Interlocked.Exchange(ref _started, 1) == 1)
        {
            return Task.CompletedTask;
        }

        // The token source exists before the loop starts, so DisposeAsync can always cancel a
        // running loop.
        _cts = new CancellationTokenSource();

        // 不 await：循环 fire-and-forget，保证监听循环不阻塞渲染管线
        _ = RunLoopAsync(_cts.Token);
        // Both tasks run synchronously up to their first await. The loop's FetchTagAsync has
        // already stored _moduleImport by then, so this registration awaits the same import task
        // instead of importing the script a second time.
        _ = RegisterVisibilityListenerAsync();

        return Task.CompletedTask;
    }

    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The baseline is taken here. If this read returns null, each later CheckAsync reads it
            // again until one succeeds.
            _baselineTag = await FetchTagAsync();

            // Cancelling the token makes WaitForNextTickAsync throw OperationCanceledException,
            // which the first catch treats as a normal exit; the timer is disposed either way.
            using var timer = new PeriodicTimer(CheckInterval);
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                await CheckAsync();
            }
        }
        catch (OperationCanceledException)
        {
            // 组件销毁导致取消，正常退出
        }
        catch (Exception ex)
        {
            // This is reached only when an exception escapes CheckAsync, because FetchTagAsync
            // catches its own errors. The loop is not restarted, but visibility callbacks can
            // still run checks.
            Logger.LogWarning(ex, "前端版本检测循环异常结束，本标签页将不再提示刷新。");
        }
    }

    private async Task CheckAsync()
    {
        // 基线尚未拿到（首次探测失败）则本轮补取，仍失败则等下一轮；已提示过则无需继续轮询
        _baselineTag ??= await FetchTagAsync();
        if (_baselineTag is null || _updateAvailable)
        {
            return;
        }

        var tag = await FetchTagAsync();
        if (tag is null)
        {
            return; // 获取失败时保持沉默，下一轮再试
        }

        _latestTag = tag; // 无论是否变化都记录，供"稍后提醒"作为新基线

        // For example, a baseline of "v1" with a fetched tag of "v1" returns here. A fetched "v2"
        // sets the flag and re-renders, and later checks stop at the guard above until the banner
        // is dismissed.
        if (string.Equals(tag, _baselineTag, StringComparison.Ordinal))
        {
            return;
        }

        _updateAvailable = true;
        // Checks run from the timer loop or from a JS callback, not on the renderer's context, so
        // the re-render is dispatched through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task<string> FetchTagAsync()
    {
        try
        {
            // 懒加载 JS 模块（循环在可交互后才启动，JS 互操作可用）
            _module ??= await (_moduleImport ??= JS.InvokeAsync<IJSObjectReference>("import", ScriptPath).AsTask());

            return await _module.InvokeAsync<string>("fetchBootTag", BootConfigPath);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "读取前端产物版本标记失败，忽略本次检测。");
            if (_module is null)
            {
                // A failed import is forgotten, so the next read imports again.
                _moduleImport = null;
            }
            // Null means the read failed; every caller treats it as "no information" and leaves
            // its state unchanged.
            return null;
        }
    }

    private async Task RegisterVisibilityListenerAsync()
    {
        try
        {
            // The reference is created before the import, so DisposeAsync disposes it even if the
            // import or registration then fails.
            _selfReference = DotNetObjectReference.Create(this);
            _module ??= await (_moduleImport ??= JS.InvokeAsync<IJSObjectReference>("import", ScriptPath).AsTask());
            // Passing the reference allows script code to call the [JSInvokable] OnPageVisible
            // method on this instance.
            await _module.InvokeVoidAsync("registerVisibilityListener", _selfReference);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "注册标签页可见性监听失败。");
        }
    }

    /// <summary>
    /// 标签页从后台切回可见时的补检：用户常把页面最小化数小时后才切回，若没有这一步，
    /// 就必须等到下一次 5 分钟轮询后才知道发布存在。
    /// 只在是否为最新页面变化时才触发界面重渲。
    /// </summary>
    [JSInvokable]
    public Task OnPageVisible()
    {
        // Uses the same logic as a timer tick, including catching up the baseline if it is still
        // null and doing nothing while the banner is showing.
        return CheckAsync();
    }

    /// <summary>
    /// 稍后提醒：隐藏横幅，不刷新页面。
    /// 把当前观测值记为新基线，后续仍会检测下一次发布。
    /// </summary>
    private void Dismiss()
    {
        // No explicit re-render is needed, because the EventCallback built with this as receiver
        // re-renders after the handler returns.
        _updateAvailable = false;
        if (_latestTag is not null)
        {
            // For example, with baseline "v1" and latest "v2", dismissing makes "v2" the baseline;
            // a later "v3" shows the banner again.
            _baselineTag = _latestTag;
        }
    }

    private void Reload()
    {
        // 强制刷新当前页面；失败时退回为强制导航到当前地址。
        // 返回类型为 void，以便直接绑定为按钮的点击回调。
        try
        {
            // Passing true to Refresh forces a full page reload rather than an in-app navigation;
            // the catch falls back to a forced load of the current URI.
            NavManager.Refresh(true);
        }
        catch
        {
            NavManager.NavigateTo(NavManager.Uri, forceLoad: true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While no update is known the component adds nothing to the DOM.
        if (!_updateAvailable)
        {
            return;
        }

        // The sequence numbers are fixed literals so that the renderer can diff this tree reliably
        // between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "oblalix-app-update-bar");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddMarkupContent(4, "<span class=\"oblalix-app-update-dot\" aria-hidden=\"true\"></span> ");
        builder.AddMarkupContent(5, "<span class=\"oblalix-app-update-text\">系统已更新，当前页面不是最新版本</span> ");

        builder.OpenComponent<FluentButton>(6);
        builder.AddComponentParameter(7, "Appearance", "primary");
        builder.AddComponentParameter(8, "Size", "small");
        builder.AddComponentParameter(9, "Radius", "2");
        builder.AddComponentParameter(10, "Style", "height:26px;padding:0 12px;font-size:12px;");
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, "立即刷新")));
        builder.CloseComponent();

        builder.AddMarkupContent(14, " ");

        builder.OpenComponent<FluentButton>(15);
        builder.AddComponentParameter(16, "Appearance", "text");
        builder.AddComponentParameter(17, "Size", "small");
        builder.AddComponentParameter(18, "Style", "width:22px;height:22px;padding:0;font-size:12px;");
        builder.AddComponentParameter(19, "Title", "稍后提醒");
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "✕")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // _module stays null if the import never succeeded, and in that case there is no
            // listener to unregister.
            if (_module is not null)
            {
                await _module.InvokeVoidAsync("unregisterVisibilityListener");
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "释放前端版本检测脚本失败。");
        }

        // The object reference is disposed after the listener is unregistered.
        _selfReference?.Dispose();

        if (_cts is not null)
        {
            // Cancelling ends the loop through OperationCanceledException at WaitForNextTickAsync.
            await _cts.CancelAsync();
            _cts.Dispose();
            _cts = null;
        }
    }
}
