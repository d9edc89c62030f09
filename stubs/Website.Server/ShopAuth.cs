// Part of the stand-in back end: the shop's cookie sign-in, the claims the client reads, and the
// remote-authentication configuration and end-session endpoint the client's authentication package asks for.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Website.Shared;

namespace Website.Server;

public static class ShopAuth
{
    public const int MaxFailedAccessAttempts = 5;
    public static readonly TimeSpan LockoutTime = TimeSpan.FromMinutes(5);

    public static void MapShopAuth(this WebApplication app)
    {
        app.MapPost("api/auth/login", async (Credentials credentials, Store store, HttpContext context) =>
        {
            var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, credentials.Email, StringComparison.OrdinalIgnoreCase));
            if (user == null || !user.EmailConfirmed)
                return new LoginResponse();
            lock (store)
            {
                if (user.LockOutEnd > DateTime.UtcNow)
                    return new LoginResponse { LockedOut = true };
                if (user.Password != credentials.Pass)
                {
                    if (++user.AccessFailedCount >= MaxFailedAccessAttempts)
                    {
                        user.AccessFailedCount = 0;
                        user.LockOutEnd = DateTime.UtcNow + LockoutTime;
                        return new LoginResponse { LockedOut = true };
                    }
                    return new LoginResponse();
                }
                user.AccessFailedCount = 0;
            }
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Id) }, CookieAuthenticationDefaults.AuthenticationScheme);
            await context.SignInAsync(new ClaimsPrincipal(identity), new AuthenticationProperties { IsPersistent = credentials.Remember });
            return new LoginResponse { Success = true };
        });

        // The signed-in user's claims, named as the client reads them; null when nobody is signed in.
        app.MapGet("api/auth/user", (Store store, HttpContext context) =>
        {
            var user = store.ShopUser(context.User);
            if (user == null)
                return Results.Text("null", "application/json");
            return Results.Json(new Dictionary<string, object>
            {
                ["sub"] = user.Id,
                ["name"] = user.Email,
                ["email"] = user.Email,
                ["firstname"] = user.FirstName,
                ["lastname"] = user.LastName,
                ["phonenumber"] = user.Phone,
                ["sageaccount"] = user.SageAccount,
                ["role"] = user.Roles
            });
        });

        app.MapGet("_configuration/{clientId}", (string clientId, HttpRequest request) =>
        {
            var origin = $"{request.Scheme}://{request.Host}";
            return Results.Json(new Dictionary<string, string>
            {
                ["authority"] = origin,
                ["client_id"] = clientId,
                ["redirect_uri"] = $"{origin}/authentication/login-callback",
                ["post_logout_redirect_uri"] = $"{origin}/authentication/logout-callback",
                ["response_type"] = "code",
                ["scope"] = "openid profile"
            });
        });

        // A full OpenID discovery document also names a token endpoint, signing keys and the
        // supported subject types and signing algorithms; this one gives only the issuer, two
        // endpoints and the code response type.
        app.MapGet(".well-known/openid-configuration", (HttpRequest request) =>
        {
            var origin = $"{request.Scheme}://{request.Host}";
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = origin,
                ["authorization_endpoint"] = $"{origin}/auth/login",
                ["end_session_endpoint"] = $"{origin}/connect/endsession",
                ["response_types_supported"] = new[] { "code" }
            });
        });

        // Ends the cookie session and returns to the client's logout callback with the state it sent.
        app.MapGet("connect/endsession", async (HttpContext context, string post_logout_redirect_uri, string state) =>
        {
            await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            var origin = $"{context.Request.Scheme}://{context.Request.Host}/";
            // An OpenID provider sends the browser only to a post_logout_redirect_uri registered
            // for the client; here any URI under the request's own origin is taken, and anything
            // else falls back to the origin root.
            var target = post_logout_redirect_uri != null && post_logout_redirect_uri.StartsWith(origin) ? post_logout_redirect_uri : origin;
            return Results.Redirect(state == null ? target : $"{target}?state={Uri.EscapeDataString(state)}");
        });
    }
}
