/*
 * Carries one song's file, tag and catalog fields for WPF binding. Properties with a private
 * backing field raise PropertyChanged only when the new value differs, except IsSelected, which
 * notifies on every assignment; plain auto-properties such as FilePath, Artist and the status
 * integers never notify. IsSelected also announces four computed display properties whose getters
 * derive a visibility or a new brush from it, so selection changes restyle bound elements.
 * FileSearchEngine.GetFileData fills a fresh instance for each scanned file.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace MusicApp.Models
{
    /// <summary>
    /// No constructor is declared, so instances start with every flag false, every integer and enum
    /// at its default and every reference null until setters such as GetFileData's assign them.
    /// </summary>
    public class MusicFileData : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property: assigning it raises no PropertyChanged, so bound views are not told
        /// of changes.
        /// </summary>
        public int SongId { get; set; }
        private string _FileName;
        /// <summary>
        /// Holds the tag title when tags exist, otherwise the file name without extension, as
        /// filled by GetFileData.
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set
            {
                // String comparison is by value, so assigning equal text raises nothing, while
                // null versus empty still counts as a change and notifies.
                if (value != _FileName)
                {
                    _FileName = value;
                    OnChanged("FileName");
                }
            }
        }

        /// <summary>
        /// IsChecked and the boolean flags that follow, IsEnabled through IsSelectionMode, notify
        /// only when the value actually flips.
        /// </summary>
        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    OnChanged("IsChecked");
                }
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnChanged("IsEnabled");
                }
            }
        }

        private bool _AssociatedWithPitch;
        public bool AssociatedWithPitch
        {
            get { return _AssociatedWithPitch; }
            set
            {
                if (value != _AssociatedWithPitch)
                {
                    _AssociatedWithPitch = value;
                    OnChanged("AssociatedWithPitch");
                }
            }
        }

        private bool _IsMobileSong;
        public bool IsMobileSong
        {
            get { return _IsMobileSong; }
            set
            {
                if (value != _IsMobileSong)
                {
                    _IsMobileSong = value;
                    OnChanged("IsMobileSong");
                }
            }
        }

        /// <summary>
        /// Auto-property without notification, unlike the neighbouring flags.
        /// </summary>
        public DateTime? DateSent { get; set; }

        private bool _IsSelectionMode;
        public bool IsSelectionMode
        {
            get { return _IsSelectionMode; }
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
        /// Full path from FileInfo.FullName when filled by GetFileData; raises no notification.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// A private auto-property serves as storage here; only the public SentTo wrapper raises
        /// change events.
        /// </summary>
        private string _SentTo { get; set; }
        public string SentTo
        {
            get { return _SentTo; }
            set
            {
                if (value != _SentTo)
                {
                    _SentTo = value;
                    OnChanged("SentTo");
                }
            }
        }

        private string _ReferredBy { get; set; }
        public string ReferredBy
        {
            get { return _ReferredBy; }
            set
            {
                if (value != _ReferredBy)
                {
                    _ReferredBy = value;
                    OnChanged("ReferredBy");
                }
            }
        }

        private string _Notes { get; set; }
        public string Notes
        {
            get { return _Notes; }
            set
            {
                if (value != _Notes)
                {
                    _Notes = value;
                    OnChanged("Notes");
                }
            }
        }

        /// <summary>
        /// ISRC, Cowriters, CloudFileId and SongLengthInSec are plain auto-properties and never
        /// notify.
        /// </summary>
        public string ISRC { get; set; }

        public string Cowriters { get; set; }

        public string CloudFileId { get; set; }

        public long SongLengthInSec { get; set; }

        /// <summary>
        /// GetFileData sets DateImported and LastEdited to local now and DateRecorded to the file's
        /// creation date at midnight; a new instance starts with all three null.
        /// </summary>
        public DateTime? DateImported { get; set; }
        public DateTime? DateRecorded { get; set; }
        public DateTime? LastEdited { get; set; }
        /// <summary>
        /// GetFileData sets Status and IsEnabled to true for each scanned file.
        /// </summary>
        private bool _Status;
        public bool Status
        {
            get { return _Status; }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    OnChanged("Status");
                }
            }
        }

        /// <summary>
        /// GetFileData copies the tag artist here; without tags it stays null.
        /// </summary>
        public string Artist { get; set; }

        /// <summary>
        /// GetFileData stores 0 here when the tag year is empty.
        /// </summary>
        public int MetaYear { get; set; }

        public string Lyrics { get; set; }


        private bool _AssociatedWithAlbum;
        public bool AssociatedWithAlbum
        {
            get { return _AssociatedWithAlbum; }
            set
            {
                if (value != _AssociatedWithAlbum)
                {
                    _AssociatedWithAlbum = value;
                    OnChanged("AssociatedWithAlbum");
                }
            }
        }



        /// <summary>
        /// An integer, unlike the boolean AssociatedWith flags, yet guarded the same way.
        /// </summary>
        private int _AssociatedWithVersion;
        public int AssociatedWithVersion
        {
            get { return _AssociatedWithVersion; }
            set
            {
                if (value != _AssociatedWithVersion)
                {
                    _AssociatedWithVersion = value;
                    OnChanged("AssociatedWithVersion");
                }
            }
        }

        /// <summary>
        /// Filled from the tag comment by GetFileData; stays null without tags.
        /// </summary>
        private string _Comments;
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

        private string _ItemTypeStr;
        public string ItemTypeStr
        {
            get { return _ItemTypeStr; }
            set
            {
                if (value != _ItemTypeStr)
                {
                    _ItemTypeStr = value;
                    OnChanged("ItemTypeStr");
                }
            }
        }

        private int _UploadStatus;
        public int UploadStatus
        {
            get { return _UploadStatus; }
            set
            {
                if (value != _UploadStatus)
                {
                    _UploadStatus = value;
                    OnChanged("UploadStatus");
                }
            }
        }

        /// <summary>
        /// GetFileData always stores at least "Blank" here, replacing null, empty and one- or
        /// two-character genres.
        /// </summary>
        private string _Style;
        public string Style
        {
            get
            {
                return _Style;
            }
            set
            {
                if (_Style != value)
                {
                    _Style = value;
                    OnChanged("Style");
                }
            }
        }

        /// <summary>
        /// Tempo, the moods and the song response fields are integers guarded like the other
        /// notifying properties; assigning the same number raises nothing.
        /// </summary>
        private int _Tempo;
        public int Tempo
        {
            get
            {
                return _Tempo;
            }
            set
            {
                if (_Tempo != value)
                {
                    _Tempo = value;
                    OnChanged("Tempo");
                }
            }
        }

        private int _Mood1;
        public int Mood1
        {
            get { return _Mood1; }
            set
            {
                if (value != _Mood1)
                {
                    _Mood1 = value;
                    OnChanged("Mood1");
                }
            }
        }

        private int _Mood2;
        public int Mood2
        {
            get
            {
                return _Mood2;
            }
            set
            {
                if (value != _Mood2)
                {
                    _Mood2 = value;
                    OnChanged("Mood2");
                }
            }
        }

        /// <summary>
        /// These lower-case names are also the names passed to OnChanged, so bindings must use the
        /// same casing.
        /// </summary>
        private int _songResponse;
        public int songResponse
        {
            get { return _songResponse; }
            set
            {
                if (value != _songResponse)
                {
                    _songResponse = value;
                    OnChanged("songResponse");
                }
            }
        }

        private int _songFollowupDetails;
        public int songFollowupDetails
        {
            get
            {
                return _songFollowupDetails;
            }
            set
            {
                if (value != _songFollowupDetails)
                {
                    _songFollowupDetails = value;
                    OnChanged("songFollowupDetails");
                }
            }
        }

        private int _otherDetails;
        public int otherDetails
        {
            get { return _otherDetails; }
            set
            {
                if (value != _otherDetails)
                {
                    _otherDetails = value;
                    OnChanged("otherDetails");
                }
            }
        }

        /// <summary>
        /// GetFileData sets it from Utility.GetRatingIndex("Blank").
        /// </summary>
        private int _Rating;
        public int Rating
        {
            get
            {
                return _Rating;
            }
            set
            {
                if (_Rating != value)
                {
                    _Rating = value;
                    OnChanged("Rating");
                }
            }
        }

        public int CompletedStatus { get; set; }

        public int RecordingStatus { get; set; }

        public int CopyrightStatus { get; set; }

        public int RegisteredWithPro { get; set; }

        private int _IsPlaying;
        public int IsPlaying
        {
            get { return _IsPlaying; }
            set
            {
                if (_IsPlaying != value)
                {
                    _IsPlaying = value;
                    OnChanged("IsPlaying");
                }
            }
        }

        private int _IsSongScaning;

        public int IsSongScaning
        {
            get { return _IsSongScaning; }
            set
            {
                // Compares through the getter rather than the field, which reads the same value,
                // so the guard behaves like the others.
                if (IsSongScaning != value)
                {
                    _IsSongScaning = value;
                    OnChanged("IsSongScaning");
                }

            }
        }

        private int _HideTitle;
        public int HideTitle
        {
            get
            {
                return _HideTitle;
            }
            set
            {
                if (_HideTitle != value)
                {
                    _HideTitle = value;
                    OnChanged("HideTitle");
                }
            }
        }

        /// <summary>
        /// Normally set by UpdateLyricsTitle from Lyrics, and notifies on change like the others.
        /// </summary>
        private string _LyricsTitle;
        public string LyricsTitle
        {
            get
            {
                return _LyricsTitle;
            }
            set
            {
                if (_LyricsTitle != value)
                {
                    _LyricsTitle = value;
                    OnChanged("LyricsTitle");
                }
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // No equality guard: every assignment, even of the current value, raises all five
                // notifications and makes bound brush getters allocate anew.
                _isSelected = value;
                OnChanged("IsSelected");
                // Each name must match its property exactly, including the casing of
                // mainGridBackGround, or that binding will not refresh on selection.
                OnChanged("EllipseGridVisibility");
                OnChanged("SecondGridBackground");
                OnChanged("EllipseGridBackground");
                OnChanged("mainGridBackGround");
            }
        }

        /// <summary>
        /// Collapsed, not Hidden, so an unselected item's ellipse grid takes no layout space.
        /// </summary>
        public Visibility EllipseGridVisibility
        {
            get
            {
                if (IsSelected == false)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;

                }
            }
        }

        /// <summary>
        /// Each read allocates a new SolidColorBrush; this getter and mainGridBackGround give
        /// identical results, white when selected and transparent otherwise.
        /// </summary>
        public Brush EllipseGridBackground
        {
            get
            {
                if (IsSelected == true)
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        public Brush mainGridBackGround
        {
            get
            {
                if (IsSelected)
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        public Brush SecondGridBackground
        {
            get
            {
                if (IsSelected == true)
                {
                    // Alpha 128 of 255 makes this overlay about half opaque when selected.
                    return new SolidColorBrush(Color.FromArgb(128, 121, 91, 177));
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// GetFileData derives it from the file extension through Utility.GetSongFileType.
        /// </summary>
        public SongFileTypeOptions SongFileType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shared by every notifying property; it does nothing when no handler is attached.
        /// </summary>
        private void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Lyrics is a plain auto-property, so LyricsTitle is not recomputed when lyrics change;
        /// call this afterwards. If Utility.GetLyricsTitle throws, LyricsTitle keeps its previous
        /// value.
        /// </summary>
        public void UpdateLyricsTitle()
        {
            try
            {
                LyricsTitle = Utility.GetLyricsTitle(this.Lyrics);

            }
            catch (Exception)
            {
            }
        }
    }
}
