/*
 * Lists the backup files in one cloud-drive folder and lets the user delete, restore or rename
 * them. The constructor picks a drive manager from the configured cloud drive and stores the
 * folder. Window_Loaded then adds a dialog host and calls FetchCloudData, which authenticates,
 * reads the folder's files and either binds them to the list or shows the empty-state text. Row
 * buttons get their file from the button's DataContext. Delete asks for confirmation and refreshes
 * the list on every outcome, while restore and rename close this window and pass the file id to a
 * new CloudSettings instance.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MusicApp.Views.CloudViews
{
    /// <summary>
    /// Interaction logic for BackupList.xaml
    /// </summary>
    public partial class BackupList : Window
    {
        /// <summary>
        /// Shared configuration instance; its ConnectedCloudDrive value decides which drive manager
        /// InitiailizeCloudDrive builds.
        /// </summary>
        Configuration config = Configuration.GetInstance;

        CloudManager cloudManager = CloudManager.GetInstance;

        private MainWindow _MainWin;
        private HttpCom _client;
        private ICloudDrive _DriveManager;
        private string _DriveName = "Cloud Drive";
        private CloudDriveDirInfo _DataCloudDir;
        /// <summary>
        /// Settings and the drive manager are set up first and the folder is stored last.
        /// FetchCloudData only runs from Window_Loaded or later handlers, so _DataCloudDir is set
        /// by then.
        /// </summary>
        public BackupList(CloudDriveDirInfo DataCloudDir)
        {
            InitializeComponent();
            InitializeSettings();
            InitiailizeCloudDrive();
            _DataCloudDir = DataCloudDir;
        }

        /// <summary>
        /// Makes the application's main window the owner of this one; if the main window is not a
        /// MainWindow, _MainWin and Owner end up null.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                _client = new HttpCom();
            }
            catch (Exception ex)
            {

            }
        }

        private void InitiailizeCloudDrive()
        {
            try
            {
                // Turns on the cloud progress indicator before the drive manager is built.
                cloudManager.ShowCloudInProgress(true);
                // Any configured value other than GoogleDrive or DropBox falls through to
                // OneDriveManager, so a manager is assigned unless its constructor throws.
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

                {
                    // Replaces the default "Cloud Drive" display name with the configured drive's
                    // name; if anything earlier throws, the default stays.
                    _DriveName = Utility.GetCloudDriveName(config.ConnectedCloudDrive);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog host is added before the fetch, so the window has a host for
                // DialogHost.Show calls.
                AddAndInitializeDialogHost();
                await FetchCloudData();
            }
            catch (Exception ex)
            {

            }

        }

        public async Task FetchCloudData()
        {
            try
            {
                // Authentication runs on every fetch, including each refresh after a delete.
                await _DriveManager.AuthenticateDrive();
                // Reads the files inside the folder passed to the constructor.
                List<CloudDriveFileInfo> BackupFolder = await _DriveManager.GetFiles(_DataCloudDir, false);

                // A null result makes the lifted comparison false, so null and an empty list both
                // take the empty-state branch. For example, Count 0 hides the list and shows
                // TxtNoBackup.
                if (BackupFolder?.Count > 0)
                {
                    BackupFileList.ItemsSource = BackupFolder;
                }
                else
                {
                    BackupFileList.Visibility = Visibility.Collapsed;
                    TxtNoBackup.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Creates a DialogHost in code with identifier WinDialogHost32 and adds it to RootGrid, so
        /// dialogs in this window have a host.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {

            try
            {
                var msgBox = new MaterialDesignThemes.Wpf.DialogHost();
                msgBox.Identifier = "WinDialogHost32";
                RootGrid.Children.Add(msgBox);
            }
            catch (Exception ex)
            {

            }


        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates a new CloudSettings instance only to switch restore progress off; no
                // reference to it is kept.
                CloudSettings cloudSettings = new CloudSettings();
                cloudSettings.ShowRestoreProgress(false);
            }
            catch (Exception ex)
            {

            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloudSettings cloudSettings = new CloudSettings();
                cloudSettings.ShowRestoreProgress(false);
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }
        private async void BtnBackupDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's DataContext is the row's file. Any other sender or context
                // does nothing.
                if (sender is Button Button1 && Button1.DataContext is CloudDriveFileInfo BackupFile)
                { 
                    string FileId = BackupFile.FileId;
                    string BackupName = BackupFile.FileName;

                    string Info = "Are you sure you wish to delete " + BackupName + " ?";
                    // Dispatcher.Invoke runs the lambda on the UI thread and returns the Task from
                    // DialogHost.Show, which is awaited until the dialog closes.
                    var Data = await System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        return MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Delete backup file", Info, false, true, false, false, false, true));
                    });
                    // Only a boolean true result counts as confirmation. Any other result,
                    // including null, skips the deletion and just refreshes the list.
                    if (Data is bool CheckOk && CheckOk)
                    {
                        bool Deleted = await _DriveManager.DeleteFile(FileId);
                        if (Deleted)
                        {
                            string Info2 = "The backup \"" + BackupName + "\" has been deleted successfully.";
                            await System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                return MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Backup Deleted", Info2, false, false));
                            });

                            // Each outcome re-runs FetchCloudData so the list matches the drive's
                            // current contents.
                            await FetchCloudData();
                        }
                        else
                        {
                            string Info3 = "Failed to delete the backup \"" + BackupName + "\". Please try again.";
                            await System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                return MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Deletion Failed", Info3, false, false));
                            });

                            await FetchCloudData();
                        }
                    }
                    else
                    {
                        await FetchCloudData();
                    }

                }
            }
            catch (Exception ex)
            {
                string Info4 = "An error occurred while deleting the backup: " + ex.Message;
                await System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Error", Info4, false, false));
                });

                // The refresh starts without being awaited, so the handler ends while the fetch
                // runs; FetchCloudData catches its own exceptions.
                _ = FetchCloudData();
            }
        }

        private async void BtnBackupRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button Button1 && Button1.DataContext is CloudDriveFileInfo BackupFile)
                {
                    string FileId = BackupFile.FileId;
                    string BackupName = BackupFile.FileName;
                    string backupFolder = BackupFile.FilePath;

                    CloudSettings cloudSettings = new CloudSettings();
                    // The window closes before the restore starts; RestoreBackup receives the
                    // file's path, name and id.
                    this.Close();
                    cloudSettings.RestoreBackup(backupFolder, BackupName, FileId);

                }
            }
            catch (Exception ex)
            {

            }


        }

        private void BtnEditFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button EditButton && EditButton.DataContext is CloudDriveFileInfo BackupFile)
                {
                    // This window is closed before the rename dialog opens, so the dialog is owned
                    // by the main window and centred on it.
                    this.Close();
                    BackupNameDialog DialogX = new BackupNameDialog()
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };

                    bool? renameConfirmed = DialogX.ShowDialog();
                    // ShowDialog returns true only when the dialog confirms. A blank or
                    // whitespace-only name is ignored and nothing is renamed.
                    if (renameConfirmed == true && !string.IsNullOrWhiteSpace(DialogX.BackupName))
                    {
                        string FileId = BackupFile.FileId;
                        string NewBackupName = DialogX.BackupName;

                        CloudSettings cloudSettings = new CloudSettings();
                        this.Close();
                        cloudSettings.RenameBackup(NewBackupName, FileId);
                    }

                }
            }
            catch (Exception ex)
            {

            }

        }
    }
}
