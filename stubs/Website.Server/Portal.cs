// Part of the stand-in back end: the portal member's session, profile and organisations.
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

    /// <summary>Runs the handler for the signed-in member; 401 when no member is signed in.</summary>
    internal static async Task<IResult> AsMember(this HttpContext context, Store store, Func<PortalUser, IResult> handler)
    {
        var member = await context.Member(store);
        if (member == null)
            return Results.Unauthorized();
        lock (store)
            return handler(member);
    }

    public static void MapPortal(this WebApplication app)
    {
        app.MapSteamSignIn();
        app.MapPortalOrganizations();
        app.MapPortalServers();

        app.MapGet("api/portal/client_info", async (Store store, HttpContext context) =>
        {
            var member = await context.Member(store);
            if (member == null)
                return Results.Text("null", "application/json");
            lock (store)
                member.Invites = store.Invites.Where(i => i.PlayerSteamID == member.SteamID).ToList();
            return Results.Json(member);
        });

        app.MapPost("api/portal/client_info", (PortalUser edit, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            member.Name = edit.Name;
            member.Biography = edit.Biography;
            member.Color = edit.Color;
            member.AvatarImageURL = edit.AvatarImageURL;
            if (!string.IsNullOrEmpty(edit.BMToken))
                member.BMToken = edit.BMToken;
            return Results.Ok();
        }));

        app.MapPost("api/portal/profile_picture", async (Store store, HttpContext context) =>
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            return await context.AsMember(store, member =>
            {
                var id = Guid.NewGuid();
                store.Pictures[id] = body.ToArray();
                member.AvatarImageURL = $"api/portal/pictures/{id}";
                return Results.Text(member.AvatarImageURL);
            });
        });

        app.MapGet("api/portal/pictures/{id:guid}", (Guid id, Store store) =>
        {
            if (!store.Pictures.TryGetValue(id, out var image))
                return Results.NotFound();
            var type = image.Length > 3 && image[0] == 0x89 && image[1] == 'P' ? "image/png"
                : image.Length > 3 && image[0] == 'G' && image[1] == 'I' ? "image/gif" : "image/jpeg";
            return Results.Bytes(image, type);
        });

        app.MapGet("api/portal/organizations", (bool stats, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var orgs = store.Organizations.Where(o => store.Membership(o.id, member.SteamID) != null).ToList();
            orgs.ForEach(o => o.HasManager = store.Manages(o.id, member.SteamID));
            return Results.Json(orgs);
        }));

        app.MapGet("api/portal/organizations/{id:guid}", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var org = store.Organizations.FirstOrDefault(o => o.id == id);
            if (org == null || store.Membership(id, member.SteamID) == null)
                return Results.NotFound();
            org.invites = store.Invites.Where(i => i.OrgID == id).ToList();
            return Results.Json(org);
        }));

        app.MapPost("api/portal/active_org/{id:guid}", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (store.Membership(id, member.SteamID) == null)
                return Results.NotFound();
            member.CurrentOrg = id;
            return Results.Ok();
        }));

        // manager: Owner or Management of the organisation; reputable: the organisation is trusted; admin: a portal administrator.
        app.MapGet("api/portal/has_role/{role}", (string role, Guid org, Store store, HttpContext context) => context.AsMember(store, member =>
            Results.Json(role switch
            {
                "manager" => store.Manages(org, member.SteamID),
                "reputable" => store.Membership(org, member.SteamID) != null && store.ReputableOrgs.Contains(org),
                "admin" => store.SiteAdmins.Contains(member.SteamID),
                _ => false
            })));
    }
}
