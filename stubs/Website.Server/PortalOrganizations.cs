// Part of the stand-in back end: the portal's organisations, their members and places, invites and Battlemetrics link.
using Microsoft.AspNetCore.Mvc;
using Website.Shared.Helpers;
using Website.Shared.Models;

namespace Website.Server;

public static class PortalOrganizations
{
    static readonly string[] Places = { "Owner", "Management", "Admin", "Moderator" };

    public static void MapPortalOrganizations(this WebApplication app)
    {
        app.MapPost("api/portal/organizations", (Organization org, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var graph = new GraphPacket();
            for (int day = 6; day >= 0; day--)
                graph.DailyAlerts.Add(new DashboardGraph { Time = DateTime.Today.AddDays(-day).ToString("MMM dd") });
            var created = new Organization { id = Guid.NewGuid(), name = org.name, icon = org.icon, color = org.color, owner = member.SteamID, GraphPacket = graph };
            store.Organizations.Add(created);
            store.Memberships.Add(new Membership { Org = created.id, SteamID = member.SteamID, Place = "Owner" });
            return Results.Json(created);
        }));

        app.MapPut("api/portal/organizations/{id:guid}", (Guid id, Organization edit, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var org = store.Organizations.FirstOrDefault(o => o.id == id);
            if (org == null || !store.Manages(id, member.SteamID))
                return Results.Forbid();
            (org.name, org.icon, org.color) = (edit.name, edit.icon, edit.color);
            return Results.Ok();
        }));

        // The owner deletes the organisation; anyone else leaves it.
        app.MapDelete("api/portal/organizations/{id:guid}/members/me", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var org = store.Organizations.FirstOrDefault(o => o.id == id);
            if (org == null || store.Membership(id, member.SteamID) == null)
                return Results.NotFound();
            if (org.owner != member.SteamID)
            {
                store.Leave(id, member.SteamID);
                return Results.Ok();
            }
            store.Organizations.Remove(org);
            store.Invites.RemoveAll(i => i.OrgID == id);
            foreach (var steamId in store.Memberships.Where(m => m.Org == id).Select(m => m.SteamID).ToList())
                store.Leave(id, steamId);
            return Results.Ok();
        }));

        app.MapGet("api/portal/organizations/{id:guid}/members", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (store.Membership(id, member.SteamID) == null)
                return Results.Forbid();
            return Results.Json(store.Memberships.Where(m => m.Org == id).Select(m => store.Members.FirstOrDefault(u => u.SteamID == m.SteamID) is { } user
                ? new DropItem { ID = m.SteamID, Name = user.Name, Avatar = user.AvatarImageURL, Color = user.Color, Place = m.Place }
                : new DropItem { ID = m.SteamID, Name = m.SteamID, Place = m.Place }).ToList());
        }));

        app.MapPut("api/portal/organizations/{id:guid}/members/{steamId}", (Guid id, string steamId, [FromBody] string group, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var target = store.Membership(id, steamId);
            if (target == null || !store.Manages(id, member.SteamID) || target.Place == "Owner" || group == "Owner" || !Places.Contains(group))
                return Results.Forbid();
            target.Place = group;
            return Results.Ok();
        }));

        app.MapDelete("api/portal/organizations/{id:guid}/members/{steamId}", (Guid id, string steamId, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var target = store.Membership(id, steamId);
            if (target == null || !store.Manages(id, member.SteamID) || target.Place == "Owner")
                return Results.Forbid();
            store.Leave(id, steamId);
            return Results.Ok();
        }));

        app.MapPost("api/portal/organizations/{id:guid}/invites/{steamId}", (Guid id, string steamId, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (!store.Manages(id, member.SteamID))
                return Results.Forbid();
            if (store.Membership(id, steamId) != null || store.Invites.Any(i => i.OrgID == id && i.PlayerSteamID == steamId))
                return Results.Conflict();
            var player = store.Members.FirstOrDefault(u => u.SteamID == steamId);
            store.Invites.Add(new Invite { OrgID = id, PlayerSteamID = steamId, PlayerName = player?.Name ?? steamId, PlayerIcon = player?.AvatarImageURL, Color = player?.Color, Manager = member.Name });
            return Results.Ok();
        }));

        app.MapDelete("api/portal/organizations/{id:guid}/invites/{steamId}", (Guid id, string steamId, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (!store.Manages(id, member.SteamID))
                return Results.Forbid();
            return store.Invites.RemoveAll(i => i.OrgID == id && i.PlayerSteamID == steamId) > 0 ? Results.Ok() : Results.NotFound();
        }));

        // An accepted invite makes the member a moderator of the organisation.
        app.MapPost("api/portal/invites/{id:guid}", (Guid id, bool accept, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (store.Invites.RemoveAll(i => i.OrgID == id && i.PlayerSteamID == member.SteamID) == 0)
                return Results.NotFound();
            if (accept && store.Membership(id, member.SteamID) == null)
                store.Memberships.Add(new Membership { Org = id, SteamID = member.SteamID, Place = "Moderator" });
            return Results.Ok();
        }));

        app.MapGet("api/portal/organizations/{id:guid}/battlemetrics", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
            store.Manages(id, member.SteamID) ? Results.Json(store.BattlemetricsOrgs.GetValueOrDefault(id) ?? new()) : Results.Forbid()));

        app.MapPut("api/portal/organizations/{id:guid}/battlemetrics", (Guid id, [FromBody] int bmId, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var org = store.Organizations.FirstOrDefault(o => o.id == id);
            if (org == null || !store.Manages(id, member.SteamID) || store.BattlemetricsOrgs.GetValueOrDefault(id)?.Any(b => b.ID == bmId) != true)
                return Results.Forbid();
            org.bm_id = bmId;
            return Results.Ok();
        }));
    }
}
