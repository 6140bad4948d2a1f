/*
 * Settings page for the connected cloud drive. It picks a Google Drive, Dropbox or OneDrive
 * manager from the saved configuration and finds or creates a backup root folder with a "data"
 * subfolder. It authenticates and shows storage use, runs auto-sync and auto-backup on timers,
 * makes and restores database backups, and lists shared songs with copy, open and unshare actions.
 * State lives in the Configuration and CloudManager singletons, which the handlers read and save,
 * and in two static timers kept across page instances. The constructor builds the drive manager
 * before the settings, and Page_Loaded authenticates only on the first load.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.APIModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Diagnostics;
using System.Net.Http;



namespace MusicApp.Views.CloudViews
{
    /// <summary>
    /// Interaction logic for CloudSettings.xaml
    /// </summary>
    public partial class CloudSettings : Page
    {
        /// <summary>
        /// Process-wide settings object. Handlers read flags such as IsAutoSyncEnabled and
        /// IsDbBackupOn from it and call SaveSettings after each change, so the choice persists.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Drive-specific manager built by InitiailizeCloudDrive. It is replaced each time that
        /// method runs, so the backup and unshare paths that call it work with a fresh instance.
        /// </summary>
        private ICloudDrive _DriveManager;
        /// <summary>
        /// Singleton that runs sync, backup and restore. The page subscribes to its
        /// SyncStatusHandler event and reads its IsAlreadyRunning and cheakbackup flags.
        /// </summary>
        private CloudManager cloudManager = CloudManager.GetInstance;
        /// <summary>
        /// Application main window, set in InitializeSettings; used for navigation, the shade grid
        /// and the manual-sync flag.
        /// </summary>
        private MainWindow _MainWin;

        /// <summary>
        /// True until the first Page_Loaded. Later loads of the same page only refresh the
        /// last-sync text instead of authenticating again.
        /// </summary>
        private bool _LoadOnce = true;
        /// <summary>
        /// The auto-sync timer and the auto-backup timer, one of each per process, so a page
        /// built later can stop the ones an earlier page started.
        /// </summary>
        private static Timer durationTimer;
        private static Timer backupTimer;
        /// <summary>
        /// Client for the share-history and unshare requests; created in InitializeSettings.
        /// </summary>
        private HttpCom _client;
        /// <summary>
        /// Backup root folder on the drive, filled by GetOrSetRootFolders together with its "data"
        /// subfolder below. Both stay null until that lookup finishes, or when it fails.
        /// </summary>
        private CloudDriveDirInfo _RootCloudDir;
        private CloudDriveDirInfo _DataCloudDir;
        /// <summary>
        /// Set once EnableAutoBackup has started the hourly backup timer. Being static, it keeps
        /// later page instances from starting a second one.
        /// </summary>
        private static bool isTimerStarted = false;

        /// <summary>
        /// Display name used in status texts; replaced from the configured drive in
        /// InitiailizeCloudDrive.
        /// </summary>
        private string _DriveName = "Cloud Drive";
        /// <summary>
        /// Bound to ListHistory as its ItemsSource. FetchShareSongHistory adds rows newest first,
        /// and a row is removed when its song is unshared.
        /// </summary>
        private ObservableCollection<ReqSongShareHistory> _History = new ObservableCollection<ReqSongShareHistory>();

        public CloudSettings()
        {
            // The drive manager and _DriveName must exist before InitializeSettings and the
            // handlers use them, hence this order.
            InitializeComponent();
            InitiailizeCloudDrive();
            InitializeSettings();

            // Each constructed page adds its own handler to the singleton's event and to the sync
            // control's event, and nothing here removes them.
            cloudManager.SyncStatusHandler += CloudSyncStatus;
            CloudDriveSyncControl.ControlHandler += CloudDriveSyncControlActionHandler;
        }

        private void InitiailizeCloudDrive()
        {
            try
            {
                // Turns the cloud progress indicator on; InitializeSettings turns it off again
                // once the controls are set up.
                cloudManager.ShowCloudInProgress(true);

                // Any option other than Google Drive or Dropbox, None included, falls through to
                // the OneDrive manager.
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

                // After the name is set, the folder lookup below starts without being awaited.
                // This method returns at once, and _RootCloudDir and _DataCloudDir are stored
                // whenever the lookup completes.
                _DriveName = Utility.GetCloudDriveName(config.ConnectedCloudDrive);

                // Get or Set Root and Data folder
                GetOrSetRootFolders();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up or creates the backup root folder, then its "data" subfolder, and stores both.
        /// Returns true once a root folder is found, even if the data folder could not be found or
        /// created. Returns false when there is no root or on any exception.
        /// </summary>
        public async Task<bool> GetOrSetRootFolders()
        {
            bool res = false;
            try
            {
                // The Google Drive and OneDrive branches run the same steps; only Dropbox uses the
                // subfolder creation call in GetdropboxDataFolder.
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    CloudDriveDirInfo saveFolder = await GetCloudRootDir();
                    if (saveFolder != null)
                    {
                        _RootCloudDir = saveFolder;

                        CloudDriveDirInfo subFolder = await GetCloudDataFolder(_RootCloudDir);
                        // A null data folder is stored as is and later passed on to GetFiles and
                        // BackupList.
                        _DataCloudDir = subFolder;

                        res = true;
                    }
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    CloudDriveDirInfo saveFolder = await GetCloudRootDir();
                    if (saveFolder != null)
                    {
                        _RootCloudDir = saveFolder;

                        CloudDriveDirInfo subFolder = await GetdropboxDataFolder(_RootCloudDir);
                        _DataCloudDir = subFolder;

                        res = true;
                    }
                }
                else
                {
                    CloudDriveDirInfo saveFolder = await GetCloudRootDir();
                    if (saveFolder != null)
                    {
                        _RootCloudDir = saveFolder;

                        CloudDriveDirInfo subFolder = await GetCloudDataFolder(_RootCloudDir);
                        _DataCloudDir = subFolder;

                        res = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }
        /// <summary>
        /// Finds the subfolder named exactly "data" (case-sensitive) under the root. When it is
        /// absent, creates it with CreatesubFolder and lists again to get its full info. Returns
        /// null when neither the listing nor the creation gives the folder, or on an exception.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetdropboxDataFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo dataFolder = null;
            try
            {
                List<CloudDriveDirInfo> driveFolders = await _DriveManager.GetSubFolder(rootFolder);
                if (driveFolders != null)
                {
                    dataFolder = driveFolders.FirstOrDefault(i => i.DirName == "data");
                }

                if (dataFolder == null)
                {
                    // Create Data folder
                    string dirId = await _DriveManager.CreatesubFolder("data", rootFolder.DirId);
                    // An empty or null id means creation gave nothing. The method then returns
                    // null without listing again.
                    if (!string.IsNullOrEmpty(dirId))
                    {
                        // query again
                        driveFolders = await _DriveManager.GetSubFolder(rootFolder);
                        if (driveFolders != null)
                        {
                            dataFolder = driveFolders.FirstOrDefault(i => i.DirName == "data");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return dataFolder;
        }

        /// <summary>
        /// Same lookup as GetdropboxDataFolder, but creates the folder with CreateFolder, passing
        /// the root's DirId as the parent.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudDataFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo dataFolder = null;
            try
            {
                List<CloudDriveDirInfo> driveFolders = await _DriveManager.GetSubFolder(rootFolder);
                if (driveFolders != null)
                {
                    dataFolder = driveFolders.FirstOrDefault(i => i.DirName == "data");
                }

                if (dataFolder == null)
                {
                    // Create Data folder
                    string dirId = await _DriveManager.CreateFolder("data", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirId))
                    {
                        // query again
                        driveFolders = await _DriveManager.GetSubFolder(rootFolder);
                        driveFolders = await _DriveManager.GetSubFolder(rootFolder);
                        if (driveFolders != null)
                        {
                            dataFolder = driveFolders.FirstOrDefault(i => i.DirName == "data");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return dataFolder;
        }

        /// <summary>
        /// Returns the first folder that GetDriveFolders(true) reports, creating the drive's app
        /// folder when none exists. Returns null when the creation returns no id.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudRootDir()
        {
            CloudDriveDirInfo saveFolder = null;

            try
            {
                // The first entry of this listing becomes the root. With two or more entries a
                // warning is logged and the rest are ignored.
                List<CloudDriveDirInfo> driveFolders = await _DriveManager.GetDriveFolders(true);

                if (driveFolders != null)
                {
                    if (driveFolders.Count > 1)
                    {
                        MusicApp.Models.LogWriter.Log("GetCloudRootDir", "Warning: Multiple root folders found. Picking the first one.");
                    } 

                    if (driveFolders.Count > 0)
                    {
                        saveFolder = driveFolders[0];
                    }
                }

                // The root is created under the name the drive manager supplies, with a null
                // parent id, unlike the data folder, which passes the root's id.
                if (saveFolder == null)
                {
                    // Create folder
                    string dirId = await _DriveManager.CreateFolder(_DriveManager.CloudDriveBackupDirName, null);
                    
                    if (!string.IsNullOrEmpty(dirId))
                    {
                        // query again
                        driveFolders = await _DriveManager.GetDriveFolders(true);
                        if (driveFolders != null && driveFolders.Count > 0)
                        {
                            saveFolder = driveFolders[0];
                        }
                        else
                        {
                            // Create dummy object with ID if we can't find it in the list yet (eventual consistency)
                            // providing we really did get an ID back from the create call.
                            MusicApp.Models.LogWriter.Log("GetCloudRootDir", "Folder created/retrieved but not found in list. Using fallback.");
                            saveFolder = new CloudDriveDirInfo
                            {
                                DirName = _DriveManager.CloudDriveBackupDirName,
                                DirId = dirId,
                                CloudDirPath = "/" + _DriveManager.CloudDriveBackupDirName
                            };
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return saveFolder;
        }

        /// <summary>
        /// Binds the saved auto-sync and backup settings to the controls, starts the timers those
        /// settings call for, and adds the page's dialog host. Any exception silently stops the
        /// remaining steps.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                // Registers this page as the main window's CloudStatusView. A null main window
                // throws here and skips the rest.
                _MainWin = Application.Current.MainWindow as MainWindow;
                // Set current status view
                _MainWin.CloudStatusView = this;
                cloudManager.ShowCloudInProgress(false);

                TglEnableAutoSync.IsChecked = config.IsAutoSyncEnabled;

                //Set the duration of Auto syncing of Songs
                List<AutoSyncDurationModel> syncDuration = Utility.AutoSyncDurationInMinutes;
                CmbSyncDuration.ItemsSource = syncDuration;
                if (CmbSyncDuration.Items != null)
                {
                    // Selects the saved duration. FirstOrDefault gives null when no entry matches,
                    // IndexOf(null) then gives -1, and the combo box shows no selection.
                    CmbSyncDuration.SelectedIndex = syncDuration.IndexOf(syncDuration.FirstOrDefault(i => i.DurationInMins == config.AutoSyncDurationInMins));
                }

                // Must start timer
                if (config.IsAutoSyncEnabled)
                {
                    // Called directly with null args because the handler is not attached yet. With
                    // SelectedIndex at -1 it does nothing, so no sync timer starts.
                    CmbSyncDuration_SelectionChanged(CmbSyncDuration, null);
                }

                // Enabled/Disable sync duration
                UpdateSyncDurationSection();

                // Attached only after the initial SelectedIndex is set, so that assignment does
                // not rebuild the timer a second time.
                CmbSyncDuration.SelectionChanged += CmbSyncDuration_SelectionChanged;

                // Share song history
                _History = new ObservableCollection<ReqSongShareHistory>();
                _client = new HttpCom();

                TglEnableBackup.IsChecked = config.IsDbBackupOn;
                // Starts the hourly backup timer only when backup is saved as on and no timer
                // exists yet in the process.
                EnableAutoBackup();
                UpdateBackupStatus();

                AddAndInitializeDialogHost();

                // Licence types 4, 5 and 7 get the backup list button. The same three values
                // choose named backups in BtnCreateBackupManually_Click and the backup list in
                // BtnRestore_Click.
                BtnBackupList.Visibility = config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the share history when a drive is connected; otherwise shows a hint to log in. It
        /// is async void, so callers cannot await it.
        /// </summary>
        private async void LoadShareSongHistory()
        {
            try
            {
                if (config.ConnectedCloudDrive != CloudDriveOptions.None)
                {
                    await FetchShareSongHistory();
                    UpdateStatus();
                }
                else
                {
                    TxtNoSong.Text = $"Not connected to any Cloud Drive.{Environment.NewLine}Please go to Cloud Drive section and login.";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives sync progress from CloudManager. BeginInvoke queues the UI work onto the page's
        /// dispatcher and returns at once, so the "Finished" log line can be written before the
        /// status is shown.
        /// </summary>
        private void CloudSyncStatus(object sender, CloudManagerSyncStatus e)
        {
            try {

                Logger.Log("CloudDriveStatusView > CloudSyncStatus", e.SyncStatus.ToString());
                Logger.Log("TotalSongs", e.TotalSongs.ToString());

                Dispatcher.BeginInvoke(new Action(() => {

                    InitiailizeProcess();

                    // show status
                    CloudDriveSyncControl.UpdateStatus(e);

                }));

                Logger.Log("TotalSongs", "Finished");
            } 
            catch (Exception ex) 
            {  
            }
        }

        private void InitiailizeProcess()
        {
        }

        /// <summary>
        /// Shows the empty-history text when there are no rows and the list otherwise; call it
        /// after any change to _History.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs a registered user. Clears the list, asks the server for the history by the user's
        /// email, sorts it newest first by SharedOnDT and adds each row. Returns true after a
        /// registered fetch, and false when not registered or on any exception.
        /// </summary>
        public async Task<bool> FetchShareSongHistory()
        {
            try
            {
                TxtStatus.Text = "Fetching history";
                if (config.IsRegistered)
                {
                    // Clearing first means a failed request leaves an empty list rather than the
                    // previous rows.
                    _History.Clear();

                    TxtNoSong.Text = "No song shared so far.";

                    //Get Model
                    List<ReqSongShareHistory> history = await _client.GetShareHistory(new ReqShareHistory { Email = config.Email });

                    var orderedByDescending = history.OrderByDescending(x => x.SharedOnDT);

                    if (history != null)
                    {
                        foreach (var item in orderedByDescending)
                        {
                            // Names are percent-decoded, so "My%20Song" becomes "My Song". An
                            // empty or null name becomes "Unnamed song", and an empty genre
                            // becomes "Blank".
                            item.SongName = !string.IsNullOrEmpty(item.SongName) ? Uri.UnescapeDataString(item.SongName) : "Unnamed song";
                            item.GenreName = !string.IsNullOrEmpty(item.GenreName) ? Uri.UnescapeDataString(item.GenreName) : "Blank";
                            _History.Add(item);
                        }
                        ListHistory.ItemsSource = _History;
                    }

                    return true;
                }
                else
                {
                    TxtNoSong.Text = "Please activate subscription to use song sharing feature.";
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Saves the chosen duration and replaces the shared auto-sync timer with one of that
        /// period. It is also called directly with null args to start the timer from the current
        /// selection. With no selection nothing changes, and an existing timer keeps running.
        /// </summary>
        private void CmbSyncDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (CmbSyncDuration.SelectedIndex >= 0)
                {
                    AutoSyncDurationModel selectedItem = CmbSyncDuration.Items[CmbSyncDuration.SelectedIndex] as AutoSyncDurationModel;

                    if (selectedItem != null)
                    {
                        config.AutoSyncDurationInMins = selectedItem.DurationInMins;
                        config.SaveSettings();

                        if (durationTimer != null)
                        {
                            // Stopping and disposing the old timer first keeps a single auto-sync
                            // timer ticking, since the field is static and shared across pages.
                            durationTimer.Stop();
                            durationTimer.Dispose();
                        }

                        durationTimer = new Timer();
                        // Minutes are converted to milliseconds: a 30-minute entry gives 30 * 60 *
                        // 1000 = 1,800,000 ms. AutoReset makes the timer fire repeatedly.
                        durationTimer.Interval = selectedItem.DurationInMins * 60 * 1000; // selectedItem.DurationInMins(minutes)
                        durationTimer.AutoReset = true;
                        durationTimer.Elapsed += TimerElapsedHandler;
                        durationTimer.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on each auto-sync tick. The enabled flag is read again on every tick, so a tick
        /// after auto-sync was saved as off does nothing.
        /// </summary>
        private async void TimerElapsedHandler(Object sender, ElapsedEventArgs e)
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The timer path's copy of BtnSyncManually_Click: opens the sync overlay, asks
        /// CloudManager to start a sync and records the time. Returns true whenever no exception
        /// occurs, even if the sync could not start.
        /// </summary>
        private async Task<bool> AutoSync(object sender, RoutedEventArgs e)
        {
            bool res = false;
            try
            {
                ShowCloudSyncWithProgressUI2();

                bool process = await cloudManager.InitializeCloudDriveForAutoSync(true);

                // LastSyncStatus runs before the result is checked, so the attempt time is saved
                // even when the sync did not start.
                await LastSyncStatus();
                // When CloudManager reports it could not start, the overlay is closed through the
                // same handler the sync control uses, and a failure dialog is shown.
                if (!process)
                {
                    CloudDriveSyncControlActionHandler(this, true);

                    string status = $"Unable to start sync process. Please try again after some time.";
                    await DialogHost.Show(new YesNoMsgBox("Sync Failed", status, true, false, false, false, false, false));
                    GridShowProgress.Visibility = Visibility.Collapsed;
                    AppProgressInitialize.IsIndeterminate = false;
                }

                res = true;
            }
            catch (Exception)
            {
            }
            return res;
        }


        #region View Loading

        /// <summary>
        /// On the first load, a sync already running in CloudManager only sets the control's status
        /// to Initializing and skips authentication. Otherwise the overlay is hidden and the drive
        /// is authenticated. Later loads refresh only the last-sync text.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Just load once
                if (_LoadOnce)
                {
                    // Cleared before any await, so a second Loaded event during authentication
                    // takes the else branch.
                    _LoadOnce = false;

                    if (cloudManager.IsAlreadyRunning)
                    {
                        Logger.Log("CloudDriveStatus", "Cloud manager is already running ");
                        CloudDriveSyncControl.UpdateStatus(new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false, null, 0, 0) { SyncStatus = AutoSyncStateOptions.Initializing });
                        return;
                    }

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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the connecting state, then authenticates and reads the drive info. Returns the
        /// authentication result, which is true even when the drive info is missing and the user
        /// gets logged out.
        /// </summary>
        private async Task<bool> UpdateCloudDriveStatus()
        {
            bool res = false;
            try
            {
                TxtStatus.Text = $"Connecting to '{_DriveName}'";
                BtnRetry.Visibility = Visibility.Collapsed;
                BtnOk.Visibility = Visibility.Collapsed;
                GridDriveStatus.Visibility = Visibility.Collapsed;
                GridShowProgress.Visibility = Visibility.Visible;
                AppProgressInitialize.IsIndeterminate = true;

                // The fixed two-second wait keeps the connecting state on screen before
                // authentication starts.
                await Task.Delay(TimeSpan.FromSeconds(2));

                res = await _DriveManager.AuthenticateDrive();
                
                if (res)
                {
                    CloudDriveInfo driveInfo = await _DriveManager.GetDriveInfo();
                    if (driveInfo != null)
                    {
                        TxtDriveName.Text = _DriveName;
                        TxtStatus.Text = $"You are connected to {_DriveName}";
                        TxtDriveStatus.Text = $"Connected to {_DriveName} for Sharing and Sync.";

                        double progress = 1;
                        // Percent used, rounded to two places: 1 GB used of 3 GB gives 1 / 3 * 100
                        // = 33.333…, shown as 33.33. Without a positive total the bar stays at 1.
                        if (driveInfo.UsedSpace != null && driveInfo.TotalSpace != null && driveInfo.TotalSpace > 0 && driveInfo.TotalSpace != null)
                        {
                            progress = Math.Round((((double)driveInfo.UsedSpace) / (double)driveInfo.TotalSpace * 100), 2);

                            ProgressDriveStorage.Value = progress;
                            TxtDriveStorage.Text = $"{Utility.ToFileSizeString(driveInfo.UsedSpace.Value)} of {Utility.ToFileSizeString((long)driveInfo.TotalSpace)} used";
                        }
                        else
                        {
                            ProgressDriveStorage.Value = progress;
                            TxtDriveStorage.Text = $"{Utility.ToFileSizeString(driveInfo.UsedSpace.Value)} used";
                        }

                        // Update image
                        ImgCloudDrive.Source = new BitmapImage(new Uri(Utility.GetCloudDriveImg(config.ConnectedCloudDrive), UriKind.Relative));

                        AppProgressInitialize.IsIndeterminate = false;
                        GridDriveStatus.Visibility = Visibility.Visible;
                        GridShowProgress.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        AppProgressInitialize.IsIndeterminate = false;
                        GridDriveStatus.Visibility = Visibility.Visible;
                        GridShowProgress.Visibility = Visibility.Collapsed;

                        // Missing drive info is treated as a lost sign-in. Settings are cleared
                        // and the page navigates to the login view, then a dialog asks the user to
                        // sign in again.
                        PerformLogout();

                        string message = $"Unable to connect to {_DriveName}?{Environment.NewLine}Please sign-in again to use cloud drive features.";
                        await DialogHost.Show(new YesNoMsgBox("Sign-in required", message, true, false, false, false, false, false));
                    }
                }
                else
                {
                    // Retry stays hidden; only the OK button is offered, and BtnOk_Click leads to
                    // the login view.
                    BtnRetry.Visibility = Visibility.Collapsed;
                    BtnOk.Visibility = Visibility.Visible;
                    AppProgressInitialize.IsIndeterminate = false;
                    TxtStatus.Text = $"Failed to connect to '{_DriveName}'{Environment.NewLine}Please try again after sometime.";
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Writes the saved last-sync time as day, full month name, four-digit year and 24-hour
        /// time. With no saved time the text is left as it is.
        /// </summary>
        private void UpdateLastSyncStatus()
        {
            try
            {
                if (config.LastSyncDt.HasValue)
                {
                    DateTime? dt = config.LastSyncDt;
                    if (dt != null)
                    {
                        TxtLastBackupDt.Text = ((DateTime)dt).ToString("dd-MMMM-yyyy, HH:mm:ss");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs out and disposes the drive manager, clears the saved drive, email and last-sync
        /// time, removes the cloud fields from the database, and navigates to the login view.
        /// Settings are saved before navigating, so the cleared connection is stored whether or not
        /// the navigation succeeds.
        /// </summary>
        private async Task PerformLogout()
        {
            try
            {
                if (_DriveManager != null)
                {
                    await _DriveManager.Logout();
                    _DriveManager.Dispose();
                }

                // Clear connection status
                config.ConnectedCloudDrive = CloudDriveOptions.None;
                config.CloudDriveEmail = "";
                config.LastSyncDt = null;
                config.SaveSettings();
                config._SqliteManager.RemoveCloudfielddata();

                // Show connect new Drive page
                _MainWin.AppFrameMain.Navigate(new CloudDriveLoginView());
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region Controls Action

        /// <summary>
        /// UpdateCloudDriveStatus drives its own UI and catches its own errors, so the click only
        /// starts it.
        /// </summary>
        private void BtnSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateCloudDriveStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks before logging out. On Yes, logs out and deletes the stored Dropbox and Google
        /// Drive token files. On either answer the in-memory song list is then rebuilt from the
        /// music table.
        /// </summary>
        private async void BtnLogoutDrive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = $"Are you sure you would like to Logout from {_DriveName}?{Environment.NewLine}" +
                    $"NOTE: Sharing and Sync features will not work after it.";
               

                if ((bool)await DialogHost.Show(new YesNoMsgBox("Logout?", message, true, true, false, false, false, false)))
                {
                    await PerformLogout();
                    // The token files are removed only when the user confirmed the logout.
                    Utility.RemoveFileIfExists(AppInfo.DropboxHtmlRedirectFile);
                    Utility.RemoveFileIfExists(AppInfo.DropBoxTokenFile);
                    Utility.RemoveFileIfExists(AppInfo.GoogleDriveTokenFile);
                }

                // Runs on Yes and No alike, replacing config._Songs with the rows read from the
                // database.
                List<MusicFileData> dataFrommusictable = config._SqliteManager.GetDataFrommusictable();
                    config._Songs.Clear();
                    foreach (MusicFileData data in dataFrommusictable)
                    {
                        config._Songs.Add(data);
                    }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the connecting state, waits three seconds and authenticates. It then hands the
        /// folder list, together with this page's own drive manager instance, to
        /// SelectCloudFolderView.
        /// </summary>
        private async void BtnImportSongs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TxtStatus.Text = $"Connecting to '{_DriveName}'";
                BtnRetry.Visibility = Visibility.Collapsed;
                GridDriveStatus.Visibility = Visibility.Collapsed;
                GridShowProgress.Visibility = Visibility.Visible;
                AppProgressInitialize.IsIndeterminate = true;

                await Task.Delay(TimeSpan.FromSeconds(3));

                if (await _DriveManager.AuthenticateDrive())
                {
                    // GetDriveFolders is called with false here, unlike the root lookup, which
                    // passes true.
                    List<CloudDriveDirInfo> driveFolders = await _DriveManager.GetDriveFolders(false);

                    _MainWin.AppFrameMain.Navigate(new SelectCloudFolderView(driveFolders, _DriveManager));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from inner selectors such as the duration combo box and the
        /// history list, so only events whose source is a TabControl are handled. Selecting the tab
        /// at index 3 reloads the history.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl target = e.Source as TabControl;
            if (target != null)
            {
                if (target.SelectedIndex == 3)
                {
                    await FetchShareSongHistory();
                    UpdateStatus();
                }
            }
        }

        private void BtnShareHistory_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Manual sync: opens the overlay, starts a sync through CloudManager and records the
        /// attempt time. When the sync cannot start, it closes the overlay and shows a failure
        /// dialog.
        /// </summary>
        private async void BtnSyncManually_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowCloudSyncWithProgressUI2();
                
                bool process = await cloudManager.InitializeCloudDriveForAutoSync(true);
                
                await LastSyncStatus();

                if (!process)
                {
                    CloudDriveSyncControlActionHandler(this, true);

                    string status = $"Unable to start sync process. Please try again after some time.";
                    await DialogHost.Show(new YesNoMsgBox("Sync Failed", status, true, false, false, false, false, false));
                    GridShowProgress.Visibility = Visibility.Collapsed;
                    AppProgressInitialize.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Hides the sync overlay and shade and clears the main window's manual-sync flag. It goes
        /// through BeginInvoke, so it can be raised from any thread and returns before the UI
        /// changes.
        /// </summary>
        private void CloudDriveSyncControlActionHandler(object sender, bool e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    // hide ui
                    CloudDriveSyncControl.Visibility = Visibility.Collapsed;
                    GridShade.Visibility = Visibility.Collapsed;
                    _MainWin.isUserOnSyncedManuallyFromStatusPage = false;
                }));

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves the current time as the last sync and reloads settings from storage. Shows the
        /// stored value in the current culture's default format, or a not-yet text when the value
        /// is missing or MinValue. Returns true unless an exception occurs.
        /// </summary>
        private async Task<bool> LastSyncStatus()
        {
            bool res = false;
            try
            {
                // Update last sync datetime
                config.LastSyncDt = DateTime.Now;
                config.SaveSettings();

                // Fetch from settings
                config.GetSettings();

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
            catch (Exception)
            {
            }
            return res;
        }


        /// <summary>
        /// Opens the sync overlay unless it is already visible. Returning early keeps a second sync
        /// request from resetting a layout that is showing progress. Sets the main window flag that
        /// CloudDriveSyncControlActionHandler clears.
        /// </summary>
        private void ShowCloudSyncWithProgressUI2()
        {
            try
            {
                if (CloudDriveSyncControl.IsVisible)
                {
                    return;
                }

                CloudDriveSyncControl.ResetLayout();

                _MainWin.isUserOnSyncedManuallyFromStatusPage = true;
                GridShade.Visibility = Visibility.Visible;
                CloudDriveSyncControl.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turning on saves the setting and starts the timer from the current duration. Turning off
        /// asks first: No puts the toggle back and changes nothing, while Yes saves the setting and
        /// stops the timer.
        /// </summary>
        private async void TglEnableAutoSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool enable = false;
                if (TglEnableAutoSync.IsChecked.GetValueOrDefault())
                {
                    enable = true;
                }
                else
                {
                    string message = $"Are you sure you would like to disable Auto Sync?{Environment.NewLine}{Environment.NewLine}Note: Disabling auto sync will prevent syncing songs automatically from other devices.";

                    if ((bool)await DialogHost.Show(new YesNoMsgBox("Disable Auto Sync?", message, true, true, false, true, false, false)))
                    {
                        enable = false;
                    }
                    else
                    {
                        TglEnableAutoSync.IsChecked = true;
                        return;
                    }
                }

                config.IsAutoSyncEnabled = enable;
                config.SaveSettings();
                UpdateSyncDurationSection();

                if (enable)
                {
                    CmbSyncDuration_SelectionChanged(CmbSyncDuration, null);
                }
                else
                {
                    // Stop only. The instance stays in the static field until
                    // CmbSyncDuration_SelectionChanged disposes and replaces it.
                    durationTimer?.Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The duration choice is editable only while auto-sync is on.
        /// </summary>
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as BtnSync_Click without the exception guard; UpdateCloudDriveStatus catches its
        /// own errors.
        /// </summary>
        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            UpdateCloudDriveStatus();
        }

        /// <summary>
        /// Sends the user to the login view after a failed connection.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.AppFrameMain.Navigate(new CloudDriveLoginView());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Licence types 4, 5 and 7 make named backups; the others make a single fixed-name backup.
        /// Both start methods are async void and return at their first await, so the lines after
        /// them run before the backup finishes. Each start method resets the buttons in its own
        /// finally.
        /// </summary>
        public async void BtnCreateBackupManually_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                {
                    StartMultipleBackup();
                }
                else
                {
                    StartSingleBackup();
                }
                ShowBackupProgress(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                BtnCreateBackupManually.IsEnabled = true;
                ShowBackupProgress(false);
            }
        }

        /// <summary>
        /// Asks for a backup name in a modal dialog. On OK with a non-blank name, it adds .zip when
        /// missing, makes the name unique, checks the data folder for a file of that name and,
        /// after confirmation, creates the backup. Cancel or a blank name ends without changes.
        /// </summary>
        private async void StartMultipleBackup() 
        {
            try
            {
                BackupNameDialog backupNameDialog = new BackupNameDialog();
                backupNameDialog.Owner = _MainWin;
                backupNameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (backupNameDialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(backupNameDialog.BackupName))
                {
                    try
                    {
                        await Task.Delay(100);
                        ShowBackupProgress(true);
                        // The folder lookup this starts is not awaited; it runs during the
                        // three-second delay below, before _DataCloudDir is read.
                        InitiailizeCloudDrive();

                        // "weekly" becomes "weekly.zip", and "weekly.zip" is kept. EndsWith is
                        // case-sensitive, so "weekly.ZIP" becomes "weekly.ZIP.zip".
                        string backupFileName = backupNameDialog.BackupName.EndsWith(".zip") ? backupNameDialog.BackupName : backupNameDialog.BackupName + ".zip";
                        backupFileName = Models.Utility.MakeCloudNameUniqueIfNeeded(backupFileName, false);

                        // Both global backup names take the chosen file name for the backup call
                        // below; backupzipfilename is set back to "backup.zip" after that call.
                        AppInfo.backupzipfilename = backupFileName;
                        AppInfo.backupFolder = backupFileName;

                        await Task.Delay(3000);

                        // Check if a backup with the same name exists
                        List<CloudDriveFileInfo> items = await _DriveManager.GetFiles(_DataCloudDir, false) ?? new List<CloudDriveFileInfo>();

                        // Matches on the file part of each name, ignoring case, so "Weekly.zip" on
                        // the drive counts as a duplicate of "weekly.zip". A null listing was
                        // replaced by an empty list, which finds nothing.
                        CloudDriveFileInfo existingFile = items.FirstOrDefault(x =>
                        string.Equals(Path.GetFileName(x.FileName), backupFileName, StringComparison.OrdinalIgnoreCase));

                        if (existingFile != null)
                        {
                            string message = $"A backup named \"{backupFileName}\" already exists. Do you want to overwrite it?";
                            var result = await DialogHost.Show(new YesNoMsgBox("Duplicate Backup Name", message, false, true, false, false, false, false));

                            // Any result other than true, including a dismissed dialog, ends the
                            // backup through the return below; the finally still resets the
                            // buttons.
                            if (result is bool && (bool)result)
                            {
                                // Each drive's upload replaces a file of the same name, so the
                                // old backup is deleted first only when its name differs in case;
                                // a failed backup then leaves the old one in place.
                                if (Path.GetFileName(existingFile.FileName) != backupFileName)
                                {
                                    await _DriveManager.DeleteFile(existingFile.FileId);
                                }
                            }
                            else
                            {
                                return;
                            }
                        }

                        // CreateDbBackup(false) is the manual call; the timer path passes true.
                        bool res = await cloudManager.CreateDbBackup(false);
                        if (res)
                        {
                            string message = $"Congratulations! Your backup has been completed successfully.{Environment.NewLine}{Environment.NewLine}You can now rest assured that your data is safe and secure.";
                            AppInfo.backupzipfilename = "backup.zip";

                            if (config.LastDbBackupCreatedOn.HasValue)
                            {
                                string dateString = config.LastDbBackupCreatedOn.Value.ToString("dd-MMMM-yyyy, HH:mm:ss");
                                TxtLastBackupOn.Text = dateString;
                            }

                            ShowBackupProgress(false);
                            await DialogHost.Show(new YesNoMsgBox("Backup Completed", message, false, false, true, false, false, false));

                        }
                        else
                        {
                            string message = "Please sync manually on the Cloud Drive page before creating a data backup.";
                            AppInfo.backupzipfilename = "backup.zip";
                            await DialogHost.Show(new YesNoMsgBox("Backup Failed", message, false, false, false, false, false, false));

                            ShowBackupProgress(true);
                        }

                        // The temporary data folder is deleted, with its contents, only after a
                        // successful backup.
                        if (res)
                        {
                            string dataTempFolderPath = AppInfo.AppDataTempDirPath;
                            if (Directory.Exists(dataTempFolderPath))
                            {
                                Directory.Delete(dataTempFolderPath, true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        BtnCreateBackupManually.IsEnabled = true;
                        ShowBackupProgress(false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Creates the backup under the fixed names and shows either the success message with the
        /// new time or a sync-first message. Deletes the temp folder on success. The finally
        /// re-enables the buttons on every path, early returns included.
        /// </summary>
        private async void StartSingleBackup()
        {
            try
            {
                // The short delay makes this method return to the click handler before any
                // progress is shown.
                await Task.Delay(100);
                ShowBackupProgress(true);
                try
                {
                    bool res = await cloudManager.CreateDbBackup(false);
                    if (res)
                    {
                        string message = $"Congratulations! Your backup has been completed successfully.{Environment.NewLine}{Environment.NewLine}You can now rest assured that your data is safe and secure.";
                        if (config.LastDbBackupCreatedOn.HasValue)
                        {
                            DateTime date = (DateTime)config.LastDbBackupCreatedOn;
                            string dateString = date.ToString("dd-MMMM-yyyy, HH:mm:ss");
                            TxtLastBackupOn.Text = dateString;
                        }
                        // Fixed names are set after the backup call here, unlike
                        // StartMultipleBackup, which sets its names before.
                        AppInfo.backupzipfilename = "backup.zip";
                        AppInfo.backupFolder = "backup";
                        await DialogHost.Show(new YesNoMsgBox("Backup Completed", message, false, false, true, false, false, false));
                    }
                    else
                    {
                        string message = "Please Sync Manually on Cloud Drive page before " +
                            "creating Data Backup.";
                        await DialogHost.Show(new YesNoMsgBox("Backup Failed", message, false, false, false, false, false, false));
                    }

                    if (res)
                    {
                        string dataTempFolderPath = AppInfo.AppDataTempDirPath;
                        if (Directory.Exists(dataTempFolderPath))
                        {
                            Directory.Delete(dataTempFolderPath, true);
                        }
                    }
                    return;
                }

                catch (Exception)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                BtnCreateBackupManually.IsEnabled = true;
                ShowBackupProgress(false);
            }
        }
        /// <summary>
        /// Restores a chosen backup by folder, file name and cloud id. When CheakBackupExsistornot
        /// returns true, the restore is blocked: the temp folder is deleted and cheakbackup picks
        /// between the two failure messages. Otherwise, after confirmation, it restores the backup,
        /// clears the cloud fields, rescans songs and restarts the application.
        /// </summary>
        public async void RestoreBackup(string folderName, string fileName, string cloudId)
        {
            try
            {
                await Task.Delay(100);
                ShowRestoreProgress(true);
                string message = "";
                
                bool cheakfolder = await cloudManager.CheakBackupExsistornot();
                await Task.Delay(2000);
                if (cheakfolder && Directory.Exists(AppInfo.AppDataTempDirPath))
                {
                    Directory.Delete(AppInfo.AppDataTempDirPath, true);
                }
                if (cheakfolder)
                {
                    if (cloudManager.cheakbackup)
                    {
                        message = "No backup created.";
                        await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                        return;
                    }
                    message = "Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                    await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                    return;
                }
                message = $"The restore process may take some time.{Environment.NewLine}The application will restart after the restore is complete.{Environment.NewLine}" +
                    "Are you sure you want to continue?";

                if ((bool)await DialogHost.Show(new YesNoMsgBox("Attention Required", message, true, true, false, false, false, false)))
                {
                    bool res = await cloudManager.RestoreOneDbBackup(folderName, fileName, cloudId);
                    if (res)
                    {
                        await config._SqliteManager.RemoveCloudfielddata();
                        _MainWin.SongView.HasLoaded = false;
                        _MainWin.SongView?.ScanForSongs(false, true);
                        message = $"Congratulations! Your restore process has been completed successfully." +
                            $"{Environment.NewLine}The application will now restart.";
                        await DialogHost.Show(new YesNoMsgBox("Restored successfully", message, false, false, true, false, false, false));
                        // Application.Restart from Windows Forms launches a new process, and the
                        // WPF Shutdown then closes this one.
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }

                    message = $"Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                    await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                }
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                BtnRestore.IsEnabled = true;
                ShowRestoreProgress(false);
            }
        }

        /// <summary>
        /// Renames a drive file by its cloud id after confirmation, then clears the cloud fields
        /// and rescans songs as a restore does. It uses the restore progress state, and its finally
        /// re-enables the restore button.
        /// </summary>
        public async void RenameBackup(string fileName, string cloudId)
        {
            try
            {
                await Task.Delay(100);
                ShowRestoreProgress(true);
                string message = "";

                message = "Are you sure you want to change file name?";

                if ((bool)await DialogHost.Show(new YesNoMsgBox("Attention Required", message, true, true, false, false, false, false)))
                {
                    bool res = await cloudManager.RenameDriveFileById(cloudId, fileName);
                    if (res)
                    {
                        await config._SqliteManager.RemoveCloudfielddata();
                        _MainWin.SongView.HasLoaded = false;
                        _MainWin.SongView?.ScanForSongs(false, true);
                        message = $"File name updated!!";
                        await DialogHost.Show(new YesNoMsgBox("Updated successfully", message, false, false, true, false, false, false));
                    }
                }
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                BtnRestore.IsEnabled = true;
                ShowRestoreProgress(false);
            }
        }

        /// <summary>
        /// Licence types 4, 5 and 7 get a modal backup list for the data folder under the main
        /// window shade; other types restore the single backup. The finally hides the shade on
        /// every path.
        /// </summary>
        private async void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                {
                    await Task.Delay(100);
                    _MainWin.GridShade.Visibility = Visibility.Visible;
                    // _DataCloudDir is passed as it stands; unlike BtnShowBackupList_Click, the
                    // folder lookup is not rerun first.
                    BackupList backupList = new BackupList(_DataCloudDir);
                    backupList.ShowDialog();
                    return;
                }

                await Task.Delay(100);
                ShowRestoreProgress(true);

                await RestoreSingleDataBase();
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same checks and confirmation as RestoreBackup, but restores the single backup through
        /// RestoreDbBackup, which takes no arguments.
        /// </summary>
        private async Task RestoreSingleDataBase()
        {
            try
            {
                string message = "";
                bool cheakfolder = await cloudManager.CheakBackupExsistornot();
                if (cheakfolder && Directory.Exists(AppInfo.AppDataTempDirPath))
                {
                    Directory.Delete(AppInfo.AppDataTempDirPath, true);
                }
                if (cheakfolder)
                {
                    if (cloudManager.cheakbackup)
                    {
                        message = "No backup created.";
                        await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                        return;
                    }
                    message = "Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                    await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                    return;
                }
                message = $"The restore process may take some time.{Environment.NewLine}The application will restart after the restore is complete.{Environment.NewLine}" +
                    "Are you sure you want to continue?";

                if ((bool)await DialogHost.Show(new YesNoMsgBox("Attention Required", message, true, true, false, false, false, false)))
                {
                    await Task.Delay(100);
                    ShowRestoreProgress(true);
                    if (await cloudManager.RestoreDbBackup())
                    {
                        await config._SqliteManager.RemoveCloudfielddata();
                        _MainWin.SongView.HasLoaded = false;
                        _MainWin.SongView?.ScanForSongs(false, true);
                        message = $"Congratulations! Your restore process has been completed successfully." +
                            $"{Environment.NewLine}The application will now restart.";
                        await DialogHost.Show(new YesNoMsgBox("Restored successfully", message, false, false, true, false, false, false));
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();
                        return;

                    }
                    message = $"Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                    await DialogHost.Show(new YesNoMsgBox("Restore Failed", message, false, false, false, false, false, false));
                }
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                BtnRestore.IsEnabled = true;
                ShowRestoreProgress(false);
            }
        }
        /// <summary>
        /// Switches the restore button between spinner and label, and enables or disables both the
        /// restore and backup buttons together.
        /// </summary>
        public void ShowRestoreProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    BtnRestore.IsEnabled = false;
                    BtnCreateBackupManually.IsEnabled = false;
                    BtnRestoreSpinner.IsIndeterminate = true;
                    BtnRestoreSpinner.Visibility = Visibility.Visible;
                    TxtRestoreButton.Visibility = Visibility.Collapsed;
                    TxtRestorePleaseWait.Visibility = Visibility.Visible;
                    // The empty Invoke at Render priority lets queued dispatcher work at that
                    // priority or above run before returning, so the spinner change can be drawn
                    // before a long step starts.
                    this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
                }
                else
                {
                    BtnRestore.IsEnabled = true;
                    BtnCreateBackupManually.IsEnabled = true;
                    BtnRestoreSpinner.IsIndeterminate = false;
                    BtnRestoreSpinner.Visibility = Visibility.Collapsed;
                    TxtRestoreButton.Visibility = Visibility.Visible;
                    TxtRestorePleaseWait.Visibility = Visibility.Collapsed;
                    this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Starts the process-wide hourly backup timer when the saved setting is on; a backup the
        /// user turned off stays off.
        /// </summary>
        public async void EnableAutoBackup()
        {
            try
            {
                // Once any instance has started the hourly timer, later pages return here without
                // creating another one; with backup saved as off none is created.
                if (isTimerStarted || !config.IsDbBackupOn)
                {
                    return;
                }

                // TglEnableBackup_Click replaces or stops this timer.
                backupTimer = new Timer();
                // One hour is 60 * 60 * 1000 = 3,600,000 ms; the toggle path uses five minutes
                // instead.
                backupTimer.Interval = 60 * 60 * 1000; // 1 hour
                backupTimer.AutoReset = true;
                backupTimer.Elapsed += OnDurationTimerElapsed;
                backupTimer.Start();
                isTimerStarted = true;
                config.IsDbBackupOn = true;
                config.SaveSettings();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Turning on replaces any backup timer with a five-minute one. Turning off asks first: No
        /// re-checks the toggle and leaves the timer running, while Yes stops and disposes it. The
        /// saved flag and the status text then follow the choice.
        /// </summary>
        private async void TglEnableBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool enable = false;
                if (TglEnableBackup.IsChecked.GetValueOrDefault())
                {
                    enable = true;

                    if (backupTimer != null)
                    {
                        backupTimer.Stop();
                        backupTimer.Dispose();
                    }
                    backupTimer = new Timer();
                    // The interval is five minutes: 5 * 60 * 1000 = 300000 ms.
                    backupTimer.Interval = 5 * 60 * 1000; // Upload after every 5 minute
                    backupTimer.AutoReset = true;
                    backupTimer.Elapsed += OnDurationTimerElapsed;
                    backupTimer.Start();
                }
                else
                {
                    string message = $"Are you sure you would like to disable Auto Backup?{Environment.NewLine}{Environment.NewLine}Note: Disabling auto backup will stop saving your IxnoNor data on cloud drive.";

                    if ((bool)await DialogHost.Show(new YesNoMsgBox("Disable Auto Backup?", message, true, true, false, true, false, false)))
                    {
                       
                        if (backupTimer != null)
                        {
                            backupTimer.Stop();
                            backupTimer.Dispose();
                        }
                        enable = false;

                    }
                    else
                    {
                        TglEnableBackup.IsChecked = true;
                        return;
                    }
                }

                config.IsDbBackupOn = enable;
                config.SaveSettings();
                UpdateBackupStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on each backup tick on a thread-pool thread. It clears the cloud fields, creates an
        /// automatic backup with CreateDbBackup(true) and deletes the temp folder on success. The
        /// finally resets the buttons on the UI thread on every path.
        /// </summary>
        private async void OnDurationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                await Task.Delay(100);
                // Elapsed comes on a thread-pool thread; the buttons are set on the UI thread.
                Dispatcher.Invoke(() => ShowBackupProgress(true));
                try
                {
                    config._SqliteManager.RemoveCloudfielddata();
                    bool res = await cloudManager.CreateDbBackup(true);
                    if (res)
                    {
                        if (config.LastDbBackupCreatedOn.HasValue)
                        {
                            DateTime date = (DateTime)config.LastDbBackupCreatedOn;
                            string dateString = date.ToString("dd-MMMM-yyyy, HH:mm:ss");
                        }
                    }
                    else
                    {
                        res = false;
                    }
                    if (res)
                    {
                        string dataTempFolderPath = AppInfo.AppDataTempDirPath;
                        if (Directory.Exists(dataTempFolderPath))
                        {
                            Directory.Delete(dataTempFolderPath, true);
                        }
                    }
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Dispatcher.Invoke(() => ShowBackupProgress(false));
            }
        }
        /// <summary>
        /// Swaps the backup button text for a spinner and disables both the backup and restore
        /// buttons while shown, so neither can be started through these buttons during a backup.
        /// </summary>
        private void ShowBackupProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    BtnRestore.IsEnabled = false;
                    BtnCreateBackupManually.IsEnabled = false;
                    BtnSpinner.IsIndeterminate = true;
                    TxtBackupButton.Visibility = Visibility.Collapsed;
                    TxtPleaseWait.Visibility = Visibility.Visible;
                    BtnSpinner.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnRestore.IsEnabled = true;
                    BtnCreateBackupManually.IsEnabled = true;
                    BtnSpinner.IsIndeterminate = false;
                    TxtBackupButton.Visibility = Visibility.Visible;
                    TxtPleaseWait.Visibility = Visibility.Collapsed;
                    BtnSpinner.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mirrors the saved backup flag as On or Off.
        /// </summary>
        private void UpdateBackupStatus()
        {
            try
            {
                if (config.IsDbBackupOn)
                {
                    TxtBackupStatus.Text = "On";
                }
                else
                {
                    TxtBackupStatus.Text = "Off";
                }
            }
            catch (Exception)
            {
            }
        }

        #region Share History Start

        /// <summary>
        /// Rebuilds the drive manager from the saved drive option, then removes the sharing of one
        /// file for one email address.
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
                }
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Copies the share page link to the clipboard, built from the SharingCode of the history
        /// row the button belongs to.
        /// </summary>
        private void BtnCopyLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var button = sender as Button;
                    if (button != null)
                    {
                        var songInfo = button.DataContext as ReqSongShareHistory;
                        if (songInfo != null)
                        {
                            Clipboard.SetText($"https://share.example/songShare?id={songInfo.SharingCode}");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the same share link through Process.Start, letting the shell choose the handler.
        /// </summary>
        private void BtnOpenSharedLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var button = sender as Button;
                    if (button != null)
                    {
                        var songInfo = button.DataContext as ReqSongShareHistory;
                        if (songInfo != null)
                        {
                            Process.Start($"https://share.example/songShare?id={songInfo.SharingCode}");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unshares the row's song after confirmation in the page's own dialog host. It removes the
        /// drive-level share when both the share id and the recipient email are present, tells the
        /// server to unshare by sharing code, then removes the row and refreshes the empty-list
        /// text.
        /// </summary>
        private async void BtnUnshareSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var button = sender as Button;
                    if (button != null)
                    {
                        var currentSong = button.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            string message = "Are you sure you wish to unshare this song?";
                            if ((bool)await ShowDialogMessage(new YesNoMsgBox("Unshare song", message, false, true, false, false, false, false)))
                            {
                                TxtStatus.Text = "Unsharing song";
                                // ShowHideProgress(false) shows the progress grid; its argument
                                // means hide.
                                ShowHideProgress(false);

                                //Remove the shared link from the drive too
                                if (!string.IsNullOrEmpty(currentSong.CloudFileShareId) && !string.IsNullOrEmpty(currentSong.SharedToEmail))
                                {
                                    await UnshareSongFromDrive(currentSong.CloudFileShareId, currentSong.SharedToEmail);
                                }

                                await _client.SongUnshare(new ReqSongUnshare { Email = config.Email, SongSharingCode = currentSong.SharingCode });
                                ShowHideProgress(true);

                                message = "Song unshared successfully.";
                                await ShowDialogMessage(new YesNoMsgBox("Unshare song", message, false, false, true, false, false, false));

                                // The row is removed only after the server call returned and the
                                // success dialog closed. An exception skips the removal, and the
                                // finally still hides progress.
                                _History.Remove(currentSong);
                                UpdateStatus();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                ShowHideProgress(true);
            }
        }

        /// <summary>
        /// Adds a DialogHost with a fixed identifier to the page's root grid; ShowDialogMessage
        /// shows its dialogs there by that identifier.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost11";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns false on any exception, so a caller casting the result to bool reads a failed
        /// dialog as No.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost11");
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// true hides the progress grid, false shows it.
        /// </summary>
        private void ShowHideProgress(bool shouldHide)
        {
            try
            {
                if (!shouldHide)
                {
                    GridShowProgress.Visibility = Visibility.Visible;
                }
                else
                {
                    GridShowProgress.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Shows the shade, then reruns and awaits the root and data folder lookup, so the modal
        /// backup list gets the current data folder. The finally hides the shade after the dialog
        /// closes or on an exception.
        /// </summary>
        private async void BtnShowBackupList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Visible;


                await GetOrSetRootFolders();
                {
                    BackupList backupList = new BackupList(_DataCloudDir);
                    backupList.ShowDialog();
                }


            }
            catch (Exception)
            {
            }
            finally
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
        }
    }
}
