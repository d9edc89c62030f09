/*
 * A game server of an organisation, with its address, live player counts and anti-team settings.
 * ServerOverrides holds per-server switches and the Discord channel IDs of each alert kind. A new
 * ServerInfo already has an Overrides object, so readers can go to its fields without a null check
 * unless something assigns null.
 */
namespace Website.Shared.Models
{
    /// <summary>A game server of an organisation, with its live state and anti-team settings.</summary>
    public class ServerInfo
    {
        public Guid ServerID { get; set; }
        /// <summary>
        /// Two ids: ServerID is a Guid, PublicID a string.
        /// </summary>
        public string PublicID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public bool Connected { get; set; }
        public int Players { get; set; }
        public int MaxPlayers { get; set; }
        public int Queue { get; set; }
        public int Joining { get; set; }
        public bool AntiteamEnabled { get; set; }
        /// <summary>
        /// An int with no range check here.
        /// </summary>
        public int AntiteamGrouplimit { get; set; }
        /// <summary>
        /// A Guid like AntiTeamConfig.Id, and Guid.Empty when none was set.
        /// </summary>
        public Guid AntiteamConfig { get; set; }
        public ServerOverrides Overrides { get; set; } = new();
    }

    /// <summary>Per-server settings that override the organisation's: what is switched off, and the Discord channels alerts go to.</summary>
    public class ServerOverrides
    {
        /// <summary>
        /// Both switches default to false, so nothing is switched off until set.
        /// </summary>
        public bool DisableDemos { get; set; }
        public bool DisableFarmingAlerts { get; set; }
        /// <summary>
        /// Channel IDs are ulong, the 64-bit unsigned size Discord IDs take, and each defaults to 0
        /// on a new object.
        /// </summary>
        public ulong CheatChannelID { get; set; }
        public ulong TeamAlertsChannelID { get; set; }
        public ulong TeamReportsChannelID { get; set; }
        public ulong PlayerStashChannelID { get; set; }
        public ulong BaitStashChannelID { get; set; }
        public ulong VPNChannelID { get; set; }
        public ulong BannedAltChannelID { get; set; }
        public ulong TeamAutoBanChannelID { get; set; }
        public ulong TeamNoteChannelID { get; set; }
        public ulong TeamTempBanChannelID { get; set; }
        public ulong SignChannelID { get; set; }
        public ulong FireworkChannelID { get; set; }
        public ulong SpraycanChannelID { get; set; }
        public ulong OffensiveContentReportsChannelID { get; set; }
        public ulong BagChannelID { get; set; }
        public ulong ShopChannelID { get; set; }
        public ulong NoteChannelID { get; set; }
    }
}
