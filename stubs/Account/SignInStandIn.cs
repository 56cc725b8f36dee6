// Stand-in for the account service that signs users in (not rebuilt here): a small form that signs
// in whoever is typed into it, with the claims the theme reads. For trying the theme only.
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Volo.Abp.MultiTenancy;

namespace Oblalix.Account;

public static class SignInStandIn
{
    private static readonly (string Name, string Label)[] Fields =
    [
        ("userName", "User name"),
        ("surname", "Surname"),
        ("givenName", "Given name"),
        ("email", "Email"),
        ("tenant", "Tenant"),
        ("permissions", "Permissions (comma-separated)"),
    ];

    /// <summary>
    /// GET and POST /Account/Login, and /account/logout. Needs cookie authentication and
    /// antiforgery.
    /// </summary>
    public static IEndpointRouteBuilder MapSignInStandIn(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("/Account/Login", (HttpContext http, IAntiforgery antiforgery, string? returnUrl) =>
            Form(http, antiforgery, returnUrl, null));

        endpoints.MapPost("/Account/Login", async (HttpContext http, IAntiforgery antiforgery, IFormCollection form) =>
        {
            string? Value(string name) => string.IsNullOrWhiteSpace(form[name]) ? null : form[name].ToString().Trim();

            var returnUrl = Value("returnUrl");
            if (Value("userName") is not { } userName)
            {
                return Form(http, antiforgery, returnUrl, "Enter a user name.");
            }

            var claims = new List<Claim> { new(ClaimTypes.Name, userName) };
            AddClaim(claims, ClaimTypes.Surname, Value("surname"));
            AddClaim(claims, ClaimTypes.GivenName, Value("givenName"));
            AddClaim(claims, ClaimTypes.Email, Value("email"));
            AddClaim(claims, CurrentTenant.TenantNameClaimType, Value("tenant"));
            foreach (var permission in (Value("permissions") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                claims.Add(new Claim(AbpAuthorizationServiceExtensions.PermissionClaimType, permission));
            }

            await http.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
            return Results.Redirect(LocalReturnUrl(http.Request, returnUrl));
        });

        endpoints.MapGet("/account/logout", async (HttpContext http) =>
        {
            await http.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return Results.Redirect("/");
        });

        return endpoints;
    }

    private static void AddClaim(List<Claim> claims, string type, string? value)
    {
        if (value is not null)
        {
            claims.Add(new Claim(type, value));
        }
    }

    /// <summary>The return URL when it points at this site, else the site's root.</summary>
    private static string LocalReturnUrl(HttpRequest request, string? returnUrl)
    {
        if (returnUrl is null)
        {
            return "/";
        }

        if (returnUrl.StartsWith('/') && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\"))
        {
            return returnUrl;
        }

        return Uri.TryCreate(returnUrl, UriKind.Absolute, out var uri)
            && string.Equals(uri.Authority, request.Host.Value, StringComparison.OrdinalIgnoreCase)
            && uri.Scheme == request.Scheme
                ? uri.PathAndQuery + uri.Fragment
                : "/";
    }

    private static IResult Form(HttpContext http, IAntiforgery antiforgery, string? returnUrl, string? error)
    {
        var tokens = antiforgery.GetAndStoreTokens(http);
        var inputs = string.Concat(Fields.Select(f =>
            $"<label>{f.Label}<br><input name=\"{f.Name}\"></label><br>"));
        var html = $"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8"><title>Sign in (stand-in)</title></head>
            <body style="font-family:sans-serif;max-width:360px;margin:40px auto">
            <h1>Sign in</h1>
            <p>Stand-in for the account service: any user name signs in.</p>
            {(error is null ? "" : $"<p class=\"error\" style=\"color:#c00\">{WebUtility.HtmlEncode(error)}</p>")}
            <form method="post" action="/Account/Login">
            <input type="hidden" name="{tokens.FormFieldName}" value="{tokens.RequestToken}">
            <input type="hidden" name="returnUrl" value="{WebUtility.HtmlEncode(returnUrl)}">
            {inputs}
            <button type="submit">Sign in</button>
            </form>
            </body></html>
            """;
        return Results.Content(html, "text/html; charset=utf-8");
    }
}
