/*
 * Syncs the app's song library, lyrics and database backups with the cloud drive named in the
 * configuration, through one shared instance. InitializeDrive picks and authenticates a Google
 * Drive, Dropbox or OneDrive manager. GetOrSetRootFolders then resolves the root folder and,
 * depending on the drive, its data, songs, Version and Mobile Songs subfolders into fields that
 * the upload, download and backup methods read, so it has to run before them. A sync first
 * downloads cloud files missing on the device into SQLite and the lists on Configuration, then
 * uploads local songs that lack a cloud ID and writes the IDs found on the drive back into the
 * database. Progress goes out through SyncStatusHandler and the main window, and one shared
 * CancellationTokenSource stops every step until PerformReinitialize replaces it.
 */
using MusicApp.Converters;
using MusicApp.Models.CloudDrives.DropBox;
using MusicApp.Models.Firebase;
using MusicApp.Models.VersionModel;
using MusicApp.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Only one instance exists, because the constructor is private and GetInstance hands out the
    /// static field. The folder fields, the token source and the running flag are therefore shared
    /// by every caller.
    /// </summary>
    public class CloudManager
    {
        /// <summary>
        /// Built during type initialization, so the instance field initializers below run then,
        /// including the Configuration lookup and the search engine construction.
        /// </summary>
        private static CloudManager instance = new CloudManager();
        /// <summary>
        /// Kept for the instance's life. Every check on registration, connected drive, licence
        /// type, song lists and the SQLite manager reads through it.
        /// </summary>
        private Configuration config = Configuration.GetInstance;

        /// <summary>
        /// _RootCloudDir is the drive's top folder from GetCloudRootDir, and the four fields below
        /// are its subfolders. All five stay null until GetOrSetRootFolders runs, and only its
        /// Google Drive branch assigns _VersionCloudDir and _MobileSongsCloudDir.
        /// </summary>
        private CloudDriveDirInfo _RootCloudDir;
        private CloudDriveDirInfo _SongsCloudDir;
        private CloudDriveDirInfo _VersionCloudDir;
        private CloudDriveDirInfo _MobileSongsCloudDir;
        private CloudDriveDirInfo _DataCloudDir;

        /// <summary>
        /// Within this class, used only by Encrypt and Decrypt to turn cloud IDs to and from Base64
        /// text.
        /// </summary>
        private Base64Converter _Base64Converter = new Base64Converter();
        /// <summary>
        /// Builds a MusicFileData from a saved path in DownloadSongsFromDrive. It is made with
        /// CancellationToken.None, so cancelling _cts does not reach it.
        /// </summary>
        private FileSearchEngine _SearchEngine = new FileSearchEngine(CancellationToken.None, null);

        /// <summary>
        /// Filled by GetDropBoxToken from the JSON token file and written back to that file by
        /// SetDropBoxToken.
        /// </summary>
        internal DropBoxTokenSettings DropBoxToken;

        /// <summary>
        /// Replaced each time InitializeDrive finds a known drive in the configuration, and null
        /// before the first time. Most methods below call it without a null check and rely on their
        /// catch blocks when it is missing.
        /// </summary>
        public ICloudDrive cloudDrive { get; private set; }

        /// <summary>
        /// Cleared at the start of ValidateAndUploadSongs, then appended to by
        /// DownloadSongsFromDrive for each file it saves.
        /// </summary>
        private List<MusicFileData> DownloadedSongs = new List<MusicFileData>();
        private ZipConverter _zipConverter;

        private List<MusicFileData> _MusicFiles = new List<MusicFileData>();

        /// <summary>
        /// Raised with a fresh CloudManagerSyncStatus for each report. The constructor always gets
        /// Ideal and false, and the object initializer then sets the real SyncStatus and the
        /// progress fields. Every raise uses ?., so having no subscriber is fine.
        /// </summary>
        public EventHandler<CloudManagerSyncStatus> SyncStatusHandler;
        /// <summary>
        /// Shared by all operations, which call ThrowIfCancellationRequested on entry. After
        /// PerformCancellation cancels it, every later call fails until PerformReinitialize swaps
        /// in a new source. Tasks that already captured the old token keep it.
        /// </summary>
        public CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Starts signalled. PerformCancellation sets it again if it was reset, which releases any
        /// thread blocked in Wait.
        /// </summary>
        public ManualResetEventSlim _PauseResetEvent { get; private set; } = new ManualResetEventSlim(true);

        /// <summary>
        /// True while InitializeCloudDriveForAutoSync is running, so a second overlapping auto sync
        /// returns at once.
        /// </summary>
        public bool IsAlreadyRunning { get; private set; }
        /// <summary>
        /// Set to true by the restore and check methods when the data folder listing is missing or
        /// no backup is found. Set to false by the check methods when they throw.
        /// </summary>
        public bool cheakbackup;

        /// <summary>
        /// Only prepares the zip helper and list. Nothing here talks to a drive.
        /// </summary>
        private CloudManager()
        {
            _zipConverter = new ZipConverter();
            _MusicFiles = new List<MusicFileData>();
        }

        /// <summary>
        /// The only way to reach the instance, and it returns the same object on every call.
        /// </summary>
        public static CloudManager GetInstance => instance;

        /// <summary>
        /// Null or empty input gives an empty string, and anything else goes through
        /// _Base64Converter.ToBase64. The cloud-ID writers below store this form in SQLite, so a
        /// reader must reverse it with Decrypt.
        /// </summary>
        private string Encrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            return _Base64Converter.ToBase64(input);
        }

        /// <summary>
        /// Reverses Encrypt, with the same empty-string result for null or empty input.
        /// </summary>
        private string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            return _Base64Converter.FromBase64(input);
        }

        /// <summary>
        /// Checks settings only. It returns true when the app is registered and ConnectedCloudDrive
        /// is not None. It does not look at cloudDrive or at whether authentication succeeded, and
        /// it has no await, so it runs synchronously. A cancelled token or any exception gives
        /// false.
        /// </summary>
        public async Task<bool> IsRegisteredAndConnectedToCloudDrive()
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                // Every call reports Initializing to subscribers. Because UploadSong and the
                // cloud-ID database writers call this once per song, listeners see Initializing
                // interleaved with Syncing progress.
                SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                {
                    SyncStatus = AutoSyncStateOptions.Initializing,
                });

                // An unregistered install stops here, whatever drive is configured.
                if (!config.IsRegistered)
                {
                    Logger.Log("IsRegisteredAndConnectedToCloudDrive", "Unregistered Version found, wont be able to connect to cloud drive.");
                    return false;
                }
                res = true;

                if (config.ConnectedCloudDrive != CloudDriveOptions.None)
                {
                    Logger.Log("IsRegisteredAndConnectedToCloudDrive", "Connected to : " + config.ConnectedCloudDrive.ToString());
                    res = true;
                }
                else
                {
                    Logger.Log("IsRegisteredAndConnectedToCloudDrive", "Not connected to any cloud drive");
                    res = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("IsRegisteredAndConnectedToCloudDrive", ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Builds a new drive manager for ConnectedCloudDrive, authenticates it and resolves the
        /// folder fields. True means authentication passed. The result of GetOrSetRootFolders is
        /// not checked, so the folder fields may still be null. An unregistered app, a None drive,
        /// a cancelled token or an exception gives false.
        /// </summary>
        public async Task<bool> InitializeDrive()
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!config.IsRegistered)
                {
                    Logger.Log("InitializeDrive", "Unregistered version found so cannot initialize cloud drive.");
                    return res;
                }

                // Syncing is reported before the drive is chosen, and the early returns below
                // report no other state.
                UpdateSyncState(AutoSyncStateOptions.Syncing);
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
                else
                {
                    Logger.Log("InitializeDrive", "Cloud drive not signed in yet.");
                    return res;
                }

                // If authentication fails, the new unauthenticated manager stays in cloudDrive and
                // the folder fields keep their previous values.
                bool isAuthenticationSuccessful = await cloudDrive.AuthenticateDrive();
                if (isAuthenticationSuccessful)
                {
                    // Drive details are fetched only when a sync has been recorded before. On a
                    // first run, with LastSyncDt null, this call is skipped.
                    if (config.LastSyncDt != null)
                    {
                        await cloudDrive.GetDriveInfo();
                    }

                    await GetOrSetRootFolders();

                    res = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("InitializeDrive", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Takes dynamic so that both SongUploadInfo items from ValidateAndUploadSongs and
        /// MusicFileData items from UploadSongs can be passed. FilePath, IsVersion and ID are bound
        /// at run time. If the passed type lacks one of them, a binder exception is thrown, which
        /// the catch logs.
        /// </summary>
        public async Task<bool> UploadSong(dynamic song)
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                if (song != null && !string.IsNullOrEmpty(song.FilePath))
                {
                    // Non-version files go to the songs folder and versions go to the Version
                    // folder. With Dropbox or another non-Google drive, GetOrSetRootFolders does
                    // not assign _VersionCloudDir. Unless an earlier Google Drive setup set it,
                    // reading DirId throws, the error is logged and false is returned.
                    if (!song.IsVersion)
                    {
                        res = await cloudDrive.UploadFile(song.FilePath, _SongsCloudDir.DirId);
                        string lyricsToUpload = GetLyricsFromDatabase(song.ID);
                    }
                    else
                    {
                        res = await cloudDrive.UploadFile(song.FilePath, _VersionCloudDir.DirId);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("UploadSong", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Reads one song row by id from SQLite. A missing row gives null through ?., and an
        /// exception gives an empty string.
        /// </summary>
        private string GetLyricsFromDatabase(int songId)
        {
            string res = string.Empty;
            try
            {
                var song = config._SqliteManager.GetDataForIdFromMusicTable(songId);
                res = song?.Lyrics;
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Uses the same guard as UploadSong for a typed VersionData. A cancelled token, an
        /// unregistered or unconnected app, a null song or an empty FilePath gives false, and
        /// errors are logged under the UploadSong tag.
        /// </summary>
        public async Task<bool> UploadVersionSong(VersionData song)
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                if (song != null && !string.IsNullOrEmpty(song.FilePath))
                {
                    res = await cloudDrive.UploadFile(song.FilePath, _SongsCloudDir.DirId);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("UploadSong", ex.Message);
            }
            return res;
        }
        public bool SignoutDrive()
        {
            bool res = false;

            return res;
        }

        /// <summary>
        /// Gives local songs the cloud IDs of files already on the drive, matching file names
        /// exactly and case-sensitively. For example, a local path ending in Demo.mp3 matches a
        /// cloud Demo.mp3 but not demo.mp3. Only enabled songs with an empty CloudFileId are
        /// changed, so an ID already held is never replaced. The result is that of the last
        /// database update made; when no song needed an ID it stays false and the failure message
        /// is logged.
        /// </summary>
        public async Task<bool> UpdateCloudFileIdsInExistingSongs(IEnumerable<CloudDriveFileInfo> cloudFiles)
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                if (config._Songs.Count > 0)
                {
                    // The loop runs over a separate list of the enabled songs taken before any
                    // update.
                    foreach (var song in config._Songs.Where(x => x.IsEnabled).ToList())
                    {
                        // Cloud files carry the local file name with its extension, so the
                        // local path's file name is used for matching.
                        string songNameToCompare = Path.GetFileName(song.FilePath);

                        // FirstOrDefault takes the first cloud file with that name, so later
                        // duplicates on the drive are ignored.
                        var cloudFile = cloudFiles.FirstOrDefault(i => i.FileName.Equals(songNameToCompare));
                        if (cloudFile != null)
                        {
                            // Logged before the assignment, so the ID shown is the old value,
                            // which is normally empty.
                            Logger.Log("UpdateCloudFileIdsInExistingSongs", "UpdateCloudFileIdsInExistingSongs : " + song.FileName + " | " + song.CloudFileId);
                            if (string.IsNullOrEmpty(song.CloudFileId))
                            {
                                song.CloudFileId = cloudFile.FileId;
                                // The ID is set in memory first and then persisted. If the
                                // database write fails, the in-memory song still carries the new
                                // ID.
                                res = await UpdateSongCloudIdInDb(song);
                            }
                        }
                    }
                }

                if (!res)
                {
                    Logger.Log("UpdateCloudFileIdsInExistingSongs", "Failed to UpdateCloudFileIdsInExistingSongs");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("UpdateCloudFileIdsInExistingSongs", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Mirrors UpdateCloudFileIdsInExistingSongs for config._AllVersionSongs, writing through
        /// UpdateVersionSongCloudIdInDb. The result is again that of the last write, and the log
        /// entries reuse the songs method's tag.
        /// </summary>
        public async Task<bool> UpdateCloudFileIdsInExistingVersions(IEnumerable<CloudDriveFileInfo> cloudFiles)
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                if (config._AllVersionSongs.Count > 0)
                {
                    foreach (var song in config._AllVersionSongs.Where(x => x.IsEnabled).ToList())
                    {
                        string songNameToCompare = Path.GetFileName(song.FilePath);

                        // Versions are uploaded under their own file name, so they match it
                        // exactly, as songs do.
                        var cloudFile = cloudFiles.FirstOrDefault(i => i.FileName.Equals(songNameToCompare));
                        if (cloudFile != null)
                        {
                            Logger.Log("UpdateCloudFileIdsInExistingSongs", "UpdateCloudFileIdsInExistingSongs : " + song.FileName + " | " + song.CloudFileId);
                            if (string.IsNullOrEmpty(song.CloudFileId))
                            {
                                song.CloudFileId = cloudFile.FileId;
                                res = await UpdateVersionSongCloudIdInDb(song);
                            }
                        }
                    }
                }

                if (!res)
                {
                    Logger.Log("UpdateCloudFileIdsInExistingSongs", "Failed to UpdateCloudFileIdsInExistingSongs");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("UpdateCloudFileIdsInExistingSongs", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Runs on the thread pool. _cts.Token only stops the task from starting when cancellation
        /// has already been requested. It needs a non-empty CloudFileId and a positive SongId;
        /// otherwise it returns false without touching the database.
        /// </summary>
        private Task<bool> UpdateSongCloudIdInDb(MusicFileData song)
        {
            return Task.Run(async () =>
            {
                bool res = false;
                try
                {
                    if (!await IsRegisteredAndConnectedToCloudDrive())
                    {
                        return false;
                    }
                    if (!string.IsNullOrEmpty(song.CloudFileId) && song.SongId > 0)
                    {
                        string downloadDestination = AppInfo.AppSongDirPath;
                        bool chk = System.IO.Directory.Exists(downloadDestination);
                        string filePath = Path.Combine(downloadDestination, Path.GetFileName(song.FilePath));
                        if (!File.Exists(song.FilePath))
                        {
                            File.Copy(song.FilePath, filePath, true);
                        }
                        // The ID is stored Base64-encoded through Encrypt. The same UPDATE also
                        // rewrites DateRecorded as a Unix timestamp from
                        // Utility.SetDateInUnixTimeStamp.
                        string cloudId = Encrypt(song.CloudFileId);
                        long dt = Utility.SetDateInUnixTimeStamp(song.DateRecorded);

                        string sqlQry = string.Format("UPDATE tbl_MusicFilesData SET DateRecorded='{0}' , CloudFileId='{1}' WHERE Id={2}", dt, cloudId, song.SongId);
                        // The result is whatever ExecuteNonQuery reports for this UPDATE, which is
                        // keyed on the row Id.
                        res = config._SqliteManager.ExecuteNonQuery(sqlQry);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("UpdateSongCloudIdInDb", ex.Message);
                }

                return res;
            }, _cts.Token);
        }

        /// <summary>
        /// Version counterpart of UpdateSongCloudIdInDb. It needs a positive VersionSongId and
        /// writes only the encoded CloudFileId to tbl_MusicVersionData, leaving dates alone.
        /// </summary>
        private Task<bool> UpdateVersionSongCloudIdInDb(VersionData song)
        {
            return Task.Run(async () =>
            {
                bool res = false;
                try
                {
                    if (!await IsRegisteredAndConnectedToCloudDrive())
                    {
                        return false;
                    }
                    if (!string.IsNullOrEmpty(song.CloudFileId) && song.VersionSongId > 0)
                    {
                        string downloadDestination = AppInfo.AppSongDirPath;
                        bool chk = System.IO.Directory.Exists(downloadDestination);
                        string filePath = Path.Combine(downloadDestination, Path.GetFileName(song.FilePath));
                        if (!File.Exists(song.FilePath))
                        {
                            File.Copy(song.FilePath, filePath, true);
                        }
                        string cloudId = Encrypt(song.CloudFileId);

                        string sqlQry = string.Format("UPDATE tbl_MusicVersionData SET CloudFileId='{0}' WHERE Id={1}", cloudId, song.VersionSongId);
                        res = config._SqliteManager.ExecuteNonQuery(sqlQry);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("UpdateSongCloudIdInDb", ex.Message);
                }

                return res;
            }, _cts.Token);
        }

        /// <summary>
        /// Returns true when no sync has been recorded, or when the minutes since LastSyncDt reach
        /// AutoSyncDurationInMins. With a 30-minute setting, a sync 45 minutes ago gives 45 ≥ 30
        /// and true, while one 10 minutes ago gives false. Both sides use local DateTime.Now, which
        /// is the value SetLastSyncStatus stores.
        /// </summary>
        public bool VerifyLastSyncDuration()
        {
            bool res = false;
            try
            {
                if (config.LastSyncDt == null)
                {
                    res = true;
                    return res;
                }
                TimeSpan span = DateTime.Now - config.LastSyncDt.Value;
                Logger.Log("UpdateSongCloudIdInDb", "Last sync was performed " + span.TotalMinutes.ToString() + "  Mins ago.");

                // The comparison is inclusive, so exactly the configured number of minutes counts
                // as due.
                if (span.TotalMinutes >= config.AutoSyncDurationInMins)
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Marks a sync as done. It stores the drive account's email and the current local time,
        /// saves settings, then starts the Firebase client. The email is read first, so a null
        /// cloudDrive throws before LastSyncDt changes, and the catch only logs it.
        /// </summary>
        public void SetLastSyncStatus()
        {
            try
            {
                config.CloudDriveEmail = cloudDrive.CloudUserEmail;
                config.LastSyncDt = DateTime.Now;
                config.SaveSettings();
                FirebaseManager.GetInstance.InitializeFirebaseClient();
            }
            catch (Exception ex)
            {
                Logger.Log("SetLastSyncStatus", ex.Message);
            }
        }

        /// <summary>
        /// The order matters. Downloading first puts cloud songs into SQLite with their IDs, so
        /// they are not uploaded back. The first FetchCloudFileIdsofSongs then gives IDs to local
        /// songs whose files are already on the drive, so those are skipped too. The result comes
        /// from the final ID fetch. With nothing to upload it stays false and "Nothing to upload"
        /// is logged, which makes InitializeCloudDriveForAutoSync skip its extra fetch.
        /// </summary>
        public async Task<bool> ValidateAndUploadSongs(bool forceSync)
        {
            bool res = false;
            try
            {
                // Empties the list of files that DownloadSongsFromDrive saved in a previous run.
                DownloadedSongs.Clear();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                _cts.Token.ThrowIfCancellationRequested();

                UpdateSyncState(AutoSyncStateOptions.Syncing);

                await PerformCloudSongsDownload();

                // Reloads the song lists from SQLite after the download, so newly saved cloud
                // songs are read back with their IDs and left out.
                var combinedData = GetSongsToUpload();
                int totalSongToUpload = combinedData.Count();

                if (totalSongToUpload > 0)
                {
                    //fetch CloudFileIds from cloud before uploading
                    res = await FetchCloudFileIdsofSongs();

                    // Now fetch data again to have updated CloudFileIds for uploaded songs.
                    combinedData.Clear();
                    // Reads the database again, so IDs written by the fetch above drop those songs
                    // from the upload list.
                    combinedData = GetSongsToUpload();

                    // This is a lazy query over combinedData. Count and the foreach below each
                    // evaluate it, and both see the same items because the list does not change in
                    // between.
                    var songsToUpload = combinedData.Where(x => string.IsNullOrEmpty(x.CloudFileId));

                    int songToUploadCount = songsToUpload.Count();
                    // The logged number is the count from before the ID fetch, while the progress
                    // total uses songToUploadCount, the count after it.
                    Logger.Log("ValidateAndUploadSongs", "Start uploading songs: " + totalSongToUpload.ToString());

                    if (totalSongToUpload > 0)
                    {
                        SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                        {
                            SyncStatus = AutoSyncStateOptions.Syncing,
                            IsUploading = true,
                            CurrentSong = 0,
                            TotalSongs = songToUploadCount,
                        });

                        int count = 0;
                        // Each report carries count before it is incremented. With three uploads
                        // the events read 0, 1 and 2 of 3, and only the completion event after the
                        // loop shows 3 of 3.
                        foreach (var song in songsToUpload)
                        {
                            _cts.Token.ThrowIfCancellationRequested();

                            // res holds only the latest upload's result, and the fetch after the
                            // loop overwrites it. A single failed upload therefore does not change
                            // the return value.
                            res = await UploadSong(song);
                            Logger.Log("ValidateAndUploadSongs", $"Uploaded Song: {song.Id} | {song.FileName} | {res}");

                            SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                            {
                                SyncStatus = AutoSyncStateOptions.Syncing,
                                IsUploading = true,
                                CurrentSong = count,
                                TotalSongs = songToUploadCount,
                                SongTitle = song.FileName,
                            });
                            count++;
                        }

                        // Now fetch again to have updated CloudFileIds for uploaded songs.
                        res = await FetchCloudFileIdsofSongs();

                        // SyncCompleted is reported, followed by a two-second delay, then the
                        // state goes back to Ideal.
                        UpdateSyncState(AutoSyncStateOptions.SyncCompleted);
                        SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                        {
                            SyncStatus = AutoSyncStateOptions.SyncCompleted,
                            IsUploading = true,
                            CurrentSong = count,
                            TotalSongs = songToUploadCount,
                        });

                        await Task.Delay(TimeSpan.FromSeconds(2));
                        UpdateSyncState(AutoSyncStateOptions.Ideal);
                    }
                    else
                    {
                        res = false;
                        UpdateSyncState(AutoSyncStateOptions.Ideal);
                    }
                }
                // Reached on both paths. After uploads, SyncCompleted and Ideal are reported a
                // second time; with nothing to upload, these are the only completion states sent.
                UpdateSyncState(AutoSyncStateOptions.SyncCompleted);
                UpdateSyncState(AutoSyncStateOptions.Ideal);

                if (!res)
                {
                    Logger.Log("ValidateAndUploadSongs", "Nothing to upload");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("ValidateAndUploadSongs", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Reloads config._Songs and config._AllVersionSongs from SQLite, replacing their contents
        /// in place, so any holder of those list objects sees the database rows and any unsaved
        /// in-memory entries are dropped. It returns songs first, then versions, keeping only
        /// enabled items without a CloudFileId. Mobile songs are left out, while versions have no
        /// such filter.
        /// </summary>
        private List<SongUploadInfo> GetSongsToUpload()
        {
            var songsList = config._SqliteManager.GetDataFrommusictable();
            var versionSongsList = config._SqliteManager.GetAllVersionmusictable();
            config._Songs.Clear();
            config._AllVersionSongs.Clear();

            foreach (var item in songsList)
            {
                config._Songs.Add(item);
            }
            foreach (var item in versionSongsList)
            {
                config._AllVersionSongs.Add(item);
            }

            var songsToUploadInfo = songsList
                .Where(x => x.IsEnabled == true && string.IsNullOrEmpty(x.CloudFileId) && x.IsMobileSong == false)
                .Select(x => new SongUploadInfo
                {
                    Id = x.SongId,
                    FilePath = x.FilePath,
                    FileName = x.FileName,
                    IsVersion = false,
                    CloudFileId = x.CloudFileId
                })
                .ToList();

            var versionSongsToUploadInfo = versionSongsList
                .Where(x => x.IsEnabled == true && string.IsNullOrEmpty(x.CloudFileId))
                .Select(x => new SongUploadInfo
                {
                    Id = x.VersionSongId,
                    FilePath = x.FilePath,
                    FileName = x.FileName,
                    IsVersion = true,
                    CloudFileId = x.CloudFileId
                })
                .ToList();

            songsToUploadInfo.AddRange(versionSongsToUploadInfo);
            return songsToUploadInfo;
        }

        /// <summary>
        /// Downloads from the songs folder, then from the Mobile Songs folder, marking the second
        /// batch as mobile. A missing folder is only logged and skipped, so true just means the
        /// drive was set, the registration check passed and nothing threw. Cancellation raised
        /// inside the loops is caught here and gives false.
        /// </summary>
        public async Task<bool> PerformCloudSongsDownload()
        {
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (cloudDrive == null)
                {
                    Logger.Log("PerformCloudSongsDownload", "Cloud drive is null");
                    return false;
                }

                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                if (_SongsCloudDir != null)
                {
                    await PerformDownloadFromCloudDir(_SongsCloudDir, false);
                }
                else
                {
                    Logger.Log("PerformCloudSongsDownload", "Songs cloud directory is null.");
                }

                if (_MobileSongsCloudDir != null)
                {
                    await PerformDownloadFromCloudDir(_MobileSongsCloudDir, true);
                }
                else
                {
                    Logger.Log("PerformCloudSongsDownload", "Songs cloud directory is null.");
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.Log("PerformCloudSongsDownload", "Operation cancelled.");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("PerformCloudSongsDownload", "An error occurred: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Walks every file in one cloud folder and brings across those with an allowed extension
        /// whose name matches no local song, pairing each with any same-named .txt for lyrics. Take
        /// cloud files Demo.mp3 and Demo.txt with no local Demo. The first one met saves a new Demo
        /// record and adds it to config._Songs. If Demo.txt comes second, it passes the existence
        /// check, finds that record and merges its lyrics; if Demo.mp3 comes second, it matches the
        /// record and is skipped.
        /// </summary>
        public async Task PerformDownloadFromCloudDir(CloudDriveDirInfo cloudDir, bool isMobile)
        {
            var lastSyncDate = DateTime.UtcNow;
            // The check below compares extensions case-sensitively, so a cloud file named Demo.MP3
            // is not brought across.
            string[] allowedExtensions = { ".mp3", ".wav", ".m4a", ".txt" };

            if (cloudDir == null)
            {
                Logger.Log("PerformCloudSongsDownload", "Cloud directory is null.");
                return;
            }

            Logger.Log("PerformCloudSongsDownload", $"Fetching cloud drive files details from {cloudDir}");
            // One listing serves the whole pass, so files added to the drive meanwhile are seen
            // only on the next run.
            var songsOnCloudDir = await cloudDrive.GetFiles(cloudDir);

            if (songsOnCloudDir == null || songsOnCloudDir.Count == 0)
            {
                Logger.Log("PerformCloudSongsDownload", "No files found on cloud drive folder.");
                return;
            }

            int count = 0;
            foreach (var songFileOnDrive in songsOnCloudDir)
            {
                _cts.Token.ThrowIfCancellationRequested();

                // A cloud file counts as already on the device when its name without extension
                // matches a local song's FileName or file name. Lyrics .txt files never count as
                // existing here, so a .txt always gets through this check.
                var existingSongOnDevice = config._Songs.FirstOrDefault(i => (Path.GetFileNameWithoutExtension(i.FileName) == Path.GetFileNameWithoutExtension(songFileOnDrive.FileName) || Path.GetFileNameWithoutExtension(i.FilePath) == Path.GetFileNameWithoutExtension(songFileOnDrive.FileName)) && Path.GetExtension(songFileOnDrive.FileName) != ".txt");

                if (allowedExtensions.Contains(Path.GetExtension(songFileOnDrive.FileName)) && existingSongOnDevice == null)
                {
                    var song = new CloudSongFileModel(songFileOnDrive);
                    // downloadPath is the current cloud file's name under AppInfo.AppSongDir. Its
                    // extensionless name is the key used to group files below.
                    string downloadDestination = AppInfo.AppSongDir;
                    string downloadPath = Path.Combine(downloadDestination, Path.GetFileName(songFileOnDrive.FileName));
                    string fileNameWithoutExtention = Path.GetFileNameWithoutExtension(downloadPath);
                    // This lookup compares FileName, or the local file name, with the extensionless
                    // cloud name directly. It decides whether lyrics get merged into a local song.
                    var existsingSongOnDevice = config._Songs.FirstOrDefault(x => x.FileName == Path.GetFileNameWithoutExtension(songFileOnDrive.FileName) || Path.GetFileNameWithoutExtension(x.FilePath) == Path.GetFileNameWithoutExtension(songFileOnDrive.FileName));
                    string textFileContent = string.Empty;

                    // Filled and saved only by the branches that create a new song. It is not
                    // saved when lyrics are merged into an existing one.
                    var newMusicFile = new MusicFileData();

                    // Collects every file in this folder whose extensionless name matches,
                    // ignoring case, including the current file. This is how an audio file and its
                    // lyrics .txt are paired.
                    var sameNameExistData = songsOnCloudDir.Where(x => Path.GetFileNameWithoutExtension(x.FileName).Equals(fileNameWithoutExtention, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (sameNameExistData != null)
                    {
                        // If several .txt files match when case is ignored, only the first is
                        // used.
                        var txtFile = sameNameExistData.FirstOrDefault(x => Path.GetExtension(x.FileName).Equals(".txt", StringComparison.OrdinalIgnoreCase));
                        // The audio partner is any allowed extension other than .txt, so a .wav or
                        // .m4a is downloaded as a song like an .mp3.
                        var audioFile = sameNameExistData.FirstOrDefault(x => !Path.GetExtension(x.FileName).Equals(".txt", StringComparison.OrdinalIgnoreCase) && allowedExtensions.Contains(Path.GetExtension(x.FileName).ToLower()));

                        if (txtFile != null)
                        {
                            // Lyrics are downloaded and read only for Licence_Type 4, 5 or 7. For
                            // other types no .txt is fetched and textFileContent stays empty.
                            if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                            {
                                var textFile = new CloudSongFileModel(txtFile);
                                await DownloadSongsFromDrive(textFile, false);

                                var textFilePath = Path.Combine(downloadDestination, Path.GetFileName(txtFile.FileName));
                                // A download that did not produce the file leaves textFileContent
                                // empty instead of failing the pass.
                                if (File.Exists(textFilePath))
                                {
                                    textFileContent = File.ReadAllText(textFilePath);
                                }
                            }
                        }

                        if (existsingSongOnDevice != null)
                        {
                            // ConvertTextToHtml receives the downloaded text and the song's
                            // current lyrics, and its result replaces Lyrics. LastEdited is set to
                            // local now before UpdateDataFromCloud persists the song.
                            existsingSongOnDevice.Lyrics = LyricsConverter.ConvertTextToHtml(textFileContent, existsingSongOnDevice.Lyrics);
                            existsingSongOnDevice.LastEdited = DateTime.Now;
                            config._SqliteManager.UpdateDataFromCloud(existsingSongOnDevice);

                            // The local file named after the current cloud file is deleted once
                            // its content is in the database.
                            if (File.Exists(downloadPath))
                            {
                                File.Delete(downloadPath);
                            }

                        }
                        else
                        {
                            // Whichever of an audio file or its .txt comes first creates the
                            // record. A .txt met first downloads its audio partner here, and the
                            // partner's own turn is later skipped because its name now matches
                            // this song. With both Demo.mp3 and Demo.wav on the drive, only the
                            // first audio file found is saved.
                            if (audioFile != null)
                            {
                                var sameNameDiffTypeExitsFileModel = new CloudSongFileModel(audioFile);
                                await DownloadSongsFromDrive(sameNameDiffTypeExitsFileModel, false);

                                var sameNameDiffTypeFilePath = Path.Combine(downloadDestination, Path.GetFileName(sameNameDiffTypeExitsFileModel.FileName));
                                // The record takes its name, ID and recording date from the audio
                                // file, not from the current loop file. Its lyrics come from the
                                // paired .txt when one was read, and Style Blank and MetaYear 0
                                // are fixed defaults.
                                newMusicFile.FileName = Path.GetFileNameWithoutExtension(audioFile.FileName);
                                newMusicFile.FilePath = sameNameDiffTypeFilePath;
                                newMusicFile.CloudFileId = audioFile.FileId;
                                newMusicFile.DateRecorded = audioFile.CreatedDate;
                                newMusicFile.MetaYear = 0;
                                newMusicFile.Lyrics = textFileContent;
                                newMusicFile.Comments = "";
                                newMusicFile.Style = "Blank";
                                newMusicFile.IsEnabled = true;
                                newMusicFile.IsMobileSong = isMobile;
                                // Added to config._Songs at once, so later turns of this loop find
                                // it by name.
                                config._Songs.Add(newMusicFile);
                                config._SqliteManager.SaveDatafromcloud(newMusicFile);

                                if (txtFile != null)
                                {
                                    // The .txt is removed locally once its text is stored as
                                    // Lyrics.
                                    var txtFileFilePath = Path.Combine(downloadDestination, Path.GetFileName(txtFile.FileName));
                                    if (File.Exists(txtFileFilePath))
                                    {
                                        File.Delete(txtFileFilePath);
                                    }
                                }
                            }
                            else
                            {
                                // A .txt with no audio partner becomes a lyrics-only song with an
                                // empty FilePath. This only happens for licence types 4, 5 and 7.
                                if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                                {
                                    // With no audio file, the name comes from the .txt's
                                    // extensionless name, and the ID and date come from the
                                    // current .txt file.
                                    newMusicFile.FileName = fileNameWithoutExtention;
                                    newMusicFile.FilePath = "";
                                    newMusicFile.CloudFileId = songFileOnDrive.FileId;
                                    newMusicFile.DateRecorded = songFileOnDrive.CreatedDate;
                                    newMusicFile.MetaYear = 0;
                                    newMusicFile.Lyrics = textFileContent;
                                    // LastEdited comes from the paired .txt's creation date.
                                    newMusicFile.LastEdited = txtFile?.CreatedDate;
                                    newMusicFile.Comments = "";
                                    newMusicFile.Style = "Blank";
                                    newMusicFile.IsEnabled = true;
                                    newMusicFile.IsMobileSong = isMobile;
                                    config._Songs.Add(newMusicFile);
                                    config._SqliteManager.SaveDatafromcloud(newMusicFile);

                                    if (txtFile != null)
                                    {
                                        var txtFileFilePath = Path.Combine(downloadDestination, Path.GetFileName(txtFile.FileName));
                                        if (File.Exists(txtFileFilePath))
                                        {
                                            File.Delete(txtFileFilePath);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        newMusicFile.FileName = fileNameWithoutExtention;
                        newMusicFile.FilePath = downloadPath;
                        newMusicFile.CloudFileId = songFileOnDrive.FileId;
                        newMusicFile.DateRecorded = songFileOnDrive.CreatedDate;
                        newMusicFile.MetaYear = 0;
                        newMusicFile.Lyrics = textFileContent;
                        newMusicFile.Comments = "";
                        newMusicFile.Style = "Blank";
                        newMusicFile.IsEnabled = true;
                        newMusicFile.IsMobileSong = isMobile;
                        config._Songs.Add(newMusicFile);
                        config._SqliteManager.SaveDatafromcloud(newMusicFile);

                    }
                    // count rises only for files that were brought across, while TotalSongs counts
                    // every file in the folder. With ten cloud files of which seven are already
                    // local, the last report shows 3 of 10.
                    count++;
                    SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                    {
                        SyncStatus = AutoSyncStateOptions.Syncing,
                        IsUploading = false,
                        CurrentSong = count,
                        TotalSongs = songsOnCloudDir.Count,
                        SongTitle = songFileOnDrive.FileName,
                    });

                    // Update UI
                    NotifyNewSongs();
                }
            }

            // Logged after the loop regardless of each file's outcome.
            Logger.Log("PerformCloudSongsDownload", "Successfully downloaded and saved songs.");
        }

        /// <summary>
        /// Returns true when no file exists at path, and false when one exists or the check throws.
        /// </summary>
        private bool checkFileExits(string path)
        {
            bool res = false;
            try
            {
                if (!File.Exists(path))
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Uploads every in-memory song with an empty CloudFileId, including disabled and mobile
        /// ones, unlike GetSongsToUpload. It then always fetches cloud IDs, and its result is that
        /// fetch's result, not the uploads'.
        /// </summary>
        public async Task<bool> UploadSongs()
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }

                var songsToUpload = config._Songs.Where(i => string.IsNullOrEmpty(i.CloudFileId)).ToList();

                int totalSongsToUpload = songsToUpload.Count;

                // Calls the main window directly, so SyncStatusHandler subscribers do not get this
                // Syncing state or the closing SyncCompleted.
                config.MainWin?.UpdateSyncState(AutoSyncStateOptions.Syncing);
                Logger.Log("UploadSongs", "Start uploading songs: " + totalSongsToUpload.ToString());
                if (totalSongsToUpload > 0)
                {
                    int count = 0;
                    // The opening report says IsUploading is false, while the per-song reports
                    // after it say true.
                    SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                    {
                        SyncStatus = AutoSyncStateOptions.Syncing,
                        IsUploading = false,
                        CurrentSong = count,
                        TotalSongs = totalSongsToUpload,
                    });

                    foreach (var song in songsToUpload)
                    {
                        _cts.Token.ThrowIfCancellationRequested();

                        res = await UploadSong(song);
                        Logger.Log("UploadSongs", $"Uploaded Song: {song.SongId} | {song.FileName} | {res}");

                        // As in ValidateAndUploadSongs, CurrentSong lags by one, so the first song
                        // is reported as 0.
                        SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                        {
                            SyncStatus = AutoSyncStateOptions.Syncing,
                            IsUploading = true,
                            CurrentSong = count,
                            TotalSongs = totalSongsToUpload,
                            SongTitle = song.FileName,
                        });
                        count++;
                    }

                    SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                    {
                        SyncStatus = AutoSyncStateOptions.SyncCompleted,
                        IsUploading = true,
                        CurrentSong = count,
                        TotalSongs = totalSongsToUpload,
                    });
                }

                //fetch CloudFileIds from cloud after uploading
                res = await FetchCloudFileIdsofSongs();
                config.MainWin?.UpdateSyncState(AutoSyncStateOptions.SyncCompleted);

                if (!res)
                {
                    Logger.Log("UploadSongs", "failed to update updated CloudFileIds");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("UploadSongs", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Updates IDs from the songs folder, then from the Version folder, then downloads the
        /// Mobile Songs files. When the Version folder is known, its step overwrites res, so with
        /// both folders present the result reflects only the versions. An empty folder counts as
        /// success and a null listing as failure. The mobile step does not change res.
        /// </summary>
        public async Task<bool> FetchCloudFileIdsofSongs()
        {
            bool res = false;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();
                if (!await IsRegisteredAndConnectedToCloudDrive())
                {
                    return false;
                }


                if (_SongsCloudDir != null)
                {
                    Logger.Log("FetchCloudFileIdsofSongs", "Fetching cloud drive files details");
                    var songsOnCloudDir = await cloudDrive.GetFiles(_SongsCloudDir);
                    if (songsOnCloudDir != null)
                    {
                        if (songsOnCloudDir.Count > 0)
                        {
                            res = await UpdateCloudFileIdsInExistingSongs(songsOnCloudDir);
                            if (res)
                            {
                                Logger.Log("FetchCloudFileIdsofSongs", "Successfully updated CloudFileIds");
                            }
                        }
                        else
                        {
                            Logger.Log("FetchCloudFileIdsofSongs", "0 Files found on cloud drive folder.");
                            res = true;
                        }
                    }
                    else
                    {
                        Logger.Log("FetchCloudFileIdsofSongs", "Couldn't find files on CloudDrive");
                    }
                }

                if (_VersionCloudDir != null)
                {
                    Logger.Log("FetchCloudFileIdsofSongs", "Fetching cloud drive files details");
                    var VersionOnCloudDir = await cloudDrive.GetFiles(_VersionCloudDir);
                    if (VersionOnCloudDir != null)
                    {
                        if (VersionOnCloudDir.Count > 0)
                        {
                            res = await UpdateCloudFileIdsInExistingVersions(VersionOnCloudDir);
                            if (res)
                            {
                                Logger.Log("FetchCloudFileIdsofSongs", "Successfully updated CloudFileIds");
                            }
                        }
                        else
                        {
                            Logger.Log("FetchCloudFileIdsofSongs", "0 Files found on cloud drive folder.");
                            res = true;
                        }
                    }
                    else
                    {
                        Logger.Log("FetchCloudFileIdsofSongs", "Couldn't find files on CloudDrive");
                    }
                }

                // Handle the download of files from the Mobile Songs directory
                if (_MobileSongsCloudDir != null)
                {
                    Logger.Log("FetchCloudFileIdsofSongs", "Fetching cloud drive files details");
                    var mobileFilesOnCloudDir = await cloudDrive.GetFiles(_MobileSongsCloudDir);
                    if (mobileFilesOnCloudDir != null && mobileFilesOnCloudDir.Count > 0)
                    {
                        Logger.Log("FetchCloudFileIdsofSongs", $"{mobileFilesOnCloudDir.Count} files found on cloud drive folder.");
                        string localDirectoryPath = AppInfo.AppSongDirPath;

                        // Every file in Mobile Songs is handed to DownloadFile with
                        // AppInfo.AppSongDirPath as the target. No record is saved and the result
                        // is not checked.
                        foreach (var file in mobileFilesOnCloudDir)
                        {
                            var song = new CloudSongFileModel(file);
                            await DownloadFile(song, localDirectoryPath);
                        }
                    }
                    else
                    {
                        Logger.Log("FetchCloudFileIdsofSongs", mobileFilesOnCloudDir == null ? "Couldn't find files on CloudDrive" : "0 files found on cloud drive folder.");
                    }
                }

                if (!res)
                {
                    Logger.Log("FetchCloudFileIdsofSongs", "failed to update updated CloudFileIds");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("FetchCloudFileIdsofSongs", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Downloads one cloud file into AppInfo.AppSongDirPath and adds it to DownloadedSongs on
        /// success. A normal download replaces any same-named file. A mobile download is saved with
        /// (1) before the extension, so Demo.mp3 becomes Demo(1).mp3, and is skipped if that name
        /// already exists. On failure song.Status becomes FAILED; other exceptions also remove the
        /// partial file, while a cancelled download leaves it.
        /// </summary>
        private async Task DownloadSongsFromDrive(CloudSongFileModel song, bool isMobile)
        {
            // Determine the initial path for the song file
            string _FilePath = string.Empty;
            if (!isMobile)
            {
                _FilePath = Path.Combine(AppInfo.AppSongDirPath, Path.GetFileName(song.FileName));
            }
            else
            {
                // For mobile, create a unique filename with (1)
                string baseFileName = Path.GetFileNameWithoutExtension(song.FileName) + "(1)" + Path.GetExtension(song.FileName);
                _FilePath = Path.Combine(AppInfo.AppSongDirPath, baseFileName);

                // Check if a file with the "(1)" suffix already exists
                if (File.Exists(_FilePath))
                {
                    return;
                }
            }

            try
            {
                // Remove if file already exists
                if (!isMobile)
                {
                    // Only non-mobile downloads clear the target first; the mobile path has
                    // already returned if its file exists.
                    Utility.RemoveFileIfExists(_FilePath);
                }

                if (await DownloadFile(song, _FilePath))
                {
                    song.ItemTypeStr = "Downloaded successfully";
                    song.Status = FileDownloadStatus.DOWNLOADED;

                    // The search engine builds the record from the saved file, and the drive ID is
                    // then attached. If GetFileData gives null, the assignment throws and the
                    // general catch marks the download FAILED and removes the file.
                    var tempData = _SearchEngine.GetFileData(_FilePath);
                    tempData.CloudFileId = song.FileId;
                    DownloadedSongs.Add(tempData);
                    return;
                }
                song.Status = FileDownloadStatus.FAILED;
            }
            catch (OperationCanceledException)
            {
                song.Status = FileDownloadStatus.FAILED;
            }
            catch (Exception ex)
            {
                song.Status = FileDownloadStatus.FAILED;
                Utility.RemoveFileIfExists(_FilePath);
                Logger.Log("DownloadSongsFromDrive", ex.Message);
            }
        }

        /// <summary>
        /// The value is the full target file path. Success requires both the drive call to report
        /// true and the file to exist afterwards.
        /// </summary>
        private async Task<bool> DownloadFile(CloudSongFileModel song, string targetFilePath)
        {
            try
            {
                string FilePath = targetFilePath;
                var res = await cloudDrive.DownloadFile(song, FilePath);
                if (res)
                {
                    if (File.Exists(FilePath))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("DownloadFile", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Shows newly downloaded songs in the main window, when there is one.
        /// </summary>
        private void NotifyNewSongs()
        {
            try
            {
                RefreshSongsOnMainWin();
            }
            catch (Exception ex)
            {
                Logger.Log("NotifyNewSongs", ex.Message);
            }
        }

        /// <summary>
        /// The main-window calls sit in their own small methods, so the sync itself names no
        /// window type and runs without one.
        /// </summary>
        private void RefreshSongsOnMainWin()
        {
            // Refreshes the song list, asks the window to tell the user about new songs, then sets
            // the sync indicator back to Ideal. Each ?. makes the call do nothing when there is no
            // window.
            config.MainWin?.SongView?.UpdateDisplaySongList(false, null);
            config.MainWin?.NotifyUserForNewSongsAndRefreshSongsView();
            config.MainWin?.UpdateSyncState(AutoSyncStateOptions.Ideal);
        }

        /// <summary>
        /// Dereferences MainWin directly, so a missing window throws and the caller's catch must
        /// handle it.
        /// </summary>
        private void ShowSyncStateOnMainWin(AutoSyncStateOptions syncState)
        {
            config.MainWin.UpdateSyncState(syncState);
        }

        private void ShowProgressOnMainWin(bool showAnimation)
        {
            config.MainWin.ShowCloudInProgress(showAnimation);
        }

        /// <summary>
        /// The window update runs before the event. When MainWin is null, the exception skips the
        /// SyncStatusHandler call, so subscribers do not hear this state, and the catch only logs.
        /// </summary>
        private void UpdateSyncState(AutoSyncStateOptions syncState)
        {
            try
            {
                ShowSyncStateOnMainWin(syncState);
                SyncStatusHandler?.Invoke(this, new CloudManagerSyncStatus(AutoSyncStateOptions.Ideal, false)
                {
                    SyncStatus = syncState,
                });
            }
            catch (Exception ex)
            {
                Logger.Log("UpdateSyncState", ex.Message);
            }
        }
        /// <summary>
        /// Public wrapper that turns a missing main window into a log entry.
        /// </summary>
        public void ShowCloudInProgress(bool showAnimation)
        {
            try
            {
                ShowProgressOnMainWin(showAnimation);
            }
            catch (Exception ex)
            {
                Logger.Log("ShowCloudInProgress", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the token file exists, is not empty and deserializes to a
        /// non-null object. In every other case DropBoxToken keeps its previous value.
        /// </summary>
        public bool GetDropBoxToken()
        {
            try
            {
                if (File.Exists(AppInfo.DropBoxTokenFile))
                {
                    string txt = File.ReadAllText(AppInfo.DropBoxTokenFile);
                    if (string.IsNullOrEmpty(txt))
                    {
                        return false;
                    }

                    var res = JsonConvert.DeserializeObject<DropBoxTokenSettings>(txt);
                    if (res != null)
                    {
                        DropBoxToken = res;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetDropBoxToken", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletes the existing file first. With DropBoxToken null the file stays deleted and false
        /// is returned; with a token its JSON is written fresh and true is returned.
        /// </summary>
        public bool SetDropBoxToken()
        {
            try
            {
                if (File.Exists(AppInfo.DropBoxTokenFile))
                {
                    File.Delete(AppInfo.DropBoxTokenFile);
                }

                if (DropBoxToken != null)
                {
                    string txt = JsonConvert.SerializeObject(DropBoxToken);
                    File.WriteAllText(AppInfo.DropBoxTokenFile, txt);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("SetDropBoxToken", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Entry point for one full sync. A run already in progress returns at once, and a recent
        /// sync without forceSync returns true without syncing. Otherwise it restores the token
        /// source, initializes the drive, downloads and uploads, fetches IDs again if that step
        /// reported success, records the sync time and shows Ideal. True means the drive
        /// initialized and these steps ran, whatever their own results.
        /// </summary>
        public async Task<bool> InitializeCloudDriveForAutoSync(bool forceSync = false)
        {
            bool res = false;
            try
            {
                if (IsAlreadyRunning)
                {
                    Logger.Log("InitializeCloudDriveForAutoSync", "Already running");
                    return res;
                }
                IsAlreadyRunning = true;
                Logger.Log("InitializeCloudDriveForAutoSync", "Starting");

                // forceSync only bypasses this time check; the registration and drive checks below
                // still apply.
                if (!VerifyLastSyncDuration())
                {
                    if (!forceSync)
                    {
                        UpdateSyncState(AutoSyncStateOptions.Ideal);
                        Logger.Log("InitializeCloudDriveForAutoSync", "Auto sync was performed few mins back.");
                        IsAlreadyRunning = false;
                        return true;
                    }
                }

                // The progress display is switched on before any drive work, and it is switched
                // off after the drive steps whether or not the drive initialized.
                ShowCloudInProgress(true);
                UpdateSyncState(AutoSyncStateOptions.Syncing);

                // This must come before the drive calls, because a token cancelled by an earlier
                // PerformCancellation would make each of them fail at once.
                PerformReinitialize();
                if (await IsRegisteredAndConnectedToCloudDrive())
                {
                    if (await InitializeDrive())
                    {
                        if (await ValidateAndUploadSongs(false))
                        {
                            await FetchCloudFileIdsofSongs();
                        }

                        // Recorded after the uploads, so the next VerifyLastSyncDuration measures
                        // from here. It runs even when ValidateAndUploadSongs returned false.
                        SetLastSyncStatus();

                        UpdateSyncState(AutoSyncStateOptions.Ideal);
                        res = true;
                    }
                }

                // Cleared here on the normal path so the next auto sync can start.
                IsAlreadyRunning = false;
                ShowCloudInProgress(false);
            }
            catch (Exception ex)
            {
                Logger.Log("InitializeCloudDriveForAutoSync", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Returns null when no drive has been initialized or its email is empty; otherwise returns
        /// the drive's CloudUserEmail.
        /// </summary>
        public string GetCloudEmail()
        {
            try
            {
                if (cloudDrive == null)
                {
                    Logger.Log("GetCloudEmail", "Cloud Drive not initialized");
                    return null;
                }

                if (string.IsNullOrEmpty(cloudDrive.CloudUserEmail))
                {
                    Logger.Log("GetCloudEmail", "Email is empty");
                    return null;
                }

                return cloudDrive.CloudUserEmail;
            }
            catch (Exception ex)
            {
                Logger.Log("GetCloudEmail", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Deletes by CloudFileId. Returns false when no drive is initialized, the song has no ID,
        /// the drive reports failure or an error is thrown.
        /// </summary>
        internal async Task<bool> DeleteCloudFile(MusicFileData item)
        {
            bool res = false;
            try
            {
                if (cloudDrive != null)
                {
                    Logger.Log("DeleteCloudFile", "File removed from cloud successfully.");
                    if (!string.IsNullOrEmpty(item.CloudFileId))
                    {
                        res = await cloudDrive.DeleteFile(item.CloudFileId);
                        Logger.Log("DeleteCloudFile", "File removed from cloud successfully.");
                    }
                    else
                    {
                        Logger.Log("DeleteCloudFile", "Empty CloudFileId.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("DeleteCloudFile", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Releases any wait on _PauseResetEvent first, so a paused worker can move on and see the
        /// cancellation, then cancels _cts. Exceptions here are swallowed.
        /// </summary>
        public void PerformCancellation()
        {
            try
            {
                if (!_PauseResetEvent.IsSet)
                {
                    Logger.Log("PerformCancellationOrReinitialize", "Set");
                    _PauseResetEvent.Set();
                }
                _cts.Cancel();
                Logger.Log("CloudManager", "RequestedCancellation");
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Replaces _cts only when it has been cancelled; a source that is still active is kept.
        /// Work that captured the old token still sees it cancelled.
        /// </summary>
        public void PerformReinitialize()
        {
            try
            {
                Logger.Log("CloudManager", "PerformReinitialize");
                if (_cts.IsCancellationRequested)
                {
                    Logger.Log("CloudManager", "token re-initialized");
                    _cts = new CancellationTokenSource();
                }
                else
                {
                    Logger.Log("CloudManager", "no need to re-initialize token");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resolves the folder fields from the drive. Google Drive gets data, songs, Version and
        /// Mobile Songs; Dropbox gets data and songs through its subfolder helpers; any other drive
        /// gets data and songs. True means a root folder was found or created, even if a subfolder
        /// lookup came back null. Exceptions are swallowed and give false.
        /// </summary>
        public async Task<bool> GetOrSetRootFolders()
        {
            bool res = false;
            try
            {
                var rootFolder = await GetCloudRootDir();
                if (rootFolder != null)
                {
                    if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                    {
                        _RootCloudDir = rootFolder;
                        var dataFolder = await GetCloudDataFolder(_RootCloudDir);
                        _DataCloudDir = dataFolder;
                        var songsFolder = await GetCloudSongsFolder(_RootCloudDir);
                        _SongsCloudDir = songsFolder;
                        var Versionfolder = await GetCloudVersionFolder(_RootCloudDir);
                        _VersionCloudDir = Versionfolder;
                        var MobileSongsFolder = await GetCloudMusicSongsFolder(_RootCloudDir);
                        _MobileSongsCloudDir = MobileSongsFolder;

                        res = true;
                    }
                    else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                    {
                        _RootCloudDir = rootFolder;
                        var dataFolder = await GetdropboxDataFolder(_RootCloudDir);
                        _DataCloudDir = dataFolder;
                        var songsFolder = await GetdropboxSongsFolder(_RootCloudDir);
                        _SongsCloudDir = songsFolder;
                        res = true;
                    }
                    else
                    {
                        _RootCloudDir = rootFolder;
                        var dataFolder = await GetCloudDataFolder(_RootCloudDir);
                        _DataCloudDir = dataFolder;
                        var songsFolder = await GetCloudSongsFolder(_RootCloudDir);
                        _SongsCloudDir = songsFolder;
                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Initializes a drive itself, zips the database and uploads it to the data folder. For
        /// licence types other than 4 and 5, every existing file in data is deleted first, which
        /// leaves one backup. For types 4 and 5 earlier backups are kept, and an auto backup
        /// replaces only backup.zip. When the upload succeeds, LastDbBackupCreatedOn is saved; any
        /// exception gives false.
        /// </summary>
        public async Task<bool> CreateDbBackup(bool isAutoBackup)
        {

            bool res = false;
            try
            {
                await InitializeDrive();
                if (await IsRegisteredAndConnectedToCloudDrive())
                {
                    if (_RootCloudDir != null && _DataCloudDir != null)
                    {
                        var dbFile = await GetDbFilePathToUpload();
                        // Null when the database file is missing or zipping threw, in which case
                        // nothing is deleted or uploaded.
                        if (dbFile != null)
                        {
                            var existingFilesInBackupFolder = await cloudDrive.GetFiles(_DataCloudDir);
                            // A null listing skips the deletions, but the upload below still runs.
                            if (existingFilesInBackupFolder != null)
                            {
                                if (config.Licence_Type != 4 && config.Licence_Type != 5)
                                {
                                    foreach (var file in existingFilesInBackupFolder)
                                    {
                                        await cloudDrive.DeleteFile(file.FileId);
                                        Logger.Log("CreateDbBackup", "Deleted file: " + file.FileName);
                                    }
                                }
                                else
                                {
                                    // Only delete backup.zip if it's an auto backup.
                                    // Don't delete manual backups
                                    //  (aka backup_YYYY-MM-DD_HH-mm-ss.zip)
                                    if (isAutoBackup)
                                    {
                                        // Find backup.zip ready to be deleted
                                        var existingBackup = existingFilesInBackupFolder.FirstOrDefault(x => x.FileName == "backup.zip");
                                        if (existingBackup != null)
                                        {
                                            await cloudDrive.DeleteFile(existingBackup.FileId);
                                            Logger.Log("CreateDbBackup", "Deleted existing backup.zip (auto backup)");
                                        }
                                    }
                                }
                            }
                            // The upload runs after the listing and any deletions, whatever their
                            // results.
                            res = await cloudDrive.UploadFile(dbFile, _DataCloudDir.DirId);
                            if (res)
                            {
                                config.LastDbBackupCreatedOn = DateTime.Now;
                                config.SaveSettings();
                                Logger.Log("CreateDbBackup", "Database backup completed");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Runs the zip steps in order: copy the files, then copy the database, then create the
        /// zip. It returns AppDataTempDirPath joined with backupzipfilename. Returns null when the
        /// database file does not exist or a step throws.
        /// </summary>
        private async Task<String> GetDbFilePathToUpload()
        {
            string res = null;
            try
            {
                string dbFile = AppInfo.AppDbFilePath;
                if (File.Exists(dbFile))
                {
                    string date = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

                    string backupFileName = AppInfo.backupzipfilename;
                    string tmpDbFile = Path.Combine(AppInfo.AppDataTempDirPath, backupFileName);

                    await _zipConverter.CopyFiles();
                    await _zipConverter.CopydatabaseFile();
                    await _zipConverter.CreateZipFile();
                    res = tmpDbFile;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetDbFileToUpload ex", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Takes the first folder that GetDriveFolders(true) returns, logging a warning when there
        /// are several. With none, it creates a folder named CloudDriveBackupDirName and lists
        /// again. If the new folder is still not listed, it builds the info from the returned ID,
        /// with a path of a slash plus the name. Returns null when creation gives no ID or anything
        /// throws.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudRootDir()
        {
            CloudDriveDirInfo res = null;
            try
            {
                var cloudDirList = await cloudDrive.GetDriveFolders(true);
                if (cloudDirList != null)
                {
                    if (cloudDirList.Count > 1)
                    {
                        LogWriter.Log("GetCloudRootDir", "Warning: Multiple root folders found. Picking the first one.");
                    }

                    if (cloudDirList.Count > 0)
                    {
                        res = cloudDirList[0];
                    }
                }

                if (res == null)
                {
                    string rootDirId = await cloudDrive.CreateFolder(cloudDrive.CloudDriveBackupDirName);
                    if (!string.IsNullOrEmpty(rootDirId))
                    {
                        cloudDirList = await cloudDrive.GetDriveFolders(true);
                        if (cloudDirList != null && cloudDirList.Count > 0)
                        {
                            res = cloudDirList[0];
                        }
                        else
                        {
                            LogWriter.Log("GetCloudRootDir", "Folder created/retrieved but not found in list. Using fallback.");
                            res = new CloudDriveDirInfo
                            {
                                DirName = cloudDrive.CloudDriveBackupDirName,
                                DirId = rootDirId,
                                CloudDirPath = "/" + cloudDrive.CloudDriveBackupDirName
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Finds the subfolder named exactly data, with case-sensitive matching, and creates it and
        /// lists again when it is missing. Returns null if creation gives no ID, the second listing
        /// lacks the folder, or an exception occurs.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudDataFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "data"));
                }
                if (res == null)
                {
                    var dirid = await cloudDrive.CreateFolder("data", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirid))
                    {
                        dirList = await cloudDrive.GetSubFolder(rootFolder);
                        if (dirList != null)
                        {
                            res = dirList.FirstOrDefault(i => (i.DirName == "data"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Same steps as GetCloudDataFolder, but creates the folder through the drive's
        /// CreatesubFolder call. GetOrSetRootFolders uses it for Dropbox.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetdropboxDataFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "data"));
                }

                if (res == null)
                {
                    string dirid = await cloudDrive.CreatesubFolder("data", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirid))
                    {
                        dirList = await cloudDrive.GetSubFolder(rootFolder);
                        if (dirList != null)
                        {
                            res = dirList.FirstOrDefault(i => (i.DirName == "data"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Same find-or-create steps as GetCloudDataFolder, for the subfolder named songs.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudSongsFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "songs"));
                }
                if (res == null)
                {
                    var dirid = await cloudDrive.CreateFolder("songs", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirid))
                    {
                        dirList = await cloudDrive.GetSubFolder(rootFolder);
                        if (dirList != null)
                        {
                            res = dirList.FirstOrDefault(i => (i.DirName == "songs"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Same find-or-create steps for the subfolder named Version. Only the Google Drive branch
        /// of GetOrSetRootFolders calls it.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudVersionFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "Version"));
                }
                if (res == null)
                {
                    var dirid = await cloudDrive.CreateFolder("Version", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirid))
                    {
                        dirList = await cloudDrive.GetSubFolder(rootFolder);
                        if (dirList != null)
                        {
                            res = dirList.FirstOrDefault(i => (i.DirName == "Version"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Only looks up Mobile Songs and never creates it. When the folder is absent the field
        /// stays null, and the mobile download and fetch steps are skipped.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetCloudMusicSongsFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "Mobile Songs"));
                }

            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Dropbox variant for songs, which creates the folder with CreatesubFolder when it is
        /// missing.
        /// </summary>
        private async Task<CloudDriveDirInfo> GetdropboxSongsFolder(CloudDriveDirInfo rootFolder)
        {
            CloudDriveDirInfo res = null;
            try
            {
                var dirList = await cloudDrive.GetSubFolder(rootFolder);
                if (dirList != null)
                {
                    res = dirList.FirstOrDefault(i => (i.DirName == "songs"));
                }

                if (res == null)
                {
                    string dirid = await cloudDrive.CreatesubFolder("songs", rootFolder.DirId);
                    if (!string.IsNullOrEmpty(dirid))
                    {
                        dirList = await cloudDrive.GetSubFolder(rootFolder);
                        if (dirList != null)
                        {
                            res = dirList.FirstOrDefault(i => (i.DirName == "songs"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Reads the current settings into a new Configuration before anything else, so they can be
        /// written into the restored database afterwards. It then finds data under the first root
        /// folder and downloads backupzipfilename into the temp backup folder; on success it
        /// carries on with the steps commented below. An empty root list makes dirList[0] throw,
        /// and every exception gives false.
        /// </summary>
        public async Task<bool> RestoreDbBackup()
        {
            bool res = false;
            try
            {
                Configuration settings = new Configuration();

                // A failed settings read stops the restore before anything is downloaded or
                // deleted.
                if (await RestoreSettingData(settings))
                {
                    var dirList = await cloudDrive.GetDriveFolders(true);
                    if (dirList != null)
                    {
                        var songwritersdbDir = dirList[0];
                        if (songwritersdbDir != null)
                        {
                            dirList = await cloudDrive.GetSubFolder(songwritersdbDir);
                            if (dirList != null)
                            {
                                var dataDir = dirList.FirstOrDefault(i => (i.DirName == "data"));
                                if (dataDir != null)
                                {
                                    string dbFile = AppInfo.AppDbFilePath;
                                    // The target is
                                    // AppDataTempDirPath/backupFolder/backupzipfilename. Any
                                    // earlier file there is removed, and the folder is created if
                                    // it is missing.
                                    string tmpDbFile = Path.Combine(AppInfo.AppDataTempDirPath, AppInfo.backupFolder, AppInfo.backupzipfilename);

                                    Utility.RemoveFileIfExists(tmpDbFile);
                                    System.IO.Directory.CreateDirectory(AppInfo.AppDataTempDirPath + "/" + AppInfo.backupFolder);

                                    var filesInBackupFolder = await cloudDrive.GetFiles(dataDir);
                                    if (filesInBackupFolder != null)
                                    {
                                        // Only the file named exactly backupzipfilename is
                                        // restored; other backups in data are ignored here.
                                        var backupFile = filesInBackupFolder.FirstOrDefault(i => (i.FileName == AppInfo.backupzipfilename));
                                        if (backupFile != null)
                                        {
                                            var song = new CloudSongFileModel(backupFile);

                                            res = await cloudDrive.DownloadFile(song, tmpDbFile);
                                            if (res)
                                            {
                                                // The cloud song, version and mobile folders are
                                                // deleted once the backup is on this device.
                                                if (_SongsCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_SongsCloudDir.DirId);
                                                }
                                                if (_VersionCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_VersionCloudDir.DirId);
                                                }
                                                if (_MobileSongsCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_MobileSongsCloudDir.DirId);
                                                }
                                                // The database connection must be closed while the
                                                // restored file replaces it, then reopened before
                                                // settings are written back. A copy that fails
                                                // makes the restore fail.
                                                config.CloseConnection();
                                                res = await _zipConverter.CopyRestorezipFile();
                                                config.OpenConnection();
                                                // The settings read at the start are written into
                                                // the restored database, followed by a two-second
                                                // delay before the method returns.
                                                await config._SqliteManager.UpdatePreviousSetting(settings);
                                                await Task.Delay(TimeSpan.FromSeconds(2));
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // A null listing of the data folder sets cheakbackup. A
                                        // listing without the named file just returns false.
                                        cheakbackup = true;
                                    }
                                }
                                else
                                {
                                    Logger.Log("RestoreDbBackup data folder", "couldn't find data folder");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }
        /// <summary>
        /// Restores one chosen backup: the file in data whose FileId equals cloudId is saved as
        /// AppDataTempDirPath/folderName/fileName and restored with CopyRestoreSinglezipFile. The
        /// settings carry-over, connection handling and folder deletions otherwise follow
        /// RestoreDbBackup.
        /// </summary>
        public async Task<bool> RestoreOneDbBackup(string folderName, string fileName, string cloudId)
        {
            bool res = false;
            try
            {
                Configuration settings = new Configuration();

                if (await RestoreSettingData(settings))
                {
                    var dirList = await cloudDrive.GetDriveFolders(true);
                    if (dirList != null)
                    {
                        var songwritersdbDir = dirList[0];
                        if (songwritersdbDir != null)
                        {
                            dirList = await cloudDrive.GetSubFolder(songwritersdbDir);
                            if (dirList != null)
                            {
                                var dataDir = dirList.FirstOrDefault(i => (i.DirName == "data"));
                                if (dataDir != null)
                                {
                                    string dbFile = AppInfo.AppDbFilePath;
                                    string tmpDbFile = Path.Combine(AppInfo.AppDataTempDirPath, folderName, fileName);

                                    Utility.RemoveFileIfExists(tmpDbFile);
                                    System.IO.Directory.CreateDirectory(AppInfo.AppDataTempDirPath + "/" + folderName);

                                    var filesInBackupFolder = await cloudDrive.GetFiles(dataDir);
                                    if (filesInBackupFolder != null)
                                    {
                                        var backupFile = filesInBackupFolder.FirstOrDefault(i => (i.FileId == cloudId));
                                        if (backupFile != null)
                                        {
                                            var song = new CloudSongFileModel(backupFile);

                                            res = await cloudDrive.DownloadFile(song, tmpDbFile);
                                            // A zip that holds no database fails here, before
                                            // anything is deleted.
                                            res = res && _zipConverter.GetDbFolder(tmpDbFile) != null;
                                            if (res)
                                            {
                                                // The cloud song, version and mobile folders are
                                                // deleted once the backup is on this device.
                                                if (_SongsCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_SongsCloudDir.DirId);
                                                }
                                                if (_VersionCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_VersionCloudDir.DirId);
                                                }
                                                if (_MobileSongsCloudDir != null)
                                                {
                                                    await cloudDrive.DeleteFolderById(_MobileSongsCloudDir.DirId);
                                                }
                                                config.CloseConnection();
                                                res = await _zipConverter.CopyRestoreSinglezipFile(folderName, fileName);
                                                config.OpenConnection();
                                                await config._SqliteManager.UpdatePreviousSetting(settings);
                                                await Task.Delay(TimeSpan.FromSeconds(2));
                                            }

                                        }
                                    }
                                    else
                                    {
                                        cheakbackup = true;
                                    }
                                }
                                else
                                {
                                    Logger.Log("RestoreDbBackup data folder", "couldn't find data folder");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns true whenever the rename call completes without throwing; no result from the
        /// drive is examined.
        /// </summary>
        public async Task<bool> RenameDriveFileById(string fileId, string newFileName)
        {
            bool res = false;
            try
            {
                await cloudDrive.RenameCloudFile(newFileName, fileId);
                res = true;
            }
            catch (Exception ex)
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Returns false only when the data folder exists and holds at least one file; every other
        /// outcome returns true. cheakbackup is set true when the root, the data folder or its
        /// files are missing. It is set false on an exception, such as an empty root list making
        /// dirList1[0] throw. So true with cheakbackup true means no backup, and true with
        /// cheakbackup false means the check threw.
        /// </summary>
        public async Task<bool> CheakBackupExsistornot()
        {
            bool res = false;

            try
            {
                // Both results are ignored, so the folder calls below run against whatever
                // cloudDrive holds.
                await InitializeDrive();
                await IsRegisteredAndConnectedToCloudDrive();

                var dirList1 = await cloudDrive.GetDriveFolders(true);
                if (dirList1 != null)
                {
                    var songwritersdbDir = dirList1[0];
                    if (songwritersdbDir != null)
                    {
                        dirList1 = await cloudDrive.GetSubFolder(songwritersdbDir);
                        if (dirList1 != null)
                        {
                            var dataDir = dirList1.FirstOrDefault(i => (i.DirName == "data"));
                            if (dataDir != null)
                            {
                                string dbFile = AppInfo.AppDbFilePath;
                                string tmpDbFile = Path.Combine(AppInfo.AppDataTempDirPath, AppInfo.backupzipfilename);
                                Utility.RemoveFileIfExists(tmpDbFile);

                                var filesInBackupFolder11 = await cloudDrive.GetFiles(dataDir);
                                if (filesInBackupFolder11 == null || filesInBackupFolder11.Count == 0)
                                {
                                    cheakbackup = true;
                                    res = true;
                                }
                            }
                            else
                            {
                                cheakbackup = true;
                                res = true;
                                Logger.Log("RestoreDbBackup data folder", "Backup not found");
                            }
                        }
                        else
                        {
                            cheakbackup = true;
                            res = true;
                        }
                    }
                    else
                    {
                        cheakbackup = true;
                        res = true;
                    }
                }
                else
                {
                    cheakbackup = true;
                    res = true;
                }
            }
            catch (Exception ex)
            {
                cheakbackup = false;
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Returns the date text that GetLastBackupDate gives for the first root folder. Returns
        /// null when there is no root list or an error occurs; on an error it also sets cheakbackup
        /// to false.
        /// </summary>
        public async Task<string> CheakBackupdate()
        {
            try
            {
                await InitializeDrive();
                await IsRegisteredAndConnectedToCloudDrive();

                var dirList1 = await cloudDrive.GetDriveFolders(true);
                if (dirList1 != null)
                {
                    var songwritersdbDir = dirList1[0];
                    if (songwritersdbDir != null)
                    {
                        string backupDate = await cloudDrive.GetLastBackupDate(songwritersdbDir);
                        return backupDate;
                    }
                }
            }
            catch (Exception ex)
            {
                cheakbackup = false;
            }
            return null;
        }

        /// <summary>
        /// Copies the first settings row from SQLite into settings. An empty result leaves each
        /// field at its type's default through FirstOrDefault, while Dbversion is always set to 3.
        /// A null result throws and gives false, which stops both restore methods.
        /// </summary>
        public async Task<bool> RestoreSettingData(Configuration settings)
        {
            bool res = false;
            try
            {
                List<Configuration> configdata = config._SqliteManager.GetsettingDataFromDB();
                settings.DefaultMic = configdata.Select(x => x.DefaultMic).FirstOrDefault();
                settings.DefaultSpeaker = configdata.Select(x => x.DefaultSpeaker).FirstOrDefault();
                settings.ConnectedCloudDrive = (CloudDriveOptions)Convert.ToInt32(configdata.Select(x => x.ConnectedCloudDrive).FirstOrDefault());
                settings.LastSyncDt = configdata.Select(x => x.LastSyncDt).FirstOrDefault();
                settings.AutoAppUpdate = configdata.Select(x => x.AutoAppUpdate).FirstOrDefault();
                settings.SongAutoPlay = configdata.Select(x => x.SongAutoPlay).FirstOrDefault();
                settings.IsAutoSyncEnabled = configdata.Select(x => x.IsAutoSyncEnabled).FirstOrDefault();
                settings.AutoSyncDurationInMins = configdata.Select(x => x.AutoSyncDurationInMins).FirstOrDefault();
                settings.Dbversion = 3;
                settings.CloudDriveEmail = configdata.Select(x => x.CloudDriveEmail).FirstOrDefault();
                settings.UserEmail = configdata.Select(x => x.UserEmail).FirstOrDefault();
                settings.UserId = configdata.Select(x => x.UserId).FirstOrDefault();
                settings.UserFullName = configdata.Select(x => x.UserFullName).FirstOrDefault();
                settings.Token = configdata.Select(x => x.Token).FirstOrDefault();
                settings.LastDbBackupCreatedOn = configdata.Select(x => x.LastDbBackupCreatedOn).FirstOrDefault();
                settings.IsDbBackupOn = configdata.Select(x => x.IsDbBackupOn).FirstOrDefault();
                res = true;
            }
            catch (Exception ex)
            {
            }

            return res;
        }

    }
}
