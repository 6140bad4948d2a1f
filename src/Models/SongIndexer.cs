/*
 * Plain data holders: a backup time with a song-file total, and a song file name paired with its
 * cloud file id.
 */
namespace MusicApp.Models
{
    public class SongIndexer
    {
        public System.DateTime? BackupDT { get; set; }
        public int TotalSongFiles { get; set; }
    }

    public class SongFileIndexer
    {
        public string SongFileName { get; set; }
        public string CloudFileId { get; set; }
    }
}
