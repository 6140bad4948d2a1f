/*
 * Represents one album for a WPF view: its identity and metadata, its songs, a list of tagged song
 * ids, and a song count kept both as a number and as a display string. Most bound setters raise
 * PropertyChanged only when the value really changes. IsSelect is the exception: it always
 * notifies, and it also refreshes four computed visibility and brush properties that derive from
 * it. UpdateCounter takes the count from TaggedSongs and formats the text, while UpdateCounterStr
 * formats the text from the current TotalSongCount. The copy constructor copies the scalar fields
 * and shares the Songs reference instead of cloning it.
 */
namespace MusicApp.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    public class AlbumInfo : INotifyPropertyChanged
    {
        public int AlbumId { get; set; }

        public string AlbumTitle { get; set; }

        private string _imageUrl;
        public string ImageUrl
        {
            get => _imageUrl;

            set
            {
                // The equality check means assigning the same URL again raises no notification, so
                // bindings are not refreshed for nothing.
                if (_imageUrl != value)
                {
                    _imageUrl = value;
                    OnPropertyChanged("ImageUrl");
                }
            }
        }

        /// <summary>
        /// Unlike the private OnChanged below, this method is public and virtual. Both raise the
        /// same event, but a subclass override sees only what is routed through here: ImageUrl and
        /// IsMusicRedirectVisible.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Year { get; set; }

        public int SortIndex { get; set; }

        /// <summary>
        /// This field is not tied to TotalSongCountStr. Setting the number leaves the string stale
        /// until UpdateCounterStr or UpdateCounter runs.
        /// </summary>
        private int _TotalSongCount;
        /// <summary>
        /// Get/Set for Song Count in Number
        /// </summary>
        public int TotalSongCount
        {
            get => _TotalSongCount;
            set
            {
                if (value != _TotalSongCount)
                {
                    _TotalSongCount = value;
                    OnChanged("TotalSongCount");
                }
            }
        }

        private string _TotalSongCountStr;
        /// <summary>
        /// Get/Set for Song in String
        /// </summary>
        public string TotalSongCountStr
        {
            get => _TotalSongCountStr;
            set
            {
                if (value != _TotalSongCountStr)
                {
                    _TotalSongCountStr = value;
                    OnChanged("TotalSongCountStr");
                }
            }
        }

        private bool _Status;
        public bool Status
        {
            get => _Status;
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    OnChanged("Status");
                }
            }
        }

        private bool _isMusicRedirectVisible;
        public bool IsMusicRedirectVisible
        {
            get => _isMusicRedirectVisible;
            set
            {
                if (_isMusicRedirectVisible != value)
                {
                    _isMusicRedirectVisible = value;
                    this.OnPropertyChanged("IsMusicRedirectVisible");
                }
            }
        }

        public bool IsDefaultAlbum { get; set; }

        public string Description { get; set; }

        public DateTime? CreatedOnDt { get; set; }

        public DateTime? UpdatedOnDt { get; set; }

        public IEnumerable<MusicFileData> Songs { get; set; }

        /// <summary>
        /// The private setter lets callers change the list only in place, and UpdateCounter reads
        /// its Count. TaggedSong on the next line is a separate, settable list that nothing in this
        /// class reads.
        /// </summary>
        public List<int> TaggedSongs { get; private set; } = new List<int>();
        public List<int> TaggedSong { get; set; } = new List<int>();
        /// <summary>
        /// Convert Information to Sub Class albuminfo to store in albuminfo
        /// </summary>
        public class albuminfo
        {
            /// <summary>
            /// A flat, string-only shape of an album, in which TaggedSongs is a single string
            /// rather than a list of ids.
            /// </summary>
            public string AlbumTitle { get; set; }
            public string TaggedSongs { get; set; }
            public string ID { get; set; }

        }


        /// <summary>
        /// This is an int, not a bool; inside this class its value is only stored, notified and
        /// copied by the copy constructor.
        /// </summary>
        private int _IsPlaying;
        /// <summary>
        /// Get/Set property for playing media
        /// </summary>
        public int IsPlaying
        {
            get => _IsPlaying;
            set
            {
                if (value != _IsPlaying)
                {
                    _IsPlaying = value;
                    OnChanged("IsPlaying");
                }
            }
        }

        private bool _IsSelect;
        /// <summary>
        /// Get/Set property for Is Select
        /// </summary>
        public bool IsSelect
        {
            get => _IsSelect;
            set
            {
                // There is no equality check, so every assignment, even of the same value,
                // re-raises IsSelect and the four derived properties. That makes the bound
                // visibility and brushes re-evaluate each time.
                _IsSelect = value;
                OnChanged("IsSelect");
                OnChanged("AlbumEllipseGridVisibility");
                OnChanged("AlbumSecondGridBackground");
                OnChanged("AlbumEllipseGridBackground");
                OnChanged("AlbumMainGridBackGround");
            }
        }

        /// <summary>
        /// Get Property for Album ellipse visibility
        /// </summary>
        public Visibility AlbumEllipseGridVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so the ellipse takes no layout space while the
                // album is unselected.
                if (IsSelect == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Get Property for Album ellipse background
        /// </summary>
        public System.Windows.Media.Brush AlbumEllipseGridBackground
        {
            get
            {
                // Every read creates a new brush, and a read happens each time IsSelect raises its
                // notifications.
                if (IsSelect)
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Get Property for Album main grid background
        /// </summary>
        public System.Windows.Media.Brush AlbumMainGridBackGround
        {
            get
            {
                if (IsSelect)
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }

        }

        /// <summary>
        /// Get Property for Album second grid background
        /// </summary>
        public System.Windows.Media.Brush AlbumSecondGridBackground
        {
            get
            {
                if (IsSelect == false)
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    // The selected colour has alpha 128 out of 255, about 50% opacity, over RGB
                    // 121, 91, 177.
                    return new SolidColorBrush(Color.FromArgb(128, 121, 91, 177));
                }


            }

        }

        /// <summary>
        /// Update counter with updation of value
        /// </summary>
        public void UpdateCounterStr()
        {
            try
            {
                string PlusValue;
                // Only exactly 1 takes the singular: 1 gives "1 Song", while 0 gives "0 Songs" and
                // 12 gives "12 Songs".
                if (TotalSongCount == 1)
                {
                    PlusValue = " Song";
                }
                else
                {
                    PlusValue = " Songs";
                }

                TotalSongCountStr = TotalSongCount.ToString() + PlusValue;
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Update Counter
        /// </summary>
        public void UpdateCounter()
        {
            try
            {
                // This overwrites any TotalSongCount set directly. For example, three tagged ids
                // give 3 and "3 Songs", and an empty list gives "0 Songs".
                TotalSongCount = TaggedSongs.Count;

                string PlusValue;

                if (TaggedSongs.Count == 1)
                {
                    PlusValue = " Song";
                }
                else
                {
                    PlusValue = " Songs";
                }

                TotalSongCountStr = TotalSongCount.ToString() + PlusValue;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string propertyName)
        {
            // Has the same effect as OnPropertyChanged, written as an explicit null check; because
            // it is private, subclasses cannot override it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// The field initializers still run, so TaggedSongs and TaggedSong start as empty lists and
        /// everything else keeps its default value.
        /// </summary>
        public AlbumInfo()
        {

        }

        /// <summary>
        /// Clone the object to new refrence
        /// </summary>
        /// <param name="album">Object to be Cloned</param>
        public AlbumInfo(AlbumInfo album)
        {
            // The setters fire change events here, but a new instance has no subscribers yet.
            // ImageUrl, SortIndex, IsDefaultAlbum, IsSelect, IsMusicRedirectVisible and both
            // tagged lists are not copied. A null argument throws on the first line, and the catch
            // leaves a default object.
            try
            {
                AlbumId = album.AlbumId;
                AlbumTitle = album.AlbumTitle;
                Year = album.Year;
                TotalSongCount = album.TotalSongCount;
                TotalSongCountStr = album.TotalSongCountStr;
                Description = album.Description;
                CreatedOnDt = album.CreatedOnDt;
                UpdatedOnDt = album.UpdatedOnDt;
                Status = album.Status;
                IsPlaying = album.IsPlaying;
                // Only the reference is assigned, so the copy and the source enumerate the same
                // Songs sequence.
                Songs = album.Songs;
            }
            catch (Exception)
            {

            }
        }
    }
}
