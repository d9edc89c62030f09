// Part of the stand-in back end: the portal's data beside its members and organisations.
using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Server;

public partial class Store
{
    /// <summary>Who belongs to which organisation, and in which place: Owner, Management, Admin or Moderator.</summary>
    public List<Membership> Memberships { get; set; } = new();
    /// <summary>Pending invites, each sent by an organisation to a Steam account.</summary>
    public List<Invite> Invites { get; set; } = new();
    /// <summary>SteamIDs of the portal's own administrators.</summary>
    public List<string> SiteAdmins { get; set; } = new();
    /// <summary>Organisations trusted to share their mutes and bans.</summary>
    public List<Guid> ReputableOrgs { get; set; } = new();
    /// <summary>The Battlemetrics organisations each organisation's token can see.</summary>
    public Dictionary<Guid, List<BattlemetricsOrg>> BattlemetricsOrgs { get; set; } = new();
    /// <summary>Uploaded profile pictures by id.</summary>
    public Dictionary<Guid, byte[]> Pictures { get; set; } = new();

    public Membership Membership(Guid org, string steamId)
        => Memberships.FirstOrDefault(m => m.Org == org && m.SteamID == steamId);

    /// <summary>Takes the member out of the organisation, and off it as the active one.</summary>
    public void Leave(Guid org, string steamId)
    {
        Memberships.RemoveAll(m => m.Org == org && m.SteamID == steamId);
        foreach (var member in Members.Where(m => m.SteamID == steamId && m.CurrentOrg == org))
            member.CurrentOrg = Guid.Empty;
    }

    public bool Manages(Guid org, string steamId)
        => Membership(org, steamId)?.Place is "Owner" or "Management";
}

public class Membership
{
    public Guid Org { get; set; }
    public string SteamID { get; set; }
    public string Place { get; set; }
}
