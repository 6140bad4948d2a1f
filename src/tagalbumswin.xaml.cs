/*
 * Lets the user tag or untag one song against each album held by the AlbumManager singleton. On
 * construction the window takes the main window as its owner and, unless it is used as a dialog,
 * shows the main window's GridShade, which Window_Closing hides again. RefreshList rebuilds the
 * bound collection from albumManager.Albums and toggles a panel shown when there are no albums.
 * Each checkbox click tags or untags the song, then refreshes the list and saves the albums. Every
 * handler swallows its exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models;

namespace MusicApp
{
    public partial class TagAlbumsWin : Window
    {
        private MainWindow _MainWin;
        private ObservableCollection<AlbumInfo> _ListAlbums;
        private MusicFileData _SelectedSong;
        private bool _IsDialogWin;
        private AlbumManager albumManager = AlbumManager.GetInstance;
        private Configuration config = Configuration.GetInstance;

        public TagAlbumsWin()
        {
            // With this constructor _IsDialogWin stays false, so the shade is shown, and
            // _SelectedSong stays null, so the list is never filled.
            InitializeComponent();
            InitializeSettings();
        }

        public TagAlbumsWin(MusicFileData song, bool IsDialogWin = false)
        {
            InitializeComponent();
            // This must be set before InitializeSettings, because that method reads it to decide
            // whether to show the shade.
            _IsDialogWin = IsDialogWin;
            InitializeSettings();
            try
            {
                _SelectedSong = song;
                _IsDialogWin = IsDialogWin;
                RefreshList();
            }
            catch (Exception)
            {
            }
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                if (!_IsDialogWin)
                {
                    _MainWin.GridShade.Visibility = Visibility.Visible;
                }
                _ListAlbums = new ObservableCollection<AlbumInfo>();
            }
            catch (Exception)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
                DialogResult = false;
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // This runs on every close, in dialog mode or not.
                albumManager.ResetSelectedStatus();
                if (!_IsDialogWin)
                {
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        private void RefreshList()
        {
            try
            {
                // The collection is null only when InitializeSettings threw before creating it.
                if (_ListAlbums == null)
                {
                    ShowNoAlbumMsg(false);
                    return;
                }

                // Clearing first means each refresh starts from the manager's current album list.
                // If a later step throws, the list stays partly filled.
                _ListAlbums.Clear();
                // With three albums, the no-albums panel is hidden and all three are added with
                // their Status recomputed.
                if (albumManager.Albums.Count > 0)
                {
                    ShowNoAlbumMsg(true);
                    foreach (AlbumInfo album in albumManager.Albums)
                    {
                        // Status is true exactly when the album's TaggedSongs contains the
                        // selected song's id. A null _SelectedSong throws here, and the catch
                        // below swallows it.
                        album.Status = album.TaggedSongs.Contains(_SelectedSong.SongId);
                        _ListAlbums.Add(album);
                        _SelectedSong.AssociatedWithAlbum = true;
                    }
                    // The same collection instance is assigned again after each refresh.
                    ListAlbums.ItemsSource = _ListAlbums;
                }
                else
                {
                    ShowNoAlbumMsg(false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passing true hides the no-albums panel, and passing false shows it.
        /// </summary>
        private void ShowNoAlbumMsg(bool shouldHide)
        {
            try
            {
                GridNoAlbums.Visibility = shouldHide ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window that was opened with ShowDialog.
                DialogResult = false;
            }
            catch (Exception)
            {
            }
        }

        private async void ChkTagUntagAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                AlbumInfo album = checkBox?.DataContext as AlbumInfo;
                if (album == null)
                {
                    return;
                }

                // The album's Status at click time picks the operation: true tags the song and
                // false untags it. Either call reports whether anything changed.
                bool changed = album.Status
                    ? albumManager.TagSong(album, _SelectedSong)
                    : albumManager.UntagSong(album, _SelectedSong);

                // When nothing changed, the list is not refreshed and nothing is saved. The
                // refresh runs before the awaited save, so the list updates before the save
                // finishes.
                if (changed)
                {
                    RefreshList();
                    await albumManager.SaveAlbums();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
