// Stand-in for ABP's Volo.Abp.Authorization package (not served here): a permission is granted
// when the signed-in user holds a "Permission" claim of that name. The check runs through
// ASP.NET Core's own authorization service, so AuthorizeView keeps working.
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Authorization
{
    /// <summary>ASP.NET Core's authorization service that also knows the current user.</summary>
    public class AbpAuthorizationService(
        CurrentPrincipalAccessor principalAccessor,
        IAuthorizationPolicyProvider policyProvider,
        IAuthorizationHandlerProvider handlers,
        ILogger<DefaultAuthorizationService> logger,
        IAuthorizationHandlerContextFactory contextFactory,
        IAuthorizationEvaluator evaluator,
        IOptions<AuthorizationOptions> options)
        : DefaultAuthorizationService(policyProvider, handlers, logger, contextFactory, evaluator, options)
    {
        public ClaimsPrincipal? CurrentPrincipal => principalAccessor.SignedIn;
    }
}

namespace Microsoft.AspNetCore.Authorization
{
    public static class AbpAuthorizationServiceExtensions
    {
        public const string PermissionClaimType = "Permission";

        /// <summary>True only when the signed-in user holds the permission; false when anonymous.</summary>
        public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string permissionName)
        {
            if ((authorizationService as Volo.Abp.Authorization.AbpAuthorizationService)?.CurrentPrincipal is not { } user)
            {
                return false;
            }

            var result = await authorizationService.AuthorizeAsync(user, null,
                [new ClaimsAuthorizationRequirement(PermissionClaimType, [permissionName])]);
            return result.Succeeded;
        }
    }
}
