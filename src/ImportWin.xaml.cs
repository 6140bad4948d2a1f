/*
 * A window with two choices: import existing data, which reloads songs, albums, genres and app
 * settings in a fixed order and marks each entry in a bound list as it finishes, or start fresh,
 * which deletes the app data folder and restarts the app. Setup seeds four list entries, and
 * PerformRestore walks them in insertion order with a two-second pause after each. PerformRestore
 * is public and can run without the window being shown. Almost every handler swallows exceptions,
 * so failures reach the user only through PerformRestore's bool result or an explicit message box.
 */
using MusicApp.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for ImportWin.xaml
    /// </summary>
    public partial class ImportWin : Window
    {
        #region ***** Variables *****
        /// <summary>
        /// Owner window taken from Application.Current.MainWindow; the `as` cast leaves it null
        /// when the main window is not a MainWindow.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Backing collection for ListRestoreItems, created once and filled with four entries;
        /// PerformRestore iterates it in insertion order.
        /// </summary>
        private ObservableCollection<RestoreItemModel> _ListRestoreItems;
        /// <summary>
        /// Shared configuration singleton, used both by the restore steps and by the start-fresh
        /// path to close and reopen its connection.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        #endregion

        #region ***** Constructor *****
        public ImportWin()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it assigns ItemsSource on the XAML-declared
            // ListRestoreItems.
            InitializeSettings();
        }
        #endregion

        #region ***** Methods *****
        /// <summary>
        /// Any exception is swallowed, so a failure partway through leaves the later steps undone,
        /// for example a list with no entries.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;

                _ListRestoreItems = new ObservableCollection<RestoreItemModel>();
                ListRestoreItems.ItemsSource = _ListRestoreItems;

                // The collection is bound before it is filled, so each entry appears in the list
                // as it is added.
                initializeRestoreItems();
            }
            catch (Exception) { }
        }

        private void initializeRestoreItems()
        {
            try
            {
                // ItemType alone selects the branch in PerformRestore; ItemName and ImageName are
                // display values only.
                _ListRestoreItems.Add(new RestoreItemModel { ItemName = "Songs", ImageName = "Music", ItemType = ItemType.Songs });
                _ListRestoreItems.Add(new RestoreItemModel { ItemName = "Albums", ImageName = "Album", ItemType = ItemType.Albums });
                _ListRestoreItems.Add(new RestoreItemModel { ItemName = "Genre", ImageName = "MusicNote", ItemType = ItemType.Genre });
                _ListRestoreItems.Add(new RestoreItemModel { ItemName = "App Settings", ImageName = "Cog", ItemType = ItemType.AppSettings });
            }
            catch (Exception) { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception) { }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Routes the closing event through the cancel handler, passing nulls that the handler
        /// never reads.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            BtnCancel_Click(null, null);
        }

        private async void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProgress(true);
            }
            catch (Exception) { }
            finally
            {
                ShowProgress(false);
            }
        }

        /// <summary>
        /// Only true is acted on, switching AppProgress to indeterminate; false leaves the bar as
        /// it is, and BtnContinue_Click resets IsIndeterminate itself after a failed restore.
        /// </summary>
        private void ShowProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    AppProgress.IsIndeterminate = true;
                }
            }
            catch (Exception) { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Perform resoring from exported backup
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PerformRestore()
        {
            // Stays false unless every entry completes; an exception in any step jumps to the
            // catch and the method returns false.
            bool res = false;
            try
            {
                ShowProgress(true);

                foreach (RestoreItemModel item in _ListRestoreItems)
                {
                    if (item.ItemType == ItemType.Songs)
                    {
                        // ShowDialog blocks until the scan window closes, so the song count logged
                        // next reflects the scan; only songs with IsEnabled set are counted.
                        ScanMusicDbWin scanMusicDbWin = new ScanMusicDbWin(false, true);
                        scanMusicDbWin.ShowDialog();
                        Logger.Log("Import", string.Format("Songs Found: {0}", config._Songs.Where(x => x.IsEnabled).ToList().Count));

                        item.Status = ItemStatus.Success;
                    }
                    else if (item.ItemType == ItemType.Albums)
                    {
                        // Awaited so the album count logged next is taken after the albums are
                        // loaded.
                        await AlbumManager.GetInstance.GetAlbums();
                        Logger.Log("Import", string.Format("Albums Found: {0}", AlbumManager.GetInstance.Albums.Count));

                        item.Status = ItemStatus.Success;
                    }
                    else if (item.ItemType == ItemType.Genre)
                    {
                        config.GetGenre();
                        Logger.Log("Import", string.Format("Genre Found: {0}", config.Genre.Count));

                        item.Status = ItemStatus.Success;
                    }
                    else
                    {
                        // Every type other than Songs, Albums and Genre lands here; the three
                        // loads run in this order and nothing is logged.
                        config.GetSettings();
                        config.GetLicenseSettings();
                        config.GetTimeZoneData();
                        item.Status = ItemStatus.Success;
                    }
                    // Runs after every entry, so the four seeded entries add at least eight
                    // seconds to a restore.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }

                // Setting DialogResult closes the window when it was opened with ShowDialog. App
                // runs the restore without showing the window, and then there is nothing to close.
                if (this.IsVisible)
                {
                    this.DialogResult = true;
                }
                res = true;
            }
            catch (Exception) { }
            return res;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button can start a drag; DragMove needs the left button held down.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            try
            {
                Point loc = Mouse.GetPosition(sender as IInputElement);
                // Dragging is allowed only when the pointer is within 50 device-independent units
                // of the top of the sender.
                if (loc.Y < 50)
                {
                    DragMove();
                }
            }
            catch (Exception) { }
        }

        private void AddAndInitializeDialogHost()
        {
            try
            {
                _ = new MaterialDesignThemes.Wpf.DialogHost
                {
                    Identifier = "WinDialogHost8"
                };
            }
            catch (Exception) { }
        }

        /// <summary>
        /// DialogHost.Show finds the host by its identifier; if that throws, false is returned,
        /// which a caller casting to bool reads as No.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                var msg = await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost8");
                return msg;
            }
            catch (Exception) { }

            return false;
        }

        private async void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An unchecked or indeterminate radio button (null) counts as not checked and
                // takes the start-fresh path.
                if (RadioImportData.IsChecked.GetValueOrDefault())
                {
                    GridRestoreContent.Visibility = Visibility.Visible;
                    GridRestoreMessage.Visibility = Visibility.Collapsed;
                    // PerformRestore returns false only when an exception escaped one of its
                    // steps; the bar is then stopped and the user is told.
                    if (!await PerformRestore())
                    {
                        AppProgress.IsIndeterminate = false;
                        MessageBox.Show(this, "The existing data could not be imported.", "Import failed");
                    }
                }
                else
                {
                    // Choosing "start fresh" closes the configuration connection before deleting
                    // the app data folder recursively, so no open handle blocks the delete. The
                    // app then restarts. If a locked file stops the delete, the connection is
                    // opened again and the user is told.
                    if (Directory.Exists(AppInfo.AppDataDirPath) == true)
                    {
                        config.CloseConnection();
                        try
                        {
                            Directory.Delete(AppInfo.AppDataDirPath, true);
                        }
                        catch (Exception ex)
                        {
                            config.OpenConnection();
                            MessageBox.Show(this, "The app data could not be deleted: " + ex.Message, "Start fresh failed");
                            return;
                        }
                        Utility.RestartApp();
                    }

                    // Reached directly when the app data folder does not exist; setting
                    // DialogResult to false closes the window when it was opened with ShowDialog.
                    GridRestoreContent.Visibility = Visibility.Collapsed;
                    GridRestoreMessage.Visibility = Visibility.Visible;
                    this.DialogResult = false;
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
