// Stand-in for ABP's Volo.Abp.Security package (not served here): the signed-in user of the
// current scope, from Blazor's authentication state, else from the HTTP request.
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Security.Claims;

public class CurrentPrincipalAccessor(IServiceProvider serviceProvider) : IScopedDependency
{
    public ClaimsPrincipal? Principal
    {
        get
        {
            try
            {
                var state = serviceProvider.GetService<AuthenticationStateProvider>()?.GetAuthenticationStateAsync();
                if (state is { IsCompletedSuccessfully: true })
                {
                    return state.Result.User;
                }
            }
            catch (InvalidOperationException)
            {
                // Outside a Blazor render the server provider holds no state yet.
            }

            return serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.User;
        }
    }

    /// <summary>The principal when it is signed in, else null.</summary>
    public ClaimsPrincipal? SignedIn => Principal is { Identity.IsAuthenticated: true } user ? user : null;
}
