/*
 * Holds a group title for display and tells bound listeners through PropertyChanged whenever the
 * title changes.
 */
using System.ComponentModel;

namespace MusicApp.Models
{
    public class SearchData : INotifyPropertyChanged
    {
        /// <summary>
        /// This field is public, so writing it directly skips the change notification.
        /// </summary>
        public string _GroupTitle;
        public string GroupTitle
        {
            get  {  return _GroupTitle; }
            // An equal string raises no event, so listeners are not refreshed needlessly.
            set  {  if (_GroupTitle != value)
                    {
                        _GroupTitle = value;
                        NotifyPropertyChanged("GroupTitle"); 
                    }
                 }
        }
        //property change implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and raising it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
