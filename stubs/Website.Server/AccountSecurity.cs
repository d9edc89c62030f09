// Part of the stand-in back end: forgotten password, password reset, accepting an invitation, and the signed-in
// user's profile, e-mail address and password. The mails it sends carry real one-time tokens that it checks.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Website.Shared;

namespace Website.Server;

public static class AccountSecurity
{
    public static void MapAccountSecurity(this WebApplication app)
    {
        // Invited users who have not set a password yet get their invitation once the server is up.
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            var store = app.Services.GetRequiredService<Store>();
            var origin = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() ?? "http://localhost";
            foreach (var user in store.Users.Where(u => !u.EmailConfirmed && u.Password == null).ToList())
                store.Send(app.Services.GetRequiredService<ILoggerFactory>(), user.Email, "Your Cyralor B2B account",
                    $"Welcome {user.FirstName}, please create your account: {Link(origin, "auth/accept-invite", user, store.IssueToken(user, "invite"), "invite")}");
        });

        app.MapGet("api/auth/forgot", (Store store, HttpContext context, ILoggerFactory loggers, string email) =>
        {
            var user = store.Users.FirstOrDefault(u => u.EmailConfirmed && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            if (user != null)
                store.Send(loggers, user.Email, "Reset your password",
                    $"Reset your password here: {Link(Origin(context), "auth/reset-password", user, store.IssueToken(user, "reset"), "reset")}");
            return Results.Ok();
        });

        app.MapGet("api/account/get_user_info", (Store store, string id)
            => store.Users.FirstOrDefault(u => u.Id == id) is { } user ? Results.Json(ToClientUser(user)) : Results.Text("null", "application/json"));

        app.MapPost("api/account/reset_password", (Store store, ConfirmUserOptions options)
            => SetPassword(store, options, "reset"));

        app.MapPost("api/account/confirm_user", (Store store, ConfirmUserOptions options)
            => SetPassword(store, options, "invite"));

        var auth = app.MapGroup("api/auth").RequireAuthorization();

        auth.MapPost("update_profile", (Store store, HttpContext context, ClientUser profile) =>
        {
            var user = store.ShopUser(context.User);
            lock (store)
                (user.FirstName, user.LastName, user.Phone) = (profile.FirstName, profile.LastName, profile.Phone);
            return Results.Ok();
        });

        // Mails a confirmation link to the new address; the address changes when the link is followed.
        auth.MapPost("update_email", (Store store, HttpContext context, ILoggerFactory loggers, ChangeEmailRequest request) =>
        {
            var user = store.ShopUser(context.User);
            if (user.Email != request.OldEmail || string.IsNullOrWhiteSpace(request.NewEmail)
                || store.Users.Any(u => string.Equals(u.Email, request.NewEmail, StringComparison.OrdinalIgnoreCase)))
                return Results.BadRequest();
            var token = store.IssueToken(user, "email", request.NewEmail);
            store.Send(loggers, request.NewEmail, "Confirm your new e-mail address",
                $"Confirm your new e-mail address here: {Origin(context)}/api/auth/confirm_email?user={user.Id}&token={token}");
            return Results.Ok();
        });

        app.MapGet("api/auth/confirm_email", (Store store, string user, string token) =>
        {
            var found = store.UseToken(user, "email", token);
            var shopUser = store.Users.FirstOrDefault(u => u.Id == found?.UserId);
            if (shopUser == null || store.Users.Any(u => string.Equals(u.Email, found.NewEmail, StringComparison.OrdinalIgnoreCase)))
                return Results.Redirect("/auth/change-email-fail");
            lock (store)
                shopUser.Email = found.NewEmail;
            return Results.Redirect("/auth/change-email-success");
        });

        auth.MapPost("update_pass", (Store store, HttpContext context, ChangePassRequest request) =>
        {
            var user = store.ShopUser(context.User);
            if (user.Email != request.Email || user.Password != request.OldPass || string.IsNullOrEmpty(request.NewPass))
                return Results.BadRequest();
            lock (store)
                user.Password = request.NewPass;
            return Results.Ok();
        });
    }

    private static IResult SetPassword(Store store, ConfirmUserOptions options, string purpose)
    {
        var user = store.Users.FirstOrDefault(u => u.Id == options.Id && u.Email == options.Email);
        if (user == null || string.IsNullOrEmpty(options.Pass) || store.UseToken(user.Id, purpose, options.Token) == null)
            return Results.BadRequest();
        lock (store)
        {
            user.Password = options.Pass;
            user.EmailConfirmed = true;
        }
        return Results.Ok();
    }

    private static ClientUser ToClientUser(ShopUser user) => new()
    {
        Id = user.Id, Email = user.Email, FirstName = user.FirstName, LastName = user.LastName, Phone = user.Phone, SageAccount = user.SageAccount
    };

    private static string Origin(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

    private static string Link(string origin, string page, ShopUser user, string token, string type)
        => $"{origin.TrimEnd('/')}/{page}?user={Uri.EscapeDataString(user.Id)}&token={token}&type={type}";
}
