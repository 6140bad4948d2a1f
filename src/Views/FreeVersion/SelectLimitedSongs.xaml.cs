using MusicApp.Models;
using System;
using System.Linq;
using System.Windows;

namespace MusicApp.Views.FreeVersion
{
    /// <summary>
    /// Interaction logic for SelectLimitedSongs.xaml. A free user keeps at most AppInfo.MaxFreeSongs
    /// songs enabled: this window lists the library (config._Songs), starting from the enabled
    /// ones, and on OK sets each song's IsEnabled to its selection. The caller then saves it with
    /// SaveIsEnabledStatusInDB. When the licence is being removed the choice cannot be skipped.
    /// </summary>
    public partial class SelectLimitedSongs : Window
    {
        Configuration config = Configuration.GetInstance;

        public SelectLimitedSongs(bool forceRemoveLicenseData)
        {
            InitializeComponent();
            try
            {
                Owner = Application.Current.MainWindow;
                BtnCancel.Visibility = forceRemoveLicenseData ? Visibility.Collapsed : Visibility.Visible;
                // While forced, the close box and Alt+F4 don't end the choice either: only OK closes.
                if (forceRemoveLicenseData)
                    Closing += (s, e) => e.Cancel = DialogResult != true;
                TxtTitle.Text = $"The Free version keeps {AppInfo.MaxFreeSongs} songs. Select the songs you want to keep.";
                ListSongs.ItemsSource = config._Songs;
                foreach (var song in config._Songs.Where(s => s.IsEnabled).Take(AppInfo.MaxFreeSongs))
                {
                    ListSongs.SelectedItems.Add(song);
                }
                UpdateCount();
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateCount()
        {
            int count = ListSongs.SelectedItems.Count;
            TxtCount.Text = $"{count} of {AppInfo.MaxFreeSongs} selected";
            BtnOk.IsEnabled = count > 0 && count <= AppInfo.MaxFreeSongs;
        }

        private void ListSongs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateCount();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var song in config._Songs)
                {
                    song.IsEnabled = ListSongs.SelectedItems.Contains(song);
                }
                DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
