/*
 * Central static catalog of app constants, server endpoint addresses and local storage paths. Each
 * folder property checks for its folder on every read and creates it if it is missing. Most of
 * them chain to the roaming folder from AppMusicDirPath, and two sit under My Music. Static
 * readonly fields are computed once when the type initializes and call those properties, so
 * reading them creates folders as a side effect and fixes their values for the life of the
 * process. Readonly endpoint fields pass through ApiURL, which can move them to another base,
 * while const endpoints are compiled in and never redirected.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MusicApp.Models
{
    public class AppInfo
    {
        public const string AppName = "IxnoNor";
        public const string AppNameTitle = "IxnoNor";
        public const string AppExecutableName = "IxnoNor.exe";
        public const string AppzipName = "IxnoNor.zip";
        public const int DbVersion = 3;
        public const string FirebaseServerURL = "https://YOUR_FIREBASE_PROJECT.firebaseio.com/";
        public const int MAX_Album_Allowed_IN_FREE_VERSION = 5;
        /// <summary>
        /// Ten minutes expressed in seconds: 10 * 60 = 600.
        /// </summary>
        public const int MaxRecordingTimeInSec = 10 * 60;//Secs
        public const int MaxFreeSongs = 20;
        public const int FreeTrialDays = 14; //Days

        public const int trial = 3; //Trail
        public const int proplustrial = 5;//ProPlus-Trail
        public const int pro = 1; //Pro-Full
        public const int proPlus = 1; //Pro-Plus-Full
        public const int free = 0; //Free-Full

        /// <summary>
        /// Being const, ServerURL can be concatenated into other consts such as FreeTrialSection
        /// and TrialUrl, and those are baked in at compile time.
        /// </summary>
        public const string ServerURL = "https://admin.ixnonor.example";

        /// <summary>
        /// Points an API address at the base URL in the MUSICAPP_API_URL environment variable (for
        /// example a local stand-in of the server), keeping its path; unset, the address stays.
        /// </summary>
        public static string ApiURL(string url)
        {
            // The variable is read on every call, but most callers are static readonly fields, so
            // for them only its value at type initialization counts.
            string baseUrl = Environment.GetEnvironmentVariable("MUSICAPP_API_URL");
            // Only the path and query of the given address survive; its scheme, host and port are
            // replaced. For example, a base of "B/" with ServerURL + "/api/authservice/login"
            // gives "B/api/authservice/login", because TrimEnd drops the trailing slash and
            // PathAndQuery starts with one. The Uri is built only when the variable is set, so a
            // malformed address throws only in that case.
            return string.IsNullOrEmpty(baseUrl) ? url : baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    
        public const string LinkFacebook = "https://www.facebook.com/IxnoNor";
        public const string LinkYoutube  = "https://www.youtube.com/@ixnonor";
        public const string LinkTwitter = "https://www.twitter.com/ixnonor";
        public const string LinkInstagram = "https://www.instagram.com/ixnonor";

        public const string DriveSuccessRedirectURL = "https://www.ixnonor.example/auth/drivesuccess/";

        /// <summary>
        /// These share and legal addresses are consts and never go through ApiURL, so the
        /// environment override does not reach them.
        /// </summary>
        public const string ShareHistoryAPI = "https://admin.ixnonor.example/api/service/songsharehistory";
        public const string ShareSongAPI = "https://admin.ixnonor.example/api/service/sharesong";
        public const string UnshareSongAPI = "https://admin.ixnonor.example/api/service/songunshare";
        public const string UserGuideUrl = "https://admin.ixnonor.example/manual/";
        public const string PrivacyPolicyUrl = "https://admin.ixnonor.example/privacypolicy";
        public const string EULAUrl = "https://admin.ixnonor.example/eula";
        public const string BuyNowUrl = "https://admin.ixnonor.example/paddle_api/index.html";
        public const string FreeTrialSection = ServerURL + "/#pricing";
        public const string TrialUrl = ServerURL + "/jointrial";
        /// <summary>
        /// A const copy of AppName, so it changes whenever AppName does.
        /// </summary>
        public const string CloudSyncDirectoryName = AppName;
        public const string CloudDriveDataDirectoryName = "data";
        public const string CloudDriveSongsDirectoryName = "songs";
        public const string CloudDriveVersionDirectoryName = "Version";
        public const string CloudDriveMobileSongsDirectoryName = "Mobile Songs";
        public const string CloudFolderName = "IxnoNor";
        public const string GoogleDriveAppName = "IxnoNor";
        public const string DropboxAppName = "IxnoNor";
        public const string OneDriveAppName = "IxnoNor";
        public static string GoogleDriveDataDirPath
        {
            get
            {
                // This folder sits under AppMusicDirPath, while the Dropbox and OneDrive folders
                // use AppDataDirPath. Both resolve to the same roaming folder, so all three data
                // folders end up side by side.
                string filePath = Path.Combine(AppMusicDirPath, "GoogleDriveData");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;
            }
        }
        /// <summary>
        /// Resolves to My Music\IxnoNor Songs, while DropboxMusic and OneDriveMusic resolve to the
        /// Songs folder under application data.
        /// </summary>
        public static string GoogleDriveMusic
        {
            get
            {               
                     var filePath = AppSongDirPath;                
                return filePath;
            }
        }
        public static string DropboxDataDirPath
        {
            get
            {            
                    // Directory.CreateDirectory below also creates any missing parent folders, so
                    // this works even on a first run before the roaming folder exists.
                    string filePath = Path.Combine(AppDataDirPath, "DropboxDriveData");   
                
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;
            }
        }
        public static string DropboxMusic
        {

           
            get
            {
                string filePath = SongsDirPath;
                return filePath;
            }
        }
        public static string OneDriveDataDirPath
        {
            get
            {
                
                    string filePath = Path.Combine(AppDataDirPath, "OneDriveData");
                
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;
            }
        }
        public static string OneDriveMusic
        {        
            get
            {
                    var filePath = SongsDirPath;

                return filePath;
            }
        }

        /// <summary>
        /// Static readonly fields are initialized in textual order during type initialization. Each
        /// one calls a folder property here, so the roaming folder, the My Music songs folder and
        /// the hidden temp folder are created at that point.
        /// </summary>
        public static readonly string AppLogFile = Path.Combine(AppDataDirPath, "log.txt");
        public static readonly string DefaultSongsPath = Path.Combine(AppSongDirPath, "default_songs");
        public static readonly string tmpRecordingFile = Path.Combine(AppDataTempDirPath, "tmpRecording.wav");

        public static readonly string AppDbFileName = "appdata.dat";

        /// <summary>
        /// Mutable, but the backup paths below read it only once, during type initialization.
        /// Assigning a new name later changes AppDataTempbackupzipDirPath, but not TempAppsongscopy
        /// or TempAppsongszip.
        /// </summary>
        public static string backupzipfilename = "backup.zip";
        public static string backupFolder = "Backup";

        /// <summary>
        /// This depends on AppDbFileName being declared above it: in field-initializer order, a
        /// field read before its own initializer runs is still null.
        /// </summary>
        public static readonly string AppDbFilePath = System.IO.Path.Combine(AppDataDirPath, AppDbFileName);
        public static readonly string AppUpdateINIPath = Path.Combine(AppDataDirPath, "Update.ini");
        public static readonly string TempAppDbFileName = Path.Combine(AppDataTempDirPath, AppDbFileName);
        public static readonly string Outputexcelfile = Path.Combine(Necessaryhiddenfiles, "Output.xlsx");
        public static readonly string Feedbacksite = "https://feedback.ixnonor.example/";
        /// <summary>
        /// Each of these endpoints is resolved once through ApiURL, so setting the environment
        /// variable after startup does not move them.
        /// </summary>
        public static readonly string LoginAPI = ApiURL(ServerURL + "/api/authservice/login");
        public static readonly string RegisterAPI = ApiURL(ServerURL + "/api/authservice/signup");
        public static readonly string ForgotPwAPI = ApiURL(ServerURL + "/api/authservice/forgotpw");
        public static readonly string CheakVersion = ApiURL(ServerURL + "/api/service/WinCheakVersion");
        public static readonly string versionDesc = ApiURL(ServerURL + "/api/service/versionDesc");

        public static readonly string LicenseActivateURL = ApiURL(ServerURL + "/api/service/activate");
        public static readonly string CheckLicenseURL = ApiURL(ServerURL + "/api/service/checksubscription");

        public static readonly string Keytype = ApiURL(ServerURL + "/api/service/Keytype");
        public static readonly string getUserDetails = ApiURL(ServerURL + "/api/service/getUserDetails");
        public static readonly string addUserTrialDetails = ApiURL(ServerURL + "/api/service/addUserTrialDetails");
        public static readonly string removeSecondLicense = ApiURL(ServerURL + "/api/service/removeSecondLicense");

        public static readonly string getRhymes = ApiURL(ServerURL + "/api/service/GetRhymesAsync");

        public static readonly string uploadAlbumImage = ApiURL(ServerURL + "/api/service/uploadAlbumImage");
        public static readonly string ActiveDeviceList = ApiURL(ServerURL + "/api/service/ActiveDeviceList");
        public static readonly string ActiveDeactivateDevice = ApiURL(ServerURL + "/api/service/ActiveDeactivateDevice");
        public static readonly string DeleteDevice = ApiURL(ServerURL + "/api/service/DeleteDevice");
        public static readonly string ValidateSubscriptionURL = ApiURL(ServerURL + "/api/service/validatesubscriptionWithMachineId");

        /// <summary>
        /// Both fields hold the same full file path, temp\ plus backupzipfilename, captured at
        /// initialization. They must stay below backupzipfilename, because Path.Combine throws on a
        /// null second argument.
        /// </summary>
        public static readonly string TempAppsongscopy = AppDataTempbackupzipDirPath;
        public static readonly string TempAppsongszip = AppDataTempbackupzipDirPath;

       
        public static readonly string CloudDriveSongIndexer = AppDataDirPath + "\\CloudDriveSongIndexer.json";
        public static readonly string GoogleDriveTokenFile = AppDataDirPath + "\\google_drive_token.json";
        public static readonly string DropboxHtmlRedirectFile = AppDataDirPath + "\\dropboxindex.html";
        public static readonly string DropBoxTokenFile = AppDataDirPath + "\\dropBox_token.json";

        /// <summary>
        /// The data folder and the music folder resolve to the same roaming directory, so every
        /// path built on either one shares a parent.
        /// </summary>
        public static string AppDataDirPath
        {
            get
            {
                return AppInfo.AppMusicDirPath;
            }
        }

        public static string AlbumInfo
        {
            get
            {
                var filepath = AppInfo.AlbumImagePath;
                return filepath;
            }
        }

        public static string AppSongDirPath
        {
            get
            {
                var filePath = AppInfo.AppSongDir;
                return filePath;
            }
        }

        /// <summary>
        /// AppDataTempbackupzipDirPath uses the same "temp" folder, so whichever of the two is read
        /// first creates it and marks it hidden.
        /// </summary>
        public static string AppDataTempDirPath
        {
            get
            {
                string filePath = Path.Combine(AppMusicDirPath, "temp");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);
                    // The hidden attribute is applied only when the folder is created, so a folder
                    // that already exists keeps the attributes it has.
                    directory.Attributes = FileAttributes.Hidden;
                }
                return filePath;

            }
        }
        public static string Necessaryhiddenfiles
        {
            get
            {
                string filePath = Path.Combine(AppMusicDirPath, "Necessary");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);
                    directory.Attributes = FileAttributes.Hidden;
                }
                return filePath;

            }
        }
        /// <summary>
        /// This is the root that nearly every other path here derives from. It is recomputed, and
        /// checked on disk, on every read instead of being cached.
        /// </summary>
        public static string AppMusicDirPath
        {
            get
            {
                // Roaming application data, e.g. ...\AppData\Roaming\IxnoNor.
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\IxnoNor";
                // This check-then-create runs on every access, so deleting the folder while the
                // app runs just makes the next read recreate it.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;
            }
        }
        public static string AlbumImagePath
        {
            get
            {
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\IxnoNorRecources";
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;

            }
        }
        /// <summary>
        /// Unlike the roaming folders, this one and AlbumImagePath live under the user's My Music
        /// folder. GoogleDriveMusic points here, while the Dropbox and OneDrive music paths use
        /// SongsDirPath.
        /// </summary>
        public static string AppSongDir
        {
            get
            {
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\IxnoNor Songs";
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;

            }
        }

        /// <summary>
        /// The return value is a file path, temp\ plus the current backupzipfilename, not the
        /// folder itself. Only the temp folder is created here; the zip file is not.
        /// </summary>
        public static string AppDataTempbackupzipDirPath
        {
            get
            {
                string filePath = Path.Combine(AppMusicDirPath, "temp");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);
                    directory.Attributes = FileAttributes.Hidden;
                }
                return Path.Combine(filePath, backupzipfilename);

            }
        }
        /// <summary>
        /// This is a "Songs" subfolder of the roaming folder, separate from the My Music songs
        /// folder returned by AppSongDir.
        /// </summary>
        public static string SongsDirPath
        {
            get
            {
                string filePath = Path.Combine(AppMusicDirPath, "Songs");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                    DirectoryInfo directory = new DirectoryInfo(filePath);

                }
                return filePath;
            }
        }
        /// <summary>
        /// Returns a single entry, the user's My Music folder.
        /// </summary>
        public static List<DirectoryModel> GetDefaultDirs()
        {
            try
            {
                List<DirectoryModel> list = new List<DirectoryModel>
                {
                    new DirectoryModel { DirectoryName = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) }
                };

                return list;
            }
            catch (Exception)
            {
            }
            // Reached only if building the list throws, so callers must be ready for null rather
            // than an empty list.
            return null;
        }

        #region Update

        /// <summary>
        /// A property, not a readonly field, so the environment override is re-read on each access
        /// and can change while the app runs.
        /// </summary>
        public static string AppIniFileURL { get { return ApiURL("https://admin.ixnonor.example/update/update.ini"); } }
        public static string TrayBaloonTipMsg { get { return "IxnoNor is running in background."; } }

        /// <summary>
        /// This creates a visible "tmp" folder under the roaming folder, separate from the hidden
        /// "temp" folder used for recordings and backups.
        /// </summary>
        public static string WSUAppUpdatePath
        {
            get
            {
                string tmpPath = AppDataDirPath + "\\tmp";
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                    DirectoryInfo directory = new DirectoryInfo(tmpPath);

                }
                return tmpPath;
            }
        }
        #endregion

    }
}
