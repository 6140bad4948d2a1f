using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// One cloud drive account as the sync, backup, import and share code uses it. GetDriveFolders
    /// with includeRoot true gives a list holding only the app's own root folder; with false, every
    /// top-level folder except it. Folder and file ids are the drive's own.
    /// </summary>
    public interface ICloudDrive : IDisposable
    {
        string CloudDriveMusicDownloadDir { get; }

        string CloudDriveBackupDirName { get; }

        string CloudUserEmail { get; set; }

        Task<bool> AuthenticateDrive();

        Task<CloudDriveInfo> GetDriveInfo();

        Task<List<CloudDriveDirInfo>> GetDriveFolders(bool includeRoot);

        Task<List<CloudDriveDirInfo>> GetSubFolder(CloudDriveDirInfo folder);

        Task<List<CloudDriveFileInfo>> GetFiles(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile = false);

        Task<List<CloudDriveFileInfo>> GetFilesforid(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile);

        Task<string> CreateFolder(string folderName, string ParentFolderId = null);

        Task<string> CreatesubFolder(string folderName, string ParentFolderId);

        Task<bool> CreateCloudDriveRootFolder();

        Task<bool> UploadFile(string filepathToUpload, string parentFolderIdToUpload);

        Task<bool> DownloadFile(CloudSongFileModel fileToDownload, string destinationFilePath);

        Task<bool> DeleteFile(string fileId);

        Task<bool> DeleteFilerequest(string filepathTodelete);

        Task<bool> DeleteFolderById(string folderId);

        Task<bool> RenameCloudFile(string newName, string cloudFileId);

        Task<string> GetLastBackupDate(CloudDriveDirInfo folder);

        Task<string> GetSongShareLink(string cloudFileId);

        Task<bool> ChangeFilepermission(string toUser, string cloudFileId);

        Task<bool> UnShareFile(string cloudFileId, string email);

        Task<bool> Logout();

        bool CancelTask();
    }
}
