using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MusicApp.Models;

namespace MusicApp
{
    /// <summary>
    /// Tags several songs into albums at once. An album starts ticked when it holds every selected
    /// song. On Save, each ticked album gets all the songs, and each album that was ticked and no
    /// longer is loses them; the dialog then closes with true.
    /// </summary>
    public partial class TagMultipleSongAlbumsWin : Window
    {
        private MainWindow _MainWin;
        private ObservableCollection<AlbumInfo> _ListAlbums = new ObservableCollection<AlbumInfo>();
        private List<AlbumInfo> _AlbumsTaggedAtStart = new List<AlbumInfo>();
        private List<MusicFileData> _SelectedSongs;
        private AlbumManager albumManager = AlbumManager.GetInstance;

        public TagMultipleSongAlbumsWin(List<MusicFileData> songs)
        {
            InitializeComponent();
            _SelectedSongs = songs ?? new List<MusicFileData>();
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                _MainWin.GridShade.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
            RefreshList();
        }

        private void RefreshList()
        {
            try
            {
                _ListAlbums.Clear();
                foreach (AlbumInfo album in albumManager.Albums)
                {
                    album.Status = _SelectedSongs.Count > 0 && _SelectedSongs.All(s => album.TaggedSongs.Contains(s.SongId));
                    if (album.Status)
                    {
                        _AlbumsTaggedAtStart.Add(album);
                    }
                    _ListAlbums.Add(album);
                }
                ListAlbums.ItemsSource = _ListAlbums;
                GridNoAlbums.Visibility = _ListAlbums.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnSave.IsEnabled = false;
                foreach (AlbumInfo album in _ListAlbums)
                {
                    foreach (MusicFileData song in _SelectedSongs)
                    {
                        if (album.Status)
                        {
                            albumManager.TagSong(album, song);
                        }
                        else if (_AlbumsTaggedAtStart.Contains(album))
                        {
                            albumManager.UntagSong(album, song);
                        }
                    }
                }
                await albumManager.SaveAlbums();
                DialogResult = true;
            }
            catch (Exception)
            {
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
                albumManager.ResetSelectedStatus();
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
    }
}
