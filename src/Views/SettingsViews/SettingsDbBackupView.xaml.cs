/*
 * Runs the database backup settings page: it turns automatic backup on and off, creates a manual
 * backup, shows when the last backup was made and restores the newest backup from the connected
 * cloud drive, after which the app restarts. The backup, restore and cloud queries are done by the
 * CloudManager singleton, while the Configuration singleton holds the shared state read and
 * written here: IsDbBackupOn, LastDbBackupCreatedOn, ConnectedCloudDrive and IsRegistered. Turning
 * backup on starts an hourly System.Timers.Timer whose handler repeats the backup steps off the UI
 * thread. Backup and restore disable both action buttons while they run, and the handlers catch
 * and discard exceptions, with finally blocks restoring the buttons.
 */
using Google.Apis.Drive.v3.Data;
using MusicApp.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using static MusicApp.Models.CloudDrives.CloudManager;
using MusicApp.Models.CloudDrives;
using System.Data.SQLite;
using MaterialDesignThemes.Wpf;

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for SettingsDbBackupView.xaml
    /// </summary>
    public partial class SettingsDbBackupView : Page
    {
        /// <summary>
        /// The application's main window, set in InitializeSettings and used to switch views and to
        /// reach SongView after a restore.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Created anew each time the toggle is switched on; stopped and disposed only when the
        /// user confirms turning backup off.
        /// </summary>
        System.Timers.Timer durationTimer;

        Configuration config = Configuration.GetInstance;
        CloudManager cloudManager = CloudManager.GetInstance;
        public SettingsDbBackupView()
        {
            InitializeComponent();
            InitializeSettings();
        }
        private void InitializeSettings()
        {
            try
            {
                // The cast assumes the app's main window is a MainWindow; the page then stores
                // itself on that window.
                _MainWin = (MainWindow)System.Windows.Application.Current.MainWindow;
                _MainWin.SettingsDbBackupView = this;
                // The toggle starts from the saved setting before any handler runs.
                TglEnableBackup.IsChecked = config.IsDbBackupOn;

                UpdateBackupStatus();
                UpdateUIStatus();
                // If any settings row in the database has backup on, the click handler is run
                // directly to start the hourly timer. It acts on the toggle's current IsChecked,
                // so with the toggle already checked from config it starts the timer and saves
                // settings; if config were off while a row says on, it would show the disable
                // prompt instead.
                if (config._SqliteManager.GetsettingDataFromDB().Any(x => x.IsDbBackupOn == true))
                {
                    TglEnableBackup_Click(null,null);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Public; shows the upgrade banner for unregistered users and collapses it otherwise.
        /// </summary>
        public void UpdateUIStatus()
        {
            try
            {
                if (config.IsRegistered == false)
                {
                    GridUpgradeToPro.Visibility = Visibility.Visible;
                }
                else
                {
                    GridUpgradeToPro.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refreshes the last-backup text each time the page is loaded, not only when it is first
        /// built.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            await UpdateLastBackupStatus();
        }
        /// <summary>
        /// Does nothing when a cloud drive is connected; otherwise it tells the user to sign in,
        /// waits for the message to close and switches the main window to the cloud drive view. The
        /// dialog uses the default DialogHost rather than a named one.
        /// </summary>
        private async void ShowMsgToConnectToCloudDrive()
        {
            try
            {
                if (config.ConnectedCloudDrive == CloudDriveOptions.None)
                {
                    string msg1 = "Please sign in to cloud drive to start auto backup.";

                    await DialogHost.Show(new OkMsgbox("Cloud Drive sign in required", msg1, false, false));

                    _MainWin.SwitchToView(NavOptions.CloudView);
                    return;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Fills TxtLastBackupOn and returns true only when the local database records a backup
        /// date, in which case the cloud is not contacted. Otherwise, with Google Drive or Dropbox
        /// connected, it asks CloudManager for the last backup text, and without a drive it shows
        /// the no-backup text; both of those paths return false, as does any exception.
        /// </summary>
        private async Task<bool> UpdateLastBackupStatus()
        {
            bool res = false;
            try
            {
                DateTime DbBackupCreatedOn = config._SqliteManager.GetLastDbBackupCreatedFromDB();
                // The Unix epoch in local time (a stored 0) and DateTime.MinValue (nothing
                // stored) are treated as "no backup recorded".
                if (DbBackupCreatedOn != Utility.ConvertFromUnixTimeToDT(0) && DbBackupCreatedOn != DateTime.MinValue)
                {
                    config.LastDbBackupCreatedOn = DbBackupCreatedOn;
                }
                else
                {
                    config.LastDbBackupCreatedOn = null;
                }
                if (config.LastDbBackupCreatedOn != null)
                {
                    if (config.LastDbBackupCreatedOn != null)
                    {
                        // Shown as two-digit day, full month name, four-digit year and 24-hour
                        // time, the same format the backup handlers use.
                        TxtLastBackupOn.Text = ((DateTime)config.LastDbBackupCreatedOn).ToString("dd-MMMM-yyyy, HH:mm:ss");
                        LogWriter.Log("TxtLastBackupOn.Text", TxtLastBackupOn.Text);
                        res = true;
                        return res;
                    }
                }
                string cloudDriveName = null;

                // Only these two drives lead to a cloud query; any other ConnectedCloudDrive
                // value, including None, leaves the name null.
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    cloudDriveName = Utility.GetCloudDriveName(CloudDriveOptions.GoogleDrive);
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    cloudDriveName = Utility.GetCloudDriveName(CloudDriveOptions.DropBox);
                }
                else
                {
                    cloudDriveName = null;
                }

                if (cloudDriveName != null)
                {

                    // The flag means hide, so false shows the progress grid for the length of the
                    // cloud query and the matching call after the query hides it again.
                    ShowHideProgress(false);
                    // A null answer is shown as no backup; any other string is shown exactly as
                    // returned.
                    string lastbackup = await cloudManager.CheakBackupdate();
                    if (lastbackup != null)
                    {
                        TxtLastBackupOn.Text = lastbackup;
                    }
                    else
                    {
                        TxtLastBackupOn.Text = "No backup created so far";
                    }
                    ShowHideProgress(true);
                }
                else
                {
                    TxtLastBackupOn.Text = "No backup created so far";
                }


            }
            catch (Exception) { }
            return res;
        }
        /// <summary>
        /// Hides the progress grid shown during the cloud query; nothing here stops the query
        /// itself.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowHideProgress(true);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The parameter is inverted: false makes GridShowProgress visible and true collapses it.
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
        /// Disables both Restore and manual backup while a backup runs, so neither can be started
        /// alongside it, and spins the backup bar.
        /// </summary>
        private void ShowBackupProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    BtnRestore.IsEnabled = false;
                    BtnCreateBackupManually.IsEnabled = false;
                    BackupProgress.IsIndeterminate = true;
                }
                else
                {
                    BtnRestore.IsEnabled = true;
                    BtnCreateBackupManually.IsEnabled = true;
                    BackupProgress.IsIndeterminate = false;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same button locking as ShowBackupProgress, but drives the restore bar.
        /// </summary>
        private void ShowRestoreProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    BtnRestore.IsEnabled = false;
                    BtnCreateBackupManually.IsEnabled = false;
                    RestoreProgress.IsIndeterminate = true;
                }
                else
                {
                    BtnRestore.IsEnabled = true;
                    BtnCreateBackupManually.IsEnabled = true;
                    RestoreProgress.IsIndeterminate = false;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Creates a backup now through CreateDbBackup(false). On success it shows the date from
        /// config, if one is set, and deletes the app's temp data folder; on failure it asks the
        /// user to sync on the cloud drive page first. The finally block restores the button text
        /// and re-enables both buttons whatever happened.
        /// </summary>
        public async void BtnCreateBackupManually_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowBackupProgress(true);

                BtnCreateBackupManually.Content = "Please wait...";
                try
                {
                    bool res = await cloudManager.CreateDbBackup(false);
                    if (res)
                    {
                        string msg = "Congratulations! Your backup has been completed successfully." + Environment.NewLine + Environment.NewLine + "You can now rest assured that your data is safe and secure.";

                        // LastDbBackupCreatedOn is not set in this handler; the text changes only
                        // if config already holds a value after the backup.
                        if (config.LastDbBackupCreatedOn != null)
                        {
                            DateTime date = (DateTime)config.LastDbBackupCreatedOn;
                            string FormattedDate = date.ToString("dd-MMMM-yyyy, HH:mm:ss");
                            TxtLastBackupOn.Text = FormattedDate;
                        }
                        await DialogHost.Show(new YesNoMsgBox("Backup Completed", msg, false, false, true, false, false, false));


                    }
                    else
                    {
                        string msg = "Please Sync Manually on Cloud Drive page before creating Data Backup.";
                        await DialogHost.Show(new YesNoMsgBox("Backup Failed", msg, false, false, false, false, false, false));

                    }

                    if (res == true)
                    {
                        // The temp folder is removed only after a successful backup; passing true
                        // deletes everything under it as well.
                        string RestoreTempPath = AppInfo.AppDataTempDirPath;
                        if (System.IO.Directory.Exists(RestoreTempPath))
                        {
                            System.IO.Directory.Delete(RestoreTempPath, true);
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
            finally
            {

                BtnCreateBackupManually.Content = "Create backup manually";
                BtnCreateBackupManually.IsEnabled = true;
                ShowBackupProgress(false);
            }
        }


        /// <summary>
        /// Runs on toggle clicks and once from InitializeSettings. Switching on starts the timer at
        /// once without asking; switching off asks first, and answering no re-checks the toggle and
        /// returns before anything is saved.
        /// </summary>
        private async void TglEnableBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isDbBackupOn;
                if (TglEnableBackup.IsChecked == true)
                {
                    isDbBackupOn = true;

                    durationTimer = new System.Timers.Timer();
                    // 60 × 60 × 1000 = 3,600,000 ms; with AutoReset true the timer fires every
                    // hour until stopped, the first time one hour after this call.
                    durationTimer.Interval = 60 * 60 * 1000; // 1 hour
                    durationTimer.AutoReset = true;
                    durationTimer.Elapsed += OnDurationTimerElapsed;
                    durationTimer.Start();
                }
                else
                {
                    string msg = "Are you sure you would like to disable Auto Backup?" + Environment.NewLine + Environment.NewLine + "Note: Disabling auto backup will stop saving your SongwritersdB data on cloud drive.";
                    if ((bool)await DialogHost.Show(new YesNoMsgBox("Disable Auto Backup?", msg, true, true, false, true, false, false)))
                    {
                        if (durationTimer != null)
                        {
                            durationTimer.Stop();
                            durationTimer.Dispose();
                        }
                        isDbBackupOn = false;
                    }
                    else
                    {
                        TglEnableBackup.IsChecked = true;
                        return;
                    }
                }

                // The new state is saved and the On/Off label refreshed only after the user's
                // choice is settled.
                config.IsDbBackupOn = isDbBackupOn;
                config.SaveSettings();
                UpdateBackupStatus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the UI updates in
        /// ShowBackupProgress are run through the dispatcher.
        /// </summary>
        private async void OnDurationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() => ShowBackupProgress(true));
                try
                {

                    // Each automatic run clears the database's cloud field data before backing up,
                    // a step the manual backup does not take.
                    config._SqliteManager.RemoveCloudfielddata();
                    bool res = await cloudManager.CreateDbBackup(false);
                    if (res)
                    {
                        if (config.LastDbBackupCreatedOn != null)
                        {
                            DateTime date = (DateTime)config.LastDbBackupCreatedOn;
                            string FormattedDate = date.ToString("dd-MMMM-yyyy, HH:mm:ss");
                        }
                    }
                    else
                    {
                        res = false;
                    }

                    // On success the temp data folder is deleted, the same cleanup as the manual
                    // path.
                    if (res == true)
                    {
                        string RestoreTempPath = AppInfo.AppDataTempDirPath;
                        if (System.IO.Directory.Exists(RestoreTempPath))
                        {
                            System.IO.Directory.Delete(RestoreTempPath, true);
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
            finally
            {
                // Re-enables the buttons through the dispatcher whether the backup succeeded,
                // failed or threw.
                Dispatcher.Invoke(() => ShowBackupProgress(false));
            }
        }
        /// <summary>
        /// Shows On or Off from config.IsDbBackupOn, so that value must be set before this is
        /// called.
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
            catch (Exception) { }
        }
        /// <summary>
        /// When CheakBackupExsistornot returns true, the temp folder is deleted and a failure
        /// message is shown before returning. Otherwise the user confirms, CloudManager restores,
        /// the cloud fields are cleared, a song rescan is started and the app restarts.
        /// </summary>
        private async void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string msg = "";
                bool onlinebackupcheck = await cloudManager.CheakBackupExsistornot();

                if (onlinebackupcheck == true)
                {
                    string RestoreTempPath = AppInfo.AppDataTempDirPath;
                    if (System.IO.Directory.Exists(RestoreTempPath))
                    {
                        System.IO.Directory.Delete(RestoreTempPath, true);
                    }
                }
                if (onlinebackupcheck == true)
                {
                    // cheakbackup is a CloudManager field read after the call above; true selects
                    // the no-backup message and false the sync message.
                    if (cloudManager.cheakbackup)
                    {
                        msg = "No backup created.";
                        await DialogHost.Show(new YesNoMsgBox("Restore Failed", msg, false, false, false, false, false, false));
                    }
                    else
                    {
                        msg = "Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                        await DialogHost.Show(new YesNoMsgBox("Restore Failed", msg, false, false, false, false, false, false));
                    }
                    // Returning still runs the finally block, which resets the Restore button and
                    // re-enables both buttons.
                    return;
                }

                msg = "The restore process may take some time." + Environment.NewLine + "The application will restart after the restore is complete." + Environment.NewLine + "Are you sure you want to continue?";

                if ((bool)await DialogHost.Show(new YesNoMsgBox("Attention Required", msg, true, true, false, false, false, false)))
                {
                    ShowRestoreProgress(true);
                    BtnRestore.Content = "Please wait...";
                    // RestoreDbBackup is awaited while both buttons are disabled; on false the
                    // user is told to sync first and the app keeps running.
                    if (await cloudManager.RestoreDbBackup())
                    {
                        await config._SqliteManager.RemoveCloudfielddata();
                        // The song view is marked unloaded and a rescan is started without
                        // waiting, ahead of the restart.
                        _MainWin.SongView.HasLoaded = false;
                        _ = _MainWin.SongView?.ScanForSongs(false, true);


                        msg = "Congratulations! Your restore process has been completed successfully." + Environment.NewLine + "The application will now restart.";

                        await DialogHost.Show(new YesNoMsgBox("Restored successfully", msg, false, false, true, false, false, false));
                        // Application.Restart from Windows Forms starts a new instance of the app,
                        // and Shutdown then ends this WPF one.
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        msg = "Please Sync Manually on Cloud Drive page before Restore Data Backup.";
                        await DialogHost.Show(new YesNoMsgBox("Restore Failed", msg, false, false, false, false, false, false));
                    }
                }
            }
            catch (Exception) { }

            finally
            {
                BtnRestore.Content = "Restore Backup";
                BtnRestore.IsEnabled = true;
                ShowRestoreProgress(false);
            }
        }
    }
}
