/*
 * An ABP module that depends on the basic theme module and registers ExampleMenuContributor as a
 * transient IAppMenuContributor.
 */
using Oblalix.AspNetCore.Components.Web.BasicTheme;
using Oblalix.Web.UI;
using Volo.Abp.Modularity;

namespace Oblalix.BasicTheme.Example;

[DependsOn(typeof(AbpAspNetCoreComponentsWebBasicThemeModule))]
public class ExampleModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddTransient<IAppMenuContributor, ExampleMenuContributor>();
    }
}
