/*
 * Registers the Basic theme in the theming options and adds the services that the theme's
 * components depend on: the scoped layout state service, the HTTP context accessor and the Ant
 * Design services.
 */
using Microsoft.Extensions.DependencyInjection;
using Oblalix.AspNetCore.Components.Web.Theming.Theming;
using Oblalix.Web.UI;
using Volo.Abp.Modularity;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

/// <summary>
/// 基础主题模块，负责初始化 BasicTheme 所需的服务与主题配置。
/// </summary>
[DependsOn(typeof(Oblalix.AspNetCore.Components.Web.Theming.AbpAspNetCoreComponentsWebThemingModule),
    typeof(AntUIModule),
    typeof(UIModule)
)]
public class AbpAspNetCoreComponentsWebBasicThemeModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpThemingOptions>(options =>
        {
            options.Themes.Add<BasicTheme>();
            // The ??= keeps any default theme name set before this callback runs, so Basic becomes
            // the default only when no default was chosen.
            options.DefaultThemeName ??= BasicTheme.Name;
        });

        context.Services.AddScoped<LayoutStateService>();

        context.Services.AddHttpContextAccessor();

        context.Services.AddAntDesign();
    }
}
