using System;
using System.ComponentModel;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Only Status raises PropertyChanged. Bindings to the other properties will not see changes
    /// made after binding.
    /// </summary>
    public class CloudDriveFileInfo:INotifyPropertyChanged
    {
        private bool _Status;

        public string FileId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Null when the service reports no size for the item.
        /// </summary>
        public long? FileSize { get; set; }

        public string CloudFolderUrl
        {
            get; set;
        }

        /// <summary>
        /// The backup's folder in the temp folder while it is restored. Inside the zip its files
        /// keep the name the backup had when it was made.
        /// </summary>
        public string FilePath => FileName;

        public string Description
        {
            get; set;
        }

        public DateTime? CreatedDate
        {
            get; set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Status
        {
            get { return _Status; }

            set
            {
                // Notification fires only on a real change, so assigning the same value again
                // raises nothing.
                if (value != _Status)
                {
                    _Status = value;
                    OnChanged(nameof(Status));
                }
            }
        }
    }
}
