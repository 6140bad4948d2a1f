/*
 * Adapts a DropboxBase client to the app's cloud-drive operations: sign-in, folder and file
 * listing, upload, download, delete, rename, sharing, storage usage and last-backup time. Every
 * call that reaches Dropbox goes through the DBB field, which AuthenticateDrive creates, so those
 * calls find DBB null until sign-in has run. Paths are built from the fixed root folder name plus
 * "songs", "Backup" or "data" subfolders. Most methods catch exceptions, log them and return false
 * or null rather than throwing. The fields _Foldername and _MusicDirId carry values from one call
 * to the next, and _cancelSource supplies the token that ChangeFilepermission passes to Task.Run.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Implements ICloudDrive for Dropbox, and IDisposable so that the DropboxBase client held in
    /// DBB is released through Dispose.
    /// </summary>
    public class DropBoxManager : ICloudDrive, IDisposable
    {
        /// <summary>
        /// Name of the app's root folder directly under the Dropbox root; every app path is built
        /// as "/" + this name + "/...".
        /// </summary>
        private readonly string _MusicDirName = "SongwritersdB";
        /// <summary>
        /// Set by GetDriveFolders when it finds the root folder, and overwritten by CreateFolder
        /// and CreatesubFolder with the id of the folder they just made, so after CreatesubFolder
        /// it holds a subfolder's id.
        /// </summary>
        private string _MusicDirId = string.Empty;
        /// <summary>
        /// Written only by DeleteFilerequest, with the bare file name that it passes to the Dropbox
        /// delete.
        /// </summary>
        private string _filename = string.Empty;
        private string _SongDir = string.Empty;
        /// <summary>
        /// Folder name that DeleteFilerequest deletes from; it is set by the two metadata lookups
        /// and keeps its previous value when a lookup throws.
        /// </summary>
        private string _Foldername = string.Empty;

        /// <summary>
        /// Shared configuration instance; Logout sets its Glogout flag.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Fixed value that identifies this implementation as the Dropbox drive.
        /// </summary>
        public CloudDriveOptions CloudDriveType
        {
            get
            {
                return CloudDriveOptions.DropBox;
            }
        }
        /// <summary>
        /// Local folder for downloaded Dropbox music, taken from AppInfo.
        /// </summary>
        public string CloudDriveMusicDownloadDir
        {
            get
            {
                return AppInfo.DropboxMusic;
            }
        }
        /// <summary>
        /// Null until AuthenticateDrive runs, and replaced by a new client on each authentication.
        /// </summary>
        private DropboxBase DBB;
        public string CloudDriveBackupDirName => "SongwritersdB";
        private CancellationTokenSource _cancelSource = new CancellationTokenSource();
        /// <summary>
        /// Returns the current CancellationTokenSource; CancelTask cancels it and then starts a
        /// new one for later tasks.
        /// </summary>
        public CancellationTokenSource _CancelTokenSource => _cancelSource;
        /// <summary>
        /// The token of the current _CancelTokenSource, the same source that CancelTask cancels.
        /// </summary>
        public CancellationToken _CancelToken => _CancelTokenSource.Token;
        /// <summary>
        /// Copied from DBB.Email after each AuthenticateDrive call.
        /// </summary>
        public string CloudUserEmail { get; set; }

        /// <summary>
        /// Logs out first, which resets the stored Dropbox settings and sets config.Glogout, and
        /// then runs a fresh DropboxBase. The result of Run is returned, and the email is copied
        /// even when Run returns false.
        /// </summary>
        public async Task<bool> AuthenticateDrive()
        {
            LogWriter.Log("AuthenticateDrive", "Initialize");
            await Logout();
            DBB = new DropboxBase();
            bool res = await DBB.Run();
            CloudUserEmail = DBB.Email;
            return res;
        }

        public async Task<bool> DeleteFilerequest(string filepathTodelete)
        {
            bool res = false;
            try
            {     
                // The app-database temp file always refreshes _Foldername from the backup lookup.
                // Any other path triggers the songs lookup only while _SongDir is empty.
                if(_SongDir=="" && filepathTodelete != AppInfo.TempAppDbFileName)
                {
                    await getsongsfoldermetadata();
                }else if(filepathTodelete == AppInfo.TempAppDbFileName)
                {
                    await getBackupfoldermetadata();
                }


                string existingFileName = filepathTodelete;
                // The remote delete happens only when no local file exists at this path; when the
                // file is present on disk the method returns false without calling Dropbox.
                if (!File.Exists(existingFileName))
                {
                    // Only the name part is sent: a path ending in "song.mp3" becomes _filename
                    // "song.mp3", and the call becomes DeleteDropboxFile(_Foldername, "song.mp3").
                    _filename = Path.GetFileName(existingFileName);
                    res = await DBB.DeleteDropboxFile(_Foldername, _filename);
                }
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
            return res;
        }

        /// <summary>
        /// get song folder metadata from dropbox
        /// </summary>
        public async Task getsongsfoldermetadata()
        {
            try
            {
                // Only the first entry's name is kept. A null or empty result stores the
                // placeholder name, so _Foldername is never left empty by this branch.
                var res = await DBB.GetsongFoldersMetadata("/" + _MusicDirName + "/");

                if (res != null && res.Any())
                {
                    _Foldername = res.First().Name;
                }
                else
                {
                    _Foldername = "Default Folder Name";
                }

            }
            catch (Exception E)
            {
                LogWriter.Log("Exception in GetSongsFolderMetadata", E.Message);
            }

        }

        /// <summary>
        /// Get backup Folder metadata from dropbox
        /// </summary>
        public async Task getBackupfoldermetadata()
        {
            try
            {
                // Same selection as the songs lookup, but through the database-folder query on the
                // same root path.
                var res = await DBB.GetdatabaseFoldersMetadata("/" + _MusicDirName + "/");

                if (res != null && res.Any())
                {
                    _Foldername = res.First().Name;
                }
                else
                {
                    _Foldername = "Default Folder Name";
                }

            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
        }
        public async Task<bool> DownloadFile(CloudSongFileModel fileToDownload, string destinationFilePath)
        {
            LogWriter.Log("DownloadFile", "start");

            bool res = false;
            try
            {
                // Joins the folder path stored in the model with the file name; for example,
                // "/songwritersdb/songs" and "a.mp3" give "/songwritersdb/songs/a.mp3".
                var DropFileDownloadUrl = fileToDownload.FileDownloadUrl + "/" + fileToDownload.FileName;
                await DBB.DownloadFile(DropFileDownloadUrl, destinationFilePath);
                // True means only that DBB.DownloadFile completed without throwing.
                res = true;
                LogWriter.Log("DownloadFile", "Success");
            }
            catch (Exception EX)
            {
                LogWriter.Log("DownloadFile ex", EX.Message);
            }
            return res;
        }

        /// <summary>
        /// Has no try/catch, so a failure in the name lookup or in ShareUrl reaches the caller as
        /// an exception.
        /// </summary>
        public async Task<string> GetSongShareLink(string cloudFileId)
        {
            string foldr = "/" + _MusicDirName + "/songs/";

            // Resolves the id to a name inside "/SongwritersdB/songs/"; a null name makes the
            // method return null without asking for a link.
            string fileName = await DBB.GetFileNameFromPath(foldr, cloudFileId);

            if (fileName != null)
            {
                string path = "/" + _MusicDirName + "/songs/" + fileName;
                return await DBB.ShareUrl(path);
            }
            else
            {
                return null;
            }
        }
        public async Task<CloudDriveInfo> GetDriveInfo()
        {
            try
            {
                LogWriter.Log("GetDriveInfo", "Getting drive storage info");

                SpaceUsage info = await DBB.GetDriveInfo();

                if (info != null)
                {
                    // Only used space comes from Dropbox. TotalSpace is always 0, and the unsigned
                    // Used value is cast to long.
                    CloudDriveInfo driveDetails = new CloudDriveInfo()
                    {
                        DriveName = Utility.GetCloudDriveName(CloudDriveOptions.DropBox),
                        UsedSpace = (long)info.Used,
                        TotalSpace = 0,
                        CloudDriveOptions = CloudDriveOptions.DropBox
                    };
                    return driveDetails;
                }

            }
            catch (Exception EX)
            {
                LogWriter.Log("ex GetDriveInfo", EX.Message);
            }
            // Reached when Dropbox returns no usage info or when the call throws.
            return null;
        }
        /// <summary>
        /// Returns null when the listing is null or throws before the list is created, and an empty
        /// list when every entry is deleted. If converting an entry throws, the catch returns the
        /// entries collected so far.
        /// </summary>
        public async Task<List<CloudDriveFileInfo>> GetFiles(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile)
        {
            List<CloudDriveFileInfo> files = null;
            try
            {
                List<Metadata> fileList = await DBB.GetFilesOfFolder(folder.CloudDirPath);

                if (fileList != null)
                {
                    files = new List<CloudDriveFileInfo>();

                    foreach (Metadata file in fileList)
                    {
                        if (!file.IsDeleted)
                        {
                            if (onlyRetriveSongIndexerFile)
                            {
                                files.Add(new CloudDriveFileInfo()
                                {
                                    FileName = file.Name,
                                    FileSize = (long)file.AsFile.Size,
                                    FileId = file.AsFile.Id,
                                    CloudFolderUrl = folder.CloudDirPath
                                });
                            }
                            else
                            {
                                files.Add(new CloudDriveFileInfo()
                                {
                                    FileName = file.Name,
                                    FileSize = (long)file.AsFile.Size,
                                    FileId = file.AsFile.Id,
                                    CloudFolderUrl = folder.CloudDirPath

                                });
                            }

                        }
                    }
                    if (files.Count == 0)
                    {
                        LogWriter.Log(" GetFiles", "No files found.");
                    }
                }

            }
            catch (Exception EX)
            {
                LogWriter.Log("ex GetFiles", EX.Message);
            }
            return files;
        }
        /// <summary>
        /// Lists the Dropbox root. With the flag set, the result has at most the app root folder,
        /// whose id is stored in _MusicDirId, and it is an empty list when that folder is absent.
        /// Without the flag, it returns every other folder.
        /// </summary>
        public async Task<List<CloudDriveDirInfo>> GetDriveFolders(bool onlyRetriveAppCloudFolder)
        {
            List<CloudDriveDirInfo> folders = null;

            try
            {
                LogWriter.Log("GetDriveFolders", "Getting drive files and folders");
                List<Metadata> folderList = await DBB.GetDriveFolders("");

                if (folderList != null)
                {
                    folders = new List<CloudDriveDirInfo>();

                    foreach (Metadata folder in folderList)
                    {
                        if (!folder.IsDeleted)
                        {
                            if (onlyRetriveAppCloudFolder)
                            {
                                if (folder.Name == _MusicDirName)
                                {
                                    _MusicDirId = folder.AsFolder.Id;
                                    folders.Add(
                                   new CloudDriveDirInfo()
                                   {
                                       DirName = folder.Name,
                                       CloudDirPath = folder.PathLower,
                                       DirId = folder.AsFolder.Id
                                   });
                                    // Stops at the first folder with the app root name.
                                    break;
                                }
                            }
                            else
                            {
                                if (folder.Name != _MusicDirName)
                                {
                                    folders.Add(
                                 new CloudDriveDirInfo()
                                 {
                                     DirName = folder.Name,
                                     CloudDirPath = folder.PathLower,
                                     DirId = folder.AsFolder.Id
                                 });

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return folders;

        }
        /// <summary>
        /// Runs on the thread pool and does not touch DBB. It returns false only when resetting the
        /// saved Dropbox settings throws, and then Glogout stays unchanged.
        /// </summary>
        public Task<bool> Logout()
        {
            return Task.Run(() =>
            {
                try
                {
                    DropboxSettings.Default.Reset();
                    config.Glogout = true;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            });
        }
        public void Dispose()
        {
            try
            {
                // Before any authentication DBB is null, so this throws; the catch logs the error
                // and Dispose returns normally.
                DBB.Dispose();
            }
            catch (Exception EX)
            {
                LogWriter.Log("Dispose ex", EX.Message);
            }
        }

        public async Task<bool> UploadFile(string filepathToUpload, string parentFolderIdToUpload)
        {
            bool res = false;
            try
            {
                string existingFileName = filepathToUpload;
                // Nothing is uploaded, and false is returned, when the local file does not exist.
                if (File.Exists(existingFileName))
                {
                    string filename = Path.GetFileName(existingFileName);
                    // The parent folder argument is forwarded unchanged as the first argument to
                    // DBB.UploadFile, together with the bare file name and the full local path.
                    res = await DBB.UploadFile(parentFolderIdToUpload, filename, existingFileName);
                }
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
            return res;
        }

        public async Task<string> CreateFolder(string folderName, string ParentFolderId)
        {
            string res = null;
            try
            {
                LogWriter.Log("CreateCloudDriveRootFolder", "Start");
                // Creates the folder directly under the Dropbox root; for example, "SongwritersdB"
                // gives "/SongwritersdB". Its id is returned and also stored in _MusicDirId.
                var test = await DBB.CreateFolder("/" + folderName);
                if (test != null)
                {
                    _MusicDirId = test.Id;
                    LogWriter.Log("CreateCloudDriveRootFolder _MusicDirId", _MusicDirId);
                    res = test.Id;
                }
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
            return res;
        }

        public async Task<string> CreatesubFolder(string folderName, string ParentFolderId)
        {
            string res = null;
            try
            {
                LogWriter.Log("CreateCloudDriveRootFolder", "Start");
                // Creates the folder under the app root; for example, "songs" gives
                // "/SongwritersdB/songs". Its id then replaces _MusicDirId.
                var test = await DBB.CreateFolder("/" + _MusicDirName + "/" + folderName);
                if (test != null)
                {
                    _MusicDirId = test.Id;
                    LogWriter.Log("CreateCloudDriveRootFolder _MusicDirId", _MusicDirId);
                    res = test.Id;
                }
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
            return res;
        }

        public async Task<bool> CreateCloudDriveRootFolder()
        {
            bool res = false;
            try
            {
                // The two creations run in order; if the first throws, "Backup" is not attempted.
                // The result is true only when both calls return without throwing.
                await DBB.CreateFolder("/" + _MusicDirName + "/songs");
                await DBB.CreateFolder("/" + _MusicDirName + "/Backup");
                res = true;
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UploadFile", EX.Message);
            }
            return res;
        }

        public async Task<List<CloudDriveFileInfo>> GetFilesforid(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile)
        {
            List<CloudDriveFileInfo> files = null;
            try
            {
                // Lists the "/Songs" child of the given folder; for example, "/songwritersdb"
                // gives "/songwritersdb/Songs". Null, empty and partial results behave as in
                // GetFiles.
                List<Metadata> fileList = await DBB.GetFilesOfFolder(folder.CloudDirPath + "/Songs");

                if (fileList != null)
                {
                    files = new List<CloudDriveFileInfo>();

                    foreach (Metadata file in fileList)
                    {
                        if (!file.IsDeleted)
                        {
                            if (onlyRetriveSongIndexerFile)
                            {
                                files.Add(new CloudDriveFileInfo()
                                {
                                    FileName = file.Name,
                                    FileSize = (long)file.AsFile.Size,
                                    FileId = file.AsFile.Id,
                                    CloudFolderUrl = folder.CloudDirPath
                                });
                            }
                            else
                            {
                                files.Add(new CloudDriveFileInfo()
                                {
                                    FileName = file.Name,
                                    FileSize = (long)file.AsFile.Size,
                                    FileId = file.AsFile.Id,
                                    CloudFolderUrl = folder.CloudDirPath

                                });
                            }

                        }
                    }
                    if (files.Count == 0)
                    {
                        LogWriter.Log(" GetFiles", "No files found.");
                    }
                }

            }
            catch (Exception EX)
            {
                LogWriter.Log("ex GetFiles", EX.Message);
            }
            return files;
        }
        /// <summary>
        /// Deletes the file with this id. True means only that no exception was thrown.
        /// </summary>
        public async Task<bool> DeleteFile(string fileId)
        {
            try
            {
                await DBB.Delete(fileId);
                return true;
            }
            catch (Exception EX)
            {
                return false;
            }
        }

        /// <summary>
        /// Folders and files share one path: both end in DBB.Delete with the id as given.
        /// </summary>
        public Task<bool> DeleteFolderById(string folderId)
        {
            return DeleteFile(folderId);
        }

        public async Task<bool> RenameCloudFile(string newName, string cloudFileId)
        {
            try
            {
                // Passes through DBB's own result; only an exception is turned into false here.
                return await DBB.Rename(cloudFileId, newName);
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex RenameCloudFile", EX.Message);
                return false;
            }
        }

        /// <summary>
        /// Access given by ChangeFilepermission is its shared link, so unsharing revokes that link;
        /// email is not used.
        /// </summary>
        public async Task<bool> UnShareFile(string cloudFileId, string email)
        {
            try
            {
                return await DBB.RevokeSharedLink(cloudFileId);
            }
            catch (Exception EX)
            {
                LogWriter.Log("ex UnShareFile", EX.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns DBB's task directly with no catch, so failures surface to whoever awaits it.
        /// </summary>
        public Task<bool> ShareFile(string toUser, string cloudFileId)
        {
            return DBB.ShareUsingEmail(toUser, cloudFileId);
        }

        public Task<bool> ChangeFilepermission(string toUser, string cloudFileId)
        {
            // The token is read when this method is called. It cancels the work only if CancelTask
            // fires before Task.Run starts the lambda, because the lambda itself never checks the
            // token.
            return Task.Run(async () =>
               {
                   bool res = false;
                   try
                   {
                       var test = await DBB.GenerateSharedLink(cloudFileId);

                       // Success means Dropbox returned a non-empty shared link for the file;
                       // toUser is not passed on.
                       if (!string.IsNullOrEmpty(test))
                       {
                           res = true;
                       }

                       LogWriter.Log("ShareFile", res.ToString());
                   }
                   catch (Exception EX)
                   {
                       LogWriter.Log("ex ShareFile", EX.Message);
                   }
                   return res;
               }, _CancelToken);
        }

        public bool CancelTask()
        {
            bool res = false;
            try
            {
                // This cancels the source whose token was handed out earlier, then starts a new
                // source for later tasks; res turns true whenever Cancel does not throw.
                _cancelSource.Cancel();
                _cancelSource = new CancellationTokenSource();
                res = true;

            }
            catch (Exception)
            {


            }
            return res;
        }

        public async Task<List<CloudDriveDirInfo>> GetSubFolder(CloudDriveDirInfo folder)
        {
            List<CloudDriveDirInfo> folders = null;
            try
            {
                LogWriter.Log("GetDriveFolders", "Getting drive files and folders");

                // Lists by the folder's id rather than its path, and treats every entry that is
                // not deleted as a folder through AsFolder.
                var test = await DBB.GetDriveFolders(folder.DirId);

                if (test != null)
                {
                    folders = new List<CloudDriveDirInfo>();
                    foreach (Metadata folder1 in test)
                    {
                        if (!folder1.IsDeleted)
                        {
                            folders.Add(
                           new CloudDriveDirInfo()
                           {
                               DirName = folder1.Name,
                               CloudDirPath = folder1.PathLower,
                               DirId = folder1.AsFolder.Id
                           });
                        }
                    }
                }
            }
            catch (Exception EX)
            {

            }
            return folders;
        }

        /// <summary>
        /// Reads the metadata of "/SongwritersdB/data/" and returns its ServerModified value as
        /// text from ToString. It returns null when no metadata comes back or the call throws.
        /// </summary>
        public async Task<string> GetLastBackupDate(CloudDriveDirInfo folder)
        {
            try
            {
                LogWriter.Log("GetDriveFolders", "Getting drive files and folders");

                var test = await DBB.GetDatabaseMetadata("/" + _MusicDirName + "/data/");

                if (test != null)
                {
                    return test.ServerModified.ToString();
                }
            }
            catch (Exception EX)
            {

            }
            return null;
        }

        /// <summary>
        /// Delegates to DBB with no catch, so it throws if DBB is null or the refresh fails.
        /// </summary>
        public Task<bool> RefreshToken()
        {
            return DBB.RefreshToken();
        }
    }
}
