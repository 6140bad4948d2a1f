/*
 * Stores songs, song versions, pitches, albums, recording sessions, contacts, licence data, app
 * settings and a to-do list in one SQLite file through System.Data.SQLite. Text such as song
 * names, stored file names, lyrics and pitch notes goes through Encrypt before it is written and
 * Decrypt after it is read. Both hand non-empty text to _Base64Converter and turn null or empty
 * input into an empty string. Two connection styles sit side by side: many methods build a fresh
 * SqliteManager on AppInfo.AppDbFilePath, open it, work and close it in finally, while the schema
 * methods, the ExecuteNonQuery helpers and several update, session and contact methods use this
 * instance's con, which OpenConnection must have opened first. Most Create methods run CREATE
 * TABLE IF NOT EXISTS and then add any listed column that ColumnExists does not find, and most
 * methods swallow exceptions and report failure as false, null, or an empty or partial list.
 */
using Newtonsoft.Json;
using MusicApp.Converters;
using MusicApp.Models.PitchesModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MusicApp.Models;

namespace MusicApp.Models
{
    /// <summary>
    /// Each instance holds at most one live connection in con. Methods that open a private manager
    /// still call Encrypt and Decrypt on this instance, so even those need an instance built with
    /// the path constructor.
    /// </summary>
    public class SqliteManager
    {
        string _DBPw;
        /// <summary>
        /// Used by Encrypt and Decrypt. Only the path constructor sets it, so on an instance made
        /// with the parameterless constructor the first Encrypt or Decrypt of non-empty text throws
        /// NullReferenceException.
        /// </summary>
        public Converters.Base64Converter _Base64Converter;
        /// <summary>
        /// Read by OpenConnection and OpenConnectionFirst to build the connection string. Methods
        /// that open a private manager ignore it and use AppInfo.AppDbFilePath instead.
        /// </summary>
        public string DBPath { get; private set; }
        public string DBTableName { get; private set; }
        /// <summary>
        /// Set only by OpenConnection and OpenConnectionFirst, each of which assigns a brand-new
        /// connection. CloseConnection closes and disposes it but keeps the reference, so after
        /// closing, the instance must be reopened before any member that uses con directly.
        /// </summary>
        public SQLiteConnection con { get; private set; }
        /// <summary>
        /// Only records the path and prepares the converter; nothing is opened here, so
        /// OpenConnection has to be called before schema, insert or update members that work on
        /// con.
        /// </summary>
        public SqliteManager(string dbPath)
        {
            this.DBPath = dbPath;
            _DBPw = this.GetKey();
            _Base64Converter = new Base64Converter();
        }

        /// <summary>
        /// Leaves DBPath, _DBPw and _Base64Converter unset, so Encrypt and Decrypt of non-empty
        /// text cannot work on an instance made this way.
        /// </summary>
        public SqliteManager()
        {
        }

        private string GetKey()
        {
            return "YOUR_DB_KEY";
        }

        /// <summary>
        /// Null and empty input both become "", so text columns written through here hold an empty
        /// string rather than NULL for a missing value. Every text value that a reader later passes
        /// to Decrypt has to be written through this method.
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
        /// Readers pass reader[column].ToString(), and DBNull.ToString() is an empty string, so a
        /// NULL column returns "" here without reaching FromBase64. What FromBase64 does with text
        /// that was never written through Encrypt is decided inside Base64Converter.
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
        /// Creates the settings table read by GetsettingDataFromDB and written by
        /// UpdatePreviousSetting. It has no column-adding step, so a settings column added to this
        /// statement reaches only files where the table does not yet exist. Returns
        /// ExecuteNonQuery's result, which is false when con is not open.
        /// </summary>
        public bool CreateTblSettingsIfNotAvailable()
        {
            try
            {
                string commandText = "CREATE TABLE IF NOT EXISTS `tbl_Settings` (`DefaultMic` TEXT, `DefaultSpeaker` TEXT, IsFirstStart INT, ConnectedCloudDrive INT, LastSyncDt INT, AutoUpdate INT, SongAutoPlay INT, IsAutoSyncEnabled INT, AutoSyncDurationInMins INT, DbVersion INT, `CloudDriveEmail` TEXT, `UserEmail` TEXT, `UserId` TEXT, `UserFullName` TEXT, `Token` TEXT, `LastDbBackupCreated` TEXT, `IsDbBackupOn` TEXT);";

                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ContactId is AUTOINCREMENT, so SQLite never hands out the id of a deleted contact again.
        /// CreatedDate and UpdatedDate are TEXT columns that receive Unix-time integers from
        /// InsertContact and UpdateContact.
        /// </summary>
        public bool CreateContactDetailsIfNotAvailable()
        {
            try
            {
                string query = @"
                    CREATE TABLE IF NOT EXISTS `tbl_ContactDetails` (
                        `ContactId` INTEGER PRIMARY KEY AUTOINCREMENT,
                        `FirstName` TEXT,
                        `LastName` TEXT,
                        `Email` TEXT,
                        `CreatedDate` TEXT,
                        `UpdatedDate` TEXT
                    );";

                return ExecuteNonQuery(query);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// GetAllSessions and GetSessionDescription read a single description per MusicId, but this
        /// table puts no unique constraint on MusicId, so keeping one row per song depends on
        /// choosing UpdateSessionDescription when a row already exists.
        /// </summary>
        public bool CreateSessionDescIfNotAvailable()
        {
            try
            {
                string query = @"
                    CREATE TABLE IF NOT EXISTS `tbl_SessionDesc` (
                        `SessionId` INTEGER PRIMARY KEY AUTOINCREMENT,
                        `MusicId` INT NOT NULL,
                        `SessionDesc` TEXT,
                        `CreatedDate` DATETIME,
                        `UpdatedDate` DATETIME
                    );";
                return ExecuteNonQuery(query);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates the per-song session contributor table, then adds OtherProText when missing. The
        /// CREATE statement itself lacks OtherProText, so the ALTER also runs on freshly created
        /// tables. GetAllSessions, FindSessionByName and SessionDetailsByName select that column
        /// and fail without this step. Results of the single statements are not checked, so true
        /// means only that nothing threw.
        /// </summary>
        public bool CreateSessionIfNotAvailable()
        {
            try
            {
                string createTableQuery = @"
                            CREATE TABLE IF NOT EXISTS `tbl_Session` (
                                `SessionId` INTEGER PRIMARY KEY AUTOINCREMENT,
                                `MusicId` INT NOT NULL,
                                `Date` TEXT,
                                `Name` TEXT,
                                `Email` TEXT,
                                `Pro` INT,
                                `IPI` TEXT,
                                `Publisher` TEXT,
                                `Split` TEXT,
                                `SignedOneStop` INT,
                                `CreatedDate` TEXT,
                                `UpdatedDate` TEXT
                            )";
                ExecuteNonQuery(createTableQuery);
                // Each entry is a column name and its SQLite type. SQLite raises an error when ADD
                // COLUMN names a column that already exists, which is why every entry is checked
                // first.
                var columnsToAdd = new Dictionary<string, string>
                {
                    { "OtherProText", "TEXT" }
                };

                foreach (var column in columnsToAdd)
                {
                    if (!ColumnExists("tbl_Session", column.Key))
                    {
                        // The column name and type come from the fixed dictionary above and are
                        // formatted straight into the statement; SQLite gives rows written before
                        // the ALTER a NULL in the new column.
                        string alterQuery = $"ALTER TABLE tbl_Session ADD COLUMN {column.Key} {column.Value};";
                        ExecuteNonQuery(alterQuery);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The CREATE statement already lists TrialLicence_Count, License_Type, Actication_Date and
        /// SubscriptionStatus, so on a newly created table the loop adds only LicenseCreatedDate.
        /// The other entries take effect on files whose tbl_License was created with fewer columns.
        /// </summary>
        public bool CreateTblLicenseIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_License` (`Email`	TEXT,`Key`	TEXT,`InstallDt`	TEXT,SongCount           Int,SubscriptionStatus  Int, Actication_Date TEXT, License_Type Int, TrialLicence_Count Int);";
                ExecuteNonQuery(commandText);
                var columnsToAdd = new Dictionary<string, string>
                {
                    { "TrialLicence_Count", "Int" },
                    { "License_Type", "Int" },
                    { "Actication_Date", "TEXT" },
                    { "LicenseCreatedDate", "TEXT" },
                    { "SubscriptionStatus", "Int" }
                };

                // Same check-then-ALTER pattern as the session table; each failed ALTER is
                // reported only through ExecuteNonQuery's ignored result.
                foreach (var column in columnsToAdd)
                {
                    if (!ColumnExists("tbl_License", column.Key))
                    {
                        string alterQuery = $"ALTER TABLE tbl_License ADD COLUMN {column.Key} {column.Value};";
                        ExecuteNonQuery(alterQuery);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a three-column table of time-zone display name, id and offset, all stored as
        /// TEXT. res only serves as the value returned from the catch branch.
        /// </summary>
        public bool CreateDeviceTimeZoneTable()
        {
            bool res = false;
            try
            {
                string commandText = "CREATE TABLE IF NOT EXISTS `tbl_DeviceTimeZone`(`timeZoneDisplayName` TEXT,   `timeZoneId` TEXT,`timeZoneOffset` TEXT);";
                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return res;
            }
        }

        /// <summary>
        /// Main song table. Readers that use SELECT * and then index columns such as Mood1,
        /// Cowriters, ISRC and AssociatedWithPitch by name call this first, because the reader
        /// indexer throws on a column name that the table lacks.
        /// </summary>
        public bool CreateTblMusicFileDataIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_MusicFilesData` (ID                     INTEGER PRIMARY KEY AUTOINCREMENT, `FileName`             TEXT, `FilePath`             TEXT, 'CloudFileId'          TEXT, 'ISRC'          TEXT, 'DateSent'          INT, 'SentTo'          TEXT, 'ReferredBy'          TEXT, 'Response'          INT, 'Followup'          INT, 'otherDetails'          INT, 'Notes'          TEXT, MetaYear               INT, 'Lyrics'               TEXT, 'Comments'             TEXT, 'Style'                TEXT, Tempo                  INT, Rating                 INT, CompletedStatus        INT, RecordingStatus        INT, CopyrightStatus        INT, RegisteredWithPro      INT, DateImported           INT, DateRecorded           INT, LastEditedDate         INT, IsEnabled              INT, IsMobileSong           INT, AssociatedWithPitch    INT, AssociatedWithVersion  TEXT);";

                ExecuteNonQuery(commandText);

                // On a fresh table the CREATE statement already holds every entry here except
                // Mood1, Mood2 and Cowriters, so those three are added by ALTER whenever a new
                // file is set up. The remaining entries only change tables that lack them.
                var columnsToAdd = new Dictionary<string, string>
                {
                    { "AssociatedWithVersion", "TEXT" },
                    { "AssociatedWithPitch", "INT" },
                    {"ISRC", "TEXT" },
                     { "DateSent", "INT" },
                    { "SentTo", "TEXT" },
                    { "ReferredBy", "TEXT" },
                    { "Response", "INT" },
                    { "Followup", "INT" },
                    { "otherDetails", "INT" },
                    { "Notes", "TEXT" },
                    { "Mood1", "INT"},
                    { "Mood2", "INT"},
                    { "Cowriters","TEXT" }
                };

                // Each missing column is added one statement at a time outside any transaction, so
                // a failure partway leaves the earlier columns in place and the next call adds the
                // rest.
                foreach (var column in columnsToAdd)
                {
                    if (!ColumnExists("tbl_MusicFilesData", column.Key))
                    {
                        string alterQuery = $"ALTER TABLE tbl_MusicFilesData ADD COLUMN {column.Key} {column.Value};";
                        ExecuteNonQuery(alterQuery);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Declared async but contains no await, so it runs to completion on the caller's thread
        /// and returns an already finished task. It works on this instance's con even when
        /// AddPitchDetails, UpdatePitchesDataInDB and GetPitchesDetails call it, though those then
        /// run their own statements on a separate manager.
        /// </summary>
        public async Task<bool> CreateTblPitchesDetailsIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_PitchesDetails` (PitchId       INTEGER PRIMARY KEY AUTOINCREMENT, MusicId       INT, FileName       TEXT, `DateSent`    INT, `SentTo`      TEXT, `ReferredBy`  TEXT, `Response`    INT, `Followup`    INT, `otherDetails` INT, `Notes`       TEXT);";
                ExecuteNonQuery(commandText);
                // The CREATE statement already includes every listed column, so this loop only
                // changes pitch tables that lack some of them; FileName is not in the list and is
                // never added this way.
                var columnsToAdd = new Dictionary<string, string>
                    {
                    {"MusicId", "INT" },
                    { "DateSent", "INT" },
                    { "SentTo", "TEXT" },
                    { "ReferredBy", "TEXT" },
                    { "Response", "INT" },
                    { "Followup", "INT" },
                    { "otherDetails", "INT" },
                    { "Notes", "TEXT" }
                    };
                foreach (var column in columnsToAdd)
                {
                    if (!ColumnExists("tbl_PitchesDetails", column.Key))
                    {
                        string alterQuery = $"ALTER TABLE tbl_PitchesDetails ADD COLUMN {column.Key} {column.Value};";
                        ExecuteNonQuery(alterQuery);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates tbl_SessionInfo with an AUTOINCREMENT SessionId. It is a separate table from
        /// tbl_Session, which GetAllSessions and the session insert and update methods use.
        /// </summary>
        public bool CreateTblSessionInfoIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_SessionInfo` (`SessionId` INTEGER PRIMARY KEY AUTOINCREMENT, `SessionDate` TEXT, `FullLegalName` TEXT, `Email` TEXT, `SessionPro` INT, `SessionIPI` TEXT, `Publisher` TEXT, `SignedOneStop` INT, `CreatedDate` TEXT, `UpdatedDate` TEXT)";
                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Versions point at their parent song through MusicID. The CREATE statement already
        /// includes sentTo and changes, so on a fresh file the loop adds only Mood1 and Mood2.
        /// </summary>
        public bool CreateTblMusicVersionDataIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_MusicVersionData` (ID         INTEGER PRIMARY KEY AUTOINCREMENT,MusicID INT,`FileName`	TEXT,`FilePath`	TEXT,'CloudFileId'	TEXT,MetaYear	INT,'Lyrics'	TEXT,'Comments'	TEXT,'Style'	TEXT,Tempo	    INT,Rating	    INT,CompletedStatus	INT,RecordingStatus	INT,CopyrightStatus	INT,RegisteredWithPro	INT, DateImported	INT, DateRecorded	INT, LastEditedDate	INT, IsEnabled	        INT, sentTo	        TEXT, changes	        TEXT);";

                ExecuteNonQuery(commandText);

                var columnsToAdd = new Dictionary<string, string>
                {
                    {"sentTo","TEXT" },
                    { "changes","TEXT" },
                    { "Mood1", "INT"},
                    { "Mood2", "INT"},
                };

                // Same check-then-ALTER loop as the song table; returns true once the loop ends
                // even if an ALTER failed.
                foreach (var column in columnsToAdd)
                {
                    if (!ColumnExists("tbl_MusicVersionData", column.Key))
                    {
                        string alterQuery = $"ALTER TABLE tbl_MusicVersionData ADD COLUMN {column.Key} {column.Value};";
                        ExecuteNonQuery(alterQuery);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears CloudFileId on every song row, since the UPDATE has no WHERE clause, using this
        /// instance's con. Readers then decode the NULL as an empty string, so every song appears
        /// to have no cloud file id.
        /// </summary>
        public async Task<bool> RemoveCloudfielddata()
        {
            try
            {
                string commandText = @"UPDATE tbl_MusicFilesData SET CloudFileId = NULL";
                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Version-table counterpart of RemoveCloudfielddata: every version row loses its
        /// CloudFileId in one statement on con.
        /// </summary>
        public async Task<bool> RemoveVersionCloudfielddata()
        {
            try
            {
                string commandText = @"UPDATE tbl_MusicVersionData SET CloudFileId = NULL";
                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so it overwrites every row of tbl_Settings. The result
        /// is true only when at least one row changed, so an empty table gives false and nothing is
        /// inserted. LastSyncDt.Value and LastDbBackupCreatedOn.Value throw
        /// InvalidOperationException when unset, and because that happens while binding, before the
        /// command runs, the catch turns it into false with no row touched.
        /// </summary>
        public async Task<bool> UpdatePreviousSetting(Configuration settings)
        {
            bool res = false;
            try
            {
                // Runs on this instance's con, so OpenConnection must have been called beforehand.
                using (var cmd = new SQLiteCommand(
                    "UPDATE tbl_Settings SET " +
                    "DefaultMic = @DefaultMic, " +
                    "DefaultSpeaker = @DefaultSpeaker," +
                    "IsFirstStart = @IsFirstStart, " +
                    "ConnectedCloudDrive = @ConnectedCloudDrive," +
                    "LastSyncDt = @LastSyncDt, " +
                    "AutoUpdate = @AutoUpdate," +
                    "SongAutoPlay = @SongAutoPlay," +
                    "IsAutoSyncEnabled = @IsAutoSyncEnabled," +
                    "AutoSyncDurationInMins = @AutoSyncDurationInMins," +
                    "DbVersion = @DbVersion," +
                    "CloudDriveEmail = @CloudDriveEmail," +
                    "UserEmail = @UserEmail," +
                    "UserId = @UserId," +
                    "UserFullName = @UserFullName," +
                    "Token = @Token," +
                    "LastDbBackupCreated = @LastDbBackupCreatedOn," +
                    "IsDbBackupOn = @IsDbBackupOn",
                    this.con))
                {
                    cmd.Parameters.AddWithValue("@DefaultMic", settings.DefaultMic);
                    cmd.Parameters.AddWithValue("@DefaultSpeaker", settings.DefaultSpeaker);
                    cmd.Parameters.AddWithValue("@IsFirstStart", settings.IsFirstStart);
                    // The enum is stored as its integer value; GetsettingDataFromDB maps 1, 2 and
                    // 3 back to the three drive options and any other number to None.
                    cmd.Parameters.AddWithValue("@ConnectedCloudDrive", (int)settings.ConnectedCloudDrive);
                    // Throws when LastSyncDt has no value; the catch below then returns false
                    // without running the update.
                    cmd.Parameters.AddWithValue("@LastSyncDt", Utility.ConvertToUnixTime(settings.LastSyncDt.Value));
                    cmd.Parameters.AddWithValue("@AutoUpdate", settings.AutoAppUpdate);
                    cmd.Parameters.AddWithValue("@SongAutoPlay", settings.SongAutoPlay);
                    cmd.Parameters.AddWithValue("@IsAutoSyncEnabled", settings.IsAutoSyncEnabled);
                    cmd.Parameters.AddWithValue("@AutoSyncDurationInMins", settings.AutoSyncDurationInMins);
                    cmd.Parameters.AddWithValue("@DbVersion", settings.Dbversion);
                    cmd.Parameters.AddWithValue("@CloudDriveEmail", settings.CloudDriveEmail);
                    cmd.Parameters.AddWithValue("@UserEmail", settings.UserEmail);
                    cmd.Parameters.AddWithValue("@UserId", settings.UserId);
                    cmd.Parameters.AddWithValue("@UserFullName", settings.UserFullName);
                    cmd.Parameters.AddWithValue("@Token", settings.Token);
                    // LastDbBackupCreated is a TEXT column, so SQLite stores this integer as text.
                    // GetsettingDataFromDB and GetLastDbBackupCreatedFromDB therefore read it as a
                    // string and parse it back.
                    cmd.Parameters.AddWithValue("@LastDbBackupCreatedOn", Utility.ConvertToUnixTime(settings.LastDbBackupCreatedOn.Value));
                    cmd.Parameters.AddWithValue("@IsDbBackupOn", settings.IsDbBackupOn);
                    // ExecuteNonQuery returns the number of rows changed; with no WHERE clause
                    // that is the number of settings rows.
                    res = cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Inserts each item as a new song row on this instance's con, one command per item and no
        /// transaction, so a failure partway leaves the earlier rows stored. Unlike SaveDataToDB it
        /// fills DateImported and leaves DateRecorded NULL.
        /// </summary>
        public bool DownloaddataSaveToDB(List<MusicFileData> _FilesList)
        {
            try
            {
                foreach (var fileData in _FilesList)
                {
                    var songName = Encrypt(fileData.FileName);

                    // Only the file-name part of FilePath is stored. Readers rebuild the full path
                    // as AppInfo.AppSongDir + "\\" + name, so an item whose FilePath ends in
                    // take1.wav is read back as that name inside the app's song folder, whatever
                    // folder it came from.
                    var fileName = Path.GetFileName(fileData.FilePath);
                    var encryptedFileName = Encrypt(fileName);
                    var cloudFileId = Encrypt(fileData.CloudFileId);
                    var lyrics = Encrypt(fileData.Lyrics);
                    var comments = Encrypt(fileData.Comments);
                    var style = Encrypt(fileData.Style);
                    string commandText = "INSERT INTO tbl_MusicFilesData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, IsEnabled) VALUES " +
                                          "(@FileName, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo, @Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateImported, @IsEnabled);";
                    // Text values are bound already encoded; numeric and flag values are bound as
                    // they are, and a null DateImported becomes
                    // ConvertToUnixTime(DateTime.MinValue).
                    var parameters = new Dictionary<string, object>
                    {
                        {"@FileName", songName },
                        {"@FilePath", encryptedFileName },
                        {"@CloudFileId", cloudFileId },
                        {"@MetaYear", fileData.MetaYear },
                        {"@Lyrics", lyrics },
                        {"@Comments", comments },
                        {"@Style", style },
                        {"@Tempo", fileData.Tempo },
                        {"@Rating", fileData.Rating },
                        {"@CompletedStatus", fileData.CompletedStatus },
                        {"@RecordingStatus", fileData.RecordingStatus },
                        {"@CopyrightStatus", fileData.CopyrightStatus },
                        {"@RegisteredWithPro", fileData.RegisteredWithPro },
                        {"@DateImported", Utility.ConvertToUnixTime(fileData.DateImported ?? DateTime.MinValue) },
                        {"@IsEnabled", fileData.IsEnabled }
                    };
                    // GetAwaiter().GetResult() blocks until the helper finishes. The helper
                    // reports failure through its bool, which is not read, so this method's true
                    // means only that the loop ended without an exception.
                    ExecuteNonQuerywithparams(commandText, parameters).GetAwaiter().GetResult();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a one-column table of genre names.
        /// </summary>
        public bool CreateTblGenreIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE `tbl_GenreData` ('Genre'	TEXT);";

                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Bulk insert for new songs. It opens a private manager on AppInfo.AppDbFilePath, makes
        /// sure the song table and its added columns exist, and runs every insert on that
        /// connection inside one transaction that is committed after the loop. Errors are
        /// swallowed, and finally closes the private connection whether or not the commit happened.
        /// </summary>
        public void SaveDataToDB(List<MusicFileData> _FilesList)
        {

            SqliteManager currentAppManager = null;
            try
            {

                // A separate manager keeps this work off this instance's con, so the caller's
                // connection state does not matter here.
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();
                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    // Commands made later on the same connection run inside this transaction,
                    // because an SQLite transaction belongs to the connection rather than to a
                    // command object.
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        foreach (var fileData in _FilesList)
                        {
                            // Overwrites each item's DateRecorded with the current time before it
                            // is stored, so the caller's objects carry that new value after the
                            // call.
                            fileData.DateRecorded = DateTime.Now;
                            var songName = Encrypt(fileData.FileName);

                            var fileName = System.IO.Path.GetFileName(fileData.FilePath);
                            var encryptedFileName = Encrypt(fileName);
                            var cloudFileId = Encrypt(fileData.CloudFileId);
                            var lyrics = Encrypt(fileData.Lyrics);
                            var comments = Encrypt(fileData.Comments);
                            var style = Encrypt(fileData.Style);
                            // Text values are placed in the statement as quoted literals with
                            // every single quote doubled, as SQL requires inside a string literal;
                            // numbers and flags are formatted straight into the text.
                            string commandText = "INSERT INTO tbl_MusicFilesData ( FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, IsEnabled) VALUES ('" +
                                                  $"{songName.Replace("'", "''")}', '{encryptedFileName.Replace("'", "''")}', '{cloudFileId.Replace("'", "''")}', " +
                                                  $"{fileData.MetaYear}, '{lyrics.Replace("'", "''")}', '{comments.Replace("'", "''")}', " +
                                                  $"'{style.Replace("'", "''")}', {fileData.Tempo}, {fileData.Rating}, {fileData.CompletedStatus}, " +
                                                  $"{fileData.RecordingStatus}, {fileData.CopyrightStatus}, {fileData.RegisteredWithPro}, " +
                                                  $"{Utility.ConvertToUnixTime(fileData.DateRecorded ?? DateTime.MinValue)}, {fileData.IsEnabled})";


                            // Runs on the private manager's connection, so the insert joins the
                            // transaction opened above.
                            currentAppManager.ExecuteNonQuery2(commandText);
                        }

                        // Commit makes all inserts visible together. If an exception escapes the
                        // loop first, the transaction is disposed without a commit and the pending
                        // inserts are rolled back.
                        transaction.Commit();
                    }
                    return;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    _FilesList = null;
                    currentAppManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Single-row version of SaveDataToDB for a song that comes from cloud data. It keeps the
        /// caller's DateRecorded, using DateTime.MinValue when it is null, and also stores
        /// IsMobileSong; the insert runs inside its own transaction on a private connection.
        /// </summary>
        public void SaveDatafromcloud(MusicFileData fileData)
        {

            SqliteManager currentAppManager = null;
            try
            {

                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();
                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        var songName = Encrypt(fileData.FileName);

                        var fileName = System.IO.Path.GetFileName(fileData.FilePath);
                        var encryptedFileName = Encrypt(fileName);
                        var cloudFileId = Encrypt(fileData.CloudFileId);
                        var lyrics = Encrypt(fileData.Lyrics);
                        var comments = Encrypt(fileData.Comments);
                        var style = Encrypt(fileData.Style);
                        // Same literal-building rules as SaveDataToDB: single quotes in encoded
                        // text are doubled, other values are formatted directly.
                        string commandText = "INSERT INTO tbl_MusicFilesData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, IsEnabled, IsMobileSong) VALUES ('" +
                                              $"{songName.Replace("'", "''")}', '{encryptedFileName.Replace("'", "''")}', '{cloudFileId.Replace("'", "''")}', " +
                                              $"{fileData.MetaYear}, '{lyrics.Replace("'", "''")}', '{comments.Replace("'", "''")}', " +
                                              $"'{style.Replace("'", "''")}', {fileData.Tempo}, {fileData.Rating}, {fileData.CompletedStatus}, " +
                                              $"{fileData.RecordingStatus}, {fileData.CopyrightStatus}, {fileData.RegisteredWithPro}, " +
                                              $"{Utility.ConvertToUnixTime(fileData.DateRecorded ?? DateTime.MinValue)}, {fileData.IsEnabled}, {fileData.IsMobileSong})";

                        currentAppManager.ExecuteNonQuery2(commandText);

                        transaction.Commit();
                    }
                    return;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    currentAppManager.CloseConnection();
                }
            }
        }
        /// <summary>
        /// Overwrites one song row, matched on ID, with cloud data. Unlike the inserts, a null
        /// DateRecorded or LastEdited is written as SQL NULL, which the readers turn back into
        /// null. It does not run CreateTblMusicFileDataIfNotAvailable, so the table must already
        /// exist. Columns not named here, such as ISRC, Mood1, Mood2, Cowriters and the pitch
        /// fields, keep their stored values.
        /// </summary>
        public void UpdateDataFromCloud(MusicFileData fileData)
        {

            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        var songName = Encrypt(fileData.FileName);

                        var fileName = System.IO.Path.GetFileName(fileData.FilePath);
                        var encryptedFileName = Encrypt(fileName);
                        var cloudFileId = Encrypt(fileData.CloudFileId);
                        var lyrics = Encrypt(fileData.Lyrics);
                        var comments = Encrypt(fileData.Comments);
                        var style = Encrypt(fileData.Style);
                        // Each nullable date is chosen per value: a present date is written as its
                        // Unix-time number, an absent one as the bare word NULL.
                        string commandText = $"UPDATE tbl_MusicFilesData SET " +
                                             $"FileName = '{songName.Replace("'", "''")}', " +
                                             $"FilePath = '{encryptedFileName.Replace("'", "''")}', " +
                                             $"CloudFileId = '{cloudFileId.Replace("'", "''")}', " +
                                             $"MetaYear = {fileData.MetaYear}, " +
                                             $"Lyrics = '{lyrics.Replace("'", "''")}', " +
                                             $"Comments = '{comments.Replace("'", "''")}', " +
                                             $"Style = '{style.Replace("'", "''")}', " +
                                             $"Tempo = {fileData.Tempo}, " +
                                             $"Rating = {fileData.Rating}, " +
                                             $"CompletedStatus = {fileData.CompletedStatus}, " +
                                             $"RecordingStatus = {fileData.RecordingStatus}, " +
                                             $"CopyrightStatus = {fileData.CopyrightStatus}, " +
                                             $"RegisteredWithPro = {fileData.RegisteredWithPro}, " +
                                             $"DateRecorded = {(fileData.DateRecorded.HasValue ? Utility.ConvertToUnixTime(fileData.DateRecorded.Value).ToString() : "NULL")}, " +
                                             $"LastEditedDate = {(fileData.LastEdited.HasValue ? Utility.ConvertToUnixTime(fileData.LastEdited.Value).ToString() : "NULL")}, " +
                                             $"IsEnabled = {fileData.IsEnabled} " +
                                             $"WHERE ID = '{fileData.SongId}'";

                        // Runs on the private connection inside the transaction; its bool result
                        // is not read, so a failed update still reaches the commit.
                        currentAppManager.ExecuteNonQuery2(commandText);
                        transaction.Commit();
                    }
                    return;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    currentAppManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Same flow as SaveDatafromcloud but writes one row into tbl_MusicVersionData with the
        /// version's text fields encoded, on a private connection inside its own transaction.
        /// </summary>
        public void SaveVersionDatafromcloud(MusicApp.Models.VersionModel.VersionData fileData)
        {

            SqliteManager currentAppManager = null;
            try
            {

                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();
                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        var songName = Encrypt(fileData.FileName);

                        var fileName = System.IO.Path.GetFileName(fileData.FilePath);
                        var encryptedFileName = Encrypt(fileName);
                        var cloudFileId = Encrypt(fileData.CloudFileId);
                        var lyrics = Encrypt(fileData.Lyrics);
                        var comments = Encrypt(fileData.Comments);
                        var style = Encrypt(fileData.Style);
                        // Stores only the file-name part of FilePath, so the version readers
                        // rebuild the path from AppInfo.AppSongDir just as the song readers do.
                        string commandText = "INSERT INTO tbl_MusicVersionData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, IsEnabled) VALUES ('" +
                                              $"{songName.Replace("'", "''")}', '{encryptedFileName.Replace("'", "''")}', '{cloudFileId.Replace("'", "''")}', " +
                                              $"{fileData.MetaYear}, '{lyrics.Replace("'", "''")}', '{comments.Replace("'", "''")}', " +
                                              $"'{style.Replace("'", "''")}', {fileData.Tempo}, {fileData.Rating}, {fileData.CompletedStatus}, " +
                                              $"{fileData.RecordingStatus}, {fileData.CopyrightStatus}, {fileData.RegisteredWithPro}, " +
                                              $"{Utility.ConvertToUnixTime(fileData.DateRecorded ?? DateTime.MinValue)}, {fileData.IsEnabled})";

                        currentAppManager.ExecuteNonQuery2(commandText);

                        transaction.Commit();
                    }
                    return;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    currentAppManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Reads every song row and returns only those whose IsEnabled is set; disabled rows are
        /// left to Removedisabledata. Calling CreateTblMusicFileDataIfNotAvailable first makes sure
        /// every column read by name exists. Any exception ends the loop, and the rows built up to
        /// that point are returned.
        /// </summary>
        public List<MusicFileData> GetDataFrommusictable()
        {

            List<MusicFileData> _FilesList = new List<MusicFileData>();
            SqliteManager currentAppManager = null;
            try
            {



                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    // SELECT * returns every column, including ones added by ALTER, which is why
                    // the names read below must all exist in the table.
                    cmd.CommandText = "SELECT * FROM tbl_MusicFilesData";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Convert.ToInt16 accepts only -32768 to 32767, so an id, year, tempo
                            // or status above 32767 throws OverflowException and stops the read at
                            // that row.
                            var songID = Convert.ToInt16(reader["Id"].ToString());
                            // ISRC is written, encoded, only by UpdateSongDetails; rows that never
                            // went through it hold NULL, which this check maps to an empty string.
                            var ISRC = reader["ISRC"] != DBNull.Value ? Decrypt(reader["ISRC"].ToString()) : "";
                            var songName = Decrypt(reader["FileName"].ToString());
                            var decryptedFileName = Decrypt(reader["FilePath"].ToString());
                            // An empty stored name stays empty, so such a row gets an empty
                            // FilePath rather than the song folder followed by a backslash.
                            var songPath = !string.IsNullOrEmpty(decryptedFileName) ? AppInfo.AppSongDir + "\\" + decryptedFileName : decryptedFileName;
                            var cloudFileId = Decrypt(reader["CloudFileId"].ToString());
                            // MetaYear, Tempo, Rating and the status columns are parsed without a
                            // DBNull check; a NULL there becomes an empty string, which
                            // Convert.ToInt16 rejects with FormatException, ending the read.
                            var metaYear = Convert.ToInt16(reader["MetaYear"].ToString());
                            var lyrics = Decrypt(reader["Lyrics"].ToString());
                            var comments = Decrypt(reader["Comments"].ToString());
                            var style = Decrypt(reader["Style"].ToString());
                            var tempo = Convert.ToInt16(reader["Tempo"].ToString());

                            // Mood1 and Mood2 are only written by AddSongDetails and
                            // UpdateSongDetails, so rows from the other inserts hold NULL and read
                            // as 0.
                            var mood1 = reader["Mood1"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood1"].ToString());
                            var mood2 = reader["Mood2"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood2"].ToString());

                            var cowriters = reader["Cowriters"] != DBNull.Value ? Decrypt(reader["Cowriters"].ToString()) : "";

                            // Pitch status codes on the song row default to 0 when never set.
                            var songResponse = reader["Response"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Response"].ToString());

                            var songFollowupDetails = reader["Followup"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Followup"].ToString());

                            var otherDetails = reader["otherDetails"] == DBNull.Value ? 0 : Convert.ToInt16(reader["otherDetails"].ToString());

                            // A stored pitch date is Unix seconds written by UpdateDataInDB or
                            // UpdatePitchesDataInDB; NULL stays null rather than becoming a
                            // default date.
                            DateTime? dateSent = reader["DateSent"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateSent"]));
                            // SentTo, ReferredBy and Notes are decoded without a DBNull check,
                            // which is fine because a NULL turns into "" before Decrypt sees it.
                            var sentTo = Decrypt(reader["SentTo"].ToString());
                            var referredBy = Decrypt(reader["ReferredBy"].ToString());
                            var notes = Decrypt(reader["Notes"].ToString());

                            var rating = Convert.ToInt16(reader["Rating"].ToString());
                            var completedStatus = Convert.ToInt16(reader["CompletedStatus"].ToString());
                            var recordingStatus = Convert.ToInt16(reader["RecordingStatus"].ToString());
                            var copyrightStatus = Convert.ToInt16(reader["CopyrightStatus"].ToString());
                            var regWithPro = Convert.ToInt16(reader["RegisteredWithPro"].ToString());
                            // Stored in a TEXT column. UpdateOnlyAssociatedWithVersion writes 1 or
                            // 0, read here as text and parsed, so "1" gives 1 while NULL (its
                            // string is empty) or any non-number gives 0.
                            var assocWithVersion = reader["AssociatedWithVersion"]?.ToString();
                            int associatedWithVersion = 0;
                            if (int.TryParse(assocWithVersion, out int result))
                            {
                                associatedWithVersion = result;
                            }
                            // A stored 0 is treated like NULL here, so such a date reads as no
                            // date; GetAllDataFrommusictable and the other readers pass 0 on to
                            // ConvertFromUnixTimeToDT instead.
                            DateTime? dateImported = reader["DateImported"] == DBNull.Value || Convert.ToInt64(reader["DateImported"]) == 0 ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"]));
                            DateTime? dateRecorded = reader["DateRecorded"] == DBNull.Value || Convert.ToInt64(reader["DateRecorded"]) == 0 ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"]));
                            DateTime? lastEdited = reader["LastEditedDate"] == DBNull.Value || Convert.ToInt64(reader["LastEditedDate"]) == 0 ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"]));

                            // Read without a DBNull check; any non-zero integer counts as enabled.
                            var isEnabled = Convert.ToBoolean(reader["IsEnabled"]);
                            // IsMobileSong and AssociatedWithPitch both default to false when the
                            // column is NULL.
                            var isMobile = reader["IsMobileSong"] != DBNull.Value ? Convert.ToBoolean(reader["IsMobileSong"]) : false;
                            var assocWithPitch = reader["AssociatedWithPitch"] != DBNull.Value ? Convert.ToBoolean(reader["AssociatedWithPitch"]) : false;

                            var songData = new MusicFileData
                            {
                                SongId = songID,
                                ISRC = ISRC,
                                FileName = songName,
                                FilePath = songPath,
                                CloudFileId = cloudFileId,
                                MetaYear = metaYear,
                                Lyrics = lyrics,
                                Comments = comments,
                                Style = style,
                                Tempo = tempo,
                                Mood1 = mood1,
                                Mood2 = mood2,
                                Cowriters = cowriters,
                                songResponse = songResponse,
                                songFollowupDetails = songFollowupDetails,
                                otherDetails = otherDetails,
                                SentTo = sentTo,
                                DateSent = dateSent,
                                ReferredBy = referredBy,
                                Notes = notes,
                                Rating = rating,
                                CompletedStatus = completedStatus,
                                RecordingStatus = recordingStatus,
                                CopyrightStatus = copyrightStatus,
                                RegisteredWithPro = regWithPro,
                                DateImported = dateImported,
                                DateRecorded = dateRecorded,
                                LastEdited = lastEdited,
                                IsEnabled = isEnabled,
                                IsMobileSong = isMobile,
                                AssociatedWithVersion = associatedWithVersion,
                                AssociatedWithPitch = assocWithPitch
                            };


                            // The filter runs after the whole object is built, so a disabled row
                            // with unreadable data still throws and ends the read.
                            if (songData.IsEnabled)
                            {
                                _FilesList.Add(songData);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Closes only the private connection; this instance's con is not touched.
                currentAppManager?.CloseConnection();
            }
            return _FilesList;
        }

        /// <summary>
        /// Same table read as GetDataFrommusictable, but it keeps disabled rows and fills fewer
        /// fields: ISRC, IsMobileSong, the association flags and the pitch details stay at
        /// MusicFileData's defaults. The read runs inside a transaction that is committed after the
        /// last row.
        /// </summary>
        public List<MusicFileData> GetAllDataFrommusictable()
        {

            List<MusicFileData> _FilesList = new List<MusicFileData>();
            SqliteManager currentAppManager = null;
            try
            {

                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        cmd.CommandText = "SELECT * FROM tbl_MusicFilesData";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Same Int16 range limit as the enabled-only reader: a value above
                                // 32767 in any of these columns ends the read.
                                var songID = Convert.ToInt16(reader["Id"].ToString());
                                var songName = Decrypt(reader["FileName"].ToString());
                                var decryptedFileName = Decrypt(reader["FilePath"].ToString());
                                var songPath = !string.IsNullOrEmpty(decryptedFileName) ? AppInfo.AppSongDir + "\\" + decryptedFileName : decryptedFileName;
                                var cloudFileId = Decrypt(reader["CloudFileId"].ToString());
                                var metaYear = Convert.ToInt16(reader["MetaYear"].ToString());
                                var lyrics = Decrypt(reader["Lyrics"].ToString());
                                var comments = Decrypt(reader["Comments"].ToString());
                                var style = Decrypt(reader["Style"].ToString());
                                var tempo = Convert.ToInt16(reader["Tempo"].ToString());

                                // Rows written before the Mood columns existed hold NULL there,
                                // which reads as 0.
                                var mood1 = reader["Mood1"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood1"].ToString());
                                var mood2 = reader["Mood2"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood2"].ToString());

                                var rating = Convert.ToInt16(reader["Rating"].ToString());
                                var completedStatus = Convert.ToInt16(reader["CompletedStatus"].ToString());
                                var recordingStatus = Convert.ToInt16(reader["RecordingStatus"].ToString());
                                var copyrightStatus = Convert.ToInt16(reader["CopyrightStatus"].ToString());
                                var regWithPro = Convert.ToInt16(reader["RegisteredWithPro"].ToString());
                                var cowriters = reader["Cowriters"] != DBNull.Value ? Decrypt(reader["Cowriters"].ToString()) : "";
                                // A date column holding 0 is converted as a real value here
                                // instead of being treated as missing.
                                DateTime? dateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"]));
                                DateTime? dateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"]));
                                DateTime? lastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"]));

                                var isEnabled = Convert.ToBoolean(reader["IsEnabled"]);

                                var songData = new MusicFileData
                                {
                                    SongId = songID,
                                    FileName = songName,
                                    FilePath = songPath,
                                    CloudFileId = cloudFileId,
                                    MetaYear = metaYear,
                                    Lyrics = lyrics,
                                    Comments = comments,
                                    Style = style,
                                    Tempo = tempo,
                                    Mood1 = mood1,
                                    Mood2 = mood2,
                                    Rating = rating,
                                    CompletedStatus = completedStatus,
                                    RecordingStatus = recordingStatus,
                                    CopyrightStatus = copyrightStatus,
                                    RegisteredWithPro = regWithPro,
                                    DateImported = dateImported,
                                    DateRecorded = dateRecorded,
                                    LastEdited = lastEdited,
                                    IsEnabled = isEnabled,
                                    Cowriters = cowriters,
                                };
                                // Every row is added whatever its IsEnabled value.
                                _FilesList.Add(songData);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {

                currentAppManager?.CloseConnection();
            }
            return _FilesList;
        }
        /// <summary>
        /// Deletes nothing. It reads the listed columns of every song row and returns only the rows
        /// whose IsEnabled is false. The explicit column list leaves out the mood, pitch and ISRC
        /// columns, so those stay at their defaults in the returned objects.
        /// </summary>
        public List<MusicFileData> Removedisabledata()
        {

            List<MusicFileData> _FilesList = new List<MusicFileData>();
            SqliteManager currentAppManager = null;
            try
            {

                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        // The explicit column list means this query works even before the
                        // ALTER-added columns exist, although CreateTblMusicFileDataIfNotAvailable
                        // has already added them.
                        cmd.CommandText = @"SELECT Id, FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, DateRecorded, LastEditedDate, IsEnabled FROM tbl_MusicFilesData;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var songID = Convert.ToInt16(reader["Id"].ToString());
                                var songName = Decrypt(reader["FileName"].ToString());
                                var decryptedFileName = Decrypt(reader["FilePath"].ToString());
                                var songPath = !string.IsNullOrEmpty(decryptedFileName) ? AppInfo.AppSongDir + "\\" + decryptedFileName : decryptedFileName;
                                var cloudFileId = Decrypt(reader["CloudFileId"].ToString());
                                var metaYear = Convert.ToInt16(reader["MetaYear"].ToString());
                                var lyrics = Decrypt(reader["Lyrics"].ToString());
                                var comments = Decrypt(reader["Comments"].ToString());
                                var style = Decrypt(reader["Style"].ToString());
                                var tempo = Convert.ToInt16(reader["Tempo"].ToString());
                                var rating = Convert.ToInt16(reader["Rating"].ToString());
                                var completedStatus = Convert.ToInt16(reader["CompletedStatus"].ToString());
                                var recordingStatus = Convert.ToInt16(reader["RecordingStatus"].ToString());
                                var copyrightStatus = Convert.ToInt16(reader["CopyrightStatus"].ToString());
                                var regWithPro = Convert.ToInt16(reader["RegisteredWithPro"].ToString());
                                DateTime? dateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"]));
                                DateTime? dateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"]));
                                DateTime? lastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"]));

                                var isEnabled = Convert.ToBoolean(reader["IsEnabled"]);

                                var songData = new MusicFileData
                                {
                                    SongId = songID,
                                    FileName = songName,
                                    FilePath = songPath,
                                    CloudFileId = cloudFileId,
                                    MetaYear = metaYear,
                                    Lyrics = lyrics,
                                    Comments = comments,
                                    Style = style,
                                    Tempo = tempo,
                                    Rating = rating,
                                    CompletedStatus = completedStatus,
                                    RecordingStatus = recordingStatus,
                                    CopyrightStatus = copyrightStatus,
                                    RegisteredWithPro = regWithPro,
                                    DateImported = dateImported,
                                    DateRecorded = dateRecorded,
                                    LastEdited = lastEdited,
                                    IsEnabled = isEnabled,
                                };
                                // The opposite of the filter in GetDataFrommusictable; together
                                // the two lists cover every row that reads without error.
                                if (!songData.IsEnabled)
                                {
                                    _FilesList.Add(songData);
                                }

                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }
            return _FilesList;
        }

        /// <summary>
        /// Returns the song with the given Id whatever its IsEnabled value, or null when no row
        /// matches or reading fails. Id is the primary key, so at most one row can match and only
        /// one Read is needed.
        /// </summary>
        public MusicFileData GetDataForIdFromMusicTable(int id)
        {
            MusicFileData music = null;
            SqliteManager currentAppManager = null;

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    // The id is bound as a parameter rather than formatted into the text.
                    cmd.CommandText = "SELECT * FROM tbl_MusicFilesData WHERE Id = @Id;";
                    cmd.Parameters.AddWithValue("@Id", id);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var songID = Convert.ToInt16(reader["Id"].ToString());
                            var songName = Decrypt(reader["FileName"].ToString());
                            var decryptedFileName = Decrypt(reader["FilePath"].ToString());
                            var songPath = !string.IsNullOrEmpty(decryptedFileName) ? AppInfo.AppSongDir + "\\" + decryptedFileName : decryptedFileName;
                            var cloudFileId = Decrypt(reader["CloudFileId"].ToString());
                            var metaYear = Convert.ToInt16(reader["MetaYear"].ToString());
                            var lyrics = Decrypt(reader["Lyrics"].ToString());
                            var comments = Decrypt(reader["Comments"].ToString());
                            var style = Decrypt(reader["Style"].ToString());
                            var tempo = Convert.ToInt16(reader["Tempo"].ToString());
                            var mood1 = reader["Mood1"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood1"].ToString());
                            var mood2 = reader["Mood2"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Mood2"].ToString());
                            var songResponse = reader["Response"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Response"].ToString());
                            var songFollowupDetails = reader["Followup"] == DBNull.Value ? 0 : Convert.ToInt16(reader["Followup"].ToString());
                            var otherDetails = reader["otherDetails"] == DBNull.Value ? 0 : Convert.ToInt16(reader["otherDetails"].ToString());

                            DateTime? dateSent = reader["DateSent"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateSent"]));
                            var sentTo = Decrypt(reader["SentTo"].ToString());
                            var referredBy = Decrypt(reader["ReferredBy"].ToString());
                            var notes = Decrypt(reader["Notes"].ToString());
                            // Cowriters is written encoded by UpdateSongDetails; NULL on other
                            // rows reads as an empty string.
                            var cowriters = reader["Cowriters"] != DBNull.Value ? Decrypt(reader["Cowriters"].ToString()) : "";
                            var rating = Convert.ToInt16(reader["Rating"].ToString());
                            var completedStatus = Convert.ToInt16(reader["CompletedStatus"].ToString());
                            var recordingStatus = Convert.ToInt16(reader["RecordingStatus"].ToString());
                            var copyrightStatus = Convert.ToInt16(reader["CopyrightStatus"].ToString());
                            var regWithPro = Convert.ToInt16(reader["RegisteredWithPro"].ToString());
                            DateTime? dateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"]));
                            DateTime? dateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"]));
                            DateTime? lastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"]));
                            var isEnabled = Convert.ToBoolean(reader["IsEnabled"]);
                            var assocWithPitch = reader["AssociatedWithPitch"] != DBNull.Value ? Convert.ToBoolean(reader["AssociatedWithPitch"]) : false;
                            music = new MusicFileData
                            {
                                SongId = songID,
                                FileName = songName,
                                FilePath = songPath,
                                CloudFileId = cloudFileId,
                                MetaYear = metaYear,
                                Lyrics = lyrics,
                                Comments = comments,
                                Style = style,
                                Tempo = tempo,
                                Mood1 = mood1,
                                Mood2 = mood2,
                                otherDetails = otherDetails,
                                songResponse = songResponse,
                                songFollowupDetails = songFollowupDetails,
                                DateSent = dateSent,
                                SentTo = sentTo,
                                ReferredBy = referredBy,
                                Notes = notes,
                                Rating = rating,
                                CompletedStatus = completedStatus,
                                RecordingStatus = recordingStatus,
                                CopyrightStatus = copyrightStatus,
                                RegisteredWithPro = regWithPro,
                                DateImported = dateImported,
                                DateRecorded = dateRecorded,
                                LastEdited = lastEdited,
                                IsEnabled = isEnabled,
                                AssociatedWithPitch = assocWithPitch,
                                Cowriters = cowriters,
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }


            return music;
        }

        /// <summary>
        /// Writes the editable metadata and pitch status fields of one song on a private
        /// connection, stamping LastEditedDate with the current time instead of the caller's
        /// LastEdited. FileName, FilePath, Lyrics and the other text fields keep their stored
        /// values. A SongId with no row simply changes nothing, and the caller gets no signal
        /// either way.
        /// </summary>
        public void UpdateDataInDB(MusicFileData fileData)
        {
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                var style = Encrypt(fileData.Style);
                string query = "UPDATE tbl_MusicFilesData SET Style = @Style, Tempo = @Tempo, Rating = @Rating, Response = @Response, Followup = @Followup, OtherDetails = @OtherDetails, DateSent = @DateSent, CompletedStatus = @CompletedStatus, RecordingStatus = @RecordingStatus, CopyrightStatus = @CopyrightStatus, RegisteredWithPro = @RegisteredWithPro, LastEditedDate = @LastEditedDate, IsEnabled = @IsEnabled WHERE Id = @SongId;";

                using (var cmd = new SQLiteCommand(query, currentAppManager.con))
                {
                    cmd.Parameters.AddWithValue("@Style", style);
                    cmd.Parameters.AddWithValue("@Tempo", fileData.Tempo);
                    cmd.Parameters.AddWithValue("@Rating", fileData.Rating);
                    cmd.Parameters.AddWithValue("@Response", fileData.songResponse);
                    cmd.Parameters.AddWithValue("@Followup", fileData.songFollowupDetails);
                    // A null DateSent is written as SQL NULL, so readers get null back instead of
                    // a converted default date.
                    cmd.Parameters.AddWithValue("@DateSent", fileData.DateSent.HasValue ? Utility.ConvertToUnixTime(fileData.DateSent.Value) : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@OtherDetails", fileData.otherDetails);
                    cmd.Parameters.AddWithValue("@CompletedStatus", fileData.CompletedStatus);
                    cmd.Parameters.AddWithValue("@RecordingStatus", fileData.RecordingStatus);
                    cmd.Parameters.AddWithValue("@CopyrightStatus", fileData.CopyrightStatus);
                    cmd.Parameters.AddWithValue("@RegisteredWithPro", fileData.RegisteredWithPro);
                    // DateTime.Now already has Kind Local, so ToLocalTime returns the same value.
                    cmd.Parameters.AddWithValue("@LastEditedDate", Utility.ConvertToUnixTime(DateTime.Now.ToLocalTime()));
                    cmd.Parameters.AddWithValue("@IsEnabled", fileData.IsEnabled);
                    cmd.Parameters.AddWithValue("@SongId", fileData.SongId);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }
        }
        /// <summary>
        /// Stores the pitch contact fields on the song row itself, with SentTo, ReferredBy and
        /// Notes encoded and DateSent as Unix time or NULL. The tbl_PitchesDetails rows are handled
        /// by the overload that takes PitchesDetails.
        /// </summary>
        public void UpdatePitchesDataInDB(MusicFileData fileData)
        {
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                var sentTo = Encrypt(fileData.SentTo);
                var referredBy = Encrypt(fileData.ReferredBy);
                var notes = Encrypt(fileData.Notes);

                // Only these four columns change; the pitch status codes are written by
                // UpdateDataInDB instead.
                string query = "UPDATE tbl_MusicFilesData SET " +
                               " SentTo = @SentTo, " +
                               "ReferredBy = @ReferredBy, " +
                               "Notes = @Notes, " +
                               "DateSent = @DateSent " +
                               "WHERE Id = @SongId;";

                using (SQLiteCommand cmd = new SQLiteCommand(query, currentAppManager.con))
                {
                    cmd.Parameters.AddWithValue("@SentTo", sentTo);
                    cmd.Parameters.AddWithValue("@ReferredBy", referredBy);
                    cmd.Parameters.AddWithValue("@Notes", notes);
                    cmd.Parameters.AddWithValue("@DateSent", fileData.DateSent.HasValue ? Utility.ConvertToUnixTime(fileData.DateSent.Value) : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@SongId", fileData.SongId);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    currentAppManager.CloseConnection();
                }
            }
        }


        /// <summary>
        /// Sets the AssociatedWithPitch flag of one song inside a transaction on a private
        /// connection and returns ExecuteNonQuery2's result. The commit runs even when that result
        /// is false; an exception while opening or starting the transaction also gives false.
        /// </summary>
        public async Task<bool> UpdateMusicDataForPitch(MusicFileData fileData)
        {
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        string commandText = $"UPDATE tbl_MusicFilesData SET " +
                                             $"AssociatedWithPitch = {fileData.AssociatedWithPitch} " +
                                             $"WHERE ID = '{fileData.SongId}'";

                        // ExecuteNonQuery2 reports only whether an exception occurred, so true
                        // does not tell whether a row with that ID existed.
                        var res = await currentAppManager.ExecuteNonQuery2(commandText);

                        transaction.Commit();
                        return res;
                    }
                }
            }

            catch (Exception e)
            {
                return false;
            }

            finally
            {
                currentAppManager?.CloseConnection();
            }

        }

        /// <summary>
        /// Adds a new pitch row for a song with DateSent set to now, empty contact fields and zero
        /// status codes. Schema setup runs first on this instance's con, which must already be
        /// open; the insert then runs on a separate private connection inside a transaction. The
        /// inner catch rolls back and returns false, the outer one covers failures while opening or
        /// starting the transaction, and finally closes the private connection in every case.
        /// </summary>
        public async Task<bool> AddPitchDetails(MusicFileData musicFileData)
        {
            SqliteManager currentAppManager = null;
            try
            {
                await CreateTblPitchesDetailsIfNotAvailable();
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        try
                        {

                            // Taken once so the stored DateSent is the moment the pitch row is
                            // created.
                            long currentTimestamp = Utility.ConvertToUnixTime(DateTime.Now);


                            cmd.CommandText = @"
                        INSERT INTO tbl_PitchesDetails 
                        (MusicId, FileName,DateSent, SentTo, ReferredBy, Response, Followup, otherDetails, Notes)
                        VALUES 
                        (@MusicId, @FileName,@DateSent, @SentTo, @ReferredBy, @Response, @Followup, @otherDetails, @Notes);
                    ";

                            // MusicId links the pitch to its song's Id in tbl_MusicFilesData; the
                            // song's FileName is copied in encoded form.
                            cmd.Parameters.AddWithValue("@MusicId", musicFileData.SongId);
                            cmd.Parameters.AddWithValue("@FileName", Encrypt(musicFileData.FileName));
                            cmd.Parameters.AddWithValue("@DateSent", currentTimestamp);
                            // Encrypt("") returns "", so these columns start as empty strings
                            // rather than NULL.
                            cmd.Parameters.AddWithValue("@SentTo", Encrypt(""));
                            cmd.Parameters.AddWithValue("@ReferredBy", Encrypt(""));
                            cmd.Parameters.AddWithValue("@Response", 0);
                            cmd.Parameters.AddWithValue("@Followup", 0);
                            cmd.Parameters.AddWithValue("@otherDetails", 0);
                            cmd.Parameters.AddWithValue("@Notes", Encrypt(""));

                            await cmd.ExecuteNonQueryAsync();
                            transaction.Commit();

                            return true;
                        }
                        catch (Exception e)
                        {
                            // Rolling back undoes the insert if it failed after starting, so no
                            // half-made pitch is left behind.
                            transaction.Rollback();
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }
        }

        /// <summary>
        /// Updates one tbl_PitchesDetails row, found by PitchId, with encoded text and the status
        /// codes. Errors are swallowed and nothing is returned, so callers cannot tell whether a
        /// row matched.
        /// </summary>
        public async Task UpdatePitchesDataInDB(PitchesDetails details)
        {
            SqliteManager mgr = null;
            try
            {
                mgr = new SqliteManager(AppInfo.AppDbFilePath);
                mgr.OpenConnection();

                // This schema check runs on this instance's con, while the update below uses
                // mgr.con.
                await CreateTblPitchesDetailsIfNotAvailable();

                var sentTo = Encrypt(details.SentTo);
                var referredBy = Encrypt(details.ReferredBy);
                var notes = Encrypt(details.Notes);
                var query = "UPDATE tbl_PitchesDetails SET " +
                "SentTo = @SentTo," +
                "ReferredBy = @ReferredBy," +
                "Notes = @Notes," +
                "DateSent = @DateSent," +
                "Response = @Response," +
                "Followup = @Followup," +
                "otherDetails = @OtherDetails " +
                "WHERE PitchId = @Id";
                using (SQLiteCommand cmd = new SQLiteCommand(query, mgr.con))
                {
                    cmd.Parameters.AddWithValue("@SentTo", sentTo);
                    cmd.Parameters.AddWithValue("@ReferredBy", referredBy);
                    cmd.Parameters.AddWithValue("@Notes", notes);
                    // A null DateSent is stored as NULL, which GetPitchesDetails reads back as
                    // null.
                    cmd.Parameters.AddWithValue("@DateSent", details.DateSent.HasValue ? Utility.ConvertToUnixTime(details.DateSent.Value) : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Response", details.songResponse);
                    cmd.Parameters.AddWithValue("@Followup", details.songFollowupDetails);
                    cmd.Parameters.AddWithValue("@OtherDetails", details.otherDetails);
                    cmd.Parameters.AddWithValue("@Id", details.PitcheId);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                mgr?.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the pitch with the given id, or null when none exists or reading fails. NULL
        /// numeric columns become 0 and NULL text columns become empty strings.
        /// </summary>
        public PitchesDetails GetPitchesDetailsById(int pitchId)
        {
            PitchesDetails pitch = null;
            SqliteManager manager = null;

            try
            {
                manager = new SqliteManager(AppInfo.AppDbFilePath);
                manager.OpenConnection();

                using (var cmd = new SQLiteCommand(@"
            SELECT *
            FROM tbl_PitchesDetails
            WHERE PitchId = @PitchId;
        ", manager.con))
                {
                    cmd.Parameters.AddWithValue("@PitchId", pitchId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The ?? "" guards only apply when Decrypt itself returns null,
                            // because a NULL column already arrives as an empty string.
                            pitch = new PitchesDetails
                            {
                                PitcheId = reader["PitchId"] != DBNull.Value ? Convert.ToInt32(reader["PitchId"]) : 0,
                                MusicId = reader["MusicId"] != DBNull.Value ? Convert.ToInt32(reader["MusicId"]) : 0,
                                FileName = reader["FileName"] != DBNull.Value ? Decrypt(reader["FileName"].ToString()) : "",
                                DateSent = reader["DateSent"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateSent"])),
                                SentTo = Decrypt(reader["SentTo"]?.ToString()) ?? "",
                                ReferredBy = Decrypt(reader["ReferredBy"]?.ToString()) ?? "",
                                Notes = Decrypt(reader["Notes"]?.ToString()) ?? "",
                                songResponse = reader["Response"] != DBNull.Value ? Convert.ToInt32(reader["Response"]) : 0,
                                songFollowupDetails = reader["Followup"] != DBNull.Value ? Convert.ToInt32(reader["Followup"]) : 0,
                                otherDetails = reader["otherDetails"] != DBNull.Value ? Convert.ToInt32(reader["otherDetails"]) : 0
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                manager?.CloseConnection();
            }

            return pitch;
        }

        /// <summary>
        /// Returns every pitch row of every song; a caller that needs the pitches of one song
        /// filters on MusicId. The read runs inside a transaction, and on a read error the inner
        /// catch rolls back while the rows collected so far are still returned.
        /// </summary>
        public async Task<List<PitchesDetails>> GetPitchesDetails()
        {
            List<PitchesDetails> pitchList = new List<PitchesDetails>();
            SqliteManager currentAppManager = null;

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                await CreateTblPitchesDetailsIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        try
                        {
                            cmd.CommandText = @"
                        SELECT *
                        FROM tbl_PitchesDetails;
                    ";

                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Built field by field with the same defaults as
                                    // GetPitchesDetailsById: 0 for NULL numbers, "" for NULL text.
                                    PitchesDetails record = new PitchesDetails
                                    {
                                        PitcheId = reader["PitchId"] != DBNull.Value ? Convert.ToInt32(reader["PitchId"]) : 0,
                                        MusicId = reader["MusicId"] != DBNull.Value ? Convert.ToInt32(reader["MusicId"]) : 0,
                                        FileName = reader["FileName"] != DBNull.Value ? Decrypt(reader["FileName"].ToString()) : "",
                                        DateSent = reader["DateSent"] == DBNull.Value? (DateTime?)null: Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateSent"])),
                                        SentTo = Decrypt(reader["SentTo"]?.ToString()) ?? "",
                                        ReferredBy = Decrypt(reader["ReferredBy"]?.ToString()) ?? "",
                                        Notes = Decrypt(reader["Notes"]?.ToString()) ?? "",
                                        songResponse = reader["Response"] != DBNull.Value ? Convert.ToInt32(reader["Response"]) : 0,
                                        songFollowupDetails = reader["Followup"] != DBNull.Value ? Convert.ToInt32(reader["Followup"]) : 0,
                                        otherDetails = reader["otherDetails"] != DBNull.Value ? Convert.ToInt32(reader["otherDetails"]) : 0
                                    };

                                    pitchList.Add(record);
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return pitchList;
        }

        /// <summary>
        /// Deletes one song row by Id on this instance's con; version rows that point at it are
        /// removed separately by DeleteVersionDetailsAsync. True means the statement ran, even when
        /// no row had that Id.
        /// </summary>
        public async Task<bool> DeleteSongDetailsAsync(int songId)
        {
            var res = false;
            try
            {
                var commandText = @"DELETE FROM tbl_MusicFilesData WHERE Id = @SongId";
                var parameters = new Dictionary<string, object>
                {
                    { "@SongId", songId }
                };
                res = await ExecuteNonQuerywithparams(commandText, parameters);
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Deletes every version row whose MusicID equals songId, which removes all versions of
        /// that song at once.
        /// </summary>
        public async Task<bool> DeleteVersionDetailsAsync(int songId)
        {
            var res = false;
            try
            {
                var commandText = @"DELETE FROM tbl_MusicVersionData WHERE MusicID = @SongId";
                var parameters = new Dictionary<string, object>
                {
                    { "@SongId", songId }
                };
                res = await ExecuteNonQuerywithparams(commandText, parameters);
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Deletes a single version row by its own Id, unlike DeleteVersionDetailsAsync, which
        /// matches the parent song's MusicID.
        /// </summary>
        public async Task<bool> DeleteVersionSongDetailsAsync(int songId)
        {
            var res = false;
            try
            {
                var commandText = @"DELETE FROM tbl_MusicVersionData WHERE Id = @SongId";
                var parameters = new Dictionary<string, object>
                {
                    { "@SongId", songId }
                };
                res = await ExecuteNonQuerywithparams(commandText, parameters);
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Runs a complete statement string on con and returns true whenever no exception was
        /// thrown, however many rows changed. When a transaction is open on con, the statement runs
        /// inside it.
        /// </summary>
        public async Task<bool> ExecuteNonQuery2(string Query)
        {
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(Query, con))
                {
                    await command.ExecuteNonQueryAsync();
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// TaggedSongs holds the tagged song ids as text, which GetAlbumData parses as a
        /// comma-separated list; CreatedOnDt and UpdatedOnDt are integer columns.
        /// </summary>
        public bool CreateTblAlbumDataIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_AlbumData` (ID             INTEGER PRIMARY KEY AUTOINCREMENT,`AlbumTitle`	TEXT,`ImageUrl`	TEXT,`Description`	TEXT,Year       	INT,SortIndex     	INT,'TaggedSongs' 	Text,CreatedOnDt	INT, UpdatedOnDt  INT);";

                return ExecuteNonQuery(commandText);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads every album on a private connection. Columns are read by position in the SELECT
        /// list, so reordering that list means changing the ordinals below. Year, SortIndex and
        /// ImageUrl have no NULL check, so a NULL there throws, and the albums read so far are
        /// returned.
        /// </summary>
        public List<AlbumInfo> GetAlbumData()
        {
            List<AlbumInfo> filesList = new List<AlbumInfo>();
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    cmd.CommandText = "SELECT AlbumTitle,Description,Year,SortIndex,TaggedSongs,ID,CreatedOnDt,UpdatedOnDt,ImageUrl FROM tbl_AlbumData;";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var album = new AlbumInfo();
                            // Ordinal 5 is ID, the sixth name in the SELECT list.
                            album.AlbumId = reader.GetInt32(5);
                            album.AlbumTitle = reader.IsDBNull(0) ? null : reader.GetString(0);
                            album.Description = reader.IsDBNull(1) ? null : reader.GetString(1);
                            album.Year = reader.GetInt32(2);
                            album.SortIndex = reader.GetInt32(3);
                            // Ordinal 8 is ImageUrl, which InsertAlbumImage stores as given
                            // without encoding, so it is read back unchanged.
                            album.ImageUrl = reader.GetString(8);


                            // Square brackets are removed and the rest split on commas, and a
                            // piece is kept only if int.TryParse accepts it, which allows
                            // surrounding spaces: "[4, 9,x]" gives 4 and 9. An empty string or
                            // "[]" gives an empty list, as does NULL through the else branch.
                            string taggedSongsJson = reader.IsDBNull(4) ? null : reader.GetString(4);

                            if (taggedSongsJson != null)
                            {
                                taggedSongsJson = taggedSongsJson.Replace("[", "").Replace("]", "");
                                var stringIds = taggedSongsJson.Split(',');
                                var intIds = new List<int>();

                                foreach (var idStr in stringIds)
                                {
                                    int id;
                                    if (int.TryParse(idStr, out id))
                                    {
                                        intIds.Add(id);
                                    }
                                }
                                album.TaggedSong = intIds;
                            }
                            else
                            {
                                album.TaggedSong = new List<int>();
                            }
                            filesList.Add(album);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }
            return filesList;
        }

        /// <summary>
        /// Synchronous counterpart of ExecuteNonQuery2 used by the schema methods: true when the
        /// statement ran on con without an exception, false otherwise, including when con is
        /// closed.
        /// </summary>
        public bool ExecuteNonQuery(string Query)
        {
            try
            {
                using (var command = new SQLiteCommand(Query, con))
                {
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Binds each dictionary entry by name with AddWithValue and runs the statement on con; a
        /// null dictionary runs it with no parameters. It contains no await, so the work is done
        /// before the task is returned. Like ExecuteNonQuery2 it returns true whenever no exception
        /// occurred, including when no row changed.
        /// </summary>
        public async Task<bool> ExecuteNonQuerywithparams(string query, Dictionary<string, object> parameters = null)
        {
            try
            {
                using (var cmd = new SQLiteCommand(query, con))
                {
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            cmd.Parameters.AddWithValue(param.Key, param.Value);
                        }
                    }

                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Treats the file as usable only when tbl_MusicFilesData exists and holds at least one
        /// row. An empty song table, a missing table (ExecuteQuery returns null) or a row count
        /// above 32767, which overflows Convert.ToInt16 and is caught, all give false.
        /// </summary>
        public bool CheckIfValidDatabase()
        {
            bool validdb = false;
            try
            {
                string commandText = "SELECT COUNT(*) FROM tbl_MusicFilesData";
                using (DataTable dt = this.ExecuteQuery(commandText))
                {
                    // COUNT(*) returns exactly one row with one value, so the chain of checks
                    // first rules out a null result and then tests that value.
                    if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0) && (dt.Rows[0].ItemArray != null) && (dt.Rows[0].ItemArray.Length == 1) && (Convert.ToInt16(dt.Rows[0].ItemArray[0]) > 0))
                    {
                        validdb = true;
                    }
                }
            }
            catch (Exception e)
            {
                validdb = false;
            }
            return validdb;
        }

        /// <summary>
        /// COUNT(*) always produces one row, so this returns true whenever tbl_Settings exists and
        /// can be queried, even when it holds no settings row; only a missing table or a failed
        /// query, where ExecuteQuery returns null, gives false.
        /// </summary>
        public bool CheckIfValidSettingsTableInDatabase()
        {
            bool validdb = false;
            try
            {
                string commandText = "SELECT COUNT(*) FROM tbl_Settings";
                using (DataTable dt = this.ExecuteQuery(commandText))
                {
                    if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                    {
                        validdb = true;
                    }
                }
            }
            catch (Exception e)
            {
                validdb = false;
            }
            return validdb;
        }

        /// <summary>
        /// Inserts one new song on con, including Mood1 and Mood2. ISRC, Cowriters, DateImported
        /// and the pitch columns are left out of the insert and start as NULL. How a null
        /// DateRecorded is stored is up to Utility.SetDateInUnixTimeStamp.
        /// </summary>
        public async Task<bool> AddSongDetails(MusicFileData song)
        {
            bool res = false;
            try
            {
                var songName = Encrypt(song.FileName);

                // As in the other writers, only the file name is kept; readers put
                // AppInfo.AppSongDir in front of it.
                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);
                var cloudFileId = Encrypt(song.CloudFileId);
                var lyrics = Encrypt(song.Lyrics);
                var comments = Encrypt(song.Comments);
                var style = Encrypt(song.Style);
                var query = "INSERT INTO tbl_MusicFilesData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Mood1, Mood2, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, IsEnabled) " +
                    "VALUES(@FileName, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo,@Mood1 , @Mood2,@Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateRecorded, @IsEnabled);";

                var parameters = new Dictionary<string, object>
                {
                    {"@FileName",songName },
                    {"@FilePath",encryptedFileName },
                    {"@CloudFileId",cloudFileId },
                    {"@MetaYear", song.MetaYear},
                    {"@Lyrics",lyrics },
                    {"@Comments",comments },
                    {"@Style",style },
                    {"@Tempo",song.Tempo },
                    {"@Mood1",song.Mood1 },
                    {"@Mood2",song.Mood2 },
                    {"@Rating",song.Rating},
                    {"@CompletedStatus", song.CompletedStatus},
                    {"@RecordingStatus", song.RecordingStatus},
                    {"@CopyrightStatus",song.CopyrightStatus },
                    {"@RegisteredWithPro", song.RegisteredWithPro},
                    {"@DateRecorded",Utility.SetDateInUnixTimeStamp(song.DateRecorded)},
                    {"@IsEnabled",song.IsEnabled }
                };
                res = await this.ExecuteNonQuerywithparams(query, parameters);

            }
            catch (Exception e)
            {
            }
            return res;

        }

        /// <summary>
        /// Reads every settings row by ordinal and returns one Configuration per row. Ordinals
        /// follow the SELECT list, so the list and the indexes below must change together. GetInt32
        /// and GetBoolean on columns 3 to 7 have no NULL check, so a NULL there throws and the list
        /// built so far is returned.
        /// </summary>
        public List<Configuration> GetsettingDataFromDB()
        {

            List<Configuration> _settingsList = new List<Configuration>();
            SqliteManager currentAppManager = null;
            try
            {



                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    cmd.CommandText = "SELECT DefaultMic,DefaultSpeaker,IsFirstStart,ConnectedCloudDrive,LastSyncDt,AutoUpdate,SongAutoPlay,IsAutoSyncEnabled,AutoSyncDurationInMins,DbVersion,CloudDriveEmail,UserEmail,UserId,UserFullName,Token,LastDbBackupCreated,IsDbBackupOn FROM tbl_Settings;";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {



                            var settings = new Configuration();
                            settings.DefaultMic = reader.IsDBNull(0) ? null : reader.GetString(0);
                            settings.DefaultSpeaker = reader.IsDBNull(1) ? null : reader.GetString(1);
                            settings.IsFirstStart = reader.IsDBNull(2);
                            // 1, 2 and 3 select the three cloud drive options; 0 or any other
                            // value means no drive is connected.
                            var getOption = reader.GetInt32(3);
                            if (getOption == 1)
                            {
                                settings.ConnectedCloudDrive = CloudDriveOptions.GoogleDrive;
                            }
                            else if (getOption == 2)
                            {
                                settings.ConnectedCloudDrive = CloudDriveOptions.DropBox;
                            }
                            else if (getOption == 3)
                            {
                                settings.ConnectedCloudDrive = CloudDriveOptions.OneDrive;
                            }
                            else
                            {
                                settings.ConnectedCloudDrive = CloudDriveOptions.None;
                            }

                            // The stored value counts seconds from the Unix epoch built on the
                            // next line, so 86400 gives exactly one day after it; the resulting
                            // DateTime has Kind Utc.
                            long unixTimestamp = reader.GetInt32(4);
                            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimestamp);
                            settings.LastSyncDt = dateTime;
                            // These flags are read with GetBoolean on INT columns written from
                            // bool parameters by UpdatePreviousSetting.
                            settings.AutoAppUpdate = reader.GetBoolean(5);
                            settings.SongAutoPlay = reader.GetBoolean(6);
                            settings.IsAutoSyncEnabled = reader.GetBoolean(7);
                            // A NULL sync interval reads as 0 minutes.
                            settings.AutoSyncDurationInMins = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
                            // Missing account and token text reads as an empty string rather than
                            // null, unlike the device names above.
                            settings.CloudDriveEmail = reader.IsDBNull(10) ? "" : reader.GetString(10);
                            settings.UserEmail = reader.IsDBNull(11) ? "" : reader.GetString(11);
                            settings.UserId = reader.IsDBNull(12) ? "" : reader.GetString(12);
                            settings.UserFullName = reader.IsDBNull(13) ? "" : reader.GetString(13);
                            settings.Token = reader.IsDBNull(14) ? "" : reader.GetString(14);

                            // The column is TEXT, so the value is read as a string. A NULL passes
                            // a null string to Convert.ToInt32, which returns 0, so a missing
                            // backup time becomes the epoch itself rather than an error.
                            var lastDbBackupCreatedValue = Convert.ToInt32( reader.IsDBNull(15) ? null : reader.GetString(15));
                            var lastDbBackupCreatedDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(lastDbBackupCreatedValue);
                            settings.LastDbBackupCreatedOn = lastDbBackupCreatedDateTime;

                            
                            // Only 1 and 0 set the flag explicitly; any other number leaves
                            // IsDbBackupOn as Configuration starts it, and NULL means off.
                            if (!reader.IsDBNull(16))
                            {
                                var isDbBackUpOn = Convert.ToInt32(reader.GetValue(16));
                                if (isDbBackUpOn == 1)
                                {
                                    settings.IsDbBackupOn = true;
                                }
                                else if (isDbBackUpOn == 0)
                                {
                                    settings.IsDbBackupOn = false;
                                }
                            }
                            else
                            {
                                settings.IsDbBackupOn = false;
                            }
                            _settingsList.Add(settings);

                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (currentAppManager != null)
                {
                    currentAppManager.CloseConnection();
                }
            }
            return _settingsList;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the settings table is empty, the value is NULL, the text
        /// does not parse, or the query fails; otherwise it returns the stored Unix seconds
        /// converted by Utility.ConvertFromUnixTimeToDT. Only the first settings row is read.
        /// </summary>
        public DateTime GetLastDbBackupCreatedFromDB()
        {
            DateTime lastDbBackupCreated = DateTime.MinValue;
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    cmd.CommandText = "SELECT LastDbBackupCreated FROM tbl_Settings;";
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            var value = reader.GetString(0);
                            if (value.EndsWith(".0")) // Remove trailing ".0"
                            {
                                // A value such as "12345.0" becomes "12345" here, because
                                // long.TryParse rejects a decimal point.
                                value = value.Substring(0, value.Length - 2);
                            }

                            // A value that still does not parse leaves the result at
                            // DateTime.MinValue.
                            if (long.TryParse(value, out long unixTimestamp))
                            {
                                lastDbBackupCreated = Utility.ConvertFromUnixTimeToDT(unixTimestamp);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }
            return lastDbBackupCreated;
        }

        /// <summary>
        /// Rewrites the user-editable fields of one song on con, including ISRC, Cowriters and both
        /// mood values, and sets LastEditedDate from the caller's LastEdited. MetaYear, the import
        /// and recording dates, IsEnabled and the pitch columns keep their stored values. Returns
        /// true only when a row with SongId exists.
        /// </summary>
        public bool UpdateSongDetails(MusicFileData song)
        {
            bool res = false;
            try
            {
                var songName = Encrypt(song.FileName);

                // Only the file name is stored, so the caller's FilePath may be a full path.
                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);
                var cloudFileId = Encrypt(song.CloudFileId);
                var lyrics = Encrypt(song.Lyrics);
                var comments = Encrypt(song.Comments);
                var style = Encrypt(song.Style);
                var isrc = Encrypt(song.ISRC);
                var cowriters = Encrypt(song.Cowriters);

                using (var cmd = new SQLiteCommand("UPDATE tbl_MusicFilesData SET " +
                    "FileName = @FileName, " +
                    "FileName = @FileName, " +
                    "FilePath = @FilePath, " +
                    "CloudFileId = @CloudFileId, " +
                    "ISRC = @ISRC," +
                    "Lyrics = @Lyrics, " +
                    "Comments = @Comments, " +
                    "Style = @Style, " +
                    "Tempo = @Tempo, " +
                    "Mood1 = @Mood1, " +
                    "Mood2 = @Mood2, " +
                    "Cowriters = @Cowriters," +
                    "Rating = @Rating, " +
                    "CompletedStatus = @CompletedStatus, " +
                    "RecordingStatus = @RecordingStatus, " +
                    "CopyrightStatus = @CopyrightStatus, " +
                    "RegisteredWithPro = @RegisteredWithPro, " +
                    "LastEditedDate = @LastEditedDate " +
                    "WHERE ID = @SongId", this.con))
                {
                    cmd.Parameters.AddWithValue("@FileName", songName);
                    cmd.Parameters.AddWithValue("@FilePath", encryptedFileName);
                    cmd.Parameters.AddWithValue("@ISRC", isrc);
                    cmd.Parameters.AddWithValue("@CloudFileId", cloudFileId);
                    cmd.Parameters.AddWithValue("@Lyrics", lyrics);
                    cmd.Parameters.AddWithValue("@Comments", comments);
                    cmd.Parameters.AddWithValue("@Style", style);
                    cmd.Parameters.AddWithValue("@Tempo", song.Tempo);
                    cmd.Parameters.AddWithValue("@Cowriters", cowriters);
                    cmd.Parameters.AddWithValue("@Mood1", song.Mood1);
                    cmd.Parameters.AddWithValue("@Mood2", song.Mood2);
                    cmd.Parameters.AddWithValue("@Rating", song.Rating);
                    cmd.Parameters.AddWithValue("@CompletedStatus", song.CompletedStatus);
                    cmd.Parameters.AddWithValue("@RecordingStatus", song.RecordingStatus);
                    cmd.Parameters.AddWithValue("@CopyrightStatus", song.CopyrightStatus);
                    cmd.Parameters.AddWithValue("@RegisteredWithPro", song.RegisteredWithPro);
                    // The caller decides the edit time here, unlike UpdateVersionSongDetails,
                    // which uses the current time.
                    cmd.Parameters.AddWithValue("@LastEditedDate", Utility.SetDateInUnixTimeStamp(song.LastEdited));
                    cmd.Parameters.AddWithValue("@SongId", song.SongId);

                    // ExecuteNonQuery returns the number of changed rows, so true means a row with
                    // that ID existed.
                    res = cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Same shape as UpdateSongDetails for a version row, matched on VersionSongId.
        /// LastEditedDate is stamped with the current time rather than taken from the object, and
        /// MetaYear, sentTo and changes keep their stored values.
        /// </summary>
        public bool UpdateVersionSongDetails(MusicApp.Models.VersionModel.VersionData song)
        {
            bool res = false;
            try
            {
                var songName = Encrypt(song.FileName);

                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);
                var cloudFileId = Encrypt(song.CloudFileId);
                var lyrics = Encrypt(song.Lyrics);
                var comments = Encrypt(song.Comments);
                var style = Encrypt(song.Style);

                using (var cmd = new SQLiteCommand("UPDATE tbl_MusicVersionData SET " +
                    "FileName = @FileName, " +
                    "FilePath = @FilePath, " +
                    "CloudFileId = @CloudFileId, " +
                    "Lyrics = @Lyrics, " +
                    "Comments = @Comments, " +
                    "Style = @Style, " +
                    "Tempo = @Tempo, " +
                    "Rating = @Rating, " +
                    "CompletedStatus = @CompletedStatus, " +
                    "RecordingStatus = @RecordingStatus, " +
                    "CopyrightStatus = @CopyrightStatus, " +
                    "RegisteredWithPro = @RegisteredWithPro, " +
                    "LastEditedDate = @LastEditedDate " +
                    "WHERE ID = @SongId", this.con))
                {
                    cmd.Parameters.AddWithValue("@FileName", songName);
                    cmd.Parameters.AddWithValue("@FilePath", encryptedFileName);
                    cmd.Parameters.AddWithValue("@CloudFileId", cloudFileId);
                    cmd.Parameters.AddWithValue("@Lyrics", lyrics);
                    cmd.Parameters.AddWithValue("@Comments", comments);
                    cmd.Parameters.AddWithValue("@Style", style);
                    cmd.Parameters.AddWithValue("@Tempo", song.Tempo);
                    cmd.Parameters.AddWithValue("@Rating", song.Rating);
                    cmd.Parameters.AddWithValue("@CompletedStatus", song.CompletedStatus);
                    cmd.Parameters.AddWithValue("@RecordingStatus", song.RecordingStatus);
                    cmd.Parameters.AddWithValue("@CopyrightStatus", song.CopyrightStatus);
                    cmd.Parameters.AddWithValue("@RegisteredWithPro", song.RegisteredWithPro);
                    // Unlike UpdateSongDetails, the edit time is always the moment of the update.
                    cmd.Parameters.AddWithValue("@LastEditedDate", Utility.SetDateInUnixTimeStamp(DateTime.Now));
                    cmd.Parameters.AddWithValue("@SongId", song.VersionSongId);

                    res = cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Writes email, activation date, licence type and trial count to the tbl_License row whose
        /// Key equals data.incrypkey. The key and the other values are stored exactly as given,
        /// without Encrypt. Returns true when at least one row matched; rows are not created here.
        /// </summary>
        public bool UpdateLicenseDetails(MusicApp.Models.TrialDetailsModel.TrialUserDetails data)
        {
            bool res = false;
            try
            {
                using (var cmd = new SQLiteCommand(
                    "UPDATE tbl_License SET " +
                    "Email = @Email, " +
                    "Key = @Key, " +
                    "Actication_Date = @Actication_Date, " +
                    "License_Type = @License_Type, " +
                    "TrialLicence_Count = @TrialLicence_Count " +
                    "WHERE Key = @Key;",
                    this.con))
                {
                    cmd.Parameters.AddWithValue("@Email", data.email);
                    cmd.Parameters.AddWithValue("@Key", data.incrypkey);
                    cmd.Parameters.AddWithValue("@Actication_Date", data.InstallDt);
                    cmd.Parameters.AddWithValue("@License_Type", data.Licence_Type);
                    cmd.Parameters.AddWithValue("@TrialLicence_Count", data.TrialLicence_Count);

                    res = cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                res = false;
            }
            return res;
        }



        /// <summary>
        /// Replaces TaggedSongs for every album whose stored AlbumTitle equals the Encrypt form of
        /// the given title, so only rows whose title was stored through Encrypt can match. Unlike
        /// most members it opens con itself when needed and closes it in finally, leaving this
        /// instance's connection closed afterwards.
        /// </summary>
        public bool UpdateAlbumDetails(string AlbumTitle, string TaggedSongs)
        {
            bool res = false;
            try
            {
                var encryptedAlbumName = Encrypt(AlbumTitle);

                // Ensure the connection is open
                if (con.State != System.Data.ConnectionState.Open)
                {
                    con.Open();
                }

                // SQL Query with Transaction
                string query = "UPDATE tbl_AlbumData SET TaggedSongs = @TaggedSongs WHERE AlbumTitle = @AlbumTitle;";

                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    // The command is tied to the transaction explicitly; a failure before Commit
                    // disposes the transaction, which rolls the update back.
                    using (var command = new SQLiteCommand(query, con, transaction))
                    {
                        command.Parameters.AddWithValue("@AlbumTitle", encryptedAlbumName);
                        // Stored as given; GetAlbumData expects a comma-separated id list,
                        // optionally wrapped in square brackets.
                        command.Parameters.AddWithValue("@TaggedSongs", TaggedSongs);

                        res = command.ExecuteNonQuery() > 0;
                    }

                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Closes con even when the caller had it open before the call, so later members
                // that use con directly need it reopened.
                if (con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Finds rows by the encoded file name rather than by Id, so every song row that stores the
        /// same file name gets the new lyrics. Returns true if at least one row matched.
        /// </summary>
        public bool UpdateOnlySongLyrics(MusicFileData song)
        {
            bool res = false;
            try
            {


                var lyrics = Encrypt(song.Lyrics);
                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);

                using (var cmd = new SQLiteCommand("UPDATE tbl_MusicFilesData SET " +
                                                   "Lyrics = @Lyrics, LastEditedDate = @LastEditedDate " +
                                                   "WHERE FilePath = @FilePath", this.con))
                {


                    cmd.Parameters.AddWithValue("@Lyrics", lyrics);
                    // LastEditedDate comes from the caller's object, converted by
                    // Utility.SetDateInUnixTimeStamp.
                    cmd.Parameters.AddWithValue("@LastEditedDate", Utility.SetDateInUnixTimeStamp(song.LastEdited));
                    cmd.Parameters.AddWithValue("@FilePath", encryptedFileName);

                    res = cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Convert.ToInt16 turns the flag into 1 or 0 before it is placed in the statement, giving
        /// for example UPDATE tbl_MusicFilesData SET IsEnabled=0 WHERE Id=12. The result comes from
        /// ExecuteNonQuery, so true does not mean a row matched.
        /// </summary>
        public bool UpdateOnlyIsEnabledStatus(MusicFileData song)
        {
            bool res = false;
            try
            {

                string query = "UPDATE tbl_MusicFilesData SET IsEnabled=" + string.Format("{0} ", Convert.ToInt16(song.IsEnabled)) + string.Format("WHERE Id={0}", song.SongId);
                res = ExecuteNonQuery(query);

            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Inserts a new version row for song MusicId from a MusicFileData, stamping DateRecorded
        /// with the current time. On success it stamps the parent song's LastEditedDate through the
        /// private UpdateSongDetails(int), whose result is not checked, so true reflects the insert
        /// alone.
        /// </summary>
        public async Task<bool> AddSongVersionDetails(MusicFileData song, int MusicId)
        {
            bool res = false;
            try
            {
                var songName = Encrypt(song.FileName);

                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);
                var cloudFileId = Encrypt(song.CloudFileId);
                var lyrics = Encrypt(song.Lyrics);
                var comments = Encrypt(song.Comments);
                var style = Encrypt(song.Style);
                // LastEditedDate is not part of this insert, so the new version row starts with
                // NULL there.
                var query = "INSERT INTO tbl_MusicVersionData (FileName, MusicID, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, IsEnabled) " +
                    "VALUES(@FileName, @MusicID, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo, @Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateRecorded, @IsEnabled);";

                var parameters = new Dictionary<string, object>
                {
                    {"@FileName",songName },
                    {"@MusicID",MusicId },
                    {"@FilePath",encryptedFileName },
                    {"@CloudFileId",cloudFileId },
                    {"@MetaYear", song.MetaYear},
                    {"@Lyrics",lyrics },
                    {"@Comments",comments },
                    {"@Style",style },
                    {"@Tempo",song.Tempo },
                    {"@Rating",song.Rating},
                    {"@CompletedStatus", song.CompletedStatus},
                    {"@RecordingStatus", song.RecordingStatus},
                    {"@CopyrightStatus",song.CopyrightStatus },
                    {"@RegisteredWithPro", song.RegisteredWithPro},
                    {"@DateRecorded",Utility.SetDateInUnixTimeStamp(DateTime.Now)},
                    {"@IsEnabled",song.IsEnabled }
                };
                res = await this.ExecuteNonQuerywithparams(query, parameters);
                if (res)
                {
                    // The int argument selects the private overload, which only stamps the
                    // parent's LastEditedDate; the public UpdateSongDetails takes a MusicFileData.
                    this.UpdateSongDetails(MusicId);
                }
            }
            catch (Exception e)
            {
            }
            return res;

        }

        /// <summary>
        /// Same as AddSongVersionDetails but takes a VersionData and also sets the version's own
        /// LastEditedDate, so a version added here has both dates filled with the current time.
        /// </summary>
        public async Task<bool> AddNewSongVersionDetails(MusicApp.Models.VersionModel.VersionData song, int MusicId)
        {
            bool res = false;
            try
            {
                var songName = Encrypt(song.FileName);

                var fileName = Path.GetFileName(song.FilePath);
                var encryptedFileName = Encrypt(fileName);
                var cloudFileId = Encrypt(song.CloudFileId);
                var lyrics = Encrypt(song.Lyrics);
                var comments = Encrypt(song.Comments);
                var style = Encrypt(song.Style);
                var query = "INSERT INTO tbl_MusicVersionData (FileName, MusicID, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded, LastEditedDate, IsEnabled) " +
                    "VALUES(@FileName, @MusicID, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo, @Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateRecorded,@LastEditedDate , @IsEnabled);";

                var parameters = new Dictionary<string, object>
                {
                    {"@FileName",songName },
                    {"@MusicID",MusicId },
                    {"@FilePath",encryptedFileName },
                    {"@CloudFileId",cloudFileId },
                    {"@MetaYear", song.MetaYear},
                    {"@Lyrics",lyrics },
                    {"@Comments",comments },
                    {"@Style",style },
                    {"@Tempo",song.Tempo },
                    {"@Rating",song.Rating},
                    {"@CompletedStatus", song.CompletedStatus},
                    {"@RecordingStatus", song.RecordingStatus},
                    {"@CopyrightStatus",song.CopyrightStatus },
                    {"@RegisteredWithPro", song.RegisteredWithPro},
                    {"@DateRecorded",Utility.SetDateInUnixTimeStamp(DateTime.Now)},
                    {"@LastEditedDate",Utility.SetDateInUnixTimeStamp(DateTime.Now)},
                     {"@IsEnabled",song.IsEnabled }
                };
                res = await this.ExecuteNonQuerywithparams(query, parameters);
                if (res)
                {
                    // Runs only after a successful insert, so a failed insert leaves the parent
                    // song's edit time unchanged.
                    this.UpdateSongDetails(MusicId);
                }
            }
            catch (Exception e)
            {
            }
            return res;

        }

        /// <summary>
        /// Stamps LastEditedDate of one song with the current time. The value is formatted into the
        /// text, so the statement reads UPDATE tbl_MusicFilesData SET LastEditedDate = n  WHERE ID
        /// = 5 for song 5, with n the current Unix time. Returns ExecuteNonQuery's result.
        /// </summary>
        private bool UpdateSongDetails(int songId)
        {
            bool res = false;

            string query = string.Empty;
            try
            {

                query = "UPDATE tbl_MusicFilesData SET " +
                string.Format("LastEditedDate = {0} ", Utility.SetDateInUnixTimeStamp(DateTime.Now)) +
                string.Format(" WHERE ID = {0}", songId);
                res = this.ExecuteNonQuery(query);
            }
            catch (Exception e)
            {
                res = false;
            }
            return res;

        }

        /// <summary>
        /// Writes 1 or 0 into the TEXT column AssociatedWithVersion, which GetDataFrommusictable
        /// parses back with int.TryParse. LastEditedDate is untouched here; UpdateMusicLastEdit
        /// sets both in one statement.
        /// </summary>
        public bool UpdateOnlyAssociatedWithVersion(MusicFileData song, bool isVersionAdded)
        {
            bool res = false;
            try
            {
                string query = string.Empty;
                if (isVersionAdded)
                {
                    query = "UPDATE tbl_MusicFilesData SET AssociatedWithVersion = 1 " +
                       string.Format("WHERE ID = {0}", song.SongId);
                }
                else
                {
                    query = "UPDATE tbl_MusicFilesData SET AssociatedWithVersion = 0 " +
                       string.Format("WHERE ID = {0}", song.SongId);
                }

                res = ExecuteNonQuery(query);

            }
            catch (Exception e)
            {
            }

            return res;

        }
        /// <summary>
        /// Sets AssociatedWithVersion to 1 or 0 and LastEditedDate to the current time in one
        /// statement, so both change together or neither does.
        /// </summary>
        public bool UpdateMusicLastEdit(MusicFileData song, bool isVersionAdded)
        {
            bool res = false;
            try
            {
                long currentUnixTime = Utility.SetDateInUnixTimeStamp(DateTime.Now);
                string query = "UPDATE tbl_MusicFilesData SET " +
                   $"AssociatedWithVersion = {(isVersionAdded ? 1 : 0)}, " +
                  string.Format("LastEditedDate = {0} ", currentUnixTime) +
                   string.Format("WHERE ID = {0}", song.SongId);
                res = ExecuteNonQuery(query);

            }
            catch (Exception e)
            {
            }

            return res;

        }

        /// <summary>
        /// Takes a parent song id and returns the decoded file name of that song's version with the
        /// latest DateRecorded, or an empty string when the song has no versions or the query
        /// fails. Ties in DateRecorded are decided by SQLite.
        /// </summary>
        public async Task<string> getVersionDetailsById(int songId)
        {
            SqliteManager currentAppManager = null;
            string res = string.Empty;

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    // ORDER BY DateRecorded DESC with LIMIT 1 picks the newest version; rows with
                    // a NULL DateRecorded sort after all dated ones in descending order.
                    cmd.CommandText = @"
                SELECT FileName 
                FROM tbl_MusicVersionData 
                WHERE MusicID = @songId 
                ORDER BY DateRecorded DESC 
                LIMIT 1";

                    cmd.Parameters.AddWithValue("@songId", songId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            res = reader["FileName"].ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            // Decrypt("") returns "", so the no-result case needs no separate branch.
            return Decrypt(res);
        }

        /// <summary>
        /// Lists the enabled versions of one song. Integer columns are read with GetInt32 and no
        /// NULL check, so a NULL MusicID, year, tempo or status throws; the inner catch rolls back
        /// and rethrows, the outer catch swallows it, and the versions gathered so far are
        /// returned.
        /// </summary>
        public List<MusicApp.Models.VersionModel.VersionData> GetDataFromVersionmusictable(int songId)
        {

            List<MusicApp.Models.VersionModel.VersionData> filesList = new List<MusicApp.Models.VersionModel.VersionData>();
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicFileDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        try
                        {
                            // Unlike GetAllVersionmusictable, this query includes sentTo and
                            // changes, which are decoded below.
                            cmd.CommandText = "SELECT Id, MusicID, FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, DateRecorded, LastEditedDate, IsEnabled, sentTo, changes FROM tbl_MusicVersionData WHERE MusicId = @songId;";
                            cmd.Parameters.AddWithValue("@songId", songId);
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var songData = new MusicApp.Models.VersionModel.VersionData
                                    {
                                        VersionSongId = reader.GetInt32(reader.GetOrdinal("Id")),
                                        MusicID = reader.GetInt32(reader.GetOrdinal("MusicID")),
                                        FileName = Decrypt(reader["FileName"].ToString()),
                                        FilePath = !string.IsNullOrEmpty(Decrypt(reader["FilePath"].ToString())) ? AppInfo.AppSongDir + "\\" + Decrypt(reader["FilePath"].ToString()) : string.Empty,
                                        CloudFileId = Decrypt(reader["CloudFileId"].ToString()),
                                        MetaYear = reader.GetInt32(reader.GetOrdinal("MetaYear")),
                                        Lyrics = Decrypt(reader["Lyrics"].ToString()),
                                        Comments = Decrypt(reader["Comments"].ToString()),
                                        Style = Decrypt(reader["Style"].ToString()),
                                        Tempo = reader.GetInt32(reader.GetOrdinal("Tempo")),
                                        Rating = reader.GetInt32(reader.GetOrdinal("Rating")),
                                        CompletedStatus = reader.GetInt32(reader.GetOrdinal("CompletedStatus")),
                                        RecordingStatus = reader.GetInt32(reader.GetOrdinal("RecordingStatus")),
                                        CopyrightStatus = reader.GetInt32(reader.GetOrdinal("CopyrightStatus")),
                                        RegisteredWithPro = reader.GetInt32(reader.GetOrdinal("RegisteredWithPro")),
                                        DateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"])),
                                        DateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"])),
                                        LastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"])),
                                        IsEnabled = Convert.ToBoolean(reader["IsEnabled"]),
                                        changes = Decrypt(reader["changes"].ToString()),
                                        sentTo = Decrypt(reader["sentTo"].ToString()),
                                    };
                                    // Disabled versions are read and then dropped, so they never
                                    // reach the caller.
                                    if (songData.IsEnabled)
                                    {
                                        filesList.Add(songData);
                                    }
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            // Rethrowing sends the error to the outer catch, which ends the method
                            // quietly with the partial list.
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return filesList;
        }

        /// <summary>
        /// Looks up one version by its own ID and returns it only when it is enabled; a disabled,
        /// missing or unreadable row gives null. Unlike the list reader it makes sure
        /// tbl_MusicVersionData and its added columns exist first.
        /// </summary>
        public MusicApp.Models.VersionModel.VersionData GetSingleDataFromVersionMusicTable(int songId)
        {

            MusicApp.Models.VersionModel.VersionData songData = null;
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicVersionDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        try
                        {
                            cmd.CommandText = "SELECT Id, MusicID, FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, DateRecorded, LastEditedDate, IsEnabled, sentTo, changes FROM tbl_MusicVersionData WHERE ID = @songId;";
                            cmd.Parameters.AddWithValue("@songId", songId);
                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    var data = new MusicApp.Models.VersionModel.VersionData
                                    {
                                        VersionSongId = reader.GetInt32(reader.GetOrdinal("Id")),
                                        MusicID = reader.GetInt32(reader.GetOrdinal("MusicID")),
                                        FileName = Decrypt(reader["FileName"].ToString()),
                                        FilePath = !string.IsNullOrEmpty(Decrypt(reader["FilePath"].ToString())) ? AppInfo.AppSongDir + "\\" + Decrypt(reader["FilePath"].ToString()) : string.Empty,
                                        CloudFileId = Decrypt(reader["CloudFileId"].ToString()),
                                        MetaYear = reader.GetInt32(reader.GetOrdinal("MetaYear")),
                                        Lyrics = Decrypt(reader["Lyrics"].ToString()),
                                        Comments = Decrypt(reader["Comments"].ToString()),
                                        Style = Decrypt(reader["Style"].ToString()),
                                        Tempo = reader.GetInt32(reader.GetOrdinal("Tempo")),
                                        Rating = reader.GetInt32(reader.GetOrdinal("Rating")),
                                        CompletedStatus = reader.GetInt32(reader.GetOrdinal("CompletedStatus")),
                                        RecordingStatus = reader.GetInt32(reader.GetOrdinal("RecordingStatus")),
                                        CopyrightStatus = reader.GetInt32(reader.GetOrdinal("CopyrightStatus")),
                                        RegisteredWithPro = reader.GetInt32(reader.GetOrdinal("RegisteredWithPro")),
                                        DateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"])),
                                        DateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"])),
                                        LastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"])),
                                        IsEnabled = Convert.ToBoolean(reader["IsEnabled"]),
                                        changes = Decrypt(reader["changes"].ToString()),
                                        sentTo = Decrypt(reader["sentTo"].ToString()),
                                    };
                                    // A disabled version is treated the same as a missing one.
                                    if (data.IsEnabled)
                                    {
                                        songData = data;
                                    }
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return songData;
        }

        /// <summary>
        /// Saves the encoded sentTo and changes notes of one version and stamps its LastEditedDate.
        /// True means the statement ran, even when no version had that id.
        /// </summary>
        public async Task<bool> updateVerisonDetails(int versionId, string sentTo, string changes)
        {
            var res = false;
            try
            {
                var encryptedSendTo = Encrypt(sentTo);
                var encryptedChanges = Encrypt(changes);
                var currentTimestamp = Utility.SetDateInUnixTimeStamp(DateTime.Now);
                var commandText = "UPDATE tbl_MusicVersionData SET sentTo = @sentTo, changes = @changes, LastEditedDate =  @lastEditDate WHERE ID = @versionId";
                var parameters = new Dictionary<string, object>
                {
                    { "@sentTo", encryptedSendTo },
                    { "@changes", encryptedChanges },
                    { "@versionId", versionId },
                    { "@lastEditDate", currentTimestamp }
                };

                res = await this.ExecuteNonQuerywithparams(commandText, parameters);


            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns the enabled versions of every song. sentTo and changes are not selected and come
        /// back as empty strings, so the readers that take an id are the ones that return those
        /// notes.
        /// </summary>
        public List<MusicApp.Models.VersionModel.VersionData> GetAllVersionmusictable()
        {
            List<MusicApp.Models.VersionModel.VersionData> filesList = new List<MusicApp.Models.VersionModel.VersionData>();
            SqliteManager currentAppManager = null;
            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateTblMusicVersionDataIfNotAvailable();

                using (var cmd = new SQLiteCommand(currentAppManager.con))
                {
                    using (var transaction = currentAppManager.con.BeginTransaction())
                    {
                        try
                        {
                            // No WHERE clause: versions of all songs are read, each keeping its
                            // MusicID so callers can group them by song.
                            cmd.CommandText = "SELECT Id, MusicID, FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, DateRecorded, LastEditedDate, IsEnabled FROM tbl_MusicVersionData;";
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var songData = new MusicApp.Models.VersionModel.VersionData
                                    {
                                        VersionSongId = reader.GetInt32(reader.GetOrdinal("Id")),
                                        MusicID = reader.GetInt32(reader.GetOrdinal("MusicID")),
                                        FileName = Decrypt(reader["FileName"].ToString()),
                                        FilePath = !string.IsNullOrEmpty(Decrypt(reader["FilePath"].ToString())) ? AppInfo.AppSongDir + "\\" + Decrypt(reader["FilePath"].ToString()) : string.Empty,
                                        CloudFileId = Decrypt(reader["CloudFileId"].ToString()),
                                        MetaYear = reader.GetInt32(reader.GetOrdinal("MetaYear")),
                                        Lyrics = Decrypt(reader["Lyrics"].ToString()),
                                        Comments = Decrypt(reader["Comments"].ToString()),
                                        Style = Decrypt(reader["Style"].ToString()),
                                        Tempo = reader.GetInt32(reader.GetOrdinal("Tempo")),
                                        Rating = reader.GetInt32(reader.GetOrdinal("Rating")),
                                        CompletedStatus = reader.GetInt32(reader.GetOrdinal("CompletedStatus")),
                                        RecordingStatus = reader.GetInt32(reader.GetOrdinal("RecordingStatus")),
                                        CopyrightStatus = reader.GetInt32(reader.GetOrdinal("CopyrightStatus")),
                                        RegisteredWithPro = reader.GetInt32(reader.GetOrdinal("RegisteredWithPro")),
                                        DateImported = reader["DateImported"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateImported"])),
                                        DateRecorded = reader["DateRecorded"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["DateRecorded"])),
                                        LastEdited = reader["LastEditedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["LastEditedDate"])),
                                        IsEnabled = Convert.ToBoolean(reader["IsEnabled"]),
                                        changes = string.Empty,
                                        sentTo = string.Empty,
                                    };
                                    if (songData.IsEnabled)
                                    {
                                        filesList.Add(songData);
                                    }
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return filesList;
        }

        /// <summary>
        /// Stores filePath as given, without Encrypt, in ImageUrl of the album with that ID;
        /// GetAlbumData reads it back unchanged. ExecuteNonQuerywithparams catches its own
        /// exceptions, so failures normally surface as false rather than through the rethrow below.
        /// </summary>
        public async Task<bool> InsertAlbumImage(int AlbumId, string filePath)
        {
            bool res = false;
            try
            {
                var encryptedFilePath = filePath;
                var query = "UPDATE tbl_AlbumData SET ImageUrl = @FilePath WHERE ID = @AlbumId";

                var parameters = new Dictionary<string, object>
                {
                    { "@FilePath", encryptedFilePath },
                    {"@AlbumId",AlbumId }
                };

                res = await this.ExecuteNonQuerywithparams(query, parameters);
            }
            catch (Exception e)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// Holds the to-do text; SaveOrUpdateToDoItem keeps all tasks in TaskName joined by
        /// newlines, and no member of this class writes Email.
        /// </summary>
        public bool CreateTblTodoListInfoIfNotAvailable()
        {
            try
            {
                string commandText = @"CREATE TABLE IF NOT EXISTS `tbl_ToDoListInfo` (ID   INTEGER PRIMARY KEY AUTOINCREMENT, `Email`             TEXT, TaskName TEXT);";

                return ExecuteNonQuery(commandText);
            }
            catch (Exception e)
            {
                return false;
            }
        }


        public Task<List<ToDoListInfo>> GetToDoListInfo()
        {
            return Task.Run(() =>
            {
                List<ToDoListInfo> filesList = new List<ToDoListInfo>();
                SqliteManager currentAppManager = null;

                try
                {
                    currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                    currentAppManager.OpenConnection();
                    // Creating the table first means a fresh file returns an empty list rather
                    // than an error.
                    currentAppManager.CreateTblTodoListInfoIfNotAvailable();

                    using (var cmd = new SQLiteCommand("SELECT * FROM tbl_ToDoListInfo", currentAppManager.con))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetString on a NULL TaskName throws, which ends the read and returns
                            // the items gathered so far.
                            var taskDetails = reader.GetString(2);
                            ToDoListInfo task = new ToDoListInfo()
                            {
                                TaskDetails = taskDetails,
                            };
                            filesList.Add(task);
                        }
                    }
                }
                catch (Exception e)
                {
                }
                finally
                {
                    currentAppManager?.CloseConnection();
                }

                return filesList;
            });
        }


        /// <summary>
        /// Same data as GetToDoListInfo, read on this instance's con and returned as plain strings.
        /// </summary>
        public List<string> LoadToDoList()
        {
            var tasks = new List<string>();
            try
            {
                CreateTblTodoListInfoIfNotAvailable();
                using (var command = new SQLiteCommand("SELECT TaskName FROM tbl_ToDoListInfo", this.con))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL TaskName gives DBNull, whose string is empty, so the list gets ""
                        // for it.
                        tasks.Add(reader["TaskName"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
            }
            return tasks;
        }

        /// <summary>
        /// Keeps the to-do list as one stored text. Blank input clears the table; otherwise the
        /// text is normalised by FormatTaskList and either overwrites the existing rows or is
        /// inserted as the first row. It does not create the table, so on a file where
        /// tbl_ToDoListInfo does not exist yet the exception is swallowed and false is returned.
        /// </summary>
        public bool SaveOrUpdateToDoItem(string newTask)
        {
            SqliteManager currentAppManager = null;
            bool result = false;

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                if (string.IsNullOrWhiteSpace(newTask))
                {
                    // If the task text is empty, delete all rows in the database table
                    using (var deleteCommand = new SQLiteCommand("DELETE FROM tbl_ToDoListInfo", currentAppManager.con))
                    {
                        // True only when rows were actually deleted, so clearing an already empty
                        // list returns false.
                        result = deleteCommand.ExecuteNonQuery() > 0;
                    }
                }
                else
                {
                    // Check if the table has any rows using SELECT
                    using (var checkCommand = new SQLiteCommand("SELECT TaskName FROM tbl_ToDoListInfo LIMIT 1", currentAppManager.con))
                    {
                        // ExecuteScalar returns null when the table has no rows; a row whose
                        // TaskName is NULL returns DBNull, which still counts as existing and
                        // takes the update path.
                        var taskRow = checkCommand.ExecuteScalar();

                        if (taskRow != null)
                        {
                            // Update the TaskName row with the new list of tasks
                            var formattedTasks = FormatTaskList(newTask);
                            // No WHERE clause, so every existing row receives the same text.
                            using (var updateCommand = new SQLiteCommand("UPDATE tbl_ToDoListInfo SET TaskName = @TaskName", currentAppManager.con))
                            {
                                updateCommand.Parameters.AddWithValue("@TaskName", formattedTasks);
                                result = updateCommand.ExecuteNonQuery() > 0;
                            }
                        }
                        else
                        {
                            // TaskName row does not exist, insert a new row
                            var formattedTasks = FormatTaskList(newTask);
                            using (var insertCommand = new SQLiteCommand("INSERT INTO tbl_ToDoListInfo (TaskName) VALUES (@TaskName)", currentAppManager.con))
                            {
                                insertCommand.Parameters.AddWithValue("@TaskName", formattedTasks);
                                result = insertCommand.ExecuteNonQuery() > 0;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Ensure the database connection is closed
                currentAppManager?.CloseConnection();
            }

            return result;
        }

        /// <summary>
        /// Returns every session contributor of one song plus its description. The two Create calls
        /// run first so that OtherProText exists before the SELECT names it. Name, email and the
        /// other text columns are read without Decrypt, matching InsertSession, which stores them
        /// as given.
        /// </summary>
        public MusicApp.Models.SessionModel.SessionDetailsCombine GetAllSessions(int musicId)
        {
            SqliteManager currentAppManager = null;
            // SessionDescriptions stays null when the song has no description row, and
            // SessionDetails starts empty so callers get a list even when reading fails.
            var sessionData = new MusicApp.Models.SessionModel.SessionDetailsCombine
            {
                SessionDescriptions = null,
                SessionDetails = new List<MusicApp.Models.SessionModel.SessionDetails>()
            };

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();
                currentAppManager.CreateSessionIfNotAvailable();
                currentAppManager.CreateSessionDescIfNotAvailable();

            


                using (var cmd = new SQLiteCommand(@"
            SELECT 
                SessionId,
                MusicId,
                Date,
                Name,
                Email,
                Pro,
                IPI,
                Publisher,
                Split,
                SignedOneStop,
                CreatedDate,
                UpdatedDate,
                OtherProText
            FROM tbl_Session
            WHERE MusicId = @MusicId;", currentAppManager.con))
                {
                    cmd.Parameters.AddWithValue("@MusicId", musicId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL text column arrives as DBNull, whose ToString is empty, so
                            // the ?. never produces null here: missing names, emails or IPI values
                            // come back as empty strings.
                            sessionData.SessionDetails.Add(new MusicApp.Models.SessionModel.SessionDetails
                            {
                                SessionId = reader.GetInt32(reader.GetOrdinal("SessionId")),
                                MusicId = reader.GetInt32(reader.GetOrdinal("MusicId")),
                                FullLegalName = reader["Name"]?.ToString(),
                                Email = reader["Email"]?.ToString(),
                                SessionPro = reader["Pro"] != DBNull.Value ? Convert.ToInt32(reader["Pro"]) : 0,
                                OtherProText = reader["OtherProText"]?.ToString(),
                                SessionIPI = reader["IPI"]?.ToString(),
                                Publisher = reader["Publisher"]?.ToString(),
                                Split = reader["Split"]?.ToString(),
                                SignedOneStop = reader["SignedOneStop"] != DBNull.Value ? Convert.ToInt32(reader["SignedOneStop"]) : 0,
                                SessionDate = reader["Date"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["Date"])),
                                CreatedDate = reader["CreatedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["CreatedDate"])),
                                UpdatedDate = reader["UpdatedDate"] == DBNull.Value ? (DateTime?)null : Utility.ConvertFromUnixTimeToDT(Convert.ToInt64(reader["UpdatedDate"]))
                            });
                        }
                    }
                }



                using (var cmd = new SQLiteCommand(@"
            SELECT SessionDesc 
            FROM tbl_SessionDesc 
            WHERE MusicId = @MusicId;", currentAppManager.con))
                {
                    cmd.Parameters.AddWithValue("@MusicId", musicId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first description row found for the song is read.
                        if (reader.Read())
                        {
                            sessionData.SessionDescriptions = reader["SessionDesc"]?.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return sessionData;
        }

        public MusicApp.Models.SessionModel.SessionDetails FindSessionByName(string partialName)
        {
            SqliteManager currentAppManager = null;
            MusicApp.Models.SessionModel.SessionDetails session = null;

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(@"
            SELECT 
                SessionId,
                MusicId,
                Name,
                Email,
                Pro,
                IPI,
                Publisher,
                Split,
                SignedOneStop,
                OtherProText
            FROM tbl_Session
            WHERE Name LIKE @Name || '%'
            LIMIT 1;", currentAppManager.con))
                {
                    // Binding the prefix as a parameter keeps any quote in the typed name inside
                    // the value.
                    cmd.Parameters.AddWithValue("@Name", partialName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            session = new MusicApp.Models.SessionModel.SessionDetails
                            {
                                SessionId = reader.GetInt32(reader.GetOrdinal("SessionId")),
                                MusicId = reader.GetInt32(reader.GetOrdinal("MusicId")),
                                FullLegalName = reader["Name"]?.ToString(),
                                Email = reader["Email"]?.ToString(),
                                SessionPro = reader["Pro"] != DBNull.Value ? Convert.ToInt32(reader["Pro"]) : 0,
                                OtherProText = reader["OtherProText"]?.ToString(),
                                SessionIPI = reader["IPI"]?.ToString(),
                                Publisher = reader["Publisher"]?.ToString(),
                                Split = reader["Split"]?.ToString(),
                                SignedOneStop = reader["SignedOneStop"] != DBNull.Value ? Convert.ToInt32(reader["SignedOneStop"]) : 0
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return session;
        }

        /// <summary>
        /// Same prefix match as FindSessionByName but returns every match sorted by name; an empty
        /// partialName turns the pattern into '%' and returns every session whose Name is not NULL.
        /// </summary>
        public List<MusicApp.Models.SessionModel.SessionDetails> SessionDetailsByName(string partialName)
        {
            SqliteManager currentAppManager = null;
            List<MusicApp.Models.SessionModel.SessionDetails> sessionList = new List<MusicApp.Models.SessionModel.SessionDetails>();

            try
            {
                currentAppManager = new SqliteManager(AppInfo.AppDbFilePath);
                currentAppManager.OpenConnection();

                using (var cmd = new SQLiteCommand(@"
            SELECT 
                SessionId,
                MusicId,
                Name,
                Email,
                Pro,
                IPI,
                Publisher,
                Split,
                SignedOneStop,
                OtherProText
            FROM tbl_Session
            WHERE Name LIKE @Name || '%'
            ORDER BY Name ASC;", currentAppManager.con))
                {
                    cmd.Parameters.AddWithValue("@Name", partialName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var session = new MusicApp.Models.SessionModel.SessionDetails
                            {
                                SessionId = reader.GetInt32(reader.GetOrdinal("SessionId")),
                                MusicId = reader.GetInt32(reader.GetOrdinal("MusicId")),
                                FullLegalName = reader["Name"]?.ToString(),
                                Email = reader["Email"]?.ToString(),
                                SessionPro = reader["Pro"] != DBNull.Value ? Convert.ToInt32(reader["Pro"]) : 0,
                                OtherProText = reader["OtherProText"]?.ToString(),
                                SessionIPI = reader["IPI"]?.ToString(),
                                Publisher = reader["Publisher"]?.ToString(),
                                Split = reader["Split"]?.ToString(),
                                SignedOneStop = reader["SignedOneStop"] != DBNull.Value ? Convert.ToInt32(reader["SignedOneStop"]) : 0
                            };

                            sessionList.Add(session);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                currentAppManager?.CloseConnection();
            }

            return sessionList;
        }

        /// <summary>
        /// Adds one contributor row for song MusicId on con with no try block, so SQL errors reach
        /// the caller. Null strings become SQL NULL, OtherProText is stored only when it has
        /// non-whitespace text, and CreatedDate and UpdatedDate both get the current Unix time.
        /// </summary>
        public void InsertSession(MusicApp.Models.SessionModel.SessionDetails session, int MusicId)
        {
            using (var cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = @"
                INSERT INTO tbl_Session 
                    (MusicId, Date, Name, Email, Pro, IPI, Publisher, Split, SignedOneStop, CreatedDate, UpdatedDate, OtherProText)
                VALUES
                    (@MusicId, @Date, @Name, @Email, @Pro, @IPI, @Publisher, @Split, @SignedOneStop, @CreatedDate, @UpdatedDate, @OtherProText);";
                cmd.Parameters.AddWithValue("@MusicId", MusicId);
                // A null session date is stored as NULL, which GetAllSessions reads back as null.
                cmd.Parameters.AddWithValue("@Date", session.SessionDate.HasValue ? (object)Utility.ConvertToUnixTime(session.SessionDate.Value) : DBNull.Value);
                cmd.Parameters.AddWithValue("@Name", session.FullLegalName ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Email", session.Email ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Pro", session.SessionPro);
                // Whitespace-only text is stored as NULL rather than as blanks.
                cmd.Parameters.AddWithValue("@OtherProText", !string.IsNullOrWhiteSpace(session.OtherProText) ? session.OtherProText : (object)DBNull.Value);

                cmd.Parameters.AddWithValue("@IPI", session.SessionIPI ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Publisher", session.Publisher ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Split", session.Split ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@SignedOneStop", session.SignedOneStop);
                cmd.Parameters.AddWithValue("@CreatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                cmd.Parameters.AddWithValue("@UpdatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites every field of the row with SessionId, including its MusicId, and refreshes
        /// UpdatedDate; CreatedDate keeps its first value. Errors reach the caller.
        /// </summary>
        public void UpdateSession(MusicApp.Models.SessionModel.SessionDetails session)
        {
            using (var cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = @"
            UPDATE tbl_Session SET
                MusicId = @MusicId,
                Date = @Date,
                Name = @Name,
                Email = @Email,
                Pro = @Pro,
                IPI = @IPI,
                Publisher = @Publisher,
                Split = @Split,
                SignedOneStop = @SignedOneStop,
                UpdatedDate = @UpdatedDate,
                OtherProText = @OtherProText
            WHERE SessionId = @SessionId;";
                cmd.Parameters.AddWithValue("@SessionId", session.SessionId);
                cmd.Parameters.AddWithValue("@MusicId", session.MusicId);
                cmd.Parameters.AddWithValue("@Date", session.SessionDate.HasValue ? (object)Utility.ConvertToUnixTime(session.SessionDate.Value) : DBNull.Value);
                cmd.Parameters.AddWithValue("@Name", session.FullLegalName ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Email", session.Email ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Pro", session.SessionPro);
                cmd.Parameters.AddWithValue("@OtherProText", !string.IsNullOrWhiteSpace(session.OtherProText) ? session.OtherProText : (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@IPI", session.SessionIPI ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Publisher", session.Publisher ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Split", session.Split ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@SignedOneStop", session.SignedOneStop);
                cmd.Parameters.AddWithValue("@UpdatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// ExecuteScalar returns the SessionDesc of the first matching row: null when the song has
        /// no row, and an empty string when the stored value is NULL. Errors reach the caller.
        /// </summary>
        public string GetSessionDescription(int musicId)
        {

            using (var cmd = new SQLiteCommand("SELECT SessionDesc FROM tbl_SessionDesc WHERE MusicId = @MusicId", con))
            {
                cmd.Parameters.AddWithValue("@MusicId", musicId);
                return cmd.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>
        /// Always inserts. MusicId has no unique constraint, so calling this when the song already
        /// has a row adds a second one, and the readers then see only one of them. Errors reach the
        /// caller.
        /// </summary>
        public void InsertSessionDescription(int musicId, string description)
        {
            using (var cmd = new SQLiteCommand("INSERT INTO tbl_SessionDesc (MusicId, SessionDesc, CreatedDate, UpdatedDate) VALUES (@MusicId, @Description, @CreatedDate, @UpdatedDate)", con))
            {
                cmd.Parameters.AddWithValue("@MusicId", musicId);
                cmd.Parameters.AddWithValue("@Description", description);
                // Taken once, so CreatedDate and UpdatedDate hold the same value on a new row.
                long unixTimestamp = Utility.ConvertToUnixTime(DateTime.Now);
                cmd.Parameters.AddWithValue("@CreatedDate", unixTimestamp);
                cmd.Parameters.AddWithValue("@UpdatedDate", unixTimestamp);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates every description row of the song; when none exists it changes nothing and
        /// raises no error.
        /// </summary>
        public void UpdateSessionDescription(int musicId, string description)
        {
            using (var cmd = new SQLiteCommand("UPDATE tbl_SessionDesc SET SessionDesc = @Description, UpdatedDate = @UpdatedDate WHERE MusicId = @MusicId", con))
            {
                cmd.Parameters.AddWithValue("@Description", description);
                cmd.Parameters.AddWithValue("@MusicId", musicId);
                cmd.Parameters.AddWithValue("@UpdatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes a contributor row from tbl_Session by SessionId; no description row is touched.
        /// The command runs on a second SQLiteConnection built from this.con, which the using block
        /// disposes afterwards, and inside the block the local name con hides the property.
        /// </summary>
        public void DeleteSessionDescription(int sessionId)
        {
            using (var con = new SQLiteConnection(this.con))
            {
                using (var cmd = new SQLiteCommand("DELETE FROM tbl_Session WHERE SessionId = @SessionId", con))
                {
                    cmd.Parameters.AddWithValue("@SessionId", sessionId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Whitespace-only names or email are stored as NULL, which GetAllContacts later reads as
        /// empty strings. Errors are written to the console and reported as false.
        /// </summary>
        public bool InsertContact(MusicApp.Models.ContactDetails.ContactDetailsModel contact)
        {
            try
            {
                CreateContactDetailsIfNotAvailable();
                using (var cmd = new SQLiteCommand(con))
                {
                    cmd.CommandText = @"
                            INSERT INTO tbl_ContactDetails 
                                (FirstName, LastName, Email, CreatedDate, UpdatedDate)
                            VALUES
                                (@FirstName, @LastName, @Email, @CreatedDate, @UpdatedDate);";

                    cmd.Parameters.AddWithValue("@FirstName", string.IsNullOrWhiteSpace(contact.FirstName) ? (object)DBNull.Value : contact.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", string.IsNullOrWhiteSpace(contact.LastName) ? (object)DBNull.Value : contact.LastName);
                    cmd.Parameters.AddWithValue("@Email", string.IsNullOrWhiteSpace(contact.Email) ? (object)DBNull.Value : contact.Email);
                    cmd.Parameters.AddWithValue("@CreatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                    cmd.Parameters.AddWithValue("@UpdatedDate", Utility.ConvertToUnixTime(DateTime.Now));

                    // True when the insert added its row.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("InsertContact error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads every contact on con, in no set order. NULL columns arrive as DBNull, whose string
        /// is empty, so FirstName, LastName and Email are never null in the result.
        /// </summary>
        public List<MusicApp.Models.ContactDetails.ContactDetailsModel> GetAllContacts()
        {
            CreateContactDetailsIfNotAvailable();
            var contacts = new List<MusicApp.Models.ContactDetails.ContactDetailsModel>();
            try
            {

                using (var cmd = new SQLiteCommand("SELECT ContactId, FirstName, LastName, Email FROM tbl_ContactDetails", con))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            contacts.Add(new MusicApp.Models.ContactDetails.ContactDetailsModel
                            {
                                ContactId = Convert.ToInt32(reader["ContactId"]),
                                FirstName = reader["FirstName"]?.ToString(),
                                LastName = reader["LastName"]?.ToString(),
                                Email = reader["Email"]?.ToString()
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAllContacts error: " + ex.Message);
            }
            return contacts;
        }


        /// <summary>
        /// True only when a contact with that id existed.
        /// </summary>
        public bool DeleteContact(int contactId)
        {
            try
            {
                CreateContactDetailsIfNotAvailable();
                using (var cmd = new SQLiteCommand("DELETE FROM tbl_ContactDetails WHERE ContactId = @ContactId", con))
                {
                    cmd.Parameters.AddWithValue("@ContactId", contactId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteContact error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Null fields become NULL, but unlike InsertContact, whitespace-only values are stored as
        /// they are. True only when a contact with that id existed.
        /// </summary>
        public bool UpdateContact(MusicApp.Models.ContactDetails.ContactDetailsModel contact)
        {
            try
            {
                CreateContactDetailsIfNotAvailable();
                using (var cmd = new SQLiteCommand(@"
                        UPDATE tbl_ContactDetails
                        SET FirstName = @FirstName,
                            LastName = @LastName,
                            Email = @Email,
                            UpdatedDate = @UpdatedDate
                        WHERE ContactId = @ContactId", con))
                {
                    cmd.Parameters.AddWithValue("@FirstName", contact.FirstName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@LastName", contact.LastName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Email", contact.Email ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@UpdatedDate", Utility.ConvertToUnixTime(DateTime.Now));
                    cmd.Parameters.AddWithValue("@ContactId", contact.ContactId);

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateContact error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Matches contacts whose first or last name contains the first word of the input, or whose
        /// first and last name joined by a space contains the whole input, all without regard to
        /// case. For "red fox" the patterns are %red% and %red fox%, so a first name Fred matches.
        /// Blank input returns an empty list before any query; errors are not caught.
        /// </summary>
        public List<MusicApp.Models.ContactDetails.ContactDetailsModel> FindContactByName(string name)
        {
            CreateContactDetailsIfNotAvailable();

            var contacts = new List<MusicApp.Models.ContactDetails.ContactDetailsModel>();
            if (string.IsNullOrWhiteSpace(name))
                return contacts;

            // Reopens con when an earlier call, such as UpdateAlbumDetails, left it closed.
            if (con.State != System.Data.ConnectionState.Open)
                con.Open();

            // Leading and trailing spaces are trimmed first, and only parts[0] is used, so "red
            // fox" gives red.
            var parts = name.Trim().Split(' ');
            var firstNamePart = parts[0];

            using (var cmd = new SQLiteCommand(con))
            {
                // A contact with a NULL first or last name cannot match the joined pattern,
                // because concatenating NULL yields NULL; it can still match on the other name.
                cmd.CommandText = @"
                SELECT ContactId, FirstName, LastName, Email 
                FROM tbl_ContactDetails
                WHERE (FirstName LIKE @First COLLATE NOCASE 
               OR LastName LIKE @First COLLATE NOCASE 
               OR FirstName || ' ' || LastName LIKE @Full COLLATE NOCASE);";

                cmd.Parameters.AddWithValue("@First", $"%{firstNamePart}%");
                cmd.Parameters.AddWithValue("@Full", $"%{name}%");

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        contacts.Add(new MusicApp.Models.ContactDetails.ContactDetailsModel
                        {
                            ContactId = Convert.ToInt32(reader["ContactId"]),
                            FirstName = reader["FirstName"].ToString(),
                            LastName = reader["LastName"].ToString(),
                            Email = reader["Email"].ToString()
                        });
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// Substring match on first or last name, case-insensitive for ASCII letters under SQLite's
        /// default LIKE, capped at 10 rows with no ORDER BY. A null name concatenates to "%%",
        /// which matches every contact with a non-NULL first or last name. Unlike FindContactByName
        /// it opens con before ensuring the table and neither trims nor splits the input; errors
        /// reach the caller.
        /// </summary>
        public List< MusicApp.Models.ContactDetails.ContactDetailsModel> FindContactsByName(string name)
        {
            

            if(con.State!= System.Data.ConnectionState.Open)con.Open();

             CreateContactDetailsIfNotAvailable();
            var contacts = new List<MusicApp.Models.ContactDetails.ContactDetailsModel>();
        
            using (var cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = @"
            SELECT ContactId, FirstName, LastName, Email
            FROM tbl_ContactDetails
            WHERE FirstName LIKE @Name OR LastName LIKE @Name
            LIMIT 10;";

                // The wildcards wrap the whole input, so spaces inside it must appear in a single
                // name column to match.
                cmd.Parameters.AddWithValue("@Name", "%" + name + "%");

                    using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        contacts.Add(new MusicApp.Models.ContactDetails.ContactDetailsModel
                        {
                            ContactId = Convert.ToInt32(reader["ContactId"]),
                            FirstName = reader["FirstName"].ToString(),
                            LastName = reader["LastName"].ToString(),
                            Email = reader["Email"].ToString()
                        });
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// RemoveEmptyEntries runs before Trim, so a truly empty line is dropped while a line
        /// holding only spaces or a lone '\r' stays as an empty entry. Trim also strips the '\r' of
        /// CRLF endings: " buy strings \r\n call studio" becomes "buy strings\ncall studio".
        /// </summary>
        string FormatTaskList(string taskText)
        {
            // Split the input text into individual tasks using newline characters
            var tasks = taskText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(task => task.Trim()).ToList();

            // Format the tasks list for database storage
            string formattedTasks = string.Join("\n", tasks);

            return formattedTasks;
        }

        private bool ColumnExists(string tableName, string columnName)
        {
            try
            {
                string query = $"PRAGMA table_info({tableName});";
                DataTable dt = ExecuteQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    if (row["name"].ToString().Equals(columnName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Fills a DataTable from commandText on con through SQLiteDataAdapter. DbDataAdapter.Fill
        /// opens a closed connection for the duration of the fill and closes it again. Returns null
        /// on any error, which ColumnExists and the Check methods treat as failure.
        /// </summary>
        public DataTable ExecuteQuery(string commandText)
        {
            try
            {
                using (DataTable dt = new DataTable())
                {
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(commandText, this.con))
                    {

                        da.Fill(dt);
                    }
                    return dt;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Queries a database file on a connection of its own that is disposed before returning;
        /// the DBPath parameter hides the property. Errors while opening reach the caller, while
        /// errors during the fill are swallowed and leave the table empty or partly filled.
        /// </summary>
        public DataTable ExecuteQuery(string DBPath, string commandText)
        {
            using (DataTable dt = new DataTable())
            {
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + DBPath + ";Version=3;New=False;Compress=True;"))
                {
                    con.Open();
                    try
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(commandText, con))
                        {
                            da.Fill(dt);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    return dt;
                }
            }
        }

        /// <summary>
        /// Closes and disposes con but keeps the reference, so later members that use con fail
        /// until OpenConnection or OpenConnectionFirst assigns a new one. Returns false only when
        /// Close throws, and Dispose still runs then; when con is null it does nothing and returns
        /// true.
        /// </summary>
        public bool CloseConnection()
        {
            try
            {
                if (con != null)
                {
                    con.Close();
                }
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (con != null)
                {
                    con.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Assigns and opens a new connection to DBPath without the interop-library log lines that
        /// OpenConnection writes; false means opening failed.
        /// </summary>
        public bool OpenConnectionFirst()
        {
            try
            {
                con = new SQLiteConnection("Data Source=" + DBPath + ";Version=3;New=False;Compress=True;");
                con.Open();


                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a new connection to DBPath, appends to db_errors.log whether SQLite.Interop.dll
        /// exists in the x86 and x64 folders under the app base directory, then opens; the log
        /// lines are appended on every call. On failure the exception message is appended with a
        /// timestamp and false is returned, and callers that ignore the result meet an unopened
        /// connection in their first command and end in their own catch.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                con = new SQLiteConnection("Data Source=" + DBPath + ";Version=3;New=False;Compress=True;");




                // System.Data.SQLite looks for its native SQLite.Interop.dll in these architecture
                // subfolders of the base directory, so the log records whether each copy is
                // present.
                string x86Dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86", "SQLite.Interop.dll");
                string x64Dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64", "SQLite.Interop.dll");
                // AppendAllText does not create the log's folder, and nothing else creates it.
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfo.AppName));
                File.AppendAllText(
    Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "IxnoNor",
        "db_errors.log"
    ),
    $"x86 DLL exists: {File.Exists(x86Dll)}\n" +
    $"x64 DLL exists: {File.Exists(x64Dll)}\n");

                // Runs only after the log write; if that write throws, Open is never reached and
                // the catch block runs instead.
                con.Open();
                return true;
            }
            catch (Exception ex)
            {
                // The failure line carries a local timestamp and the exception message, appended
                // to the same log file as the interop lines.
                File.AppendAllText(
    Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "IxnoNor",
        "db_errors.log"
    ),
    $"[{DateTime.Now}] Connection failed: {ex.Message}\n");
                return false;
            }
        }
    }
}
