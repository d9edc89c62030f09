/*
 * Portal data for the signed-in member and their organisations. PortalUser holds the member's
 * profile, current organisation and pending invites. Organization holds settings, subscription,
 * dashboard graph and invites. DropItem places a member on the permission board, and Invite links
 * a Steam ID to an organisation by OrgID.
 */
namespace Website.Shared.Models
{
    /// <summary>The signed-in portal member (a Steam account).</summary>
    public class PortalUser
    {
        public string SteamID { get; set; }
        public string DiscordName { get; set; }
        /// <summary>
        /// A Guid, so a member with no current organisation set reads Guid.Empty.
        /// </summary>
        public Guid CurrentOrg { get; set; }
        public string Name { get; set; }
        public string Biography { get; set; }
        public string Color { get; set; }
        public string AvatarImageURL { get; set; }
        public string BMToken { get; set; }
        public string Role { get; set; }
        /// <summary>
        /// Starts empty, so it is never null on a new object.
        /// </summary>
        public List<Invite> Invites { get; set; } = new();
    }

    public class Organization
    {
        /// <summary>
        /// These property names are lower-case while other models use Pascal case, so code that
        /// matches names by spelling has to keep the case.
        /// </summary>
        public Guid id { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string color { get; set; }
        public string owner { get; set; }
        public int bm_id { get; set; }
        /// <summary>
        /// None is the first member and so the default, so an organisation whose subscription was
        /// never set reads None.
        /// </summary>
        public Subscription Subscription { get; set; }
        /// <summary>Whether the signed-in member manages the organisation.</summary>
        public bool HasManager { get; set; }
        public Helpers.GraphPacket GraphPacket { get; set; }
        public List<Invite> invites { get; set; } = new();
    }

    public enum Subscription { None, Beta, Starter, Starter_Plus, Pro, Pro_Plus, Enterprise, Enterprise_Plus }

    /// <summary>A member of an organisation in the place (Owner, Management, Admin or Moderator) the permission board shows.</summary>
    public class DropItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// A plain string, so the place names must be spelled exactly as the board expects.
        /// </summary>
        public string Place { get; set; }
    }

    public class Invite
    {
        /// <summary>
        /// Matches Organization.id, both Guids.
        /// </summary>
        public Guid OrgID { get; set; }
        public string PlayerSteamID { get; set; }
        public string PlayerName { get; set; }
        public string PlayerIcon { get; set; }
        public string Color { get; set; }
        public string Manager { get; set; }
    }
}
