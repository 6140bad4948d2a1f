using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Users;
using MusicApp.Models.CloudDrives.DropBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// DropBoxManager's access to the Dropbox SDK. Run signs in with the tokens kept in
    /// AppInfo.DropBoxTokenFile, or, when there are none, through the browser with the OAuth code
    /// flow and a local redirect page, and keeps the new tokens there. Paths are Dropbox paths
    /// ("" is the root); an id ("id:...") is accepted wherever a path is.
    /// </summary>
    public class DropboxBase : IDisposable
    {
        public const string AppKey = "YOUR_DROPBOX_APP_KEY";
        public const string AppSecret = "YOUR_DROPBOX_APP_SECRET";
        private const string RedirectUri = "http://127.0.0.1:52475/authorize/";
        private const string AppFolder = "/SongwritersdB";

        private DropboxClient _Client;

        public string Email { get; private set; }

        public async Task<bool> Run()
        {
            try
            {
                CloudManager cloudManager = CloudManager.GetInstance;
                if (!cloudManager.GetDropBoxToken())
                {
                    cloudManager.DropBoxToken = await SignIn();
                    if (!cloudManager.SetDropBoxToken())
                    {
                        return false;
                    }
                }

                _Client = new DropboxClient(cloudManager.DropBoxToken.RefreshToken, AppKey, AppSecret);
                FullAccount account = await _Client.Users.GetCurrentAccountAsync();
                Email = account.Email;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Log("DropboxBase Run", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Opens the Dropbox consent page in the browser and waits for its redirect to this
        /// machine. Returns null when the redirect carries no code or the wrong state.
        /// </summary>
        private async Task<DropBoxTokenSettings> SignIn()
        {
            string state = Guid.NewGuid().ToString("N");
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(RedirectUri);
                listener.Start();
                Process.Start(DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Code, AppKey, RedirectUri, state: state, tokenAccessType: TokenAccessType.Offline).ToString());

                HttpListenerContext context = await listener.GetContextAsync();
                string code = context.Request.QueryString["code"];
                bool isValid = !string.IsNullOrEmpty(code) && context.Request.QueryString["state"] == state;

                File.WriteAllText(AppInfo.DropboxHtmlRedirectFile, "<html><body>" + (isValid ? "Signed in to Dropbox." : "Dropbox sign-in failed.") + " You can close this window.</body></html>");
                byte[] page = File.ReadAllBytes(AppInfo.DropboxHtmlRedirectFile);
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();

                if (!isValid)
                {
                    return null;
                }
                OAuth2Response response = await DropboxOAuth2Helper.ProcessCodeFlowAsync(code, AppKey, AppSecret, RedirectUri);
                return new DropBoxTokenSettings { AccessToken = response.AccessToken, RefreshToken = response.RefreshToken, Uid = response.Uid };
            }
        }

        public Task<bool> RefreshToken()
        {
            return _Client.RefreshAccessToken(null);
        }

        private async Task<List<Metadata>> ListFolder(string path)
        {
            var entries = new List<Metadata>();
            ListFolderResult result = await _Client.Files.ListFolderAsync(path.TrimEnd('/'));
            entries.AddRange(result.Entries);
            while (result.HasMore)
            {
                result = await _Client.Files.ListFolderContinueAsync(result.Cursor);
                entries.AddRange(result.Entries);
            }
            return entries;
        }

        /// <summary>The folders (only) inside a folder.</summary>
        public async Task<List<Metadata>> GetDriveFolders(string path)
        {
            return (await ListFolder(path)).Where(i => i.IsFolder).ToList();
        }

        /// <summary>The files (only) inside a folder.</summary>
        public async Task<List<Metadata>> GetFilesOfFolder(string path)
        {
            return (await ListFolder(path)).Where(i => i.IsFile).ToList();
        }

        public async Task<List<Metadata>> GetsongFoldersMetadata(string path)
        {
            return (await GetDriveFolders(path)).Where(i => i.Name.Equals(AppInfo.CloudDriveSongsDirectoryName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public async Task<List<Metadata>> GetdatabaseFoldersMetadata(string path)
        {
            return (await GetDriveFolders(path)).Where(i => i.Name.Equals(AppInfo.CloudDriveDataDirectoryName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>The most recently changed backup in the given data folder, or null.</summary>
        public async Task<FileMetadata> GetDatabaseMetadata(string path)
        {
            return (await GetFilesOfFolder(path)).Select(i => i.AsFile).OrderByDescending(i => i.ServerModified).FirstOrDefault();
        }

        /// <summary>Creates the folder, or returns it when it is already there.</summary>
        public async Task<FolderMetadata> CreateFolder(string path)
        {
            try
            {
                return (await _Client.Files.CreateFolderV2Async(path)).Metadata;
            }
            catch (DropboxException)
            {
                return (await _Client.Files.GetMetadataAsync(path)).AsFolder;
            }
        }

        /// <summary>Uploads under the parent folder's id (null for the root), replacing a file of the same name.</summary>
        public async Task<bool> UploadFile(string parentFolderId, string fileName, string localPath)
        {
            string parentPath = string.IsNullOrEmpty(parentFolderId) ? "" : (await _Client.Files.GetMetadataAsync(parentFolderId)).PathLower;
            using (FileStream stream = File.OpenRead(localPath))
            {
                await _Client.Files.UploadAsync(parentPath + "/" + fileName, WriteMode.Overwrite.Instance, body: stream);
            }
            return true;
        }

        public async Task DownloadFile(string cloudPath, string localPath)
        {
            using (var response = await _Client.Files.DownloadAsync(cloudPath))
            using (Stream content = await response.GetContentAsStreamAsync())
            using (FileStream file = File.Create(localPath))
            {
                await content.CopyToAsync(file);
            }
        }

        /// <summary>Deletes a file or folder, given by path or id.</summary>
        public async Task Delete(string pathOrId)
        {
            await _Client.Files.DeleteV2Async(pathOrId);
        }

        /// <summary>Deletes a file in one of the app's folders.</summary>
        public async Task<bool> DeleteDropboxFile(string folderName, string fileName)
        {
            await Delete(AppFolder + "/" + folderName + "/" + fileName);
            return true;
        }

        /// <summary>Gives the file with this id a new name in the same folder.</summary>
        public async Task<bool> Rename(string fileId, string newName)
        {
            Metadata file = await _Client.Files.GetMetadataAsync(fileId);
            string folder = file.PathLower.Substring(0, file.PathLower.LastIndexOf('/'));
            await _Client.Files.MoveV2Async(file.PathLower, folder + "/" + newName);
            return true;
        }

        public async Task<string> GetFileNameFromPath(string folderPath, string fileId)
        {
            return (await GetFilesOfFolder(folderPath)).FirstOrDefault(i => i.AsFile.Id == fileId)?.Name;
        }

        public async Task<string> ShareUrl(string path)
        {
            return (await _Client.Sharing.CreateSharedLinkWithSettingsAsync(path)).Url;
        }

        public Task<string> GenerateSharedLink(string fileId)
        {
            return ShareUrl(fileId);
        }

        public async Task<bool> RevokeSharedLink(string fileId)
        {
            ListSharedLinksResult links = await _Client.Sharing.ListSharedLinksAsync(fileId);
            foreach (SharedLinkMetadata link in links.Links)
            {
                await _Client.Sharing.RevokeSharedLinkAsync(link.Url);
            }
            return links.Links.Count > 0;
        }

        public async Task<bool> ShareUsingEmail(string toUser, string fileId)
        {
            await _Client.Sharing.AddFileMemberAsync(fileId, new MemberSelector[] { new MemberSelector.Email(toUser) });
            return true;
        }

        public Task<SpaceUsage> GetDriveInfo()
        {
            return _Client.Users.GetSpaceUsageAsync();
        }

        public void Dispose()
        {
            _Client?.Dispose();
        }
    }
}
