namespace Website.Shared.Configuration
{
    /// <summary>A Battlemetrics organisation an organisation's servers can be linked to.</summary>
    public class BattlemetricsOrg
    {
        public int ID { get; set; }
        public string name { get; set; }
    }
}
