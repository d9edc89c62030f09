// Part of the stand-in back end: each organisation's servers, configuration and mutes.
using BradaNex.Models;
using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Server;

public partial class Store
{
    public Dictionary<Guid, List<ServerInfo>> Servers { get; set; } = new();
    public Dictionary<Guid, GaliumConfiguration> Configurations { get; set; } = new();
    /// <summary>Mutes by organisation, newest first.</summary>
    public Dictionary<Guid, List<MuteStorage>> Mutes { get; set; } = new();
    /// <summary>Alerts and mutes marked as resolved, as "collection/reference".</summary>
    public List<string> Resolved { get; set; } = new();

    public List<ServerInfo> ServersOf(Guid org)
    {
        if (!Servers.TryGetValue(org, out var servers))
            Servers[org] = servers = new();
        return servers;
    }

    public List<MuteStorage> MutesOf(Guid org)
    {
        if (!Mutes.TryGetValue(org, out var mutes))
            Mutes[org] = mutes = new();
        return mutes;
    }
}
