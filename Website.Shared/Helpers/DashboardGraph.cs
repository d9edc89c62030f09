/*
 * One entry per day of alert counts by kind, with the day as a string label; GraphPacket bundles
 * them, starting with an empty list.
 */
namespace Website.Shared.Helpers
{
    /// <summary>An organisation's alert counts for one day.</summary>
    public class DashboardGraph
    {
        public string Time { get; set; }
        public int Cheating { get; set; }
        public int Toxicity { get; set; }
        public int Teaming { get; set; }
        public int Reports { get; set; }
    }

    public class GraphPacket
    {
        public List<DashboardGraph> DailyAlerts { get; set; } = new();
    }
}
