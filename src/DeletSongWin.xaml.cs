/*
 * A confirmation dialog for deleting a list of songs, shading the main window while it is open. On
 * confirm it runs the deletion on a background task. For each song it removes the cloud copy when
 * a drive is connected, untags the song from albums, drops it from the configuration, recycles its
 * local file, deletes its versions, and removes its database details. Album changes are then saved
 * once. The shared field `_deletepath` carries the current song's path from the loop into
 * `PrepareCloudDriveTodeleteSong`, so the assignment must come before that call.
 */
using MusicApp.Views;
using MusicApp.Models.CloudDrives;
using MusicApp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using MusicApp;
using MusicApp.Models.VersionModel;
using MaterialDesignThemes.Wpf;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for DeleteSongWin.xaml
    /// </summary>
    public partial class DeleteSongWin : Window
    {
        #region [Private Variables]

        /// <summary>
        /// Application-wide singletons; `config` supplies the song list, the connected drive option
        /// and the SQLite manager used throughout the deletion.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        private AlbumManager albumManager = AlbumManager.GetInstance;
        private Models.CloudDrives.CloudManager cloudManager = Models.CloudDrives.CloudManager.GetInstance;
        /// <summary>
        /// Set in `InitializeSettings`; its `GridShade` overlay is shown while the dialog is open
        /// and hidden again on close, cancel or window closing.
        /// </summary>
        private MainWindow _MainWin;
        private List<MusicFileData> _FilesToDelete;
        private bool _isVersion;
        /// <summary>
        /// Path of the song being processed in the current loop pass, read later by
        /// `PrepareCloudDriveTodeleteSong`.
        /// </summary>
        private string _deletepath = string.Empty;
        #endregion [Private Variables]
        /// <summary>
        /// Assigned in `DeleteVersion` according to the connected drive; it is not reset between
        /// versions, so it keeps the last manager created.
        /// </summary>
        public ICloudDrive cloudDrive
        {
            get;
            private set;
        }

        #region [Constructor]
        public DeleteSongWin()
        {
            InitializeComponent();
            InitializeSettings();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the window is built and shaded first; with
        /// that constructor alone `_FilesToDelete` stays null and saving just closes the dialog.
        /// `isVersion` only changes the warning text.
        /// </summary>
        public DeleteSongWin(List<MusicFileData> filesToDelete, bool isVersion) : this()
        {
            _FilesToDelete = filesToDelete;
            _isVersion = isVersion;
            if (_isVersion)
            {
                this.deleteText.Text = "You have selected one or more songs with versions. Deleting a song with Versions will also delete all Versions of the song! Do you wish to proceed?";
            }
        }
        #endregion [Constructor]

        #region [Private Methods]

        /// <summary>
        /// Making the main window the `Owner` keeps this dialog above it. If the main window is not
        /// a `MainWindow`, `_MainWin` is null, and the exception from the shade line is caught so
        /// no shade appears.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                _MainWin.GridShade.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Setting `DialogResult` to false closes a dialog opened with `ShowDialog` and reports
        /// cancellation to the caller.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
                this.DialogResult = false;
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
                this.DialogResult = false;
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Disables the buttons, deletes every song on a worker thread, saves albums, then closes
        /// the dialog with `true`. If anything throws, the exception is caught and `DialogResult`
        /// is not set.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool shouldRefresh = false , res = false;
                this.ShowHideProgress(true);
                if (_FilesToDelete != null && _FilesToDelete.Count > 0)
                {
                    // The loop runs off the UI thread, so UI work in
                    // `PrepareCloudDriveTodeleteSong` goes through the dispatcher.
                    await Task.Run(async () =>
                    {
                        foreach (var item in _FilesToDelete)
                        {
                            if (config.ConnectedCloudDrive != CloudDriveOptions.None)
                            {
                                _deletepath = item.FilePath;
                                // A song with no local path but a cloud file id is deleted by id
                                // through a `GoogleDriveManager`, whichever drive is connected.
                                if (item.FilePath == null || item.FilePath == string.Empty)
                                {
                                    if (item.CloudFileId != null)
                                    {
                                        var googledriveManager = new GoogleDriveManager();
                                        await googledriveManager.DeleteFile(item.CloudFileId);
                                    }
                                }
                                await this.PrepareCloudDriveTodeleteSong();
                                // The result of `DeleteSong` does not gate the next steps.
                                // Versions and database details are deleted even when it returns
                                // false.
                                res = DeleteSong(item);
                                await this.DeleteVersion(item);
                                await config._SqliteManager.DeleteSongDetailsAsync(item.SongId);
                                if (res)
                                {
                                    shouldRefresh = false;
                                }
                            }
                            else
                            {
                                res = DeleteSong(item);
                                await this.DeleteVersion(item);
                                await config._SqliteManager.DeleteSongDetailsAsync(item.SongId);
                                if (res)
                                {
                                    shouldRefresh = false;
                                }
                            }
                        }
                    });
                    // DeleteSong untags the songs from the albums in memory; this stores that.
                    await albumManager.SaveAlbums();
                }
                if (shouldRefresh)
                {
                    _MainWin?.SongView?.UpdateDisplaySongList(false);
                }
                this.ShowHideProgress(false);
                // Closes the dialog and reports true to the code that opened it.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Creates a manager only for Google Drive or Dropbox; other options return false. The
        /// manager is authenticated, then an `UploadSongView` built over the enabled songs deletes
        /// the cloud file at `_deletepath`. Returns true only when a manager existed and nothing
        /// threw.
        /// </summary>
        public async Task<bool> PrepareCloudDriveTodeleteSong()
        {
            ICloudDrive _DriveManager;
            bool res = false;
            try
            {
                _DriveManager = null;
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    _DriveManager = new GoogleDriveManager();
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    _DriveManager = new DropBoxManager();
                }
                else
                {
                    _DriveManager = null;
                }
                if (_DriveManager != null)
                {
                    await _DriveManager.AuthenticateDrive();
                    // `Invoke` blocks the worker thread until the UI thread has built the view and
                    // requested the deletion, because the view must be created on the dispatcher
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UploadSongView uploadSongView = new UploadSongView(config._Songs.Where(x=>x.IsEnabled==true).ToList(), _DriveManager);
                        uploadSongView.Deletesongincloud(_deletepath);
                    });
                    res = true;
                }
            }
            catch (Exception ex)
            {
                   
            }
            return res;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the song's version rows. For each row it recycles the local file if present,
        /// deletes the cloud file by id through the connected drive's manager, and removes the
        /// version rows. Returns true once the loop finishes, including when there are no versions
        /// or a cloud delete returned false. Returns false only if something threw.
        /// </summary>
        private async Task<bool> DeleteVersion(MusicFileData musicFileData)
        {
            bool res = false;
            try
            {
                 List<VersionData> versionData = config._SqliteManager.GetDataFromVersionmusictable(musicFileData.SongId);
                foreach (var item in versionData)
                {
                    if (System.IO.File.Exists(item.FilePath))
                    {
                        // Moves the file to the recycle bin instead of deleting it permanently; a
                        // dialog appears only if the operation fails.
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(item.FilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    }
                    if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                    {
                        cloudDrive = new GoogleDriveManager();
                    }
                    else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                    {
                         cloudDrive = new DropBoxManager();
                    }
                    else if (config.ConnectedCloudDrive == CloudDriveOptions.OneDrive)
                    {
                        cloudDrive = new OneDriveManager();
                    }
                    if (cloudDrive != null)
                    {
                        res = await cloudDrive.DeleteFile(item.CloudFileId);
                        
                    }
                    // Deletes all version rows for the song id, not only this item's row, and runs
                    // once per version.
                    await config._SqliteManager.DeleteVersionDetailsAsync(musicFileData.SongId);


                }
                res = true;
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Untags the song from all albums in memory first, even if the later removal fails. Only
        /// when `config.RemoveFileData` succeeds is the file recycled and the song removed from
        /// `config._Songs`, which is the one case that returns true.
        /// </summary>
        private  bool DeleteSong(MusicFileData song)
        {
            bool res = false;
            try
            {
                albumManager.UntagSongFromAllAlbums(song);
                if (config.RemoveFileData(song))
                {
                    if (System.IO.File.Exists(song.FilePath))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(song.FilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    }
                    config._Songs.Remove(song);
                    res = true;
                }

            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Adds a MaterialDesign `DialogHost` whose identifier lets `DialogHost.Show` calls naming
        /// "WinDialogHost7" display content inside this window's root grid.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost7";
                this.RootGrid.Children.Add(dialogHost);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows an indeterminate progress bar and disables both buttons while work runs, so the
        /// user cannot confirm twice or cancel mid-deletion. Passing false restores both buttons
        /// and hides the bar.
        /// </summary>
        private void ShowHideProgress(bool shouldShow)
        {
            try
            {
                if (shouldShow)
                {
                    this.AppProgress.Visibility = Visibility.Visible;
                    this.AppProgress.IsIndeterminate = true;
                    BtnSave.IsEnabled = false;
                    BtnCancel.IsEnabled = false;
                }
                else
                {
                    BtnSave.IsEnabled = true;
                    BtnCancel.IsEnabled = true;
                    this.AppProgress.Visibility = Visibility.Hidden;
                    this.AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception ex)
            {

            }

        }
        #endregion [Private Methods]
    }
}
