using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Json;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// ICloudDrive on Google Drive. AuthenticateDrive signs in through the browser with
    /// BelrirexGDriveAuthorizationBroker, keeping the token in AppInfo.GoogleDriveTokenFile, and
    /// builds the Drive client every other member uses. The app's folders live in a folder named
    /// AppInfo.GoogleDriveAppName at the top of the drive.
    /// </summary>
    public class GoogleDriveManager : ICloudDrive
    {
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private const string ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private static readonly string[] Scopes = { DriveService.Scope.Drive };

        private UserCredential _Credential;
        private DriveService _Service;
        private readonly CancellationTokenSource _CancelTokenSource = new CancellationTokenSource();

        public string CloudDriveMusicDownloadDir => AppInfo.GoogleDriveMusic;

        public string CloudDriveBackupDirName => AppInfo.GoogleDriveAppName;

        public string CloudUserEmail { get; set; }

        public async Task<bool> AuthenticateDrive()
        {
            bool res = false;
            try
            {
                _Credential = await BelrirexGDriveAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = ClientId, ClientSecret = ClientSecret },
                    Scopes, "user", _CancelTokenSource.Token, new TokenFileDataStore());

                _Service = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = _Credential,
                    ApplicationName = AppInfo.GoogleDriveAppName
                });

                About about = await GetAbout();
                CloudUserEmail = about.User?.EmailAddress;
                res = true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive AuthenticateDrive", ex.Message);
            }
            return res;
        }

        private Task<About> GetAbout()
        {
            AboutResource.GetRequest request = _Service.About.Get();
            request.Fields = "user(emailAddress), storageQuota(limit, usage)";
            return request.ExecuteAsync(_CancelTokenSource.Token);
        }

        public async Task<CloudDriveInfo> GetDriveInfo()
        {
            try
            {
                About about = await GetAbout();
                CloudUserEmail = about.User?.EmailAddress;
                return new CloudDriveInfo()
                {
                    DriveName = Utility.GetCloudDriveName(CloudDriveOptions.GoogleDrive),
                    CloudDriveUserEmail = CloudUserEmail,
                    UsedSpace = about.StorageQuota?.Usage,
                    TotalSpace = about.StorageQuota?.Limit,
                    CloudDriveOptions = CloudDriveOptions.GoogleDrive
                };
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetDriveInfo", ex.Message);
            }
            return null;
        }

        private static string Quote(string value)
        {
            return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }

        /// <summary>
        /// The files or folders (not trashed) directly inside a folder, every page of them.
        /// </summary>
        private async Task<List<DriveFile>> ListChildren(string parentId, bool folders)
        {
            var items = new List<DriveFile>();
            string pageToken = null;
            do
            {
                FilesResource.ListRequest request = _Service.Files.List();
                request.Q = Quote(parentId) + " in parents and trashed = false and mimeType " + (folders ? "=" : "!=") + " " + Quote(FolderMimeType);
                request.Fields = "nextPageToken, files(id, name, size, createdTime, modifiedTime)";
                request.PageToken = pageToken;
                FileList page = await request.ExecuteAsync(_CancelTokenSource.Token);
                items.AddRange(page.Files);
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
            return items;
        }

        private static CloudDriveDirInfo ToDirInfo(DriveFile folder)
        {
            return new CloudDriveDirInfo() { DirId = folder.Id, DirName = folder.Name };
        }

        public async Task<List<CloudDriveDirInfo>> GetDriveFolders(bool includeRoot)
        {
            try
            {
                List<DriveFile> folders = await ListChildren("root", true);
                if (includeRoot)
                {
                    return folders.Where(i => i.Name == CloudDriveBackupDirName).Take(1).Select(ToDirInfo).ToList();
                }
                return folders.Where(i => i.Name != CloudDriveBackupDirName).Select(ToDirInfo).ToList();
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetDriveFolders", ex.Message);
            }
            return null;
        }

        public async Task<List<CloudDriveDirInfo>> GetSubFolder(CloudDriveDirInfo folder)
        {
            try
            {
                return (await ListChildren(folder.DirId, true)).Select(ToDirInfo).ToList();
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetSubFolder", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The files of the folder; with onlyRetriveSongIndexerFile, the first one only.
        /// </summary>
        public async Task<List<CloudDriveFileInfo>> GetFiles(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile = false)
        {
            try
            {
                var files = (await ListChildren(folder.DirId, false)).Select(i => new CloudDriveFileInfo()
                {
                    FileId = i.Id,
                    FileName = i.Name,
                    FileSize = i.Size,
                    CreatedDate = i.CreatedTimeDateTimeOffset?.LocalDateTime,
                    CloudFolderUrl = folder.DirId
                });
                return (onlyRetriveSongIndexerFile ? files.Take(1) : files).ToList();
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetFiles", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The files of the songs folder inside the given app folder.
        /// </summary>
        public async Task<List<CloudDriveFileInfo>> GetFilesforid(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile)
        {
            var songsFolder = (await GetSubFolder(folder))?.FirstOrDefault(i => i.DirName == AppInfo.CloudDriveSongsDirectoryName);
            return songsFolder == null ? null : await GetFiles(songsFolder, onlyRetriveSongIndexerFile);
        }

        /// <summary>
        /// Returns the id of the folder of this name under the parent (null: the top of the drive),
        /// creating it when it is not there.
        /// </summary>
        public async Task<string> CreateFolder(string folderName, string ParentFolderId = null)
        {
            try
            {
                string parentId = string.IsNullOrEmpty(ParentFolderId) ? "root" : ParentFolderId;
                DriveFile existing = (await ListChildren(parentId, true)).FirstOrDefault(i => i.Name == folderName);
                if (existing != null)
                {
                    return existing.Id;
                }
                FilesResource.CreateRequest request = _Service.Files.Create(new DriveFile()
                {
                    Name = folderName,
                    MimeType = FolderMimeType,
                    Parents = new List<string> { parentId }
                });
                request.Fields = "id";
                return (await request.ExecuteAsync(_CancelTokenSource.Token)).Id;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive CreateFolder", ex.Message);
            }
            return null;
        }

        public Task<string> CreatesubFolder(string folderName, string ParentFolderId)
        {
            return CreateFolder(folderName, ParentFolderId);
        }

        public async Task<bool> CreateCloudDriveRootFolder()
        {
            string rootId = await CreateFolder(CloudDriveBackupDirName);
            if (string.IsNullOrEmpty(rootId))
            {
                return false;
            }
            return !string.IsNullOrEmpty(await CreateFolder(AppInfo.CloudDriveSongsDirectoryName, rootId))
                && !string.IsNullOrEmpty(await CreateFolder(AppInfo.CloudDriveDataDirectoryName, rootId));
        }

        /// <summary>
        /// Uploads under the local file name, replacing the content of a file of that name already
        /// in the folder. A null parent is the top of the drive.
        /// </summary>
        public async Task<bool> UploadFile(string filepathToUpload, string parentFolderIdToUpload)
        {
            try
            {
                if (!System.IO.File.Exists(filepathToUpload))
                {
                    return false;
                }
                string parentId = string.IsNullOrEmpty(parentFolderIdToUpload) ? "root" : parentFolderIdToUpload;
                string fileName = Path.GetFileName(filepathToUpload);
                DriveFile existing = (await ListChildren(parentId, false)).FirstOrDefault(i => i.Name == fileName);

                using (FileStream stream = System.IO.File.OpenRead(filepathToUpload))
                {
                    Google.Apis.Upload.IUploadProgress progress;
                    if (existing != null)
                    {
                        progress = await _Service.Files.Update(new DriveFile(), existing.Id, stream, "application/octet-stream").UploadAsync(_CancelTokenSource.Token);
                    }
                    else
                    {
                        var metadata = new DriveFile() { Name = fileName, Parents = new List<string> { parentId } };
                        progress = await _Service.Files.Create(metadata, stream, "application/octet-stream").UploadAsync(_CancelTokenSource.Token);
                    }
                    return progress.Status == Google.Apis.Upload.UploadStatus.Completed;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive UploadFile", ex.Message);
            }
            return false;
        }

        public async Task<bool> DownloadFile(CloudSongFileModel fileToDownload, string destinationFilePath)
        {
            try
            {
                using (FileStream stream = new FileStream(destinationFilePath, FileMode.Create))
                {
                    IDownloadProgress progress = await _Service.Files.Get(fileToDownload.FileId).DownloadAsync(stream, _CancelTokenSource.Token);
                    return progress.Status == DownloadStatus.Completed;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive DownloadFile", ex.Message);
            }
            return false;
        }

        public async Task<bool> DeleteFile(string fileId)
        {
            try
            {
                await _Service.Files.Delete(fileId).ExecuteAsync(_CancelTokenSource.Token);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive DeleteFile", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletes the copy of a local song in the app's songs folder, found by file name.
        /// </summary>
        public async Task<bool> DeleteFilerequest(string filepathTodelete)
        {
            var root = (await GetDriveFolders(true))?.FirstOrDefault();
            var songs = root == null ? null : await GetFilesforid(root, false);
            var file = songs?.FirstOrDefault(i => i.FileName == Path.GetFileName(filepathTodelete));
            return file != null && await DeleteFile(file.FileId);
        }

        public Task<bool> DeleteFolderById(string folderId)
        {
            return DeleteFile(folderId);
        }

        public async Task<bool> RenameCloudFile(string newName, string cloudFileId)
        {
            try
            {
                await _Service.Files.Update(new DriveFile() { Name = newName }, cloudFileId).ExecuteAsync(_CancelTokenSource.Token);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive RenameCloudFile", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Modified time of the newest backup in the data folder of the given app folder, as text,
        /// or null.
        /// </summary>
        public async Task<string> GetLastBackupDate(CloudDriveDirInfo folder)
        {
            try
            {
                var dataFolder = (await GetSubFolder(folder))?.FirstOrDefault(i => i.DirName == AppInfo.CloudDriveDataDirectoryName);
                if (dataFolder != null)
                {
                    DriveFile lastBackup = (await ListChildren(dataFolder.DirId, false)).OrderByDescending(i => i.ModifiedTimeDateTimeOffset).FirstOrDefault();
                    return lastBackup?.ModifiedTimeDateTimeOffset?.LocalDateTime.ToString();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetLastBackupDate", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Lets anyone with the link view the file and returns that link.
        /// </summary>
        public async Task<string> GetSongShareLink(string cloudFileId)
        {
            try
            {
                await _Service.Permissions.Create(new Permission() { Type = "anyone", Role = "reader" }, cloudFileId).ExecuteAsync(_CancelTokenSource.Token);
                FilesResource.GetRequest request = _Service.Files.Get(cloudFileId);
                request.Fields = "webViewLink";
                return (await request.ExecuteAsync(_CancelTokenSource.Token)).WebViewLink;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive GetSongShareLink", ex.Message);
            }
            return null;
        }

        public async Task<bool> ChangeFilepermission(string toUser, string cloudFileId)
        {
            try
            {
                var permission = new Permission() { Type = "user", Role = "reader", EmailAddress = toUser };
                await _Service.Permissions.Create(permission, cloudFileId).ExecuteAsync(_CancelTokenSource.Token);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive ChangeFilepermission", ex.Message);
            }
            return false;
        }

        public async Task<bool> UnShareFile(string cloudFileId, string email)
        {
            try
            {
                PermissionsResource.ListRequest request = _Service.Permissions.List(cloudFileId);
                request.Fields = "permissions(id, emailAddress)";
                PermissionList permissions = await request.ExecuteAsync(_CancelTokenSource.Token);
                Permission permission = permissions.Permissions.FirstOrDefault(i => string.Equals(i.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
                if (permission != null)
                {
                    await _Service.Permissions.Delete(cloudFileId, permission.Id).ExecuteAsync(_CancelTokenSource.Token);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive UnShareFile", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Revokes the sign-in and forgets the stored token.
        /// </summary>
        public async Task<bool> Logout()
        {
            try
            {
                if (_Credential != null)
                {
                    await _Credential.RevokeTokenAsync(CancellationToken.None);
                }
                await new TokenFileDataStore().ClearAsync();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("GoogleDrive Logout", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Cancels the sign-in or drive call in flight.
        /// </summary>
        public bool CancelTask()
        {
            try
            {
                _CancelTokenSource.Cancel();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Dispose()
        {
            _Service?.Dispose();
        }

        /// <summary>
        /// The sign-in token store: one user's token in the single file AppInfo.GoogleDriveTokenFile.
        /// </summary>
        private class TokenFileDataStore : IDataStore
        {
            public Task StoreAsync<T>(string key, T value)
            {
                System.IO.File.WriteAllText(AppInfo.GoogleDriveTokenFile, NewtonsoftJsonSerializer.Instance.Serialize(value));
                return Task.CompletedTask;
            }

            public Task DeleteAsync<T>(string key)
            {
                return ClearAsync();
            }

            public Task<T> GetAsync<T>(string key)
            {
                T value = System.IO.File.Exists(AppInfo.GoogleDriveTokenFile)
                    ? NewtonsoftJsonSerializer.Instance.Deserialize<T>(System.IO.File.ReadAllText(AppInfo.GoogleDriveTokenFile))
                    : default(T);
                return Task.FromResult(value);
            }

            public Task ClearAsync()
            {
                Utility.RemoveFileIfExists(AppInfo.GoogleDriveTokenFile);
                return Task.CompletedTask;
            }
        }
    }
}
