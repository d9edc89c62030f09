// Part of the stand-in back end: the portal member's session.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Website.Shared.Models;

namespace Website.Server;

public static class Portal
{
    public static async Task<PortalUser> Member(this HttpContext context, Store store)
    {
        var result = await context.AuthenticateAsync(Store.PortalScheme);
        var steamId = result.Succeeded ? result.Principal.FindFirstValue(ClaimTypes.NameIdentifier) : null;
        return store.Members.FirstOrDefault(m => steamId != null && m.SteamID == steamId);
    }

    public static void MapPortal(this WebApplication app)
    {
        app.MapGet("api/portal/client_info", async (Store store, HttpContext context)
            => await context.Member(store) is { } member ? Results.Json(member) : Results.Text("null", "application/json"));
    }
}
