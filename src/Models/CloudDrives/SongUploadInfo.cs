/*
 * Tracks one song for upload: an id, its file path and name, a version flag, and its cloud file
 * id.
 */
namespace MusicApp.Models.CloudDrives
{
    public class SongUploadInfo
    {
        public int Id { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public bool IsVersion { get; set; }

        public string CloudFileId { get; set; }
    }
}
