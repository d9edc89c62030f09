// Part of the stand-in back end: the portal's servers and their settings, and muting players.
using BradaNex.Models;
using Microsoft.AspNetCore.Mvc;
using MudBlazor;
using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Server;

public static class PortalServers
{
    public static void MapPortalServers(this WebApplication app)
    {
        app.MapGet("api/portal/current_org", (Guid org, Store store, HttpContext context) => context.AsMember(store, member =>
            store.Membership(org, member.SteamID) != null && store.Organizations.FirstOrDefault(o => o.id == org) is { } current
                ? Results.Json(current) : Results.Text("null", "application/json")));

        app.MapGet("api/portal/organizations/{id:guid}/configuration", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
            store.Membership(id, member.SteamID) == null ? Results.Forbid() : Results.Json(store.Configurations.GetValueOrDefault(id) ?? new GaliumConfiguration())));

        app.MapGet("api/portal/organizations/{id:guid}/servers", (Guid id, bool basic, Store store, HttpContext context) => context.AsMember(store, member =>
            store.Membership(id, member.SteamID) == null ? Results.Forbid()
                : Results.Json(basic ? store.ServersOf(id).Select(s => new ServerInfo { ServerID = s.ServerID, Name = s.Name }).ToList() : store.ServersOf(id))));

        // The organisation's managers change its servers.
        IResult Managed(Guid id, Guid serverId, Store store, PortalUser member, Func<ServerInfo, IResult> change)
        {
            var server = store.ServersOf(id).FirstOrDefault(s => s.ServerID == serverId);
            return server == null || !store.Manages(id, member.SteamID) ? Results.Forbid() : change(server);
        }

        app.MapPut("api/portal/organizations/{id:guid}/servers/{serverId:guid}", (Guid id, Guid serverId, ServerInfo edit, Store store, HttpContext context) => context.AsMember(store, member =>
            Managed(id, serverId, store, member, server =>
            {
                (server.Address, server.Port) = (edit.Address, edit.Port);
                return Results.Ok();
            })));

        app.MapDelete("api/portal/organizations/{id:guid}/servers/{serverId:guid}", (Guid id, Guid serverId, Store store, HttpContext context) => context.AsMember(store, member =>
            Managed(id, serverId, store, member, server =>
            {
                store.ServersOf(id).Remove(server);
                return Results.Ok();
            })));

        app.MapPut("api/portal/organizations/{id:guid}/servers/{serverId:guid}/antiteam", (Guid id, Guid serverId, ServerInfo edit, Store store, HttpContext context) => context.AsMember(store, member =>
            Managed(id, serverId, store, member, server =>
            {
                var configs = store.Configurations.GetValueOrDefault(id)?.AntiTeamConfigs ?? new();
                if (edit.AntiteamGrouplimit <= 0 || (edit.AntiteamConfig != Guid.Empty && !configs.Any(c => c.Id == edit.AntiteamConfig)))
                    return Results.BadRequest();
                (server.AntiteamEnabled, server.AntiteamGrouplimit, server.AntiteamConfig) = (edit.AntiteamEnabled, edit.AntiteamGrouplimit, edit.AntiteamConfig);
                return Results.Ok();
            })));

        app.MapPut("api/portal/organizations/{id:guid}/servers/{serverId:guid}/overrides", (Guid id, Guid serverId, ServerOverrides overrides, Store store, HttpContext context) => context.AsMember(store, member =>
            Managed(id, serverId, store, member, server =>
            {
                server.Overrides = overrides;
                return Results.Ok();
            })));

        app.MapGet("api/portal/organizations/{id:guid}/mutes", (Guid id, Store store, HttpContext context) => context.AsMember(store, member =>
            store.Membership(id, member.SteamID) == null ? Results.Forbid() : Results.Json(store.MutesOf(id))));

        app.MapPost("api/portal/organizations/{id:guid}/mutes", (Guid id, Guid server, MuteData data, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (store.Membership(id, member.SteamID) == null)
                return Results.Forbid();
            var on = store.ServersOf(id).FirstOrDefault(s => s.ServerID == server);
            if (server != Guid.Empty && on == null)
                return Results.NotFound();
            var where = on?.Name ?? "all servers";
            store.MutesOf(id).Insert(0, new MuteStorage
            {
                _id = Guid.NewGuid(),
                AdminInfo = new AdminInfo { Name = member.Name, Color = member.Color },
                ExpireTime = data.ExpireTime,
                Embed = new WebEmbed
                {
                    Title = data.Reason,
                    Thumbnail = $"content/avatars/{data.SteamID}.png",
                    Fields = new()
                    {
                        new EmbedField { Name = "SteamID", Value = data.SteamID },
                        new EmbedField { Name = "Server", Value = where },
                        new EmbedField { Name = "Notes", Value = data.Notes },
                        new EmbedField { Name = "Ends", Value = data.ExpireTime.ToString("yyyy-MM-dd HH:mm") + " UTC" }
                    },
                    Buttons = new() { new EmbedButton { Text = "Unmute", Color = Color.Error, Command = "unmute", Data = data.SteamID } }
                }
            });
            return Results.Json(new Dictionary<int, string>
            {
                [1] = $"{data.SteamID} has been muted on {where}.",
                [2] = "The mute has been saved."
            });
        }));

        // Unmuting ends the mute now; the button's data names the player, as the game servers are told.
        app.MapPost("api/portal/organizations/{id:guid}/mutes/{reference:guid}/unmute", (Guid id, Guid reference, [FromBody] string steamId, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            var mute = store.MutesOf(id).FirstOrDefault(m => m._id == reference);
            if (store.Membership(id, member.SteamID) == null || mute == null || mute.Embed.Fields[0].Value != steamId)
                return Results.NotFound();
            mute.ExpireTime = null;
            mute.Embed.Buttons.RemoveAll(b => b.Command == "unmute");
            return Results.Ok();
        }));

        app.MapPost("api/portal/organizations/{id:guid}/{collection}/{reference:guid}/resolve", (Guid id, string collection, Guid reference, Store store, HttpContext context) => context.AsMember(store, member =>
        {
            if (store.Membership(id, member.SteamID) == null)
                return Results.Forbid();
            store.Resolved.Add($"{collection}/{reference}");
            return Results.Ok();
        }));
    }
}
