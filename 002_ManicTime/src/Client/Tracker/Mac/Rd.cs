/*
 * Returns a fixed JSON string holding a release-date setting that forbids override.
 */
namespace ManicTime.Client.Tracker.Mac
{
    public class Rd
    {
        public string G()
        {
            return "{\"application\":{\"_releaseDateAllowOverride\":\"forbid\",\"releaseDate\":\"2026-10-01\"}}";
        }
    }
}
