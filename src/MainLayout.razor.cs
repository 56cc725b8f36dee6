/*
 * Chooses which layout shell wraps the page body (mobile, top, right-side or left-side) and
 * cascades the current tenant name to all content. It also loads the permission-filtered main menu
 * and the menu display mode into the shared LayoutStateService. Whether the device is mobile is
 * decided once: from state persisted during prerendering, from the request's User-Agent when
 * rendering on the server without interactivity, or else by a JavaScript call. The menu is loaded
 * during initialization and again after a render if no load has finished yet. Location changes
 * keep the active menu group in sync, and the subscriptions made in OnInitialized are removed in
 * Dispose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Oblalix.Web.Foundation;
using Oblalix.Web.UI;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme
{
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// Key under which _isMobile is handed from the prerender pass to the interactive pass.
        /// </summary>
        private const string LayoutDeviceStateKey = "LayoutMobile";

        private bool _isMobile;

        /// <summary>
        /// Set in LoadMenuAsync's finally block, so it turns true after the first attempt whether
        /// it succeeded or failed.
        /// </summary>
        private bool _menuLoaded;

        /// <summary>
        /// True once persisted state or the User-Agent has set _isMobile; while false,
        /// OnInitializedAsync asks JavaScript instead.
        /// </summary>
        private bool _deviceDecided;

        private PersistingComponentStateSubscription? _persistSubscription;

        [Inject]
        private ILogger<MainLayout> Logger { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Authorization.IAuthorizationService AuthorizationService { get; set; }

        [Inject]
        private PersistentComponentState PersistentComponentState { get; set; }

        [Inject]
        private IHttpContextAccessor HttpContextAccessor { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private IMenuManager MenuManager { get; set; }

        [Inject]
        private Volo.Abp.Settings.ISettingProvider SettingProvider { get; set; }

        [Inject]
        private NavigationManager NavManager { get; set; }

        [Inject]
        private LayoutStateService LayoutState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<string>>(0);
            builder.AddComponentParameter(1, "Name", "CurrentTenantName");
            // Read on every render, so a re-render triggered by LayoutState.OnChange pushes a new
            // tenant name to parameters cascaded by the name CurrentTenantName.
            builder.AddComponentParameter(2, "Value", LayoutState.CurrentTenantName);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildLayoutContent);
            builder.CloseComponent();
        }

        private void BuildLayoutContent(RenderTreeBuilder builder)
        {
            // Mobile overrides the menu mode. Top and RightSide get their own shells, and every
            // other mode value falls through to LeftSideLayout. Each branch has its own sequence
            // numbers, so switching modes replaces the shell component.
            if (_isMobile)
            {
                builder.OpenComponent<MobileLayout>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, Body)));
                builder.CloseComponent();
                return;
            }

            if (LayoutState.MenuDisplayMode == MenuDisplayMode.Top)
            {
                builder.OpenComponent<TopLayout>(7);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, Body)));
                builder.CloseComponent();
                return;
            }

            if (LayoutState.MenuDisplayMode == MenuDisplayMode.RightSide)
            {
                builder.OpenComponent<RightSideLayout>(10);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, Body)));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<LeftSideLayout>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, Body)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Any LayoutState change re-renders the whole layout; both handlers are detached in
            // Dispose.
            LayoutState.OnChange += StateHasChanged;
            NavManager.LocationChanged += OnLocationChanged;
            // A value persisted by the prerender pass wins, so the interactive render keeps the
            // same shell as the prerendered HTML.
            if (PersistentComponentState.TryTakeFromJson<bool>(LayoutDeviceStateKey, out bool isMobile))
            {
                _isMobile = isMobile;
                _deviceDecided = true;
            }
            else if (!OperatingSystem.IsBrowser() && !RendererInfo.IsInteractive)
            {
                // A missing HttpContext or header becomes an empty string, which IsMobileUserAgent
                // treats as desktop.
                _isMobile = IsMobileUserAgent(HttpContextAccessor.HttpContext?.Request.Headers["User-Agent"].ToString() ?? "");
                _deviceDecided = true;
            }
            // Saves whatever _isMobile holds when state is persisted, for the TryTakeFromJson
            // above to pick up in the next pass.
            _persistSubscription = PersistentComponentState.RegisterOnPersisting(() =>
            {
                PersistentComponentState.PersistAsJson(LayoutDeviceStateKey, _isMobile);
                return Task.CompletedTask;
            });
        }
        
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await LoadMenuAsync();
            if (!_deviceDecided)
            {
                try
                {
                    // Calls the JavaScript function isMobileDevice by name; this is reached only
                    // when neither persisted state nor the User-Agent decided.
                    _isMobile = await JS.InvokeAsync<bool>("isMobileDevice");
                }
                catch
                {
                    // JS 不可用时保持 false（桌面）
                }
                // Set even after a failed call, so detection is not retried.
                _deviceDecided = true;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Needed only in an interactive renderer while no LoadMenuAsync call has finished, for
            // example when the first render happens while OnInitializedAsync is still awaiting its
            // load; StateHasChanged then shows the menu.
            if (!_menuLoaded && RendererInfo.IsInteractive)
            {
                await LoadMenuAsync();
                StateHasChanged();
            }
        }

        private async Task LoadMenuAsync()
        {
            try
            {
                var menus = await MenuManager.GetMainMenuAsync();
                if (menus != null)
                {
                    // Keeps only entries whose required permission is granted, then recomputes the
                    // active group for the current URL.
                    LayoutState.MenuInfos = await menus.FilterByRequiredPermissionAsync(
                        permissionName => AuthorizationService.IsGrantedAsync(permissionName));
                    SyncActiveMenuGroupKey();
                }
                var menuDisplayModeValue = await SettingProvider.GetOrNullAsync("App.MenuDisplay.Mode"); 
                // The setting must match a MenuDisplayMode name in exact case: "Top" selects
                // TopLayout, while "top", null or an unknown name leaves the current mode
                // unchanged. A null menu result skips filtering but still reads this setting.
                if (Enum.TryParse<MenuDisplayMode>(menuDisplayModeValue, out var parsedMode)) 
                {
                    LayoutState.MenuDisplayMode = parsedMode;
                }
            }
            catch (Exception ex)
            {
                // 菜单/菜单显示设置是布局「装饰性数据」，后端不可用时不能把整页打成 HTTP 500：
                // 本轮按空菜单渲染，页面主体照常工作。
                Logger.LogWarning(ex, "加载菜单或菜单显示设置失败（后端服务可能不可用），本轮降级为空菜单。");
            }
            finally
            {
                _menuLoaded = true;
            }
        }
        
        private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            // LocationChanged can arrive outside the renderer's synchronization context, so the
            // re-render goes through InvokeAsync.
            SyncActiveMenuGroupKey();
            InvokeAsync(StateHasChanged);
        }

        private void SyncActiveMenuGroupKey()
        {
            var menus = LayoutState.MenuInfos;
            // With no menu leaf matching the current URL, the previously active group and module
            // name stay as they were.
            if (menus == null || !menus.HasMenuLeafForUrl(NavManager.Uri))
            {
                return;
            }
            var key = menus.FindActiveTopLevelGroupKey(NavManager.Uri);
            LayoutState.ActiveMenuGroupKey = key;
            LayoutState.ActiveModuleName = menus.GetTopLevelGroup(key).GetSystemName();
        }

        /// <summary>
        /// Case-insensitive substring match on common mobile tokens: any User-Agent containing
        /// "iPhone", "Android" or just "Mobile" returns true. Empty or whitespace returns false.
        /// </summary>
        private static bool IsMobileUserAgent(string userAgent)
        {
            if (string.IsNullOrWhiteSpace(userAgent))
            {
                return false;
            }

            return userAgent.Contains("Android", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("iPhone", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("iPad", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("iPod", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("Mobile", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("Windows Phone", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("IEMobile", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("Opera Mini", StringComparison.OrdinalIgnoreCase)
                || userAgent.Contains("BlackBerry", StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            LayoutState.OnChange -= StateHasChanged;
            NavManager.LocationChanged -= OnLocationChanged;
            // Disposing the subscription stops the persisting callback registered in
            // OnInitialized.
            _persistSubscription?.Dispose();
        }
    }
}
