/*
 * Groups FileData items under a header for a bound view. GroupHeader notifies only on an actual
 * change, while ImageCount is a snapshot of Images.Count refreshed only by UpdateImageCount.
 * Dispose empties the collection and drops all PropertyChanged subscribers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace MusicApp.Models
{
    public class GroupData : INotifyPropertyChanged, IDisposable
    {
        private string _GroupHeader;
        public string GroupHeader
        {
            get
            {
                return _GroupHeader;
            }
            set
            {
                if (value != _GroupHeader)
                {
                    _GroupHeader = value;
                    OnChanged("GroupHeader");
                }
            }
        }
        /// <summary>
        /// Raises no change notification; after adding three items to an empty group it reads 0
        /// until UpdateImageCount runs.
        /// </summary>
        public int ImageCount { get; private set; }

        public void UpdateImageCount()
        {
            ImageCount = Images.Count;
        }

        public ObservableCollection<FileData> Images { get; set; }

        public GroupData()
        {           
            Images = new ObservableCollection<FileData>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            if (Images != null)
            {
                Images.Clear();
            }
            // With subscribers dropped, later header changes reach no view.
            this.PropertyChanged = null;
        }
    }
}
