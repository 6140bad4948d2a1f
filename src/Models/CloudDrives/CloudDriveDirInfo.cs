using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// A folder on the cloud drive, also a node of the folder tree in SelectCloudFolderView. Dropbox
    /// lists by CloudDirPath, the other drives by DirId.
    /// </summary>
    public class CloudDriveDirInfo : INotifyPropertyChanged
    {
        private bool _Status;
        private bool _Expand;
        private bool _HasNoSubFolders;
        private bool _IsProgressRunning;

        public string DirId { get; set; }

        public string DirName { get; set; }

        public string CloudDirPath { get; set; }

        public long? DirSize { get; set; }

        public string DisplayName { get; set; }

        public bool IsEnabled { get; set; }

        public ObservableCollection<CloudDriveDirInfo> NavItems { get; } = new ObservableCollection<CloudDriveDirInfo>();

        public bool Status
        {
            get { return _Status; }
            set { _Status = value; OnChanged(nameof(Status)); }
        }

        public bool Expand
        {
            get { return _Expand; }
            set { _Expand = value; OnChanged(nameof(Expand)); }
        }

        public bool HasNoSubFolders
        {
            get { return _HasNoSubFolders; }
            set { _HasNoSubFolders = value; OnChanged(nameof(HasNoSubFolders)); }
        }

        public bool IsProgressRunning
        {
            get { return _IsProgressRunning; }
            set { _IsProgressRunning = value; OnChanged(nameof(IsProgressRunning)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
