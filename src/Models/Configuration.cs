/*
 * Holds the app's shared runtime state in one static instance and moves settings, genres, licence
 * and time-zone data between its properties and a SQLite database. Most database methods go
 * through the shared _SqliteManager. OpenConnection creates it and CloseConnection sets it to
 * null, so those methods expect OpenConnection to have run first; SetGenre opens a connection of
 * its own. Settings live in the first row of tbl_Settings. Text columns pass through
 * Encrypt/Decrypt, Base64 or URI escaping before storage. Most methods catch their own exceptions
 * and report failure, if at all, through a bool result.
 */
using CSCore.CoreAudioAPI;
using MusicApp.Converters;
using MusicApp.Models.TrialDetailsModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace MusicApp.Models
{
    public class Configuration
    {
        /// <summary>
        /// Created once, when the type is first used; GetInstance returns this same object, so
        /// state set through it is seen by every caller that goes through GetInstance.
        /// </summary>
        private static Configuration instance { get; } = new Configuration();
        public static Configuration GetInstance { get { return instance; } }

        public SongViewOptions _CurrentView;

        private HttpCom _client = new HttpCom();

        public List<string> _allUniqueSongs = new List<string>();

        public List<string> _InputDevice = new List<string>();

        public List<string> _OutputDevice = new List<string>();

        public Base64Converter _Base64Converter = new Base64Converter();

        public AdvSearchModel AdvSearch = new AdvSearchModel();

        /// <summary>
        /// Shared database handle, assigned by InitializeDB and OpenConnection and set to null by
        /// CloseConnection; methods that use it while it is null throw a NullReferenceException,
        /// which most of them catch.
        /// </summary>
        public SqliteManager _SqliteManager;

        public bool hasPlayerWindowPopedOut = false;

        public bool programrunning = false;
        public PlayerWin playerWin;
        /// <summary>
        /// Replaced from tbl_ScanFolders by GetSettings and written back in full by SaveSettings.
        /// </summary>
        public List<DirectoryModel> ScanFolderPath { get; set; } = new List<DirectoryModel>();

        /// <summary>
        /// In-memory song list: UpdateSongId gives its entries database ids, RemoveFileData removes
        /// from it, and SaveIsEnabledStatusInDB writes each entry's IsEnabled flag back.
        /// </summary>
        public List<MusicFileData> _Songs = new List<MusicFileData>();
        public List<VersionModel.VersionData> _VersionSongs = new List<VersionModel.VersionData>();
        public List<VersionModel.VersionData> _AllVersionSongs = new List<VersionModel.VersionData>();
        
        public bool lyricstab = false;
        public SidePreviewpopup sidePreviewpopup;

        /// <summary>
        /// Genre names; after GetGenre or SortGenre a single "Blank" sits first, and SetGenre never
        /// writes "Blank" to tbl_GenreData.
        /// </summary>
        public List<string> Genre { get; set; } = new List<string>();
       
        /// <summary>
        /// Device friendly names: GetSettings reads them, LoadInputDevices and LoadOutputDevices
        /// fill them only when empty, and SaveSettings stores them URI-escaped.
        /// </summary>
        public string DefaultMic { get; set; } = "";

        public string DefaultSpeaker { get; set; } = "";

        public MusicFileData SelectedSong = new MusicFileData();
        public VersionModel.VersionData SelectedVersionSong = new VersionModel.VersionData();
        /// <summary>
        /// Parsed once with the invariant culture and a fixed format, so the result does not depend
        /// on the machine's locale; SetLicenseData falls back to it when LicenseCreatedDate is
        /// null.
        /// </summary>
        private DateTime? DefaultDate = DateTime.ParseExact("8/9/2025 4:35:13 PM", "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
        public bool _redirectToLyrics { get; set; } = false;
        public bool _redirectTopitches { get; set; } = false;




        #region Singleton

        /// <summary>
        /// Reads the product version first; a failure there is swallowed and leaves AppVersion null
        /// instead of stopping construction of the shared instance.
        /// </summary>
        public Configuration()
        {
            try
            {
                GetVersion();
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Singleton

        #region App Settings 

        public MainWindow MainWin { get; set; }

        public bool IsFirstStart { get; set; }

        public bool IsAlreadyRunning { get; set; } = false; 
        public bool Glogout { get; set; } = false;

        public bool SongAutoPlay { get; set; } = false;

        public CloudDriveOptions ConnectedCloudDrive { get; set; }

       






        /// <summary>
        /// SaveSettings stores this as UTF-8 bytes run through Convert.ToBase64String, and
        /// GetSettings reverses that step.
        /// </summary>
        public string CloudDriveEmail { get; set; }

        /// <summary>
        /// Kept in tbl_Settings as the number Utility.ConvertToUnixTime gives; a null value is
        /// written as 0, and a stored 0 or less reads back as null.
        /// </summary>
        public DateTime? LastSyncDt { get; set; } = null;
        public bool IsAutoSyncEnabled { get; set; }

        public int AutoSyncDurationInMins { get; set; }

        public int Dbversion { get; set; } = 0;

        public bool AutoAppUpdate { get; set; }

        public bool Albumbplay { get; set; } = false;
        public Version AppVersion { get; set; }

        public string PreservedData { get; set; }

        public string UserFullName { get; set; }

        public string UserEmail { get; set; }

        public string UserId { get; set; }
        public int songid { get; set; }
        public int oldcount { get; set; }

        /// <summary>
        /// SaveSettings writes this and the stored user fields only while RememberMe is true;
        /// otherwise it stores empty strings in their columns.
        /// </summary>
        public string Token { get; set; } = null;

        public DateTime? LastDbBackupCreatedOn { get; set; } = null;

        public bool IsDbBackupOn { get; set; }

        #endregion

        #region App Settings Persist

        public bool RememberMe { get; set; } = false;

        #endregion

        #region Auto Play 

        public bool PlayfromLyrics { get; set; } = false;
        public bool PlayfromVersion { get; set; } = false;

        private bool _isVersionPlay = false;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so assigning the
        /// same value twice raises the event once.
        /// </summary>
        public bool IsVersionPlay
        {
            get => _isVersionPlay;
            set
            {
                if (_isVersionPlay != value)
                {
                    _isVersionPlay = value;
                    OnPropertyChanged(nameof(IsVersionPlay));
                }
            }
        }

        private bool _isOriginalPlay = false;
        /// <summary>
        /// Same change-only notification as IsVersionPlay.
        /// </summary>
        public bool IsOriginalPlay
        {
            get => _isOriginalPlay;
            set
            {
                if (_isOriginalPlay != value)
                {
                    _isOriginalPlay = value;
                    OnPropertyChanged(nameof(IsOriginalPlay));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional invoke does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region SQLite Methods

        /// <summary>
        /// Initialize app DB. 
        /// </summary>
        public void InitializeDB()
        {


            try
            {
                // The connection is opened and closed once. Afterwards _SqliteManager is non-null
                // but closed, so queries still wait on OpenConnection. If the constructor throws,
                // the field keeps its earlier value.
                _SqliteManager = new SqliteManager(AppInfo.AppDbFilePath);

                _SqliteManager.OpenConnection();


                _SqliteManager.CloseConnection();

            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// A new manager is created on each call, so this also works after CloseConnection has set
        /// the field to null.
        /// </summary>
        public void OpenConnection()
        {
            try
            {

                _SqliteManager = new SqliteManager(AppInfo.AppDbFilePath);
                _SqliteManager.OpenConnection();

            }
            catch (Exception ex)
            {

            }
        }
        public void CloseConnection()
        {
            try
            {
                // Nulling the field after closing makes later database methods fail until
                // OpenConnection runs again; a second call finds null and does nothing.
                if (_SqliteManager != null)
                {
                    _SqliteManager.CloseConnection();
                    _SqliteManager = null;

                }



            }
            catch (Exception ex)
            {
            }
        }
        private void GetVersion()
        {
            try
            {


                Version version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);

                this.AppVersion = version;
            }
            catch (Exception ex)
            {



            }



        }
        /// <summary>
        /// Loads the first row of tbl_Settings into the properties, then the scan-folder list.
        /// Returns false on any exception; by then the fields read before the failure are already
        /// set.
        /// </summary>
        public bool GetSettings()
        {

            var sqliteConn = _SqliteManager;
            try
            {

                // The table is created first so the SELECT below has a table to read on a new
                // database; with no row, every property keeps its current value.
                _SqliteManager.CreateTblSettingsIfNotAvailable();

                string query = @"SELECT * FROM tbl_Settings";

                // Only the first row is read; SaveSettings' UPDATE path changes every row alike.
                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        // A SQL NULL arrives as DBNull.Value, not null, so the != null checks let
                        // it through. For text columns DBNull's ToString gives "", which
                        // IsNullOrEmpty then skips. Convert.ToInt32 or ToInt64 on DBNull throws,
                        // which sends the method to the catch.
                        var micDevice = dt.Rows[0]["DefaultMic"];
                        if (micDevice != null)
                        {
                            var mic = micDevice.ToString();
                            if (!string.IsNullOrEmpty(mic))
                            {
                                // Reverses the Uri.EscapeDataString step in SaveSettings; for
                                // example, "Line%20In" becomes "Line In".
                                this.DefaultMic = Uri.UnescapeDataString(mic);

                            }

                        }

                        var speakerDevice = dt.Rows[0]["DefaultSpeaker"];
                        if (speakerDevice != null)
                        {
                            var Sp = speakerDevice.ToString();
                            if (!string.IsNullOrEmpty(Sp))
                            {
                                this.DefaultSpeaker = Uri.UnescapeDataString(Sp);


                            }
                        }


                        //IsFirstStart
                        var isFirstStart = dt.Rows[0]["IsFirstStart"];
                        if (isFirstStart != null)
                        {
                            var v = Convert.ToInt32(isFirstStart);

                            // Flags are stored as integers and only 1 counts as true, so 0, 2 or
                            // -1 all read as false.
                            this.IsFirstStart = (v == 1);
                        }


                        // Connected Cloud Drive
                        var connectedCloudDrive = dt.Rows[0]["ConnectedCloudDrive"];
                        if (connectedCloudDrive != null)
                        {

                            // The integer is cast straight to the enum; a number with no matching
                            // member still casts without error.
                            var ccd = (CloudDriveOptions)Convert.ToInt32(connectedCloudDrive);

                            this.ConnectedCloudDrive = ccd;

                        }


                        // Cloud Drive Email
                        var cloudDriverEmail = dt.Rows[0]["CloudDriveEmail"];
                        if (cloudDriverEmail != null)
                        {
                            var cde = cloudDriverEmail.ToString();
                            if (!string.IsNullOrEmpty(cde))
                            {
                                // Reverses SaveSettings' UTF-8 plus Base64 step; text that is not
                                // valid Base64 makes FromBase64String throw, and the method
                                // returns false.
                                var email =
                                     System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cde));

                                this.CloudDriveEmail = email;


                            }
                        }

                        // Last Sync DateTime
                        var lastSyncDt = dt.Rows[0]["LastSyncDt"];
                        if (lastSyncDt != null)
                        {
                            var lsDT = Convert.ToInt64(lastSyncDt);
                            // SaveSettings writes 0 for a null LastSyncDt, so 0 or less maps back
                            // to null here.
                            if (lsDT > 0)
                            {
                                DateTime dt2 = Utility.ConvertFromUnixTimeToDT(lsDT);

                                this.LastSyncDt = dt2;
                            }
                            else
                            {
                                this.LastSyncDt = null;
                            }

                        }
                        else
                        {
                            this.LastSyncDt = null;
                        }



                        // AutoUpdate
                        var autoUpdate = dt.Rows[0]["AutoUpdate"];
                        if (autoUpdate != null)
                        {
                            var u = Convert.ToInt32(autoUpdate);
                            this.AutoAppUpdate = (u == 1);
                        }


                        // SongAutoPlay
                        var songAutoPlay = dt.Rows[0]["SongAutoPlay"];
                        if (songAutoPlay != null)
                        {
                            var u = Convert.ToInt32(songAutoPlay);
                            this.SongAutoPlay = (u == 1);
                        }


                        // IsAutoSyncEnabled
                        var isAutoSyncEnabled = dt.Rows[0]["IsAutoSyncEnabled"];
                        if (isAutoSyncEnabled != null)
                        {
                            var u = Convert.ToInt32(isAutoSyncEnabled);
                            this.IsAutoSyncEnabled = (u == 1);
                        }


                        // AutoSyncDurationInMins
                        var autoSyncDurationInMins = dt.Rows[0]["AutoSyncDurationInMins"];
                        if (autoSyncDurationInMins != null)
                        {
                            this.AutoSyncDurationInMins = Convert.ToInt32(autoSyncDurationInMins);
                        }


                        // UserEmail
                        var userEmail = dt.Rows[0]["UserEmail"];
                        if (userEmail != null)
                        {
                            var ue = userEmail.ToString();
                            if (!string.IsNullOrEmpty(ue))
                            {
                                this.UserEmail = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ue));
                                // The licence Email property is kept equal to the stored user
                                // email.
                                this.Email = this.UserEmail;


                            }
                        }

                        // UserId
                        var userId = dt.Rows[0]["UserId"];
                        if (userId != null)
                        {
                            var ui = userId.ToString();
                            if (!string.IsNullOrEmpty(ui))
                            {
                                this.UserId = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ui));


                            }
                        }

                        // UserFullName
                        var userFullName = dt.Rows[0]["UserFullName"];
                        if (userFullName != null)
                        {
                            var ufn = userFullName.ToString();
                            if (!string.IsNullOrEmpty(ufn))
                            {
                                this.UserFullName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ufn));


                            }
                        }

                        // Token
                        var token = dt.Rows[0]["Token"];
                        if (token != null)
                        {
                            var token1 = token.ToString();
                            if (!string.IsNullOrEmpty(token1))
                            {
                                this.Token = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(token1));
                                // A token is stored only when "Remember me" was ticked.
                                this.RememberMe = true;


                            }
                        }


                        // Last DbBackupCreatedOn
                        this.LastDbBackupCreatedOn = null;
                        // The property was cleared just above, so a stored 0 or less leaves it
                        // null, matching the 0 that SaveSettings writes for null.
                        var lastDbBackupCreated = dt.Rows[0]["LastDbBackupCreated"];
                        if (lastDbBackupCreated != null)
                        {
                            var dbl = Convert.ToInt64(lastDbBackupCreated);
                            if (dbl > 0)
                            {
                                DateTime dt3 = Utility.ConvertFromUnixTimeToDT(dbl);

                                this.LastDbBackupCreatedOn = dt3;
                            }
                        }

                        // IsBackupOn
                        var isDbBackupOn = dt.Rows[0]["IsDbBackupOn"];
                        if (isDbBackupOn != null)
                        {
                            var u = Convert.ToInt32(isDbBackupOn);
                            this.IsDbBackupOn = (u == 1);
                        }


                    }

                }

                // Favourite scan folders, kept by SaveSettings. A database without the table keeps
                // the list as it is.
                using (DataTable folders = sqliteConn.ExecuteQuery("SELECT DirectoryName FROM tbl_ScanFolders"))
                {
                    if (folders != null)
                    {
                        // Clear followed by AddRange replaces the list in database row order; a
                        // table with no rows yields an empty list.
                        ScanFolderPath.Clear();
                        ScanFolderPath.AddRange(folders.Rows.Cast<DataRow>().Select(r => new DirectoryModel { DirectoryName = r["DirectoryName"].ToString() }));
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                return false;

            }
        }

        /// <summary>
        /// Gives each in-memory song the ID of its database row by matching the decoded file name
        /// and cloud id; songs with no matching row keep their current SongId.
        /// </summary>
        public void UpdateSongId()
        {


            var sqliteConn = _SqliteManager;
            try
            {
                string query = @"SELECT ID, FilePath, CloudFileId FROM tbl_MusicFilesData";
                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt?.Rows?.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // The per-row try means a row whose text cannot be decoded or whose ID
                            // is not a number is skipped, and the loop carries on.
                            try
                            {
                                var songID = Convert.ToInt32(row["ID"]);
                                // FilePath is stored as the Base64 of the bare file name,
                                // which the in-memory songs hold as a full path.
                                var songPath = Decrypt(Uri.UnescapeDataString(row["FilePath"].ToString()));
                                var cloudFileId = Decrypt(row["CloudFileId"].ToString());
                                if (!string.IsNullOrEmpty(songPath))
                                {
                                    // Songs are matched on both file name and cloud id; an empty
                                    // cloud id is stored as "" and held as null. If several
                                    // in-memory songs match, only the first one receives the
                                    // database id.
                                    var newSongData = _Songs.FirstOrDefault(i => Path.GetFileName(i.FilePath) == songPath && (i.CloudFileId ?? "") == cloudFileId);
                                    if (newSongData != null)
                                    {
                                        newSongData.SongId = songID;
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Returns true only when tbl_Settings' first row holds DbVersion 3, the value SaveSettings
        /// always writes. No row, a failed query or an unreadable value leaves dbVersion at -1 and
        /// gives false.
        /// </summary>
        public bool HasCurrentDbVersion()
        {
            int dbVersion = -1;
            bool hasCurrentVersion = false;
            try
            {
                // Select Statement
                var sqliteConn = _SqliteManager;
                string query = @"SELECT DbVersion FROM tbl_Settings";

                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        var verNum = dt.Rows[0][0];
                        if (verNum != null)
                        {
                            dbVersion = Convert.ToInt32(verNum);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }

            // The {3} here is an interpolated literal, so the log always shows 3 as the expected
            // version.
            Logger.Log("HasCurrentDbVersion", ($"CurrentDb Version: {3} | FoundDb Version : " + dbVersion));
            if (dbVersion == 3)
            {
                hasCurrentVersion = true;
            }
            return hasCurrentVersion;
        }

        /// <summary>
        /// Writes every setting to tbl_Settings, inserting a row when the table is empty and
        /// updating otherwise, then rewrites tbl_ScanFolders. Returns false if any step throws.
        /// </summary>
        public bool SaveSettings()
        {

            try
            {
                // Select Statement
                var sqliteConn = _SqliteManager;

                sqliteConn.CreateTblSettingsIfNotAvailable();


                string query = @"SELECT * FROM tbl_Settings";

                var rowAdd = true;
                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        rowAdd = false;

                    }

                }



                // 0 stands for no sync yet, and GetSettings turns it back into null.
                long lastSync = 0;
                if (this.LastSyncDt != null)
                {
                    lastSync = Utility.ConvertToUnixTime(this.LastSyncDt.Value);
                }


                // Unlike lastSync this is an int. Convert.ToInt32 throws OverflowException for a
                // timestamp above 2147483647, and SaveSettings then returns false.
                int lastDbBackup = 0;
                if (this.LastDbBackupCreatedOn != null)
                {
                    // To Unix
                    lastDbBackup = Convert.ToInt32(Utility.ConvertToUnixTime(this.LastDbBackupCreatedOn.Value));

                }

                //Cloud Drive Email
                string cde = !string.IsNullOrEmpty(this.CloudDriveEmail) ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.CloudDriveEmail)) : "";

                // User Email
                string ue = !string.IsNullOrEmpty(this.UserEmail) && this.RememberMe ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.UserEmail)) : "";

                // User ID
                string ui = !string.IsNullOrEmpty(this.UserId) && this.RememberMe ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.UserId)) : "";

                // User Full Name
                string ufn = !string.IsNullOrEmpty(this.UserFullName) && this.RememberMe ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.UserFullName)) : "";

                // Token
                string token = !string.IsNullOrEmpty(this.Token) && this.RememberMe ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.Token)) : "";

                //DefaultMic
                string defMic = !string.IsNullOrEmpty(this.DefaultMic) ?
                    Uri.EscapeDataString(this.DefaultMic) : string.Empty;

                //DefaultSpeaker
                string defSpeaker = !string.IsNullOrEmpty(this.DefaultSpeaker) ?
                    Uri.EscapeDataString(this.DefaultSpeaker) : string.Empty;



                // Booleans become 1 or 0 through Convert.ToInt32/ToInt16, matching GetSettings' ==
                // 1 test, and DbVersion is always written as 3. The UPDATE has no WHERE clause, so
                // it rewrites every row, while GetSettings reads only the first.
                if (rowAdd)
                {
                    query = @"INSERT INTO tbl_Settings (" +
                        $"DefaultMic, DefaultSpeaker, IsFirstStart, ConnectedCloudDrive, LastSyncDt, AutoUpdate, " +
                        "SongAutoPlay, IsAutoSyncEnabled, " +
                        $"AutoSyncDurationInMins, DbVersion, " +
                        "CloudDriveEmail, UserEmail, UserId, UserFullName, Token, LastDbBackupCreated, IsDbBackupOn) " +
                        "VALUES('" +
                        defMic + "', '" +
                        defSpeaker + "', " +
                       $"{ Convert.ToInt32(this.IsFirstStart)}, " +
                       $"{ Convert.ToInt32(this.ConnectedCloudDrive)}, " +
                       $"{ lastSync}, " +
                       $"{ Convert.ToInt16(AutoAppUpdate)}, " +
                       $"{ Convert.ToInt16(SongAutoPlay)}, " +
                       $"{ Convert.ToInt16(IsAutoSyncEnabled)} ," +
                       $"{ AutoSyncDurationInMins}, " +
                       $"{ 3}, " +
                        "'" + cde + "', " +
                        "'" + ue + "', " +
                        "'" + ui + "', " +
                        "'" + ufn + "', " +
                        "'" + token + "', " +
                       $"{ lastDbBackup}, " +
                       $"{ Convert.ToInt16(IsDbBackupOn)});";

                }
                else
                {
                    //Update Statement
                    query = @"UPDATE tbl_Settings " +
                        $"SET DefaultMic='{defMic}', " +
                        $"DefaultSpeaker='{defSpeaker}', " +
                        $"IsFirstStart={Convert.ToInt32(this.IsFirstStart)}, " +
                        $"ConnectedCloudDrive={Convert.ToInt32(this.ConnectedCloudDrive)}, " +
                        $"LastSyncDt={lastSync}, " +
                        $"AutoUpdate={Convert.ToInt16(AutoAppUpdate)}, " +
                        $"SongAutoPlay={Convert.ToInt16(SongAutoPlay)}, " +
                        $"IsAutoSyncEnabled={Convert.ToInt16(IsAutoSyncEnabled)}, " +
                        $"AutoSyncDurationInMins={AutoSyncDurationInMins}, " +
                        $"DbVersion={3}, " +
                        "CloudDriveEmail='" + cde + "', " +
                        "UserEmail='" + ue + "', " +
                        "UserId='" + ui + "', " +
                        "UserFullName='" + ufn + "', " +
                        "Token='" + token + "', " +
                        $"LastDbBackupCreated={lastDbBackup}, " +
                        $"IsDbBackupOn={Convert.ToInt16(IsDbBackupOn)};";

                }

                sqliteConn.ExecuteNonQuery(query);

                // The favourite scan folders get a table of their own, one row a folder.
                sqliteConn.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS `tbl_ScanFolders` (`DirectoryName` TEXT);");
                // Delete-then-insert makes the table match ScanFolderPath exactly. These
                // statements run outside any transaction, so an exception partway leaves only the
                // folders inserted so far.
                sqliteConn.ExecuteNonQuery("DELETE FROM tbl_ScanFolders");
                foreach (var folder in ScanFolderPath)
                {
                    // GetAwaiter().GetResult() waits for each insert to finish and lets its
                    // exception reach the catch unwrapped rather than inside an
                    // AggregateException.
                    sqliteConn.ExecuteNonQuerywithparams("INSERT INTO tbl_ScanFolders (DirectoryName) VALUES (@DirectoryName);",
                        new Dictionary<string, object> { { "@DirectoryName", folder.DirectoryName } }).GetAwaiter().GetResult();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Deletes the song's database row, matched on the encoded, unescaped FileName and the
        /// encoded bare name from FilePath (the form UpdateSongId decodes). It then removes the
        /// first list entry with the same FileName; the two steps do not depend on each other's
        /// outcome.
        /// </summary>
        internal bool RemoveFileData(MusicFileData song)
        {
            var isSuccess = false;
            try
            {
                // For example, FileName "My%20Song.mp3" is unescaped to "My Song.mp3" before
                // Encrypt, and FilePath "C:\Music\My Song.mp3" gives the bare "My Song.mp3".
                var fileNameEnc = Encrypt(Uri.UnescapeDataString(song.FileName));
                var fileName = Path.GetFileName(song.FilePath);
                var fileName1 = Encrypt(fileName);


                string removeQue =
                    @"DELETE FROM tbl_MusicFilesData WHERE FileName='" + fileNameEnc + "' " +
                    "AND FilePath='" + fileName1 + "'";

                _SqliteManager.ExecuteNonQuery(removeQue);






                //Remove from list
                var songFromList = _Songs.FirstOrDefault(x => x.FileName == song.FileName);
                if (songFromList != null)
                {
                    _Songs.Remove(songFromList);
                    isSuccess = true;
                }

                return true;
            }
            catch (Exception ex)
            {
            }
            return isSuccess;
        }

        #endregion SQLite Methods


        /// <summary>
        /// Records the device time zone once: when tbl_DeviceTimeZone already has a row, nothing is
        /// written, so a later zone change does not replace it. Unlike most methods here, it
        /// rethrows errors to the caller.
        /// </summary>
        public void SaveTimeZone()
        {
            try
            {
                var sqliteConn = _SqliteManager;


                // Nothing is read or written when CreateDeviceTimeZoneTable returns false.
                if (sqliteConn.CreateDeviceTimeZoneTable())
                {

                    string query = @"SELECT * FROM tbl_DeviceTimeZone";


                    bool insert = false;

                    using (DataTable dt = sqliteConn.ExecuteQuery(query))
                    {
                        if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                        {
                            // insert becomes true when a row exists; the INSERT below runs only
                            // while it is false.
                            insert = true;
                        }
                    }

                    if (!insert)
                    {
                        TimeZoneHelper time = new TimeZoneHelper();
                        var displayname = time.GetTimeZoneDisplayName();
                        var timeZoneId = time.GetTimeZoneId();
                        var timeZoneOffset = time.GetTimeZoneOffset();
                        var timeZoneOffsetString = timeZoneOffset.ToString();


                        // Doubling single quotes keeps a name that contains ' inside its SQL
                        // literal. A null display name or id is concatenated as an empty string.
                        query = @"INSERT INTO tbl_DeviceTimeZone (timeZoneDisplayName, timeZoneId, timeZoneOffset) VALUES " +
                            $"('" + displayname?.Replace("'", "''") + "', " +
                            "'" + timeZoneId?.Replace("'", "''") + "', " +
                            "'" + timeZoneOffsetString + "')";

                        sqliteConn.ExecuteNonQuery(query);


                    }

                }


            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces Genre with a fixed list of 15 names and saves it through SetGenre. "Blank" is
        /// not added here, so it appears only after GetGenre or SortGenre.
        /// </summary>
        public void SetDefaultGenre()
        {
            try
            {

                Genre.Clear();


                Genre.AddRange(new List<string>()
                {
                "Alternative Rock",
                "Americana",
                "Blues",
                "Classic Rock",
                "Country",
                "Folk",
                "Gospel",
                "Hip-Hop/Rap",
                "Indie Folk",
                "Indie Rock",
                "Jazz (Vocal Jazz)",
                "Punk Rock",
                "R&B/Soul",
                "Reggae",
                "Singer-Songwriter"


                });

                // Saving overwrites whatever genres tbl_GenreData held before.
                SetGenre();


            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Rebuilds Genre from tbl_GenreData with "Blank" first and the decoded names after it in
        /// sorted order; for example, stored Jazz and Blues give Blank, Blues, Jazz. A table with
        /// no rows leaves Genre empty, without "Blank".
        /// </summary>
        public void GetGenre()
        {
            try
            {
                Genre.Clear();

                var sqliteConn = _SqliteManager;
                try
                {


                    string query = @"SELECT * FROM tbl_GenreData";
                    using (DataTable dt = sqliteConn.ExecuteQuery(query))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            Genre.Add("Blank");


                            List<string> gResult = new List<string>();
                            foreach (DataRow row in dt.Rows)
                            {
                                // The per-row try means one undecodable value drops only that
                                // genre; empty values are skipped too.
                                try
                                {

                                    var gText = row["Genre"].ToString();
                                    if (!string.IsNullOrEmpty(gText))
                                    {
                                        var gTextDec = Decrypt(gText);
                                        gResult.Add(gTextDec);
                                    }


                                }
                                catch (Exception exx)
                                {
                                }
                            }

                            if (gResult.Count > 0)
                            {
                                Genre.AddRange(gResult.OrderBy(i => i));
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                }

            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Puts a single "Blank" first and sorts the rest. Every existing "Blank" is filtered out
        /// first, so duplicates collapse: Rock, Blank, Folk becomes Blank, Folk, Rock, and a list
        /// without "Blank" gains one.
        /// </summary>
        public void SortGenre()
        {
            try
            {



                var temp = Genre.Where(i => (i != "Blank")).ToList();

                Genre.Clear();


                Genre.Add("Blank");

                Genre.AddRange(temp.OrderBy(i => i));


                temp.Clear();
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Rewrites tbl_GenreData from Genre on a connection of its own, so it neither needs nor
        /// touches _SqliteManager; the finally closes that connection on every path.
        /// </summary>
        public void SetGenre()
        {


            SqliteManager sql = null;
            try
            {

                sql = new SqliteManager(AppInfo.AppDbFilePath);
                sql.OpenConnection();

                sql.CreateTblGenreIfNotAvailable();

                string clearque = @"Delete from tbl_GenreData";
                // This delete runs before the transaction begins. If an insert fails, disposing
                // the uncommitted transaction rolls back the inserts, but the table stays emptied.
                sql.ExecuteNonQuery(clearque);

                // One command is reused for every insert inside a single transaction, so all
                // genres other than "Blank" are committed together.
                using (var cmd = new System.Data.SQLite.SQLiteCommand(sql.con))
                {
                    using (var transaction = sql.con.BeginTransaction())
                    {
                        foreach (var g in Genre.Where(i => (i != "Blank")))
                        {
                            //Insert into db

                            var genre1 = Encrypt(g);
                            cmd.CommandText = "INSERT INTO tbl_GenreData (Genre) " +
                        "VALUES('" + genre1 + "'); ";
                            cmd.ExecuteNonQuery();


                        }
                        transaction.Commit();
                    }
                }




            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql != null)
                {
                    sql.CloseConnection();
                }
            }
        }


        /// <summary>
        /// Encrypt and Decrypt wrap _Base64Converter's ToBase64 and FromBase64. Every encoded
        /// column here goes through this pair, including file names, cloud ids, genres and licence
        /// keys, so a value written with one must be read with the other.
        /// </summary>
        private string Encrypt(string input)
        {
            return _Base64Converter.ToBase64(input);


        }

        private string Decrypt(string input)
        {
            return _Base64Converter.FromBase64(input);
        }

        #region License



        /// <summary>
        /// SaveIsEnabledStatusInDB sets this to the enabled-song count for an unregistered licence,
        /// and SetLicenseData stores it as SongCount.
        /// </summary>
        public int FreeSongCount { get; set; }
        public string Email { get; set; } = "";
        public string LicenseKey { get; set; }

        public DateTime? InstallDate { get; set; } = null;

        /// <summary>
        /// In the code here, only GetLicenseSettings assigns this, setting it to true when
        /// SubscriptionStatus is 1.
        /// </summary>
        public bool IsRegistered { get; internal set; } = false;

        public int Licence_Type { get; set; }

        public int TrialLicence_Count { get; set; }

        public string LicenseRemainingDays { get; set; }

        public DateTime? LicenseCreatedDate { get; set; }
        /// <summary>
        /// aka ActivationDate
        /// </summary>
        public DateTime? Licence_ActiveDate { get; set; }

        public string timeZoneId { get; set; }

        public string timeZoneOffset { get; set; }

        public string timeZoneDisplayName { get; set; }

        public int SubscriptionStatus { get; set; }

        public List<string> IPAddresses { get; set; }

        /// <summary>
        /// Loads the first tbl_License row by column position, so the table's column order matters.
        /// The positions are: 0 email, 1 encoded key, 2 install stamp, 3 song count, 4 subscription
        /// status, 5 activation stamp, 6 licence type, 7 trial count, 8 creation stamp, the order
        /// SetLicenseData's INSERT names them. With no row, every licence property keeps its value.
        /// </summary>
        public void GetLicenseSettings()
        {
            try
            {
                var sqliteConn = _SqliteManager;
                string query = @"Select * from tbl_License";

                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var item = dt.Rows[0];
                        // Email is read as stored, without decoding, unlike the key, and is copied
                        // into UserEmail as well.
                        Email = item[0].ToString();
                        UserEmail = item[0].ToString();
                        LicenseKey = Decrypt(item[1].ToString());
                        InstallDate = (Utility.FromUnixDTstamp(Convert.ToInt32(item[2])));
                        FreeSongCount = Convert.ToInt32(item[3]);
                        SubscriptionStatus = Convert.ToInt32(item[4]);
                        IsRegistered = (SubscriptionStatus == 1);
                        Licence_ActiveDate = (Utility.FromUnixDTstamp(Convert.ToInt32(item[5])));

                        Licence_Type = Convert.ToInt32(item[6]);
                        TrialLicence_Count = Convert.ToInt32(item[7]);
                        LicenseCreatedDate = (Utility.FromUnixDTstamp(Convert.ToInt32(item[8])));

                    }

                }
            }
            catch (Exception ex)
            {                }

        }

        /// <summary>
        /// Reads the display name, id and offset by position from the first tbl_DeviceTimeZone row,
        /// in the order SaveTimeZone inserts them; with no row, the three properties keep their
        /// values.
        /// </summary>
        public void GetTimeZoneData()
        {
            try
            {
                var sqliteConn = _SqliteManager;
                sqliteConn.CreateDeviceTimeZoneTable();
                string query = @"Select * from tbl_DeviceTimeZone";

                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var item = dt.Rows[0];
                        this.timeZoneDisplayName = item[0].ToString();
                        this.timeZoneId = item[1].ToString();
                        this.timeZoneOffset = item[2].ToString();




                    }

                }
            } catch(Exception ex) { }

          
        }

        /// <summary>
        /// Looks only at active capture devices. A non-empty DefaultMic is kept even if no active
        /// device has that name, and an empty one takes the first device's friendly name.
        /// </summary>
        public void LoadInputDevices()
        {
            try
            {
                if (_InputDevice != null)
                {
                    _InputDevice.Clear();
                }

                using (var devicesCollection = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
                {
                    // With no active device, DefaultMic is left unchanged rather than cleared.
                    if (!devicesCollection.Any())
                    {
                        LogWriter.Log("LoadInputDevices", "No devices found.");
                        _InputDevice.Clear();
                        return;
                    }
                    else
                    {
                        if (DefaultMic == null || DefaultMic == string.Empty)
                        {
                            foreach (var device in devicesCollection)
                            {
                                DefaultMic = device.FriendlyName;
                                break;
                            }
                        }
                    }
                }


            } catch(Exception ex) { }
        }

        /// <summary>
        /// Same rules as LoadInputDevices, applied to active render devices and DefaultSpeaker.
        /// </summary>
        public void LoadOutputDevices()
        {
            try
            {
                using (var devicesCollection = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active))
                {
                    if (!devicesCollection.Any())
                    {
                        LogWriter.Log("LoadOutputDevices", "No devices found.");
                        _OutputDevice.Clear();
                        return;
                    }
                    else
                    {
                        if (DefaultSpeaker == null || DefaultSpeaker == string.Empty)
                        {
                            foreach (var device in devicesCollection)
                            {
                                DefaultSpeaker = device.FriendlyName;
                                break;
                            }
                        }
                    }
                }
            } catch(Exception ex) { }
          
        }
        /// <summary>
        /// Writes the licence properties to tbl_License, inserting a row when the table is empty
        /// and updating otherwise. The UPDATE has no WHERE clause, so every row changes, and it
        /// leaves InstallDt and LicenseCreatedDate as they were first inserted.
        /// </summary>
        internal void SetLicenseData()
        {
            try
            {
                var sqliteConn = _SqliteManager;

                string query = @"SELECT * FROM tbl_License";
                sqliteConn.CreateTblLicenseIfNotAvailable();


                var rowAdd = true;


                using (DataTable dt = sqliteConn.ExecuteQuery(query))
                {
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        rowAdd = false;

                    }

                }




                string licencekeyencypt = Encrypt(this.LicenseKey ?? "");
                // A fresh install has no key and no dates, and a licence may come without a creation
                // date: the key is written empty, the activation date as now, the creation date as
                // DefaultDate.
                double actpdt = Utility.UnixDTstamp(this.Licence_ActiveDate ?? DateTime.Now);
                // DefaultDate is assigned when the object is built, so .Value has a value here;
                // createdDate is used only by the INSERT path.
                double createdDate = Utility.UnixDTstamp((this.LicenseCreatedDate ?? DefaultDate).Value);

                if (rowAdd)
                {
                    // On insert, InstallDt and Actication_Date both get actpdt, so the install
                    // date equals the activation date, or now when there is none. The email's
                    // single quotes are doubled for its SQL literal.
                    query = @"INSERT INTO tbl_License (Email, Key, InstallDt, SongCount, SubscriptionStatus, Actication_Date,License_Type, TrialLicence_Count, LicenseCreatedDate) " +

                           string.Format("VALUES('{0}', '{1}', '{2}', {3}, {4},'{5}',{6}, {7}, {8});",
                           this.Email?.Replace("'", "''"), licencekeyencypt, actpdt, FreeSongCount,
                           SubscriptionStatus, actpdt, this.Licence_Type, TrialLicence_Count, createdDate);



                }
                else
                {
                    //Update Statement
                    query = string.Format(@"UPDATE tbl_License SET Email='{0}', Key='{1}', SongCount={2}, SubscriptionStatus='{3}', Actication_Date='{4}',License_Type='{5}',TrialLicence_Count='{6}' ;", this.Email?.Replace("'", "''"), licencekeyencypt, FreeSongCount, SubscriptionStatus, actpdt, this.Licence_Type, TrialLicence_Count);
                }

                sqliteConn.ExecuteNonQuery(query);

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Deletes the licence row whose encoded key matches, then shuts the application down, even
        /// when no row matched. The key is unescaped before encoding, so "AB%2DCD" and "AB-CD"
        /// remove the same row. An exception skips the shutdown.
        /// </summary>
        public async void RemoveLicenseData(string key)
        {

            try
            {
                string encupdate = Encrypt(Uri.UnescapeDataString(key));


                string removeQue = "DELETE FROM tbl_License WHERE Key = @licenseKey";
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    {"@licenseKey", encupdate }
                };



                await _SqliteManager.ExecuteNonQuerywithparams(removeQue, param);
                System.Windows.Application.Current.Shutdown();
            }
            catch(Exception ex) { 
            
            }
        }

        /// <summary>
        /// Clears every licence row and reloads. Because GetLicenseSettings assigns only when a row
        /// exists, the in-memory licence properties keep their previous values after this.
        /// </summary>
        public async void RemoveCurrentLicenseData()
        {
            string removeQue = "DELETE FROM tbl_License";
            _SqliteManager.ExecuteNonQuery(removeQue);

            //Reload Settings

            GetLicenseSettings();


        }

        /// <summary>
        /// Writes each song's IsEnabled through UpdateOnlyIsEnabledStatus, first setting it true on
        /// every song when shouldEnableAllSongs is set. For an unregistered licence, FreeSongCount
        /// becomes the number of enabled songs (4 of 10 gives 4) and is stored through
        /// SetLicenseData. An empty _Songs writes nothing, licence included. The body awaits
        /// nothing, so it runs to completion before returning its Task.
        /// </summary>
        public async Task SaveIsEnabledStatusInDB(bool shouldEnableAllSongs = false)
        {

            try
            {
                if (this._Songs.Count > 0)
                {
                    foreach (var item in _Songs)
                    {
                        if (shouldEnableAllSongs) item.IsEnabled = true;
                        _SqliteManager.UpdateOnlyIsEnabledStatus(item);
                    }

                    if (!IsRegistered)
                    {
                        int isEnabled = this._Songs.Count(i => i.IsEnabled);
                        FreeSongCount = isEnabled;
                        SetLicenseData();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sends the encoded key, the current time stamp, the licence type and a trial count one
        /// higher to UpdateLicenseDetails; returns true only when that call reports success.
        /// </summary>
        public bool updateLicenseDetails()
        {
            bool updateuserdetails = false;
            try
            {
                var sqliteConn = _SqliteManager;
                double num = Utility.UnixDTstamp(System.DateTime.Now);
                string licencekeyencypt = Encrypt(this.LicenseKey);
                // The pre-increment changes the property itself before the call: 2 becomes 3 both
                // here and in the object sent, and stays 3 even when the update fails.
                TrialUserDetails updateObject = new TrialUserDetails
                {
                    email = this.Email,
                    incrypkey = licencekeyencypt,
                    InstallDt = num.ToString(),
                    Licence_Type = Licence_Type,
                    TrialLicence_Count = ++TrialLicence_Count
                };

                if (sqliteConn.UpdateLicenseDetails(updateObject))
                {
                    updateuserdetails = true;
                }
            }
            catch (Exception ex)
            {

            }
            return updateuserdetails;
        }







        #endregion License
    }
}
