namespace Website.Shared.Configuration
{
    /// <summary>An organisation's Galium settings.</summary>
    public class GaliumConfiguration
    {
        public List<AntiTeamConfig> AntiTeamConfigs { get; set; } = new();
    }

    /// <summary>A named set of anti-team rules a server can use.</summary>
    public class AntiTeamConfig
    {
        public Guid Id { get; set; }
        public string ConfigName { get; set; }
    }
}
