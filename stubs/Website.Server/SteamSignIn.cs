// Stand-in for Steam's OpenID sign-in, which can't be had here: a plain form that takes the SteamID64 of a portal
// member, signs that member into the portal's cookie session and returns to the site.
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;

namespace Website.Server;

public static class SteamSignIn
{
    const string Path = "openid/steam/login";

    public static void MapSteamSignIn(this WebApplication app)
    {
        app.MapGet("api/portal/signin_url", (HttpRequest request) => $"{request.Scheme}://{request.Host}/{Path}");

        app.MapGet(Path, () => Form(null));

        app.MapPost(Path, async (Store store, HttpContext context) =>
        {
            var steamId = (await context.Request.ReadFormAsync())["steamid"].ToString().Trim();
            var member = store.Members.FirstOrDefault(m => m.SteamID == steamId);
            if (member == null)
                return Form($"No portal member has the SteamID64 {steamId}.");
            // Steam's sign-in makes the user log in to the account first; this form signs in
            // anyone who enters a listed member's SteamID64, with no check.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, member.SteamID) }, Store.PortalScheme);
            await context.SignInAsync(Store.PortalScheme, new ClaimsPrincipal(identity));
            return Results.Redirect("/");
        });
    }

    static IResult Form(string error) => Results.Content($"""
        <!DOCTYPE html>
        <html><head><title>Sign in through Steam</title></head>
        <body style="font-family: sans-serif; max-width: 420px; margin: 80px auto">
        <h2>Sign in through Steam</h2>
        <p>Stand-in for Steam's sign-in: enter the SteamID64 of a portal member.</p>
        <form method="post">
        <input name="steamid" placeholder="SteamID64" style="width: 100%; padding: 6px">
        <p style="color: #b00020">{WebUtility.HtmlEncode(error)}</p>
        <button type="submit">Sign In</button>
        </form>
        </body></html>
        """, "text/html");
}
