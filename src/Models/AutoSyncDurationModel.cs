/*
 * Pairs an auto-sync interval in minutes with its display text.
 */
namespace MusicApp.Models
{
    public class AutoSyncDurationModel
    {
        public int DurationInMins { get; set; }

        public string DurationStr { get; set; }
    }
}
