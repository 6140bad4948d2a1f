/*
 * Carries one version's display values: dates, recipient and changes as strings, plus an integer
 * IsPlaying.
 */
namespace MusicApp
{
    public class VersionItem
    {
        public string txtRecordedDt { get; set; }
        public string txtLastEditedDt { get; set; }
        public string txtSentTo { get; set; }
        public string txtChanges { get; set; }
        public int IsPlaying { get; set; }
    }
}
