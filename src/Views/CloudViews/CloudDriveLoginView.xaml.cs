/*
 * Drives the first connection to a cloud drive: it checks the license, authenticates with Google
 * Drive through GoogleDriveManager, and routes to the next page based on what it finds. If the
 * drive has folders, the user picks one; if not, songs held in Configuration are offered for
 * upload; with neither, the connection is recorded in Configuration, the Firebase client is
 * started and the status page is shown. State is shared through the Configuration and CloudManager
 * singletons and the MainWindow frame, and the _DriveManager field lets Cancel reach the login in
 * progress. Dropbox and OneDrive buttons only show a coming-soon dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.Firebase;

namespace MusicApp.Views.CloudViews
{
    /// <summary>
    /// Interaction logic for CloudDriveLoginView.xaml
    /// </summary>
    public partial class CloudDriveLoginView : Page
    {
        /// <summary>
        /// Set in InitializeSettings and used for navigation and license activation; it is null if
        /// the application's main window is not a MainWindow.
        /// </summary>
        private MainWindow _MainWin;
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Created only when the Google Drive login starts, so it stays null until then, which is
        /// why BtnCancel_Click calls it with ?..
        /// </summary>
        ICloudDrive _DriveManager;
        CloudManager cloudManager = CloudManager.GetInstance;


        public CloudDriveLoginView()
        {
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;                
                //check if freeware or paid version
                if (!(config.IsRegistered))
                {
                    // Unregistered copies see the upgrade panel; registered ones have it
                    // collapsed, so it takes no layout space.
                    GridUpgradeToPro.Visibility = Visibility.Visible;
                }
                else
                {
                    GridUpgradeToPro.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }



        private async void BtnGoogleDriveLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The in-progress indicator is turned on before the license check, and within this
                // page only BtnCancel_Click turns it off.
                cloudManager.ShowCloudInProgress(true);

                //if freeware license -> show nags
                if (ShowFreewareNags())
                {
                    //show login progress
                    TxtLoginDrive.Text = Utility.GetCloudDriveName(CloudDriveOptions.GoogleDrive);
                    GridSelectCloudDrive.Visibility = Visibility.Collapsed;
                    GridShowProgress.Visibility = Visibility.Visible;
                    //provide a small delay so that the nag above is shown before user navigates away from dashboard!
                    await Task.Delay(TimeSpan.FromSeconds(3));

                    _DriveManager = new GoogleDriveManager();
                    // When authentication returns false, nothing else runs and the progress grid
                    // stays visible until the user cancels.
                    if (await _DriveManager.AuthenticateDrive())
                    {
                        //enable auto sync by default
                        config.IsAutoSyncEnabled = true;
                        // Auto sync is enabled and saved before the drive info is read, so it
                        // persists even if a later step throws.
                        config.SaveSettings();

                        var cloudInfo = await _DriveManager.GetDriveInfo();
                        //save Connected drive                   
                        config.ConnectedCloudDrive = cloudInfo.CloudDriveOptions;

                        // includeRoot: false asks for folders without the root; a null list and an
                        // empty list lead to the same upload-or-status choice.
                        List<CloudDriveDirInfo> allDirs = await _DriveManager.GetDriveFolders(includeRoot: false);
                        if (allDirs != null)
                        {
                            if (allDirs.Count > 0)
                            {
                                // Hands the same authenticated manager to folder selection; this
                                // path does not save the email or the sync date here.
                                _MainWin.AppFrameMain.Navigate(new SelectCloudFolderView(allDirs, _DriveManager));
                                return;
                            }
                            else
                            {
                                if (config._Songs.Count > 0)
                                {
                                    // Passes config._Songs and the manager to the upload page; the
                                    // email and sync date are not saved on this path.
                                    _MainWin.AppFrameMain.Navigate(new UploadSongView(config._Songs, _DriveManager));
                                    return;
                                }
                                else
                                {
                                    //save email address associated with the drive
                                    config.CloudDriveEmail = _DriveManager.CloudUserEmail;
                                    // This SaveSettings also persists ConnectedCloudDrive, which
                                    // was assigned after the earlier save.
                                    config.LastSyncDt = DateTime.Now;
                                    config.SaveSettings();

                                    FirebaseManager.GetInstance.InitializeFirebaseClient();
                                    _MainWin.AppFrameMain.Navigate(new CloudDriveStatusView());
                                    return;
                                }
                            }                    
                        }
                        else
                        {
                            if (config._Songs.Count > 0)
                            {
                                _MainWin.AppFrameMain.Navigate(new UploadSongView(config._Songs, _DriveManager));
                                return;
                            }
                            else
                            {
                                //save email address associated with the drive
                                config.CloudDriveEmail = _DriveManager.CloudUserEmail;
                                config.LastSyncDt = DateTime.Now;
                                config.SaveSettings();

                                FirebaseManager.GetInstance.InitializeFirebaseClient();
                                _MainWin.AppFrameMain.Navigate(new CloudDriveStatusView());
                            }
                        }                        
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the manager to stop its current task, then shows the drive choice grid
                // again and clears the in-progress indicator.
                _DriveManager?.CancelTask();
                GridSelectCloudDrive.Visibility = Visibility.Visible;
                GridShowProgress.Visibility = Visibility.Collapsed;
                cloudManager.ShowCloudInProgress(false);
            }
            catch (Exception ex)
            {
            }
        }

        private async void BtnDropBoxLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Exciting new features are on their way!";
                // DialogHost.Show completes when the dialog closes; its result is not used.
                await DialogHost.Show(new YesNoMsgBox("Coming Soon", message, false, false, true, false, false, false));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true only for registered copies, which lets the login go on. Otherwise it opens
        /// MainWindow's license activation by calling its click handler directly with null
        /// arguments, and returns false. An exception also yields false.
        /// </summary>
        private bool ShowFreewareNags()
        {
            bool bRetVal = false;
            try
            {
                if (!(config.IsRegistered))
                {
                    _MainWin.BtnActivateLicense_Click(null, null);
                }
                else
                {
                    bRetVal = true;
                }
            }
            catch (Exception ex)
            {
            }

            return bRetVal;
        }

        private async void BtnOneDriveLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Exciting new features are on their way!";
                await DialogHost.Show(new YesNoMsgBox("Coming Soon", message, false, false, true, false, false, false));
            }
            catch (Exception ex)
            {
            }
        }
    }
}
