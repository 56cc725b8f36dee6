/*
 * Hosts the example as an interactive-server Blazor app with cookie authentication and cascading
 * auth state, boots the ExampleModule application, and maps the sign-in endpoints and the App
 * component.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Oblalix.Account;
using Oblalix.BasicTheme.Example;
using Oblalix.BasicTheme.Example.Components;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();
var application = builder.Services.AddApplication<ExampleModule>();

var app = builder.Build();
// Initialize needs the built service provider, so it can only run after Build.
application.Initialize(app.Services);

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapSignInStandIn();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
