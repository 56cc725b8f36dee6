/*
 * Tests what the basic theme module sets up: Basic as the default theme with its Account layout, a
 * per-scope LayoutStateService, AntDesign's message service, keeping a default chosen by an
 * earlier module, and joining several menu contributors into one sorted main menu. The two classes
 * above ModuleTests feed those tests.
 */
using AntDesign;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Oblalix.AspNetCore.Components.Web.Theming.Theming;
using Oblalix.Web.UI;
using Volo.Abp.Modularity;
using static Oblalix.AspNetCore.Components.Web.BasicTheme.Tests.SampleMenuContributor;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme.Tests;

[DependsOn(typeof(AbpAspNetCoreComponentsWebBasicThemeModule))]
public class OtherDefaultThemeModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        // ABP runs every module's PreConfigureServices before any ConfigureServices, and the test
        // expects the theme module to leave this value in place.
        Configure<AbpThemingOptions>(options => options.DefaultThemeName = "Other");
    }
}

/// <summary>A second contributor: one module without a SortOrder, one tied with Workbench.</summary>
public class ExtraMenuContributor : AppMenuContributorBase
{
    public override Task ContributeAsync(ICollection<MenuInfoModel> menus)
    {
        menus.Add(Group("Help", [Leaf("About", "/help/about")]));
        // Tools ties Workbench at 10 and comes from the later contributor, so it sorts after
        // Workbench; Help has no SortOrder and goes last.
        menus.Add(Group("Tools", [Leaf("Import", "/tools/import")], sortOrder: 10));
        return Task.CompletedTask;
    }
}

public class ModuleTests : ThemeTestContext
{
    /// <summary>Job 1.</summary>
    [Fact]
    public void Module_registers_the_basic_theme_as_default()
    {
        StartTheme();

        var options = Get<IOptions<AbpThemingOptions>>().Value;
        Assert.Equal("Basic", options.DefaultThemeName);
        var theme = (ITheme)Get<IServiceProvider>().GetRequiredService(options.Themes[options.DefaultThemeName]);
        // The Account layout is looked up without falling back to the default, so MainLayout must
        // be registered for it directly.
        Assert.Equal(typeof(MainLayout), theme.GetLayout("Account", fallbackToDefault: false));

        using var scope1 = Get<IServiceScopeFactory>().CreateScope();
        using var scope2 = Get<IServiceScopeFactory>().CreateScope();
        // Within one scope the same LayoutStateService instance is returned, while a second scope
        // gets its own.
        var state = scope1.ServiceProvider.GetRequiredService<LayoutStateService>();
        Assert.Same(state, scope1.ServiceProvider.GetRequiredService<LayoutStateService>());
        Assert.NotSame(state, scope2.ServiceProvider.GetRequiredService<LayoutStateService>());

        Assert.NotNull(Get<IMessageService>());
    }

    [Fact]
    public void Module_keeps_a_default_theme_set_before_it()
    {
        StartTheme(startupModule: typeof(OtherDefaultThemeModule));

        var options = Get<IOptions<AbpThemingOptions>>().Value;
        Assert.Equal("Other", options.DefaultThemeName);
        Assert.Contains("Basic", options.Themes.Keys);
    }

    /// <summary>Job 2.</summary>
    [Fact]
    public async Task Main_menu_joins_contributors_and_sorts_the_top_level()
    {
        StartTheme(contributors: [new SampleMenuContributor(), new ExtraMenuContributor()]);

        var menus = await Get<IMenuManager>().GetMainMenuAsync();

        Assert.Equal(["Workbench", "Tools", "Admin", "Help"], menus.Select(x => x.DisplayName));
        // Only the top level is sorted; Admin's children keep their contributed order.
        Assert.Equal(["Users", "Audit"], menus[2].ChildMenus!.Select(x => x.DisplayName));
    }
}
