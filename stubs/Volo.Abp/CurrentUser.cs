// Stand-in for ABP's Volo.Abp.Users and Volo.Abp.MultiTenancy packages (not served here): the
// current user and tenant, read from the signed-in user's claims; null for an anonymous user.
using System.Security.Claims;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        string? UserName { get; }

        string? Email { get; }
    }

    public class CurrentUser(CurrentPrincipalAccessor accessor) : ICurrentUser, ITransientDependency
    {
        public string? UserName => accessor.SignedIn?.FindFirst(ClaimTypes.Name)?.Value;

        public string? Email => accessor.SignedIn?.FindFirst(ClaimTypes.Email)?.Value;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        string? Name { get; }
    }

    public class CurrentTenant(CurrentPrincipalAccessor accessor) : ICurrentTenant, ITransientDependency
    {
        /// <summary>The claim that carries the tenant's name.</summary>
        public const string TenantNameClaimType = "tenantname";

        public string? Name => accessor.SignedIn?.FindFirst(TenantNameClaimType)?.Value;
    }
}
