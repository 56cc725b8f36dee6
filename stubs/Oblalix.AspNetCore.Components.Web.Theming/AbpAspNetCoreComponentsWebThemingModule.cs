// Stand-in for the maker's Oblalix.AspNetCore.Components.Web.Theming library (not served by any
// registry). Its module registers the ABP services that ABP's unserved packages would bring
// (settings, current user and tenant, permission checks) and ASP.NET Core localization.
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Modularity;

namespace Oblalix.AspNetCore.Components.Web.Theming;

public class AbpAspNetCoreComponentsWebThemingModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddLocalization();
        context.Services.AddAuthorizationCore();
        // ISettingProvider, ICurrentUser, ICurrentTenant and the principal accessor come in by ABP's
        // conventional registration; the authorization service replaces ASP.NET Core's default.
        context.Services.Replace(ServiceDescriptor.Transient<IAuthorizationService, Volo.Abp.Authorization.AbpAuthorizationService>());
    }
}
