/*
 * Shows the connected cloud drive's top-level folders as checkable items, loads a folder's
 * subfolders on request, and collects the checked folders for the download page. The two-argument
 * constructor sorts the folders by name and, depending on whether config.LastSyncDt is set, either
 * pre-selects and locks one specially named folder or leaves it out. CheckBox_Click keeps
 * _SelectedFolders in step with the checkboxes, BtnFetchSubFolders_Click fills a folder's NavItems
 * on demand, and BtnNext_Click hands the collected list and the drive to DownloadSongView.
 */
namespace MusicApp.Views
{
    #region Using Directives

    using Models;
    using Models.CloudDrives;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    #endregion Using Directives

    /// <summary>
    /// Interaction logic for SelectCloudFolderView.xaml
    /// </summary>
    public partial class SelectCloudFolderView : Page
    {
        private Configuration config = Configuration.GetInstance;

        private MainWindow _MainWin;
        private ObservableCollection<CloudDriveDirInfo> _CloudDirs;
        /// <summary>
        /// Filled by the constructor for the locked folder and by CheckBox_Click; the same list
        /// instance is passed to DownloadSongView, which copies its entries into its own list.
        /// </summary>
        private List<CloudDriveDirInfo> _SelectedFolders = new List<CloudDriveDirInfo>();
        private ICloudDrive _DriveManager;

        #region Constructor

        /// <summary>
        /// InitializeSettings runs after InitializeComponent because it binds ListDirectories and
        /// sets the drive name and logo controls.
        /// </summary>
        public SelectCloudFolderView()
        {
            this.InitializeComponent();
            this.InitializeSettings();
        }

        /// <summary>
        /// Chains to the parameterless constructor so _CloudDirs exists before folders are added to
        /// it. A null list leaves the page empty, and an exception part-way stops further adding
        /// while the page still shows.
        /// </summary>
        public SelectCloudFolderView(List<CloudDriveDirInfo> cloudDrives, ICloudDrive driveManager) : this()
        {
            try
            {
                this._DriveManager = driveManager;

                if (cloudDrives != null)
                {
                    // Sorted by DirName so the list order does not depend on the order the drive
                    // returned.
                    foreach (CloudDriveDirInfo folder in cloudDrives.OrderBy(i => i.DirName))
                    {
                        bool add = true;
                        // Before a first sync the "IxnoNor" folder is shown pre-checked and
                        // locked. It is never passed to CheckBox_Click, so it is added to
                        // _SelectedFolders here.
                        if (config.LastSyncDt == null)
                        {
                            if (folder.DirName == "IxnoNor")
                            {
                                folder.DisplayName = "Previously synced songs using IxnoNor";
                                folder.IsEnabled = false;
                                folder.Status = true;
                                folder.HasNoSubFolders = true;
                                this._SelectedFolders.Add(folder);
                            }
                            else
                            {
                                folder.DisplayName = folder.DirName;
                                folder.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // After a first sync this folder is not offered at all.
                            if (folder.DirName == "IxnoNor")
                            {
                                add = false;
                            }
                            else
                            {
                                folder.DisplayName = folder.DirName;
                                folder.IsEnabled = true;
                            }
                        }

                        if (add)
                        {
                            this._CloudDirs.Add(folder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void InitializeSettings()
        {
            try
            {
                this._MainWin = Application.Current.MainWindow as MainWindow;
                this._CloudDirs = new ObservableCollection<CloudDriveDirInfo>();
                this.ListDirectories.ItemsSource = this._CloudDirs;

                this.TxtDriveName.Text = Utility.GetCloudDriveName(config.ConnectedCloudDrive);
                this.ImgDriveLogo.Source = new BitmapImage(new Uri(Utility.GetCloudDriveImg(config.ConnectedCloudDrive), UriKind.Relative));
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Constructor

        #region Control Events

        /// <summary>
        /// Navigates only when at least one folder is selected; before a first sync the locked
        /// folder already counts, so Next works with nothing checked. An empty selection shows a
        /// message and stays on this page.
        /// </summary>
        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._SelectedFolders != null)
                {
                    if (this._SelectedFolders.Count > 0)
                    {
                        this._MainWin?.AppFrameMain.Navigate(new DownloadSongView(this._SelectedFolders, this._DriveManager));
                    }
                    else
                    {
                        string message = "Please select at least one or more folders to import songs.";
                        _ = await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Select Folder", message, false, false, false, false, false, false));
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
                // When ConnectedCloudDrive is 0 the drive session is logged out and the login view
                // is shown; otherwise the settings page is shown and the session is left open.
                if (config.ConnectedCloudDrive == 0)
                {
                    if (this._DriveManager != null)
                    {
                        this._DriveManager.Logout();
                    }

                    this._MainWin?.AppFrameMain.Navigate(new CloudViews.CloudDriveLoginView());
                }
                else
                {
                    this._MainWin?.AppFrameMain.Navigate(new CloudViews.CloudSettings());
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the folder row. Each successful fetch clears
        /// NavItems before adding, so clicking again replaces the children instead of duplicating
        /// them. A folder with an empty DirId is left untouched.
        /// </summary>
        private async void BtnFetchSubFolders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    CloudDriveDirInfo dir = btn.DataContext as CloudDriveDirInfo;
                    if (dir != null)
                    {
                        if (!string.IsNullOrEmpty(dir.DirId))
                        {
                            dir.IsProgressRunning = true;
                            // The spinner is turned on before this await and turned off on each
                            // later path: after listing children, in SetNoSubFolders, or in the
                            // catch.
                            List<CloudDriveDirInfo> subFolders = await this._DriveManager.GetSubFolder(dir);
                            if (subFolders != null)
                            {
                                if (subFolders.Count > 0)
                                {
                                    dir.Expand = true;
                                    dir.NavItems.Clear();

                                    foreach (CloudDriveDirInfo sub in subFolders)
                                    {
                                        sub.DisplayName = sub.DirName;
                                        sub.IsEnabled = true;

                                        dir.NavItems.Add(sub);
                                    }

                                    // Clears the spinner once the children are listed.
                                    dir.IsProgressRunning = false;
                                }
                                else
                                {
                                    this.SetNoSubFolders(dir);
                                }
                            }
                            else
                            {
                                this.SetNoSubFolders(dir);
                            }
                        }
                    }
                    else
                    {
                        this.SetNoSubFolders(dir);
                    }
                }
            }
            catch (Exception ex)
            {
                // The folder is read again from sender because dir is scoped inside the try.
                CloudDriveDirInfo failedDir = (sender as Button)?.DataContext as CloudDriveDirInfo;
                if (failedDir != null)
                {
                    failedDir.IsProgressRunning = false;
                }

                // Showing the dialog has its own try so a failure there cannot escape this async
                // void handler.
                try
                {
                    string message = "Unable to fetch sub folders. Please try again.";
                    _ = await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Sub Folders", message, false, false, false, false, false, false));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Marks a folder as a leaf by collapsing it, stopping its spinner and setting
        /// HasNoSubFolders; a null folder is ignored.
        /// </summary>
        private void SetNoSubFolders(CloudDriveDirInfo dir)
        {
            try
            {
                if (dir != null)
                {
                    dir.Expand = false;
                    dir.IsProgressRunning = false;
                    dir.HasNoSubFolders = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                if (chk != null)
                {
                    // Checking adds a folder once; unchecking removes it.
                    if ((bool)chk.IsChecked)
                    {
                        CloudDriveDirInfo dir = chk.DataContext as CloudDriveDirInfo;
                        if (dir != null)
                        {
                            // Status on the folder model is kept equal to the box, alongside the
                            // list membership.
                            dir.Status = true;
                            if (!this._SelectedFolders.Contains(dir))
                            {
                                this._SelectedFolders.Add(dir);
                            }
                        }
                    }
                    else
                    {
                        CloudDriveDirInfo dir = chk.DataContext as CloudDriveDirInfo;
                        if (dir != null)
                        {
                            dir.Status = false;
                            this._SelectedFolders.Remove(dir);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Control Events
    }
}
