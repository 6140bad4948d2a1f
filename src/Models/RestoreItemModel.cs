using System.ComponentModel;

namespace MusicApp.Models
{
    /// <summary>
    /// The parts of the data that the import restores, in the order ImportWin lists them.
    /// </summary>
    public enum ItemType
    {
        Songs,
        Albums,
        Genre,
        AppSettings
    }

    /// <summary>
    /// The state an import item shows: Pending until it has been restored.
    /// </summary>
    public enum ItemStatus
    {
        Pending,
        Success
    }

    /// <summary>
    /// One row of ImportWin's restore list. Status raises PropertyChanged so the row updates
    /// while the import runs.
    /// </summary>
    public class RestoreItemModel : INotifyPropertyChanged
    {
        public string ItemName { get; set; }

        /// <summary>
        /// The name of the PackIcon kind shown beside the item, e.g. "Music".
        /// </summary>
        public string ImageName { get; set; }

        public ItemType ItemType { get; set; }

        private ItemStatus _Status;
        public ItemStatus Status
        {
            get { return _Status; }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
