/*
 * Models one version of a song for display and editing. VersionDetails is a plain record of dates,
 * recipient and change text, while VersionData is a bindable row that raises PropertyChanged for
 * many of its fields. Each notifying setter compares the new value with its backing field and
 * raises the event through OnChanged only on a real change, so assigning the same value is silent.
 * Auto-properties such as FilePath, Artist or Lyrics do not notify by themselves.
 * UpdateLyricsTitle derives LyricsTitle from Lyrics through Utility and notifies like any other
 * setter.
 */
using System;
using System.ComponentModel;

namespace MusicApp.Models.VersionModel
{
    /// <summary>
    /// Plain record with no change notification; sentTo and changes share their names with the
    /// notifying properties on VersionData.
    /// </summary>
    public class VersionDetails
    {
        public DateTime RecordedDate { get; set; }
        public DateTime LastEditedDate { get; set; }
        public string sentTo { get; set; }
        public string changes { get; set; }
    }

    public class VersionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties; a setter writes its field only when the
        /// incoming value differs.
        /// </summary>
        string _sentTO,_changes;
        string _FileName;
        bool _IsChecked,_IsEnabled,_IsSelectionMode;
        bool _Status;
        bool _AssociatedWithAlbum;
        string _Comments;
        string _ItemTypeStr;
        int _UploadStatus;
        string _Style;
        int _Tempo;
        int _Rating;
        int _HideTitle;
        string _LyricsTitle;


        /// <summary>
        /// Identifiers stored as auto-properties, so changing them raises no PropertyChanged.
        /// </summary>
        public int SrNo { get; set; }
        public int VersionSongId { get; set; }
        public int MusicID { get; set; }
        /// <summary>
        /// String != compares by value, so setting an equal string, or null over null, raises
        /// nothing; replacing null with an empty string does notify.
        /// </summary>
        public string sentTo
        {
            get
            {
                return _sentTO;
            }
            set
            {
                if (value != _sentTO)
                {
                    _sentTO = value;
                    OnChanged("sentTo");
                }
            }
        }

        public string changes
        {
            get
            {
                return _changes;
            }
            set
            {
                if (value != _changes)
                {
                    _changes = value;
                    OnChanged("changes");
                }
            }
        }
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (value != _FileName)
                {
                    _FileName = value;
                    OnChanged("FileName");
                }
            }
        }
        /// <summary>
        /// A bool setter notifies only on a flip, for example false to true; setting true again
        /// while already true is ignored.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    OnChanged("IsChecked");
                }
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnChanged("IsEnabled");
                }
            }
        }
        public bool IsSelectionMode
        {
            get
            {
                return _IsSelectionMode;
            }
            set
            {
                if (value != _IsSelectionMode)
                {
                    _IsSelectionMode = value;
                    OnChanged("IsSelectionMode");
                }
            }
        }
        /// <summary>
        /// These auto-properties change without notification, so a bound view keeps showing the
        /// value it last read until it is refreshed some other way.
        /// </summary>
        public string FilePath { get; set; }
        public string CloudFileId { get; set; }
        public long SongLengthInSec { get; set; }
        public DateTime? DateImported { get; set; }
        public DateTime? DateRecorded { get; set; }
        public DateTime? LastEdited { get; set; }
        public bool Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    OnChanged("Status");
                }
            }
        }
        public string Artist { get; set; }
        public int MetaYear { get; set; }
        public string Lyrics { get; set; }
        public bool AssociatedWithAlbum
        {
            get
            {
                return _AssociatedWithAlbum;
            }
            set
            {
                if (value != _AssociatedWithAlbum)
                {
                    _AssociatedWithAlbum = value;
                    OnChanged("AssociatedWithAlbum");
                }
            }
        }
        public string Comments
        {
            get
            {
                return _Comments;
            }
            set
            {
                if (value != _Comments)
                {
                    _Comments = value;
                    OnChanged("Comments");
                }
            }
        }
        public string ItemTypeStr
        {
            get
            {
                return _ItemTypeStr;
            }
            set
            {
                if (value != _ItemTypeStr)
                {
                    _ItemTypeStr = value;
                    OnChanged("ItemTypeStr");
                }
            }
        }
        /// <summary>
        /// Starts at 0, so assigning 0 to a fresh object raises nothing; assigning 2 raises
        /// UploadStatus once, and assigning 2 again raises nothing.
        /// </summary>
        public int UploadStatus
        {
            get
            {
                return _UploadStatus;
            }
            set
            {
                if (value != _UploadStatus)
                {
                    _UploadStatus = value;
                    OnChanged("UploadStatus");
                }
            }
        }
        public string Style
        {
            get
            {
                return _Style;
            }
            set
            {
                if (value != _Style)
                {
                    _Style = value;
                    OnChanged("Style");
                }
            }
        }
        public int Tempo
        {
            get
            {
                return _Tempo;
            }
            set
            {
                if (value != _Tempo)
                {
                    _Tempo = value;
                    OnChanged("Tempo");
                }
            }
        }
        public int Rating
        {
            get
            {
                return _Rating;
            }
            set
            {
                if (value != _Rating)
                {
                    _Rating = value;
                    OnChanged("Rating");
                }
            }
        }
        /// <summary>
        /// Status values stored without notification, unlike Status and UploadStatus above.
        /// </summary>
        public int CompletedStatus { get; set; }
        public int RecordingStatus { get; set; }
        public int CopyrightStatus { get; set; }
        public int RegisteredWithPro { get; set; }
        /// <summary>
        /// A private auto-property rather than a field; IsPlaying wraps it with the same equality
        /// check and notification as the other setters.
        /// </summary>
        int _isPlaying { get; set; }
        public int IsPlaying
        {
            get
            {
                return this._isPlaying;
            }

            set
            {
                if (this._isPlaying != value)
                {
                    this._isPlaying = value;
                    OnChanged("IsPlaying");
                }
            }
        }
        /// <summary>
        /// An int with the same notify-on-change rule; 0 is its initial value.
        /// </summary>
        public int HideTitle
        {
            get
            {
                return _HideTitle;
            }
            set
            {
                if (value != _HideTitle)
                {
                    _HideTitle = value;
                    OnChanged("HideTitle");
                }
            }
        }
        /// <summary>
        /// Set directly or through UpdateLyricsTitle; either path notifies only when the new title
        /// differs from the stored one.
        /// </summary>
        public string LyricsTitle
        {
            get
            {
                return _LyricsTitle;
            }
            set
            {
                if (value != _LyricsTitle)
                {
                    _LyricsTitle = value;
                    OnChanged("LyricsTitle");
                }
            }
        }
        /// <summary>
        /// Stored without notification.
        /// </summary>
        public SongFileTypeOptions SongFileType { get; set; }
        /// <summary>
        /// Bindings subscribe here; each notifying setter raises it with the matching property
        /// name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none attached the call does
        /// nothing. The name passed must match the property's name exactly, or a binding on that
        /// property will not refresh.
        /// </summary>
        private void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Same effect as OnChanged, exposed to derived classes; the null-conditional call reads
        /// the handler once before invoking it.
        /// </summary>
        protected void OnPropertyVersionChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Computes LyricsTitle from the current Lyrics through Utility.GetLyricsTitle. Setting
        /// Lyrics does not call this, so it must be run after Lyrics changes for the title to
        /// follow. If the call throws, LyricsTitle keeps its previous value and the exception does
        /// not reach the caller.
        /// </summary>
        public void UpdateLyricsTitle()
        {
            try
            {
                LyricsTitle = Utility.GetLyricsTitle(Lyrics);
            }
            catch (Exception)
            { }
        }
    }
}
