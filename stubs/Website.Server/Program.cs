// Stand-in for the shop's and the portal's back end, which can't be had: it serves the built client and every
// api/... URL the client calls, from in-memory data seeded from seed.json, and does the real work on that data.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Website.Server;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton(Store.Load(Path.Combine(builder.Environment.ContentRootPath, "seed.json")));
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => Unauthorized(options))
    .AddCookie(Store.PortalScheme, options => Unauthorized(options));
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapShopAuth();
app.MapFrontPage();
app.MapPortal();
app.MapRustTools();
app.MapAdmin();
app.MapAccount();
app.MapAccountSecurity();
app.MapCatalogue();
app.MapOrders();
app.MapFallbackToFile("index.html");
app.Run();

// The API answers 401 rather than redirecting to a sign-in page.
static void Unauthorized(CookieAuthenticationOptions options)
{
    options.Events.OnRedirectToLogin = context => { context.Response.StatusCode = 401; return Task.CompletedTask; };
    options.Events.OnRedirectToAccessDenied = context => { context.Response.StatusCode = 403; return Task.CompletedTask; };
}
