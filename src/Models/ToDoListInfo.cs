/*
 * Holds one to-do entry, a serial number and its task text, for data binding. Each setter raises
 * PropertyChanged only when the value differs, so assigning the same number or text again sends no
 * notification.
 */
namespace MusicApp.Models
{
    using System.ComponentModel;

    public class ToDoListInfo : INotifyPropertyChanged
    {
        #region SrNo Property
        private int _SrNo;
        public int SrNo
        {
            get => _SrNo;

            set
            {
                if (_SrNo != value)
                {
                    _SrNo = value;
                    this.OnPropertyChanged("SrNo");
                }
            }
        }
        #endregion

        #region TaskDetails Property
        private string _TaskDetails;
        public string TaskDetails
        {
            get => _TaskDetails;

            set
            {
                if (_TaskDetails != value)
                {
                    _TaskDetails = value;
                    this.OnPropertyChanged("TaskDetails");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscriber, the null-conditional call does nothing instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
