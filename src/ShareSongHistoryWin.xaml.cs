/*
 * Shows the current user's shared-song history from the server, newest first, and lets the user
 * copy or open a song's share link or unshare it. On load it adds a DialogHost to RootGrid, then
 * fetches only when a cloud drive is connected and the configuration marks the user as registered.
 * UpdateStatus switches between the list and an empty-state text. Unsharing asks for confirmation
 * through the dialog host, revokes access on the connected drive when the record has a file share
 * id and a recipient, tells the server, and then removes the row. Exceptions are swallowed
 * throughout, and the progress overlay is hidden again in finally blocks.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.APIModels;
using MusicApp.Models.CloudDrives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for ShareSongHistoryWin.xaml
    /// </summary>
    public partial class ShareSongHistoryWin : Window
    {
        #region ***** Variables *****
        /// <summary>
        /// Owner window; the `as` cast leaves it null when the main window is not a MainWindow.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Bound as ListHistory.ItemsSource after a fetch; the unshare handler removes rows from
        /// it, so they disappear from the list.
        /// </summary>
        private ObservableCollection<ReqSongShareHistory> _History;
        /// <summary>
        /// One HTTP client per window, shared by the history and unshare requests.
        /// </summary>
        private HttpCom _client;
        /// <summary>
        /// Assigned anew on each unshare by InitiailizeCloudDrive; keeps its previous value when
        /// the configured drive matches neither known option.
        /// </summary>
        private ICloudDrive _DriveManager;
        private Configuration config = Configuration.GetInstance;
        #endregion

        #region ***** Constructor *****
        public ShareSongHistoryWin()
        {
            InitializeComponent();
            InitializeSettings();
        }
        #endregion

        #region ***** Methods *****
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;

                _History = new ObservableCollection<ReqSongShareHistory>();
                _client = new HttpCom();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The dialog host is added first so that later confirmation dialogs can find it;
        /// UpdateStatus runs only in the connected branch, so otherwise only the text changes.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();

                if (config.ConnectedCloudDrive != CloudDriveOptions.None)
                {
                    await FetchShareSongHistory();
                    UpdateStatus();
                }
                else
                {
                    TxtNoSong.Text = "Not connected to any Cloud Drive." + Environment.NewLine + "Please go to Cloud Drive section and login.";
                }
            }
            catch (Exception) { }
        }

        private async Task<bool> FetchShareSongHistory()
        {
            bool result = false;

            try
            {
                TxtStatus.Text = "Fetching history";
                // The argument is shouldHide, so false shows the progress overlay.
                ShowHideProgress(false);

                if (config.IsRegistered)
                {
                    // Cleared before each fetch so that repeated fetches do not duplicate rows.
                    _History.Clear();
                    // Set before the request so that this is the empty-state text if the server
                    // returns no entries.
                    TxtNoSong.Text = "No song shared so far.";
                    List<ReqSongShareHistory> shareHistory = await _client.GetShareHistory(new ReqShareHistory
                    {
                        Email = config.Email
                    });
                    // OrderByDescending is deferred, so the sort by SharedOnDT, newest first, runs
                    // only when the foreach below enumerates it.
                    IOrderedEnumerable<ReqSongShareHistory> sortedHistory = shareHistory.OrderByDescending(x => x.SharedOnDT);

                    if (shareHistory != null)
                    {
                        foreach (ReqSongShareHistory item in sortedHistory)
                        {
                            // Unescapes percent-encoding, e.g. "My%20Song" becomes "My Song"; a
                            // null or empty name gets a placeholder, and so does an empty genre.
                            item.SongName = !string.IsNullOrEmpty(item.SongName) ? Uri.UnescapeDataString(item.SongName) : "Unnamed song";
                            item.GenreName = !string.IsNullOrEmpty(item.GenreName) ? Uri.UnescapeDataString(item.GenreName) : "Blank";

                            _History.Add(item);
                        }
                        ListHistory.ItemsSource = _History;
                    }
                    // True is returned only on the registered path; otherwise result stays false.
                    return true;
                }
                else
                {
                    TxtNoSong.Text = "Please activate subscription to use song sharing feature.";
                }
            }
            catch (Exception) { }
            finally
            {
                ShowHideProgress(true);
            }
            return result;
        }

        /// <summary>
        /// The parameter is inverted relative to its effect: false makes the overlay visible and
        /// true collapses it.
        /// </summary>
        private void ShowHideProgress(bool shouldHide)
        {
            try
            {
                if (shouldHide == false)
                {
                    GridShowProgress.Visibility = Visibility.Visible;
                }
                else
                {
                    GridShowProgress.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called after a fetch and after each unshare, so the empty-state text appears once the
        /// last row is removed.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                if (_History.Count > 0)
                {
                    TxtNoSong.Visibility = Visibility.Collapsed;
                    ListHistory.Visibility = Visibility.Visible;
                }
                else
                {
                    TxtNoSong.Visibility = Visibility.Visible;
                    ListHistory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// One handler serves every row's button; the row's record comes from the button's
        /// DataContext.
        /// </summary>
        private async void BtnUnshareSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    Button btn = sender as Button;
                    if (btn != null)
                    {
                        ReqSongShareHistory currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            string message = "Are you sure you wish to unshare this song?";
                            var feedback = await ShowDialogMessage(new YesNoMsgBox("Unshare song", message, false, true, false, false, false, false));
                            // ShowDialogMessage returns false when the dialog cannot be shown, so
                            // that case is treated the same as No.
                            if ((bool)feedback)
                            {
                                TxtStatus.Text = "Unsharing song";
                                ShowHideProgress(false);
                                // The drive-side revoke needs both the share id and the recipient;
                                // the server-side unshare below runs either way.
                                if (!string.IsNullOrEmpty(currentSong.CloudFileShareId) && !string.IsNullOrEmpty(currentSong.SharedToEmail))
                                {
                                    await UnshareSongFromDrive(currentSong.CloudFileShareId, currentSong.SharedToEmail);
                                }
                                await _client.SongUnshare(new ReqSongUnshare
                                {
                                    Email = config.Email,
                                    SongSharingCode = currentSong.SharingCode
                                });
                                ShowHideProgress(true);
                                message = "Song unshared successfully.";
                                await ShowDialogMessage(new YesNoMsgBox("Unshare song", message, false, false, true, false, false, false));
                                // Removed only after the success dialog is closed, so the row
                                // stays visible while that dialog is open.
                                _History.Remove(currentSong);

                                UpdateStatus();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Hides the overlay on every exit, including a declined confirmation or an
                // exception.
                ShowHideProgress(true);
            }
        }

        /// <summary>
        /// Chooses the drive manager from the current configuration each time and authenticates it
        /// before UnshareSongFromDrive uses it.
        /// </summary>
        private void InitiailizeCloudDrive()
        {
            try
            {
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    _DriveManager = new GoogleDriveManager();
                    _DriveManager.AuthenticateDrive();
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    _DriveManager = new DropBoxManager();
                    _DriveManager.AuthenticateDrive();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Exceptions from authentication or unsharing are swallowed here, so a drive failure does
        /// not stop the caller from sending the server-side unshare.
        /// </summary>
        private async Task<bool> UnshareSongFromDrive(string cloudFileId, string sharedToEmail)
        {
            bool res = false;
            try
            {
                InitiailizeCloudDrive();
                if (_DriveManager != null)
                {
                    await _DriveManager.UnShareFile(cloudFileId, sharedToEmail);
                    return res;
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// The link is a fixed base address with the song's SharingCode appended;
        /// BtnOpenSharedLink_Click builds the same link.
        /// </summary>
        private void BtnCopyLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    Button btn = sender as Button;
                    if (btn != null)
                    {
                        ReqSongShareHistory currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            Clipboard.SetText("https://admin.musicshare.example/songShare?id=" + currentSong.SharingCode);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private void BtnOpenSharedLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    Button btn = sender as Button;
                    if (btn != null)
                    {
                        ReqSongShareHistory currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            System.Diagnostics.Process.Start("https://admin.musicshare.example/songShare?id=" + currentSong.SharingCode);
                        }
                    }
                }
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

        /// <summary>
        /// The host has to be in RootGrid's tree before DialogHost.Show can find it by the
        /// identifier "WinDialogHost11", which is why Window_Loaded calls this first.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost
                {
                    Identifier = "WinDialogHost11"
                };
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the value the dialog was closed with, or false when Show throws.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost11");
            }
            catch (Exception) { }

            return false;
        }
        #endregion
    }
}
