/*
 * Carries one snapshot of cloud sync progress: the sync state, whether songs are going up or down,
 * the current song's title, and its position against the remaining total.
 */
using MusicApp.Views;

namespace MusicApp.Models.CloudDrives
{
    public class CloudManagerSyncStatus
    {
        public AutoSyncStateOptions SyncStatus;

        /// <summary>
        ///     Uploading or Downloading
        /// </summary>
        public bool IsUploading { get; set; }

        public string SongTitle { get; set; }

        public int CurrentSong { get; set; }


        /// <summary>
        ///     Total sync songs remaining
        /// </summary>
        public int TotalSongs { get; set; }


        /// <summary>
        /// Every argument is optional, so new CloudManagerSyncStatus() gives the Ideal state, the
        /// downloading direction, no title and zero counts.
        /// </summary>
        public CloudManagerSyncStatus(AutoSyncStateOptions syncStatus = AutoSyncStateOptions.Ideal,
            bool isUploading = false, string songTitle = null, int currentSong = 0, int totalSongs = 0)
        {
            SyncStatus = syncStatus;
            IsUploading = isUploading;
            SongTitle = songTitle;
            CurrentSong = currentSong;
            TotalSongs = totalSongs;
        }
    }
}
