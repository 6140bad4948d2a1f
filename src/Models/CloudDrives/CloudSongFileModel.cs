using System.ComponentModel;

namespace MusicApp.Models.CloudDrives
{
    public enum FileDownloadStatus
    {
        DOWNLOADING = 1,
        DOWNLOADED,
        SKIP,
        FAILED
    }

    /// <summary>
    /// UploadSongView's per-song state, kept in MusicFileData.UploadStatus as an int; 0 is not yet
    /// handled.
    /// </summary>
    public enum UploadStatus
    {
        UploadStarted = 1,
        SkippedAlreadyUploaded,
        Completed,
        UploadFailed
    }

    /// <summary>
    /// A cloud file being downloaded. FileDownloadUrl is the file's folder on the drive (Dropbox
    /// joins it with FileName to get the path to download).
    /// </summary>
    public class CloudSongFileModel : INotifyPropertyChanged
    {
        private string _ItemTypeStr;

        public CloudSongFileModel(CloudDriveFileInfo file)
        {
            FileId = file.FileId;
            FileName = file.FileName;
            FileDownloadUrl = file.CloudFolderUrl;
        }

        public string FileId { get; set; }

        public string FileName { get; set; }

        public string FileDownloadUrl { get; set; }

        public FileDownloadStatus Status { get; set; }

        public string ItemTypeStr
        {
            get { return _ItemTypeStr; }
            set
            {
                _ItemTypeStr = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemTypeStr)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
