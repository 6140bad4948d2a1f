using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MusicApp
{
    /// <summary>
    /// Loads the songs stored in tbl_MusicFilesData into config._Songs, showing the progress. This
    /// is how the song list is filled at each start once the database holds songs.
    /// </summary>
    public partial class ScanMusicDbWin : Window, INotifyPropertyChanged
    {
        Configuration config = Configuration.GetInstance;
        MainWindow _MainWin;
        bool _ShouldShowMsgAtClose, _IsImport;
        double pctComplete;

        public double PctComplete
        {
            get { return pctComplete; }
            set
            {
                if (pctComplete != value)
                {
                    pctComplete = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <param name="shouldShowMsgAtClose">Tell the user when no song was found.</param>
        /// <param name="isImport">Loading for the import of an older database: every stored song
        /// is taken, disabled ones too, so the import carries them all over.</param>
        public ScanMusicDbWin(bool shouldShowMsgAtClose, bool isImport = false)
        {
            InitializeComponent();
            _ShouldShowMsgAtClose = shouldShowMsgAtClose;
            _IsImport = isImport;
            DataContext = this;
            try
            {
                // During the import at start-up there is no main window yet.
                _MainWin = Application.Current.MainWindow as MainWindow;
                if (_MainWin != null)
                {
                    this.Owner = _MainWin;
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _MainWin.GridShade.Visibility = Visibility.Visible;
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var manager = config._SqliteManager;
                List<MusicFileData> songs = await Task.Run(() => _IsImport ? manager.GetAllDataFrommusictable() : manager.GetDataFrommusictable());
                ProgressBarLoading.Visibility = Visibility.Collapsed;

                // Cleared and refilled in place, as the other reloads of the list do, so views
                // holding config._Songs keep it.
                config._Songs.Clear();
                for (int i = 0; i < songs.Count; i++)
                {
                    config._Songs.Add(songs[i]);
                    PctComplete = (double)(i + 1) / songs.Count * 100;
                    if (i % 25 == 0)
                    {
                        TxtSongsLoaded.Text = string.Format("Songs: {0}/{1}", i + 1, songs.Count);
                        // Lets the window draw the progress before the next songs.
                        await Dispatcher.Yield(DispatcherPriority.Background);
                    }
                }
                TxtSongsLoaded.Text = string.Format("Songs: {0}/{1}", songs.Count, songs.Count);

                if (!_IsImport)
                {
                    _ = _MainWin?.SongView?.UpdateDisplaySongList(false, null);
                }

                if (songs.Count == 0 && _ShouldShowMsgAtClose)
                {
                    string msg = "No songs were found in the library. Please scan folders to add songs.";
                    await DialogHost.Show(new YesNoMsgBox("No songs found", msg, false, false));
                }
            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_MainWin != null)
                {
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
