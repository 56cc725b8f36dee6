using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Oblalix.Web.UI;
using Volo.Abp.Modularity;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

[DependsOn(typeof(AbpAspNetCoreComponentsWebBasicThemeModule))]
public class TestModule : AbpModule
{
}

/// <summary>
/// Workbench (SortOrder 10, HomeUrl) and Admin (SortOrder 20, no HomeUrl), contributed out of
/// order, with a divider and a Sub group whose leaves all need a permission.
/// </summary>
public class SampleMenuContributor : AppMenuContributorBase
{
    public static MenuInfoModel G(string name, List<MenuInfoModel> children, int? sortOrder = null, string? permission = null, string? homeUrl = null) =>
        Group(name, children, sortOrder, permission, homeUrl);

    public static MenuInfoModel L(string name, string url, string? permission = null) => Leaf(name, url, permission);

    public static Task<List<MenuInfoModel>> MenusAsync() => new MenuManager([new SampleMenuContributor()]).GetMainMenuAsync();

    public override Task ContributeAsync(ICollection<MenuInfoModel> menus)
    {
        menus.Add(Group("Admin",
        [
            Leaf("Users", "/Admin/Users"),
            Sub("Audit",
            [
                Leaf("Audit logs", "/admin/audit/logs", "Audit.View"),
                Leaf("Security logs", "/admin/audit/security", "Audit.Security"),
            ]),
        ], sortOrder: 20, systemName: "Admin Center"));
        menus.Add(Group("Workbench",
        [
            Leaf("Overview", "/workbench/overview"),
            new MenuInfoModel { MenuType = nameof(MenuType.Divider) },
            Leaf("Reports", "/workbench/reports", "Reports.View"),
        ], sortOrder: 10, homeUrl: "/workbench/home", systemName: "Workbench Suite"));
        return Task.CompletedTask;
    }
}

/// <summary>
/// A bUnit context joined as a host joins the theme: ABP started with AddApplication on a module
/// that depends on the theme module, JS interop in loose mode, an interactive server renderer.
/// </summary>
public abstract class ThemeTestContext : BunitContext
{
    protected readonly BunitAuthorizationContext Auth;

    /// <summary>What a host's PersistentComponentState carries between passes.</summary>
    protected readonly BunitPersistentComponentState Persisted;

    protected readonly Dictionary<string, string?> Settings = new() { ["Abp:Telemetry:IsEnabled"] = "false" };

    protected ThemeTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // AntDesign reads these from the browser after rendering; loose mode alone answers null.
        JSInterop.Setup<AntDesign.JsInterop.Window>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.JsInterop.HtmlElement>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        Auth = AddAuthorization();
        Persisted = AddBunitPersistentComponentState();
    }

    protected T Get<T>() where T : notnull => ((IServiceProvider)Services).GetRequiredService<T>();

    protected NavigationManager Nav => Get<NavigationManager>();

    protected LayoutStateService LayoutState => Get<LayoutStateService>();

    /// <summary>Starts ABP; <paramref name="configure"/> runs after the modules registered theirs.</summary>
    protected void StartTheme(Action<IServiceCollection>? configure = null, Type? startupModule = null, params IAppMenuContributor[] contributors)
    {
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(Settings).Build());
        foreach (var contributor in contributors.DefaultIfEmpty(new SampleMenuContributor()))
        {
            Services.AddSingleton(contributor);
        }

        var application = Services.AddApplication(startupModule ?? typeof(TestModule));
        configure?.Invoke(Services);
        application.Initialize(Services);
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    /// <summary>The main menu from the registered IMenuManager, untrimmed, put into LayoutStateService.</summary>
    protected async Task<List<MenuInfoModel>> LoadMenuAsync()
    {
        var menus = await Get<IMenuManager>().GetMainMenuAsync();
        LayoutState.MenuInfos = menus;
        return menus;
    }

    protected static RenderFragment Text(string text) => builder => builder.AddContent(0, text);
}
