/*
 * Shows the progress of pushing a set of local songs to a cloud drive and records the outcome for
 * each song. The constructor fills an observable list bound to the page's list control. Loading
 * the page runs StartUpload, which finds or creates the backup folder, locates its songs
 * subfolder, skips files whose names already exist there, and uploads the rest one at a time
 * through UploadSong and UploadSongFile. Each song's UploadStatus drives the final summary in
 * UpdateCompleteStatus, and songUpdateCount drives the running percentage. StartDownload takes the
 * reverse path, pulling songs from the cloud songs folder into the app song directory and adding
 * new ones to the local database.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.Firebase;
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

namespace MusicApp.Views
{
    public partial class UploadSongView : Page
    {
        #region Set Variables

        /// <summary>
        /// Songs shown on the page and processed by StartUpload, and the source for every count in
        /// UpdateCompleteStatus. It is created in InitializeSettings, which only the two-argument
        /// constructor calls.
        /// </summary>
        public ObservableCollection<MusicFileData> _SongList;
        private CloudManager _CloudManager = CloudManager.GetInstance;
        private Configuration config = Configuration.GetInstance;

        /// <summary>
        /// Cloud drive client passed to the constructor. Every folder lookup, upload, download and
        /// delete goes through it, and BtnDone_Click disposes it.
        /// </summary>
        ICloudDrive _DriveManager;
        MainWindow _MainWin;
        /// <summary>
        /// Created in the set state, so the Wait in the upload loop returns at once unless the
        /// event has been reset.
        /// </summary>
        ManualResetEventSlim _PauseResetEvent;
        /// <summary>
        /// Cancelled by BtnCancel_Click. The upload loop checks it only before starting each song.
        /// </summary>
        CancellationTokenSource _Cts;
        /// <summary>
        /// Counts successful uploads. UpdateUploadProgress divides it by the full list size,
        /// skipped songs included.
        /// </summary>
        private int songUpdateCount = 0;
        /// <summary>
        /// Collects songs downloaded by StartDownload before those already in the database are
        /// filtered out.
        /// </summary>
        private List<MusicFileData> _MusicFiles;
        /// <summary>
        /// Id of the songs subfolder under the backup folder. StartUpload looks it up before the
        /// loop and passes it to every UploadFile call; it stays null when that subfolder is not
        /// found.
        /// </summary>
        private string _SongsFolderId;

        #endregion

        #region Class Events

        public UploadSongView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeSettings has to run before the loop below because it creates _SongList.
        /// </summary>
        public UploadSongView(IEnumerable<MusicFileData> songsToUpload
                            , ICloudDrive driveManager) : this()
        {
            try
            {
                _DriveManager = driveManager;
                _MusicFiles = new List<MusicFileData>();

                InitializeSettings();

                // Add songs to the dataset
                if (songsToUpload != null)
                {
                    // Adding to the bound collection makes each song appear in ListInstaller
                    // straight away. A null argument leaves the list empty, which
                    // UpdateCompleteStatus reports as nothing to upload.
                    foreach (MusicFileData f in songsToUpload)
                    {
                        _SongList.Add(f);
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Creates the state the rest of the page shares and binds the list control to the song
        /// collection. Any exception is swallowed.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;

                _SongList = new ObservableCollection<MusicFileData>();
                _Cts = new CancellationTokenSource();
                _PauseResetEvent = new ManualResetEventSlim();
                // Setting the event here is what lets the upload loop's Wait pass straight
                // through.
                _PauseResetEvent.Set();

                ListInstaller.ItemsSource = _SongList;
                TxtWarning.Text = @"NOTE: If a song already exists on Cloud Drive Folder then it will be skipped to Upload.";

                // The warning text is assigned and then overwritten, so the label ends up empty.
                TxtWarning.Text = "";
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Page Events
        // This task will complete once this page has been loaded by the user.


        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The upload starts as soon as the page loads. The handler is async void, so
            // StartUpload's own catch and finally contain its errors.
            await this.StartUpload();
        }

        /// <summary>
        /// Downloads every file in each "songs" subfolder of the backup folder into
        /// AppInfo.AppSongDir. It then adds to the configuration, the database and the song view
        /// only the files whose names are not yet in the music table.
        /// </summary>
        public async Task StartDownload()
        {
            try
            {
                // Update UI early incase our lookup takes longer
                TxtUploadProgressStatus.Text = "Initializing";
                TxtUploadStatus.Text = "Please wait...";
                UploadProgressBar.IsIndeterminate = true;
                BtnCancel.Visibility = Visibility.Visible;
                BtnDone.Visibility = Visibility.Collapsed;

                CloudDriveDirInfo appRootFolder = null;
                // Check and retrieve backup folder, returns NULL if non-existent
                List<CloudDriveDirInfo> _RootFolders = await _DriveManager.GetDriveFolders(true);
                if (_RootFolders != null)
                {
                    // The backup folder is matched by exact name. If none matches, nothing is
                    // downloaded and only the completion status runs.
                    appRootFolder = _RootFolders.FirstOrDefault(x => x.DirName == _DriveManager.CloudDriveBackupDirName);
                }
                // Check if songs exist on server
                if (appRootFolder != null)
                {
                    // Get list of existing files
                    IEnumerable<CloudDriveDirInfo> subroots = await _DriveManager.GetSubFolder(appRootFolder);
                    // Only subfolders named exactly "songs" are read, and an empty result simply
                    // skips the loop.
                    IEnumerable<CloudDriveDirInfo> songRoots = subroots.Where(x => x.DirName == "songs");// This handles the case where the list count is 0
                    foreach (CloudDriveDirInfo songsfolder in songRoots)
                    {
                        List<CloudDriveFileInfo> _ExistingFiles = await _DriveManager.GetFiles(songsfolder, false);
                        if (_ExistingFiles != null)
                        {
                            int fileno = 0;
                            foreach (CloudDriveFileInfo song in _ExistingFiles)
                            {
                                CloudSongFileModel songFile = new CloudSongFileModel(song);
                                string downloadPath = AppInfo.AppSongDir + @"\" + songFile.FileName;
                                // Skips any cloud file whose name would resolve outside the song
                                // directory, for example one containing ..\, so downloads are only
                                // written under that directory.
                                if (!IsPathInsideFolder(AppInfo.AppSongDir, downloadPath))
                                {
                                    continue;
                                }
                                await _DriveManager.DownloadFile(songFile, downloadPath);
                                fileno++;

                                // Entries carry default metadata. The cloud file id links the
                                // local record to the drive file.
                                _MusicFiles.Add(new MusicFileData
                                {
                                    FileName = songFile.FileName,
                                    FilePath = downloadPath,
                                    CloudFileId = songFile.FileId,
                                    MetaYear = 0,
                                    Lyrics = "",
                                    Comments = "",
                                    Style = "Blank"
                                });

                            }
                            // now entering all songs into songsdb
                            List<MusicFileData> _DetailsData = config._SqliteManager.GetDataFrommusictable().ToList();
                            List<string> compareFileNames = _DetailsData.Select(data => data.FileName).ToList();

                            // Database names without an .mp3 extension get one appended so they
                            // compare with the downloaded names. For example, a stored "Intro"
                            // becomes "Intro.mp3", while "Intro.MP3" is kept as is because the
                            // check ignores case.
                            for (int i = 0; i < compareFileNames.Count; i++)
                            {
                                // trailing the comparison 
                                if (!compareFileNames[i].EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                                {
                                    compareFileNames[i] = compareFileNames[i] + ".mp3";
                                }

                            }

                            // Contains uses default case-sensitive equality, so a stored
                            // "Intro.MP3" does not remove a downloaded "Intro.mp3".
                            _MusicFiles.RemoveAll(file => compareFileNames.Contains(file.FileName));

                            if (_MusicFiles.Count > 0)
                            {
                                // New songs go into the in-memory song list, the database and the
                                // song id update in that order, and then the song view is
                                // refreshed if it exists.
                                config._Songs.AddRange(_MusicFiles);
                                config._SqliteManager.SaveDataToDB(_MusicFiles);
                                config.UpdateSongId();
                               _MainWin?.SongView?.UpdateDisplaySongList(false, null);
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The summary is worked out from _SongList, not from the downloaded files.
                this.UpdateCompleteStatus();
            }
        }
        #endregion

        /// <summary>
        /// Uploads each listed song that is not already in the backup folder and records the result
        /// on the song. It then refreshes stored cloud file ids and shows the summary.
        /// </summary>
        public async Task StartUpload()
        {
            try
            {
                // Update UI early incase our lookup takes longer
                TxtUploadProgressStatus.Text = "Initializing";
                TxtUploadStatus.Text = "Please wait...";
                UploadProgressBar.IsIndeterminate = true;
                BtnCancel.Visibility = Visibility.Visible;
                BtnDone.Visibility = Visibility.Collapsed;

                // Get list of files to upload
                CloudDriveDirInfo backupFolder = null;
                // The whole upload depends on the local music table having rows. With no rows, no
                // folder lookup or upload happens, and the summary is built from whatever status
                // each listed song already has.
                List<MusicFileData> getdata = config._SqliteManager.GetDataFrommusictable();
                if ((getdata != null && getdata.Count > 0))
                {
                    // Check and retrieve backup folder, returns NULL if non-existent
                    List<CloudDriveDirInfo> _RootFolders = await _DriveManager.GetDriveFolders(true);
                    bool IsBackupFolder = false;
                    List<CloudDriveFileInfo> _ExistingFiles = null;
                    if (_RootFolders != null)
                    {
                        backupFolder = _RootFolders.FirstOrDefault(i => i.DirName == _DriveManager.CloudDriveBackupDirName);

                        if (backupFolder != null)
                        {
                            IsBackupFolder = true;
                            // Existing files are listed only when the folder already exists. After
                            // the folder is created below, _ExistingFiles stays null and no song
                            // is skipped as a duplicate.
                            _ExistingFiles = await _DriveManager.GetFilesforid(backupFolder, false);
                        }
                    }

                    if (!IsBackupFolder)
                    {
                        // Creates the root folder, then looks it up again by name to get its
                        // directory info.
                        IsBackupFolder = await _DriveManager.CreateCloudDriveRootFolder();
                        if (IsBackupFolder)
                        {
                            _RootFolders = await _DriveManager.GetDriveFolders(true);
                            if (_RootFolders != null)
                            {
                                backupFolder = _RootFolders.FirstOrDefault(i => i.DirName == _DriveManager.CloudDriveBackupDirName);
                            }
                        }
                    }

                    // Songs go into the app folder's songs folder, where the sync looks for them.
                    if (backupFolder != null)
                    {
                        // The null-conditional calls leave _SongsFolderId null when no subfolder
                        // list comes back or none has the configured name.
                        _SongsFolderId = (await _DriveManager.GetSubFolder(backupFolder))?.FirstOrDefault(i => i.DirName == AppInfo.CloudDriveSongsDirectoryName)?.DirId;
                    }

                    // Start processing songs
                    UploadProgressBar.IsIndeterminate = false;

                    // Add songs
                    foreach (MusicFileData song in _SongList)
                    {
                        // Shows the current song's name while it is being checked and uploaded.
                        TxtUploadProgressStatus.Text = song.FileName;
                        try
                        {
                            // Check if file already exists on drive
                            bool bUploadFile = true;
                            // Matching uses the file name part of the local path, lowercased on
                            // both sides. For example, C:\Music\Track.MP3 matches a drive file
                            // Track.mp3, so its FileId is stored on the song and the upload is
                            // skipped.
                            if (IsBackupFolder && _ExistingFiles != null && _ExistingFiles.Count > 0)
                            {
                                string fileName = Path.GetFileName(song.FilePath);
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    fileName = fileName.ToLower();

                                    CloudDriveFileInfo _FileInfo = _ExistingFiles.FirstOrDefault(i => i.FileName.ToLower() == fileName);

                                    if (_FileInfo != null)
                                    {
                                        // save cloud file id for save database
                                        song.CloudFileId = _FileInfo.FileId;
                                        bUploadFile = false;
                                    }
                                }
                            }

                            // Both operands are plain bools, so this gives the same result as &&.
                            // If no backup folder could be found or created, every song falls to
                            // the else branch and is marked failed, not skipped.
                            if (IsBackupFolder & bUploadFile)
                            {
                                // Wait for user to either cancel or pause process
                                if (_Cts != null && _PauseResetEvent != null)
                                {
                                    // After a cancel, this throws and the per-song catch below
                                    // swallows it. The loop carries on, and each later song due
                                    // for upload throws here too, with its status left unchanged.
                                    _Cts.Token.ThrowIfCancellationRequested();
                                    // Wait also throws once the token is cancelled, so Cancel
                                    // releases a paused loop.
                                    _PauseResetEvent.Wait(_Cts.Token);

                                    if (_Cts.Token.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                }

                                LogWriter.Log("Page_Loaded", "initiate song upload.");
                                // Marked as started before the upload. UploadSong then replaces
                                // this with Completed or UploadFailed.
                                song.UploadStatus = (int)UploadStatus.UploadStarted;
                                await UploadSong(song);
                            }
                            else
                            {
                                LogWriter.Log("Page_Loaded", "Song already exists, Skip upload.");
                                // Without a backup folder the song is marked failed rather than
                                // skipped.
                                song.UploadStatus = IsBackupFolder ? (int)UploadStatus.SkippedAlreadyUploaded : (int)UploadStatus.UploadFailed;
                            }

                            // Finally scroll item into view
                            ListInstaller.ScrollIntoView(song);
                        }
                        catch (Exception ex) { }
                    }
                }

                // After the loop the backup folder is listed again, and the stored cloud file ids
                // of existing songs are updated from it, covering both newly uploaded and skipped
                // files.
                if (getdata.Count > 0)
                {
                    // code to save the file id, for all songs

                    List<CloudDriveFileInfo> _ExistingFiles = await _DriveManager.GetFilesforid(backupFolder, false);
                    if (_ExistingFiles != null && _ExistingFiles.Count > 0)
                    {
                        await _CloudManager.UpdateCloudFileIdsInExistingSongs(_ExistingFiles);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs whether the upload finished, was cut short by an exception or had nothing
                // to do.
                this.UpdateCompleteStatus();
            }
        }

        /// <summary>
        /// Both paths are normalized by Path.GetFullPath, and the result must start with the folder
        /// plus a separator and be strictly longer. With base C:\App\Songs, C:\App\Songs\a.mp3
        /// passes, C:\App\SongsX\a.mp3 fails on the separator and C:\App\Songs\ fails on length. An
        /// exception from a malformed path counts as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseDir + @"\");
                string full = Path.GetFullPath(path);
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Picks one of five end states from the songs' UploadStatus values and always swaps Cancel
        /// for Done. Returns true only when at least one song completed.
        /// </summary>
        private bool UpdateCompleteStatus()
        {
            bool isuploadsuccess = false;

            try
            {
                if (_SongList.Count > 0)
                {
                    // check if all songs have been uploaded
                    int totalSongCountComplete = _SongList.Count(i => i.UploadStatus == (int)UploadStatus.Completed);
                    string s = (totalSongCountComplete == 1) ? " song" : " songs";

                    // Every song completed; for example, 3 of 3 reads "All 3 songs uploaded
                    // successfully."
                    if (totalSongCountComplete > 0 && _SongList.Count == totalSongCountComplete)
                    {
                        BtnCancel.Visibility = Visibility.Collapsed;
                        BtnDone.Visibility = Visibility.Visible;
                        TxtUploadProgressStatus.Text = "Completed!";
                        TxtUploadStatus.Text = string.Format("All {0} {1} uploaded successfully.", totalSongCountComplete, s);
                        UploadProgressBar.Visibility = Visibility.Collapsed;
                        ImgUploadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                        isuploadsuccess = true;
                    }
                    else if (totalSongCountComplete > 0 && totalSongCountComplete < _SongList.Count)
                    {
                        BtnCancel.Visibility = Visibility.Collapsed;
                        BtnDone.Visibility = Visibility.Visible;
                        string s2 = (_SongList.Count == 1) ? " song" : " songs";
                        TxtUploadProgressStatus.Text = "Completed!";
                        TxtUploadStatus.Text = string.Format("{0} / {1} {2} uploaded successfully.", totalSongCountComplete, _SongList.Count, s2);
                        UploadProgressBar.Visibility = Visibility.Collapsed;
                        ImgUploadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                        isuploadsuccess = true;
                    }
                    else
                    {
                        // check if all songs are already uploaded
                        int totalSongCountUploaded = _SongList.Count(i => i.UploadStatus == (int)UploadStatus.SkippedAlreadyUploaded);

                        // With none completed, only a list made up entirely of skipped songs reads
                        // as Skipped. Any failed or unstarted song turns the result into Failed.
                        if (_SongList.Count == totalSongCountUploaded)
                        {
                            BtnCancel.Visibility = Visibility.Collapsed;
                            BtnDone.Visibility = Visibility.Visible;
                            TxtUploadProgressStatus.Text = "Skipped!";
                            TxtUploadStatus.Text = "It looks like these songs were already uploaded on cloud drive.";
                            UploadProgressBar.Visibility = Visibility.Collapsed;
                            ImgUploadStatus.Source = new BitmapImage(new Uri("/Images/ImgCheck.png", UriKind.Relative));
                        }
                        else
                        {
                            BtnCancel.Visibility = Visibility.Collapsed;
                            BtnDone.Visibility = Visibility.Visible;
                            TxtUploadProgressStatus.Text = "Failed!";
                            TxtUploadStatus.Text = "Failed to upload songs, please try again later.";
                            UploadProgressBar.Visibility = Visibility.Collapsed;
                            ImgUploadStatus.Source = new BitmapImage(new Uri("/Images/ImgWarning.png", UriKind.Relative));
                        }
                    }
                }
                else
                {
                    // Clean up UI since we had nothing to do
                    TxtUploadProgressStatus.Text = "Completed!";
                    // Reached when the list is empty, for example when the constructor got no
                    // songs.
                    TxtUploadStatus.Text = "0 songs were available to upload.";

                    UploadProgressBar.Visibility = Visibility.Collapsed;
                    BtnCancel.Visibility = Visibility.Collapsed;
                    BtnDone.Visibility = Visibility.Visible;

                    ImgUploadStatus.Source = new BitmapImage(new Uri("/Images/ImgWarning.png", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
            }
            return isuploadsuccess;
        }

        /// <summary>
        /// Delegates to DeleteFile, which turns any exception into false, then queues a progress
        /// refresh. The result is whatever the drive manager reports.
        /// </summary>
        public async Task<bool> Deletesongincloud(string path)
        {
            bool res = false;
            string filepath = path;
            try
            {
                // Delete file
                res = await this.DeleteFile(filepath);
            }
            catch (Exception ex)
            {
            }

            this.UpdateUploadProgress();
            return res;
        }

        private async Task<bool> DeleteFile(string filePath)
        {
            bool res = false;
            try
            {
                // Delete file
                res = await _DriveManager.DeleteFilerequest(filePath);
            }
            catch (Exception ex)
            {
            }

            // False both when the drive reports failure and when the request threw.
            return res;
        }

        /// <summary>
        /// Uploads one song and records the result on it. Success increments songUpdateCount and
        /// marks Completed, while a false result or any exception marks UploadFailed; the progress
        /// refresh runs in every case.
        /// </summary>
        private async Task UploadSong(MusicFileData song)
        {
            string filepath = song.FilePath;
            try
            {
                // Upload song
                bool isSuccessful = await this.UploadSongFile(filepath);

                // Success! Update song info
                if (isSuccessful)
                {
                    // Update control
                    songUpdateCount++;
                    song.ItemTypeStr = "Uploaded successfully";
                    song.UploadStatus = (int)UploadStatus.Completed;
                }
                else
                {
                    song.UploadStatus = (int)UploadStatus.UploadFailed;
                }
            }
            catch (OperationCanceledException ex)
            {
                song.UploadStatus = (int)UploadStatus.UploadFailed;
            }
            catch (Exception ex)
            {
                song.UploadStatus = (int)UploadStatus.UploadFailed;
            }

            this.UpdateUploadProgress();
        }

        private void UpdateUploadProgress()
        {
            // Update progress on UI
            try
            {
                // BeginInvoke queues the update on the page's dispatcher without waiting. Nothing
                // changes until at least one upload has succeeded.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        if (songUpdateCount > 0)
                        {
                            int i = _SongList.Count;
                            string s = (i == 1) ? " song" : " songs";
                            // Progress is successes over all listed songs. For example, 2
                            // successes among 8 songs gives 25, shown as "Uploading: 25% (2/8
                            // songs)"; skipped songs count in the total, so the bar can stop short
                            // of 100.
                            double progress = ((double)songUpdateCount / i) * 100;
                            UploadProgressBar.Value = progress;
                            string pc = string.Format("Uploading: {0}%", (int)progress);
                            TxtUploadStatus.Text = string.Format("{0} ({1}/{2} {3})", pc, songUpdateCount, i, s);
                        }
                    }));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exceptions from the drive client are swallowed and reported as false, which UploadSong
        /// records as a failed upload.
        /// </summary>
        private async Task<bool> UploadSongFile(string filePath)
        {
            bool res = false;

            try
            {
                // Upload file
                res = await _DriveManager.UploadFile(filePath, _SongsFolderId);
            }
            catch (Exception ex)
            {
            }

            return res;
        }

        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string msg = "Are you sure you wish to cancel upload process?";
                // Asks for confirmation first. Anything that does not cast to true leaves the
                // upload running.
                var answer = await DialogHost.Show(new YesNoMsgBox("Cancel Upload", msg, true, true, false, false, false, false));
                if ((bool)answer)
                {
                    // The upload in progress is not given this token, so it finishes, and the loop
                    // starts no new uploads after it.
                    _Cts.Cancel();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Saves the drive account email and the current time as the last sync, reinitializes the
        /// Firebase client and moves to the cloud drive status page. An exception at any step is
        /// swallowed, and the later steps, including navigation, are skipped.
        /// </summary>
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleanup
                _DriveManager.Dispose();
                config.CloudDriveEmail = _DriveManager.CloudUserEmail;
                config.LastSyncDt = DateTime.Now;
                config.SaveSettings();

                FirebaseManager.GetInstance.InitializeFirebaseClient();

                // Take user to cloud drive status page
                _MainWin.AppFrameMain.Navigate(new CloudViews.CloudDriveStatusView());
            }
            catch (Exception ex)
            {
            }
        }
    }
}
