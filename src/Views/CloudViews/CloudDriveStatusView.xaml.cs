using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MusicApp.Views.CloudViews
{
    /// <summary>
    /// Interaction logic for CloudDriveStatusView.xaml
    /// </summary>
    public partial class CloudDriveStatusView : Page, IDisposable
    {
        private ICloudDrive _DriveManager;
        private readonly Configuration config = Configuration.GetInstance;
        private readonly CloudManager cloudManager = CloudManager.GetInstance;
        private MainWindow _MainWin;
        private Timer durationTimer;
        private bool _LoadOnce = true;
        /// <summary>
        /// Shown in messages until InitiailizeCloudDrive replaces it with the connected drive's
        /// name.
        /// </summary>
        private string _DriveName = "Cloud Drive";
        public CloudDriveStatusView()
        {
            InitializeComponent();
            InitializeSettings();
            InitiailizeCloudDrive();
            cloudManager.SyncStatusHandler += CloudSyncStatus;
            CloudDriveSyncControl.ControlHandler += CloudDriveSyncControlActionHandler;
        }
        public void Dispose()
        {
            try
            {
                // The cloud manager is a shared instance. Without unsubscribing here, it would
                // keep this page alive and keep calling it.
                if (cloudManager?.SyncStatusHandler != null)
                {
                    cloudManager.SyncStatusHandler -= CloudSyncStatus;
                }
                durationTimer?.Stop();
                durationTimer?.Dispose();
            }
            catch (Exception) { }
        }

        private void CloudSyncStatus(object sender, CloudManagerSyncStatus e)
        {
            try
            {
                Logger.Log("CloudDriveStatusView > CloudSyncStatus",e.SyncStatus.ToString());
                Logger.Log("TotalSongs",e.TotalSongs.ToString());
                // The UI update is queued to the dispatcher, so the "Finished" log below is
                // written after queuing, not after the update runs.
                Dispatcher.BeginInvoke(new Action(() =>
                {

                    InitiailizeProcess();
                    CloudDriveSyncControl.UpdateStatus(e);
                }));
                Logger.Log("TotalSongs", "Finished");
            }
            catch (Exception) { }
        }

        private void InitiailizeCloudDrive()
        {
            try
            {
                // The constructor calls InitializeSettings first, which sets this to false, and
                // then this method, which sets it to true. Page_Loaded resets it to false after a
                // successful connection.
                cloudManager.ShowCloudInProgress(true);
                // Any option other than GoogleDrive or DropBox, including None, gets a
                // OneDriveManager.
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
                    _DriveManager = new OneDriveManager();
                }
                _DriveName = Utility.GetCloudDriveName(config.ConnectedCloudDrive);
            }
            catch (Exception) { }
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                cloudManager.ShowCloudInProgress(false);
                TglEnableAutoSync.IsChecked = config.IsAutoSyncEnabled;
                var AutoSyncDurations = Utility.AutoSyncDurationInMinutes;
                CmbSyncDuration.ItemsSource = AutoSyncDurations;
                if (CmbSyncDuration.Items != null)
                {
                    // If no listed duration matches the saved value, FirstOrDefault gives null and
                    // IndexOf gives -1. That leaves nothing selected, and the selection handler
                    // then does nothing.
                    CmbSyncDuration.SelectedIndex = AutoSyncDurations.IndexOf(AutoSyncDurations.FirstOrDefault(i => i.DurationInMins == config.AutoSyncDurationInMins));
                }
                if (config.IsAutoSyncEnabled)
                {
                    // Called directly with null event args so the timer starts from the saved
                    // duration. The handler is attached only afterwards, which keeps setting
                    // SelectedIndex above from firing it and saving the settings a second time.
                    CmbSyncDuration_SelectionChanged(CmbSyncDuration, null);
                }
                UpdateSyncDurationSection();
                CmbSyncDuration.SelectionChanged += CmbSyncDuration_SelectionChanged;
            }
            catch (Exception) { }
        }

        private void CmbSyncDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected. In that case the setting and any
                // running timer stay unchanged.
                if (CmbSyncDuration.SelectedIndex >= 0)
                {
                    var model = CmbSyncDuration.Items[CmbSyncDuration.SelectedIndex] as AutoSyncDurationModel;
                    if (model != null)
                    {
                        config.AutoSyncDurationInMins = model.DurationInMins;
                        config.SaveSettings();
                        // Stop and dispose the previous timer first so that only one timer
                        // triggers auto sync. Otherwise each selection change would add another
                        // sync schedule.
                        if (durationTimer != null)
                        {
                            durationTimer.Stop();
                            durationTimer.Dispose();
                        }
                        durationTimer = new Timer();
                        // Minutes to milliseconds, e.g. 15 minutes gives 15 * 60 * 1000 = 900000
                        // ms.
                        durationTimer.Interval = (model.DurationInMins * 60) * 1000;
                        durationTimer.AutoReset = true;
                        durationTimer.Elapsed += TimerElapsedHandler;
                        durationTimer.Start();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The handler is async void, so every exception is caught here and none escapes the timer
        /// callback.
        /// </summary>
        private async void TimerElapsedHandler(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!config.IsAutoSyncEnabled)
                {
                    return;
                }
                // Elapsed comes on a thread-pool thread; the sync touches the page, so it runs on
                // the UI thread.
                await Dispatcher.Invoke(async () =>
                {
                    await AutoSync(sender, null);
                    await LastSyncStatus();
                });
            }
            catch (Exception) { }
        }

        private void UpdateSyncDurationSection()
        {
            try
            {
                if (config.IsAutoSyncEnabled)
                {
                    CmbSyncDuration.IsEnabled = true;
                }
                else
                {
                    CmbSyncDuration.IsEnabled = false;
                }
            }
            catch (Exception) { }
        }
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the page is shown again. Only the first load connects
                // to the drive; later loads only refresh the last sync text.
                if (_LoadOnce)
                {
                    _LoadOnce = false;
                    // While a sync is already running, the shade and sync control stay visible
                    // (they are visible by default in the XAML) and show Initializing. The drive
                    // status is not fetched in this case.
                    if (cloudManager.IsAlreadyRunning)
                    {
                        Logger.Log("CloudDriveStatus", "Cloud manager is already running ");
                        CloudDriveSyncControl.UpdateStatus(new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal,false) { SyncStatus = AutoSyncStateOptions.Initializing });
                        return;
                    }
                    // Hide the sync overlay that the XAML shows by default before connecting.
                    GridShade.Visibility = Visibility.Collapsed;
                    CloudDriveSyncControl.Visibility = Visibility.Collapsed;
                    if (await UpdateCloudDriveStatus())
                    {
                        cloudManager.ShowCloudInProgress(false);
                        UpdateLastSyncStatus();
                    }
                }
                else
                {
                    UpdateLastSyncStatus();
                }
            }
            catch (Exception) { }
        }

        private void UpdateLastSyncStatus()
        {
            try
            {

                if (config.LastSyncDt != null)
                {
                    TxtLastBackupDt.Text = config.LastSyncDt.Value.ToString("dd-MMMM-yyyy, HH:mm:ss");
                }
            }
            catch (Exception) { }
        }

        private void ShowNoBackupDetails()
        {
        }

        private async Task<bool> UpdateCloudDriveStatus()
        {
            bool res = false;
            try
            {
                TxtStatus.Text = "Connecting to '" + _DriveName + "'";
                BtnRetry.Visibility = Visibility.Collapsed;
                BtnOk.Visibility = Visibility.Collapsed;
                GridDriveStatus.Visibility = Visibility.Collapsed;
                GridShowProgress.Visibility = Visibility.Visible;
                AppProgressInitialize.IsIndeterminate = true;
                await Task.Delay(TimeSpan.FromSeconds(2));
                res = await _DriveManager.AuthenticateDrive();
                if (res)
                {
                    var data = await _DriveManager.GetDriveInfo();

                    if (data != null)
                    {
                        TxtDriveName.Text = _DriveName;
                        TxtStatus.Text = "You are connected to " + _DriveName;
                        TxtDriveStatus.Text = "Connected to " + _DriveName + " for Sharing and Sync.";
                        // Stays at 1 when used or total space is unknown or the total is zero, so
                        // the bar is never left at 0.
                        double progressValue = 1; //here 1 is the min value
                        if(data.UsedSpace!= null && data.TotalSpace != null && data.TotalSpace > 0)
                        {
                            // Percentage rounded to 2 places, e.g. 3 GB used of 15 GB gives 20.
                            progressValue = Math.Round((((double)data.UsedSpace) / ((double)data.TotalSpace)) * 100, 2);
                            ProgressDriveStorage.Value = progressValue;
                            TxtDriveStorage.Text = Utility.ToFileSizeString(data.UsedSpace.Value) + " of " + Utility.ToFileSizeString(data.TotalSpace.Value) + " used";
                        }else
                        {
                            ProgressDriveStorage.Value = progressValue;
                            TxtDriveStorage.Text = Utility.ToFileSizeString(data.UsedSpace.Value) + " used";
                        }
                        
                        ImgCloudDrive.Source = new BitmapImage(new Uri(Utility.GetCloudDriveImg(config.ConnectedCloudDrive), UriKind.Relative));
                        AppProgressInitialize.IsIndeterminate = false;
                        GridDriveStatus.Visibility = Visibility.Visible;
                        GridShowProgress.Visibility = Visibility.Collapsed;
                        res = true;
                    }
                    else
                    {
                        AppProgressInitialize.IsIndeterminate = false;
                        GridDriveStatus.Visibility = Visibility.Visible;
                        GridShowProgress.Visibility = Visibility.Collapsed;
                        // Missing drive info is treated as a lost sign-in. The user is signed out
                        // and sent to the login page before the dialog is shown.
                        PerformLogout();
                        string msg = "Unable to connect to " + _DriveName + "?" + Environment.NewLine + "Please sign-in again to use cloud drive features.";
                        await DialogHost.Show(new YesNoMsgBox("Sign-in required", msg, true, false));
                    }
                }
                else
                {
                    BtnRetry.Visibility = Visibility.Collapsed;
                    BtnOk.Visibility = Visibility.Visible;
                    AppProgressInitialize.IsIndeterminate = false;
                    TxtStatus.Text = "Failed to connect to '" + _DriveName + "'" + Environment.NewLine + "Please try again after sometime.";
                }
            }
            catch (Exception) { }
            // True only when authentication and drive info both succeeded. Any exception leaves it
            // false.
            return res;
        }

        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions are caught inside UpdateCloudDriveStatus, so the returned task is not
            // awaited.
            UpdateCloudDriveStatus();
        }

        private async void BtnLogoutDrive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string msg = "Are you sure you would like to Logout from " + _DriveName + "?" + Environment.NewLine + "NOTE: Sharing and Sync features will not work after it.";
                if ((bool)await DialogHost.Show(new YesNoMsgBox("Logout?", msg, true, true)))
                {
                    await PerformLogout();
                    Utility.RemoveFileIfExists(AppInfo.DropboxHtmlRedirectFile);
                    Utility.RemoveFileIfExists(AppInfo.DropBoxTokenFile);
                    Utility.RemoveFileIfExists(AppInfo.GoogleDriveTokenFile);
                }
                // Reload the songs from the database. Clearing and refilling keeps the same
                // collection instance instead of assigning a new one.
                List<MusicFileData> res = config._SqliteManager.GetDataFrommusictable();
                config._Songs.Clear();
                foreach (MusicFileData data in res)
                {
                    config._Songs.Add(data);
                }
            }
            catch (Exception) { }
        }

        private async Task PerformLogout()
        {
            try
            {
                // Sign out and dispose the drive manager before clearing the saved account, so the
                // config and stored cloud data are reset even without a manager.
                if(_DriveManager != null)
                {
                    await _DriveManager.Logout();
                    _DriveManager.Dispose();
                }
                config.ConnectedCloudDrive = CloudDriveOptions.None;
                config.CloudDriveEmail = "";
                config.LastSyncDt = null;
                config.SaveSettings();
                config._SqliteManager.RemoveCloudfielddata();
                _MainWin.AppFrameMain.Navigate(new CloudDriveLoginView());
            }
            catch (Exception) { }
        }

        private async void BtnImportSongs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TxtStatus.Text = "Connecting to '" + _DriveName + "'";
                BtnRetry.Visibility = Visibility.Collapsed;
                GridDriveStatus.Visibility = Visibility.Collapsed;
                GridShowProgress.Visibility = Visibility.Visible;
                AppProgressInitialize.IsIndeterminate = true;
                // Waits 3 seconds with the connecting message shown before authenticating.
                await Task.Delay(TimeSpan.FromSeconds(3));
                if (await _DriveManager.AuthenticateDrive())
                {
                    var data = await _DriveManager.GetDriveFolders(false);
                    _MainWin.AppFrameMain.Navigate(new SelectCloudFolderView(data, _DriveManager));
                }
                else
                {
                    BtnOk.Visibility = Visibility.Visible;
                    AppProgressInitialize.IsIndeterminate = false;
                    TxtStatus.Text = "Failed to connect to '" + _DriveName + "'" + Environment.NewLine + "Please try again after sometime.";
                }
            }
            catch (Exception) { }
        }

        private void BtnSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateCloudDriveStatus();
            }
            catch (Exception) { }
        }

        private void InitiailizeProcess()
        {
        }

        private void ShowCloudSyncWithProgressUI2()
        {
            try
            {
                // Keeps a manual sync and a timer sync from resetting an overlay that is already
                // showing.
                if (CloudDriveSyncControl.IsVisible)
                {
                    return;
                }
                CloudDriveSyncControl.ResetLayout();
                // This flag stays set while the overlay is open.
                // CloudDriveSyncControlActionHandler clears it.
                _MainWin.isUserOnSyncedManuallyFromStatusPage = true;
                GridShade.Visibility = Visibility.Visible;
                CloudDriveSyncControl.Visibility = Visibility.Visible;
            }
            catch (Exception) { }
        }

        private async void BtnSyncManually_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowCloudSyncWithProgressUI2();
                var res = await cloudManager.InitializeCloudDriveForAutoSync(true);
                await LastSyncStatus();
                if (!res)
                {
                    // Closes the overlay through the same path the sync control uses, before the
                    // failure dialog is shown.
                    CloudDriveSyncControlActionHandler(this, true);
                    string msg = "Unable to start sync process. Please try again after some time.";
                    await DialogHost.Show(new YesNoMsgBox("Sync Failed", msg, true, false));
                    GridShowProgress.Visibility = Visibility.Collapsed;
                    AppProgressInitialize.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task<bool> AutoSync(object sender, RoutedEventArgs e)
        {
            bool res = false;
            try
            {
                ShowCloudSyncWithProgressUI2();
                var process = await cloudManager.InitializeCloudDriveForAutoSync(true);
                await LastSyncStatus();
                if (!process)
                {
                    CloudDriveSyncControlActionHandler(this, true);
                    string msg = "Unable to start sync process. Please try again after some time.";
                    await DialogHost.Show(new YesNoMsgBox("Sync Failed", msg, true, false));
                    GridShowProgress.Visibility = Visibility.Collapsed;
                    AppProgressInitialize.IsIndeterminate = false;
                }
                // True whenever no exception is thrown, including when the sync process did not
                // start.
                res = true;
            }
            catch (Exception) {
            }
            return res;
        }

        private async Task<bool> LastSyncStatus()
        {
            bool res = false;
            try
            {
                // Stamped with the current time on every call, whatever the sync result. The
                // settings are then saved and read back.
                config.LastSyncDt = DateTime.Now;
                config.SaveSettings();
                config.GetSettings();
                // A null value or DateTime.MinValue counts as never synced.
                if (config.LastSyncDt.HasValue && config.LastSyncDt.Value != DateTime.MinValue)
                {
                    TxtLastBackupDt.Text = config.LastSyncDt.Value.ToString();
                }
                else
                {
                    TxtLastBackupDt.Text = "Sync not performed yet.";
                }
                res = true;
            }
            catch (Exception) { }
            return res;
        }

        private void CloudDriveSyncControlActionHandler(object sender, bool e)
        {
            try
            {
                // Queued to the UI thread because the sync control can raise this from another
                // thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloudDriveSyncControl.Visibility = Visibility.Collapsed;
                    GridShade.Visibility = Visibility.Collapsed;
                    this._MainWin.isUserOnSyncedManuallyFromStatusPage = false;
                }));
            }
            catch (Exception) { }
        }

        private void BtnDeleteBackup_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._MainWin.AppFrameMain.Navigate(new CloudDriveLoginView());
            }
            catch (Exception) { }
        }

        private void BtnShareHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Visible;
                ShareSongHistoryWin win = new ShareSongHistoryWin();
                win.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The main window shade is hidden even if the history window throws.
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
        }

        private async void TglEnableAutoSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool res = false;
                // Clicking has already flipped the toggle. Enabling needs no confirmation;
                // disabling asks first.
                if (TglEnableAutoSync.IsChecked == true)
                {
                    res = true;
                }
                else
                {
                    string msg = "Are you sure you would like to disable Auto Sync?" + Environment.NewLine + Environment.NewLine + "Note: Disabling auto sync will prevent syncing songs automatically from other devices.";
                    
                    if ((bool)await DialogHost.Show(new YesNoMsgBox("Disable Auto Sync?",
                        msg, true, true, false, true)))
                    {
                        res = false;
                    }
                    else
                    {
                        // On No, put the toggle back on and return without saving anything.
                        TglEnableAutoSync.IsChecked = true;
                        return;
                    }
                }

                config.IsAutoSyncEnabled = res;
                config.SaveSettings();
                // The duration list is enabled only while auto sync is on.
                UpdateSyncDurationSection();
                if (res)
                {
                    CmbSyncDuration_SelectionChanged(CmbSyncDuration, null);
                }
                else
                {
                    durationTimer?.Stop();
                }
            }
            catch (Exception) { }


        }
    }
}
