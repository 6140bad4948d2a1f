/*
 * Implements the app's cloud drive interface for OneDrive. It delegates to a single OneDriveBase
 * client and turns that client's Graph items into the app's folder and file models. The listing
 * methods load a folder into the client and then read the client's shared Items, so each call
 * replaces what the previous one loaded. The app keeps its data in a folder named by _MusicDirName
 * at the drive root, with songs and data subfolders created by CreateCloudDriveRootFolder. A
 * cancellation source that can be replaced lets CancelTask cancel GetDriveFolders' background task
 * if that task has not started yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Graph;



using System.Linq;
using Google.Apis.Auth.OAuth2;
using System.Net.Http;

using Google.Apis.Requests;

namespace MusicApp.Models.CloudDrives
{
    class OneDriveManager : ICloudDrive, IDisposable
    {
        static String ApplicationName = "IxnoNor";
        /// <summary>
        /// One client serves every method, so its SelectedItem and Items reflect whichever call
        /// loaded a folder last. Calls that overlap see each other's listings.
        /// </summary>
        private OneDriveBase _Client;

        /// <summary>
        /// Replaced by CancelTask after each cancel, so the token handed out afterwards is fresh
        /// again.
        /// </summary>
        private CancellationTokenSource _cancelSource = new CancellationTokenSource();
        public CancellationTokenSource _CancelTokenSource { get
            {
                return _cancelSource;
            } }

        

        /// <summary>
        /// The token is read when a call starts, so a task created before CancelTask keeps the old,
        /// already cancelled token.
        /// </summary>
        public CancellationToken _CancelToken { get { return _CancelTokenSource.Token; } }

        public CloudDriveOptions CloudDriveType => CloudDriveOptions.OneDrive;

        public string CloudDriveMusicDownloadDir => AppInfo.OneDriveMusic;

        public string CloudDriveBackupDirName => "IxnoNor";

        public string CloudUserEmail { get; set; }

        /// <summary>
        /// Name of the app's folder at the drive root. GetDriveFolders matches folders against it,
        /// and CreateCloudDriveRootFolder, DeleteFilerequest and the backup lookup build paths from
        /// it.
        /// </summary>
        string _MusicDirName = "IxnoNor";
        /// <summary>
        /// Filled in by GetDriveFolders when the app folder appears in the listing.
        /// </summary>
        string _MusicDirId = String.Empty;


        public OneDriveManager()
        {
            _Client = new OneDriveBase();
        }
      

        public async Task<bool> AuthenticateOnly()
        {
            return false;
        }
        /// <summary>
        /// Any exception from sign-in is swallowed and reported as false.
        /// </summary>
        public async Task<bool> AuthenticateDrive()
        {
            var res = false;
            try
            {
                res = await _Client.SignIn();

            } catch(Exception e) { }
            return res;
        }
      

        /// <summary>
        /// Returns the id of an existing folder with this name under the parent, or of a newly
        /// created one, or null on failure. A null or empty parent id means the client's selected
        /// folder.
        /// </summary>
        public Task<string> CreateFolder(string folderName, string ParentFolderId)
        {
            return _Client.CreateFolder(folderName, ParentFolderId);
        }


        /// <summary>
        /// Behaves exactly like CreateFolder, using the same client call.
        /// </summary>
        public Task<string> CreatesubFolder(string folderName, string ParentFolderId)
        {
            return _Client.CreateFolder(folderName, ParentFolderId);
        }


        /// <summary>
        /// Behaves exactly like CreateFolder. Only one folder is created per call.
        /// </summary>
        public Task<string> CreatesubFolders(string folderName, string ParentFolderId)
        {
            return _Client.CreateFolder(folderName, ParentFolderId);
        }


        public void Dispose()
        {
            
        }

        /// <summary>
        /// Only the FileId of the model is used. The result is false on any failure.
        /// </summary>
        public Task<bool> DownloadFile(CloudSongFileModel fileToDownload, string destinationFilePath)
        {
            return _Client.DownloadFile(fileToDownload.FileId, destinationFilePath);
        }



        /// <summary>
        /// Filters the client's root listing into folder models. The cancellation token only
        /// prevents the work from starting, because the body never checks it.
        /// </summary>
        public Task<List<CloudDriveDirInfo>> GetDriveFolders(bool onlyRetriveAppCloudFolder)
        {
            return Task.Run(() =>
            {
                List<CloudDriveDirInfo> Files = null;
                try
                {
                    _Client.LoadFolderFromPath();
                    // An empty listing, or an exception, makes the method return null rather than
                    // an empty list.
                    if (_Client.Items.Count > 0)
                    {
                        Files = new List<CloudDriveDirInfo>();
                        foreach (var file in _Client.Items)
                        {
                            if (file.Folder != null)
                            {
                                // In this mode the result holds at most the app folder itself.
                                // When the app folder is absent the result is an empty list, not
                                // null.
                                if (onlyRetriveAppCloudFolder)
                                {
                                    if (file.Name != _MusicDirName)
                                    {
                                        continue; // we dont need the onedrive dir
                                    }

                                    _MusicDirId = file.Id;     // saving music dir
                                    Files.Add(new CloudDriveDirInfo()
                                    {
                                        DirName = file.Name,
                                        DirId = file.Id,
                                        DirSize = file.Size
                                    });
                                    // The loop stops at the first folder with the app folder's
                                    // name.
                                    break;
                                }

                                // In the full listing the app folder is left out of the result,
                                // but its id is still recorded.
                                if (file.Name == _MusicDirName)
                                {
                                    _MusicDirId = file.Id;     // saving music dir
                                    LogWriter.Log("Files/Folder", (file.Name + " (" + file.Id + ")"));
                                } else if (file.Folder != null &&  file.File == null)  // getting only dir from cloud
                                {
                                    Files.Add(new CloudDriveDirInfo()
                                    {
                                        DirName = file.Name,
                                        DirId = file.Id,
                                        DirSize = file.Size
                                    });
                                }                              
                            }
                        }
                    }
                    else
                    {
                        LogWriter.Log("GetDriveFolders", "No files/dirs found.");
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Log("ex", e.Message);
                }
                return Files;
            }, _CancelToken);
        }

        /// <summary>
        /// Uses the size of the client's selected folder as used space. TotalSpace and the email
        /// are left null. The result is null when nothing has been loaded yet or building it
        /// throws.
        /// </summary>
        public Task<CloudDriveInfo> GetDriveInfo()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (_Client.SelectedItem != null)
                    {
                        return new CloudDriveInfo()
                        {
                            CloudDriveOptions = CloudDriveOptions.OneDrive,
                            DriveName = "OneDrive",
                            UsedSpace = _Client.SelectedItem.Size
                        };
                    }
                }
                catch (Exception e) { }
                return null;
            });
        }



        /// <summary>
        /// Works the same way as GetFiles: it loads the folder by its DirId and maps the children
        /// into file models.
        /// </summary>
        public async Task<List<CloudDriveFileInfo>> GetFilesforid(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile)
        {
            List<CloudDriveFileInfo> driveFiles = null;
            try
            {
                    await _Client.LoadFolderFromId(folder.DirId);
                    var workingFiles = _Client.Items;

                    if (workingFiles != null)
                    {
                        if (workingFiles.Count > 0)
                        {
                            driveFiles = new List<CloudDriveFileInfo>();
                            foreach (var file in workingFiles)
                            {

                                // In this mode the first child becomes a one-element result
                                // whether it is a file or a folder.
                                if (onlyRetriveSongIndexerFile == true)
                                {
                                    driveFiles.Add(new CloudDriveFileInfo()
                                    {
                                        FileId = file.Id,
                                        FileName = file.Name,
                                        FileSize = file.Size
                                    });
                                    break;
                                } else
                                {
                                    // In the full listing only items with a File facet are kept,
                                    // so subfolders are skipped. A folder holding only subfolders
                                    // gives an empty list.
                                    if (file.File != null)
                                    {
                                        driveFiles.Add(new CloudDriveFileInfo()
                                        {
                                            FileId = file.Id,
                                            FileName = file.Name,
                                            FileSize = file.Size
                                        });
                                    }
                                        
                                    }
                                }
                            }
                        else
                        {
                            LogWriter.Log(" GetFiles", "No files found.");
                        }
                    } else
                    {
                        LogWriter.Log(" GetFiles", "No files found.");
                }
               
            }
            catch (Exception e)
            {
                LogWriter.Log("ex GetFiles", e.Message);
            }
            // Null means the folder had no children or an exception was caught. An empty list
            // means it had children but none of them matched.
            return driveFiles;
        }

        /// <summary>
        /// Loads the folder by its DirId and converts its children into file models. With
        /// onlyRetriveSongIndexerFile set, only the first child is returned.
        /// </summary>
        public async Task<List<CloudDriveFileInfo>> GetFiles(CloudDriveDirInfo folder, bool onlyRetriveSongIndexerFile)
        {
            List<CloudDriveFileInfo> driveFiles = null;
            try
            {
                await _Client.LoadFolderFromId(folder.DirId);
                var workingFiles = _Client.Items;

                if (workingFiles != null)
                {
                    if (workingFiles.Count > 0)
                    {
                        driveFiles = new List<CloudDriveFileInfo>();
                        foreach (var file in workingFiles)
                        {

                            if (onlyRetriveSongIndexerFile == true)
                            {
                                driveFiles.Add(new CloudDriveFileInfo()
                                {
                                    FileId = file.Id,
                                    FileName = file.Name,
                                    FileSize = file.Size
                                });
                                break;
                            }
                            else
                            {
                                if (file.File != null)
                                {
                                    driveFiles.Add(new CloudDriveFileInfo()
                                    {
                                        FileId = file.Id,
                                        FileName = file.Name,
                                        FileSize = file.Size
                                    });
                                }

                            }
                        }
                    }
                    else
                    {
                        LogWriter.Log(" GetFiles", "No files found.");
                    }
                }
                else
                {
                    LogWriter.Log(" GetFiles", "No files found.");
                }

            }
            catch (Exception e)
            {
                LogWriter.Log("ex GetFiles", e.Message);
            }
            return driveFiles;
        }

        /// <summary>
        /// Returns null when the folder cannot be loaded. Otherwise it returns that folder's child
        /// folders, which may be an empty list.
        /// </summary>
        public async Task<List<CloudDriveDirInfo>> GetSubFolder(CloudDriveDirInfo folder)
        {
            List<CloudDriveDirInfo> folders = null;
            try
            {
                if (await _Client.LoadFolderFromId(folder.DirId))
                {
                    folders = _Client.Items.Where(i => i.Folder != null).Select(i => new CloudDriveDirInfo()
                    {
                        DirName = i.Name,
                        DirId = i.Id,
                        DirSize = i.Size
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                LogWriter.Log("ex GetSubFolder", e.Message);
            }
            return folders;
        }

        /// <summary>
        /// Creates (or finds) the app folder at the drive root with its songs and data folders.
        /// </summary>
        public async Task<bool> CreateCloudDriveRootFolder()
        {
            // "root" is Graph's alias for the drive root, so the app folder is found or created
            // there.
            string rootId = await _Client.CreateFolder(_MusicDirName, "root");
            if (string.IsNullOrEmpty(rootId))
            {
                return false;
            }
            // Both subfolders are found or created under the app folder, so repeated calls succeed
            // without making duplicates. Because the check short-circuits, "data" is not attempted
            // when "songs" fails.
            return !string.IsNullOrEmpty(await _Client.CreateFolder("songs", rootId))
                && !string.IsNullOrEmpty(await _Client.CreateFolder("data", rootId));
        }

        public Task<bool> DeleteFile(string fileId)
        {
            return _Client.DeleteItem(fileId);
        }

        /// <summary>
        /// Deletes the copy of a local song in the app's songs folder, found by file name.
        /// </summary>
        public async Task<bool> DeleteFilerequest(string filepathTodelete)
        {
            // Loads the app's songs folder by path, which makes it the client's selected folder.
            if (await _Client.LoadFolderFromPath(_MusicDirName + "/songs"))
            {
                // Matches on the file name alone, so "C:\Music\a.mp3" matches a cloud file named
                // "a.mp3". Only the first match is deleted.
                var file = _Client.Items.FirstOrDefault(i => i.File != null && i.Name == Path.GetFileName(filepathTodelete));
                if (file != null)
                {
                    return await _Client.DeleteItem(file.Id);
                }
            }
            // False means the folder could not be loaded, no file matched, or the delete failed.
            return false;
        }

        public Task<bool> DeleteFolderById(string folderId)
        {
            return _Client.DeleteItem(folderId);
        }

        public Task<bool> RenameCloudFile(string newName, string cloudFileId)
        {
            return _Client.RenameItem(cloudFileId, newName);
        }

        /// <summary>
        /// Modified time of the newest backup in the data folder under the given root folder, as
        /// text, or null.
        /// </summary>
        public async Task<string> GetLastBackupDate(CloudDriveDirInfo folder)
        {
            // The path starts from the drive root, so the folder passed in is treated as sitting
            // directly at the root. For example, DirName "IxnoNor" loads "/IxnoNor/data".
            if (await _Client.LoadFolderFromPath(folder.DirName + "/data"))
            {
                // Subfolders are ignored. The file with the latest modified time counts as the
                // newest backup.
                var lastBackup = _Client.Items.Where(i => i.File != null).OrderByDescending(i => i.LastModifiedDateTime).FirstOrDefault();
                // Converted to local time and formatted with the current culture. The result is
                // null when the data folder holds no files.
                return lastBackup?.LastModifiedDateTime?.LocalDateTime.ToString();
            }
            return null;
        }

        public Task<string> GetSongShareLink(string cloudFileId)
        {
            return _Client.CreateShareLink(cloudFileId);
        }

        /// <summary>
        /// The user argument is the email address passed on as the invitee, who gets read access.
        /// </summary>
        public Task<bool> ChangeFilepermission(string toUser, string cloudFileId)
        {
            return _Client.Invite(cloudFileId, toUser);
        }

        /// <summary>
        /// Removes the permission whose invitation email matches, ignoring case. The result is
        /// false when none matches.
        /// </summary>
        public Task<bool> UnShareFile(string cloudFileId, string email)
        {
            return _Client.RemovePermission(cloudFileId, email);
        }

        /// <summary>
        /// Runs sign-out on a background task. The result is true unless sign-out throws.
        /// </summary>
        public Task<bool> Logout()
        {
            return Task.Run(() =>
            {
                try
                {
                    _Client.Signout();
                    return true;
                }
                catch (Exception e)
                {
                    LogWriter.Log("ex Logout", e.Message);
                }
                return false;
            });
        }

        /// <summary>
        /// Cancels the current source and then replaces it, so only work holding the old token is
        /// affected and later calls get a live token. The result is false if cancelling throws.
        /// </summary>
        public bool CancelTask()
        {
            bool res = false;
            try
            {
                _cancelSource.Cancel();
                _cancelSource = new CancellationTokenSource();
                res = true;
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// The file goes into the client's selected folder, so the destination has to be loaded
        /// first, for example through GetFiles or GetSubFolder on it.
        /// </summary>
        public Task<bool> UploadFile(string filepathToUpload, string parentFolderIdToUpload)
        {
            return _Client.UploadFile(filepathToUpload, parentFolderIdToUpload);
        }        
    }
}
