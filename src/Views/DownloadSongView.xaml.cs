/*
 * Lists the audio files in the cloud folders passed in by the previous page, downloads them one at
 * a time, and reports progress and a final summary. The two-argument constructor stores the drive
 * and the folders. Page_Loaded collects every folder's files and keeps those with a supported
 * audio extension. For each song it either skips it, when config._Songs already holds a matching
 * path, or calls DownloadSong, which picks a target path, runs DownloadFile off the UI thread and
 * queues MusicFileData for each saved file. After the loop that batch goes to config, the database
 * and the main song view, and UpdateCompleteStatus always runs last.
 */
namespace MusicApp.Views
{
    #region Using Directives

    using Models;
    using Models.CloudDrives;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    #endregion Using Directives

    /// <summary>
    /// Interaction logic for DownloadSongView.xaml
    /// </summary>
    public partial class DownloadSongView : Page
    {
        private CloudManager cloudManager = CloudManager.GetInstance;

        private List<CloudDriveDirInfo> _Folders;
        /// <summary>
        /// Bound to ListInstaller in InitializeSettings; every song found in Page_Loaded is added
        /// here, and the Status values of these items are what UpdateCompleteStatus counts.
        /// </summary>
        public ObservableCollection<CloudSongFileModel> _SongList;
        private Configuration config = Configuration.GetInstance;
        private ICloudDrive _DriveManager;
        private MainWindow _MainWin;
        private FileSearchEngine _SearchEngine;

        /// <summary>
        /// The download loop waits on this before each song, so while it is reset the loop blocks
        /// there.
        /// </summary>
        private ManualResetEventSlim _PauseResetEvent;
        /// <summary>
        /// Cancelled by BtnCancel_Click; Page_Loaded checks its token only between songs, and
        /// DownloadFile is not given the token.
        /// </summary>
        private CancellationTokenSource _Cts;

        /// <summary>
        /// Counts only successful downloads; UpdateDownloadProgress divides it by the full song
        /// count, so skipped and failed songs never advance the bar.
        /// </summary>
        private int songUpdateCount = 0;
        /// <summary>
        /// MusicFileData for each file saved in this run, held until the loop ends and then written
        /// to config and the database in one batch.
        /// </summary>
        private List<MusicFileData> _MusicFiles;
        /// <summary>
        /// Target paths already written in this run. config._Songs only gains this run's files
        /// after the loop, so two cloud files with one name, for example from two selected folders,
        /// would otherwise write the same path. The case-insensitive comparer makes Song.mp3 and
        /// song.mp3 collide too.
        /// </summary>
        private HashSet<string> _DownloadedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region Constructor

        /// <summary>
        /// Builds only the XAML controls; the collections, token source and pause event are created
        /// by InitializeSettings, which only the two-argument constructor calls.
        /// </summary>
        public DownloadSongView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the controls exist before
        /// InitializeSettings binds ListInstaller, and InitializeSettings must run before the loop
        /// because it creates _Folders. A null selectedFolders leaves _Folders empty, so
        /// Page_Loaded ends with the zero-songs summary.
        /// </summary>
        public DownloadSongView(IEnumerable<CloudDriveDirInfo> selectedFolders, ICloudDrive driveManager) : this()
        {
            try
            {
                this._DriveManager = driveManager;
                this.InitializeSettings();

                if (selectedFolders != null)
                {
                    foreach (var dir in selectedFolders)
                    {
                        this._Folders.Add(dir);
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
                this._SongList = new ObservableCollection<CloudSongFileModel>();
                this._Folders = new List<CloudDriveDirInfo>();
                this._MusicFiles = new List<MusicFileData>();

                this._Cts = new CancellationTokenSource();
                this._PauseResetEvent = new ManualResetEventSlim();
                // Set signals the event; without it the first Wait in Page_Loaded would block
                // until cancellation.
                this._PauseResetEvent.Set();

                this.ListInstaller.ItemsSource = this._SongList;

                this._SearchEngine = new FileSearchEngine(CancellationToken.None, null);

                this.TxtWarning.Text = "NOTE: If a song already exists in IxnoNor, it will not be downloaded again.";
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Constructor

        #region Page Events

        /// <summary>
        /// Runs on the UI thread and resumes there after each await, which lets the loop update
        /// controls directly. Songs are processed in the order the folders were given and the drive
        /// returned their files.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.TxtDownloadProgressStatus.Text = "Obtaining Songs";
                this.TxtDownloadStatus.Text = "Please wait...";
                this.DownloadProgressBar.IsIndeterminate = true;

                this.BtnCancel.Visibility = Visibility.Visible;
                this.BtnDone.Visibility = Visibility.Hidden;

                if (this._Folders != null && this._Folders.Count > 0)
                {
                    try
                    {
                        List<CloudDriveFileInfo> drivefiles = new List<CloudDriveFileInfo>();
                        foreach (var dir in this._Folders)
                        {
                            // A null or empty result for one folder is skipped and the remaining
                            // folders are still read.
                            List<CloudDriveFileInfo> dirFiles = await this._DriveManager.GetFiles(dir, false);
                            if (dirFiles != null && dirFiles.Count > 0)
                            {
                                drivefiles.AddRange(dirFiles);
                            }
                        }

                        if (drivefiles != null && drivefiles.Count > 0)
                        {
                            var audioExtensions = LibUtility.GetAllSupportedAudioExtensions(true);

                            foreach (var file in drivefiles)
                            {
                                if (!string.IsNullOrEmpty(file.FileName))
                                {
                                    // The extension is lowercased before the lookup, so Track.MP3
                                    // is compared as .mp3; a name with no extension gives an empty
                                    // string.
                                    string fileExtension = System.IO.Path.GetExtension(file.FileName).ToLower();
                                    if (audioExtensions.Contains(fileExtension))
                                    {
                                        this._SongList.Add(new CloudSongFileModel(file));
                                    }
                                }
                            }
                        }

                        if (this._SongList != null && this._SongList.Count > 0)
                        {
                            this.DownloadProgressBar.IsIndeterminate = false;
                            foreach (var song in this._SongList)
                            {
                                this.TxtDownloadProgressStatus.Text = song.FileName;
                                try
                                {
                                    if (this._Cts != null && this._PauseResetEvent != null)
                                    {
                                        // Once Cancel has been called this throws for the current
                                        // song and each one after it; the catch below absorbs it,
                                        // so the rest of the loop downloads nothing, leaves those
                                        // songs' Status unchanged, and still reaches the save
                                        // block.
                                        this._Cts.Token.ThrowIfCancellationRequested();
                                        // Blocks while the pause event is reset and throws if
                                        // cancellation arrives during the wait.
                                        this._PauseResetEvent.Wait(this._Cts.Token);
                                        if (this._Cts.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }
                                    }

                                    bool download = true;
                                    if (config._Songs.Count > 0)
                                    {
                                        // The match is a case-insensitive substring test on stored
                                        // paths: a cloud file named song.mp3 counts as present
                                        // when a stored path ending in mysong.mp3 contains it.
                                        string tmpSongFileName = song.FileName.ToLower();
                                        var existingSong = config._Songs.FirstOrDefault(i => i.FilePath.ToLower().Contains(tmpSongFileName));
                                        if (existingSong != null)
                                        {
                                            download = false;
                                        }
                                    }

                                    if (download)
                                    {
                                        LogWriter.Log("Page_Loaded", "initiate song download.");
                                        song.Status = FileDownloadStatus.DOWNLOADING;
                                        // Awaited so only one download runs at a time and
                                        // songUpdateCount stays in step with the list.
                                        await this.DownloadSong(song);
                                    }
                                    else
                                    {
                                        LogWriter.Log("Page_Loaded", "Song already exists, Skip download.");
                                        // A skip does not call UpdateDownloadProgress, so the
                                        // progress text stays as it was.
                                        song.Status = FileDownloadStatus.SKIP;
                                    }

                                    this.ListInstaller.ScrollIntoView(song);
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            // Reached when the loop ends normally, including after a cancel
                            // absorbed above, so songs saved before cancelling are still recorded.
                            // The songs join config._Songs and the database before UpdateSongId
                            // runs and before the main song view redraws.
                            if (_MusicFiles.Count > 0)
                            {
                                config._Songs.AddRange(_MusicFiles);
                                config._SqliteManager.DownloaddataSaveToDB(_MusicFiles);
                                config.UpdateSongId();
                                this._MainWin?.SongView?.UpdateDisplaySongList(false, null);
                                _MusicFiles.Clear();
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // In finally, so the buttons and summary reach their end state whichever way
                // Page_Loaded finished.
                this.UpdateCompleteStatus();
            }
        }

        /// <summary>
        /// Picks the summary from Status counts. Example: 5 songs with 3 DOWNLOADED and 2 SKIP take
        /// the partial branch and show 3 / 5; 0 downloaded with 4 of 4 SKIP show Skipped!; 0
        /// downloaded with any other status present show Failed!. Every branch hides Cancel and
        /// shows Done.
        /// </summary>
        private void UpdateCompleteStatus()
        {
            try
            {
                if (this._SongList.Count > 0)
                {
                    int downloadedCount = this._SongList.Count(i => i.Status == FileDownloadStatus.DOWNLOADED);
                    string songFileStr = downloadedCount == 1 ? " song" : " songs";

                    if (downloadedCount > 0 && this._SongList.Count == downloadedCount)
                    {
                        this.BtnCancel.Visibility = Visibility.Hidden;
                        this.BtnDone.Visibility = Visibility.Visible;

                        this.TxtDownloadProgressStatus.Text = "Completed!";
                        this.TxtDownloadStatus.Text = string.Format("All {0} {1} downloaded successfully.", downloadedCount, songFileStr);

                        this.DownloadProgressBar.Visibility = Visibility.Hidden;

                        this.ImgDownloadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                    }
                    else if (downloadedCount > 0 && downloadedCount < this._SongList.Count)
                    {
                        this.BtnCancel.Visibility = Visibility.Hidden;
                        this.BtnDone.Visibility = Visibility.Visible;

                        string songFilesStr = this._SongList.Count == 1 ? " song" : " songs";
                        this.TxtDownloadProgressStatus.Text = "Completed!";
                        this.TxtDownloadStatus.Text = string.Format("{0} / {1} {2} downloaded successfully.",
                            downloadedCount, this._SongList.Count, songFilesStr);

                        this.DownloadProgressBar.Visibility = Visibility.Hidden;

                        this.ImgDownloadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                    }
                    else
                    {
                        // Reached only when no song was downloaded.
                        int skippedCount = this._SongList.Count(i => i.Status == FileDownloadStatus.SKIP);
                        int totalSongCount = this._SongList.Count;

                        this.BtnCancel.Visibility = Visibility.Hidden;
                        this.BtnDone.Visibility = Visibility.Visible;

                        if (skippedCount == totalSongCount)
                        {
                            this.TxtDownloadProgressStatus.Text = "Skipped!";
                            this.TxtDownloadStatus.Text = "All songs already exist in IxnoNor therefore none downloaded.";

                            this.ImgDownloadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                        }
                        else
                        {
                            this.TxtDownloadProgressStatus.Text = "Failed!";
                            this.TxtDownloadStatus.Text = "Failed to download songs, please try again later.";

                            this.ImgDownloadStatus.Source = new BitmapImage(new Uri("/Images/ImgWarning.png", UriKind.Relative));
                        }

                        this.DownloadProgressBar.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.TxtDownloadProgressStatus.Text = "Completed!";
                    this.TxtDownloadStatus.Text = "0 songs were available to download.";

                    this.DownloadProgressBar.Visibility = Visibility.Hidden;
                    this.BtnCancel.Visibility = Visibility.Hidden;
                    this.BtnDone.Visibility = Visibility.Visible;

                    this.ImgDownloadStatus.Source = new BitmapImage(new Uri("/Images/ImgWarning.png", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Page Events

        #region Private Functions

        /// <summary>
        /// Saves under the drive's download folder using only the file-name part; a name already
        /// saved in this run gets the first numbered suffix not yet on disk.
        /// </summary>
        private async Task DownloadSong(CloudSongFileModel song)
        {
            // GetFileName drops any folder part of the cloud name, so the file lands directly in
            // the download folder; an empty result or a bare dot name is marked FAILED without a
            // download.
            string _FileName = System.IO.Path.GetFileName(song.FileName);
            if (string.IsNullOrEmpty(_FileName) || _FileName == "." || _FileName == "..")
            {
                song.Status = FileDownloadStatus.FAILED;
                UpdateDownloadProgress();
                return;
            }

            string _FilePath = System.IO.Path.Combine(this._DriveManager.CloudDriveMusicDownloadDir, _FileName);
            int _CopyNo = 1;
            // The base path is kept even when a file already exists there, since it is deleted
            // below and replaced. Numbered names are tried only when the base path was already
            // written in this run, and then each candidate must also be absent from disk. Example:
            // a second song.mp3 tries song (1).mp3, and if that exists on disk, song (2).mp3.
            while (this._DownloadedPaths.Contains(_FilePath) || (_CopyNo > 1 && File.Exists(_FilePath)))
            {
                _FilePath = System.IO.Path.Combine(this._DriveManager.CloudDriveMusicDownloadDir,
                    System.IO.Path.GetFileNameWithoutExtension(_FileName) + " (" + _CopyNo++ + ")" + System.IO.Path.GetExtension(_FileName));
            }
            try
            {
                // Deleting any old file first means the File.Exists check in DownloadFile only
                // passes for a file this download wrote.
                if (File.Exists(_FilePath))
                {
                    File.Delete(_FilePath);
                }

                if (await DownloadFile(song, _FilePath))
                {
                    // The counter and the used-path set change only on success, so a path from a
                    // failed attempt can be used by a later song.
                    this.songUpdateCount++;
                    this._DownloadedPaths.Add(_FilePath);
                    song.ItemTypeStr = "Downloaded successfully";
                    song.Status = FileDownloadStatus.DOWNLOADED;


                    // Fetch song file data.
                    MusicFileData tmpFile = this._SearchEngine.GetFileData(_FilePath);
                    // CloudFileId links the local record to the cloud file it came from.
                    tmpFile.CloudFileId = song.FileId;

                    this._MusicFiles.Add(tmpFile);
                }
                else
                {
                    song.Status = FileDownloadStatus.FAILED;
                }
            }
            catch (OperationCanceledException)
            {
                song.Status = FileDownloadStatus.FAILED;
            }
            catch (Exception ex)
            {
                song.Status = FileDownloadStatus.FAILED;
                // Any file left at the target path after an error is removed.
                if (File.Exists(_FilePath))
                {
                    File.Delete(_FilePath);
                }
            }

            // Called for both outcomes, though the display only changes once songUpdateCount is
            // above zero.
            UpdateDownloadProgress();
        }

        private void UpdateDownloadProgress()
        {
            try
            {
                // BeginInvoke queues the update on the page's dispatcher without waiting for it to
                // run.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (this.songUpdateCount > 0)
                    {
                        int totalCount = this._SongList.Count;
                        string fileStr = totalCount == 1 ? " song" : " songs";

                        // Example: 3 successes out of 8 songs give 37.5, shown as Downloading: 37%
                        // (3/8 songs) because the int cast truncates.
                        double _value = ((double)this.songUpdateCount / totalCount) * 100;
                        this.DownloadProgressBar.Value = _value;

                        string percentage = string.Format("Downloading: {0}%", (int)_value);
                        this.TxtDownloadStatus.Text = string.Format("{0} ({1}/{2} {3})",
                            percentage, this.songUpdateCount, totalCount, fileStr);
                    }
                }));
            }
            catch (Exception ex)
            {
            }
        }

        private Task<bool> DownloadFile(CloudSongFileModel song, string targetFilePath)
        {
            // Task.Run moves the drive download off the UI thread. The result is true only when a
            // file exists at the target path afterwards; an exception inside is absorbed and
            // reported as false, so DownloadSong sees a failure instead of an exception.
            return Task.Run(async () =>
            {
                try
                {
                    string FilePath = targetFilePath;
                    await this._DriveManager.DownloadFile(song, FilePath);
                    if (File.Exists(FilePath))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                }
                return false;
            });
        }

        #endregion Private Functions

        #region Control Events

        private void BtnProcessInstall_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation and on yes cancels the token; Page_Loaded sees it before the next
        /// song, so a download already running still finishes.
        /// </summary>
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Are you sure you wish to cancel download process?";
                object result = await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Cancel Download", message, true, true, false, false, false, false));
                if ((bool)result)
                {
                    this._Cts.Cancel();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the drive, then stores the sync time and the drive's account email and saves
        /// settings; a non-null LastSyncDt is what makes SelectCloudFolderView leave out the folder
        /// it otherwise pre-selects and locks.
        /// </summary>
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._DriveManager.Dispose();

                config.LastSyncDt = DateTime.Now;
                config.CloudDriveEmail = this._DriveManager.CloudUserEmail;
                config.SaveSettings();

                // Navigate to Cloud settings page.
                this._MainWin.AppFrameMain.Navigate(new CloudViews.CloudSettings());
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Control Events
    }


}
