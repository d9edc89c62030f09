/*
 * Holds client-side layout and shipping thresholds. IsBeforeNextDayCutOff compares the time
 * elapsed since local midnight with the cut-off, so 12:29 is before 12:30 and 12:30 itself still
 * counts.
 */
namespace Website.Client.Services
{
    public class Settings
    {
        public int NavMenuThreshold { get; set; } = 1222;
        public int SmallTableThreshold { get; set; } = 768;
        public decimal FreeCarriageThreshold { get; set; } = 100m;
        public TimeSpan NextDayShippingCutOff { get; set; } = new(12, 30, 0);

        public bool IsBeforeNextDayCutOff()
        {
            return (DateTime.Now - DateTime.Today) <= NextDayShippingCutOff;
        }
    }
}
