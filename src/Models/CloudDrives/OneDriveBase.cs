/*
 * Wraps a Microsoft Graph client for one OneDrive account, covering sign-in, folder browsing,
 * upload, download, delete, rename and sharing. Loading a folder, by path or by id, stores it in
 * SelectedItem and appends its children to the shared Items list, which callers read afterwards.
 * UploadFile, and CreateFolder when no parent is given, both act relative to SelectedItem, so the
 * order of load calls decides where they act. SignIn has to run first, because every Graph request
 * goes through the client it sets. Most methods catch exceptions and report failure as false or
 * null.
 */
using Microsoft.Graph;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.Identity.Client;

using System.Net.Http.Headers;

using System.Linq;

namespace MusicApp.Models.CloudDrives
{
    public class OneDriveBase
    {
        public const string MsaClientId = "YOUR_MSA_CLIENT_ID";
        public const string MsaReturnUrl = "https://login.microsoftonline.com/common/oauth2/nativeclient";

       
        const int UploadChunkSize = 10485760; // 1024 * 1024 * 10

        /// <summary>
        /// Null until SignIn assigns it. GetFolders sets it back to null after a ServiceException,
        /// and the load methods then return false without sending a request.
        /// </summary>
        public GraphServiceClient _OneDriveClient { get; set; }

        /// <summary>
        /// Holds the enum default, Consumer, unless it is set. The two load methods use it to
        /// choose how much to expand in a folder request.
        /// </summary>
        ClientType clientType { get; set; }
        private DriveItem CurrentFolder { get; set; }

        /// <summary>
        /// The folder loaded most recently. CreateFolder falls back to its Id when no parent id is
        /// given, and UploadFile builds its target path from its parent reference and name.
        /// </summary>
        public DriveItem SelectedItem { get; set; }

        /// <summary>
        /// One list shared by every load. ProcessFolder clears it before refilling it, and
        /// LoadChildren only appends to it.
        /// </summary>
        public List<DriveItem> Items { get; set; }

        public OneDriveBase()
        {
            Items = new List<DriveItem>();
        }

        /// <summary>
        /// Returns true once the client is obtained and the drive root is loaded, so SelectedItem
        /// and Items then describe the root. Only a ServiceException is caught and turned into
        /// false.
        /// </summary>
        public async Task<bool> SignIn()
        {
            var res = false;
            try
            {
                _OneDriveClient = OneDriveHelper.AuthenticationHelper.GetAuthenticatedClient();
                await LoadFolderFromPath();
                res = true;
            }
            catch (ServiceException e)
            {
                PresentServiceException(e);
            }
            return res;
        }

        /// <summary>
        /// Method to create a new folder under the specified x folder
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="parentFolderId"></param>
        /// <returns></returns>
        internal async Task<string> CreateFolder(string folderName, string parentFolderId)
        {
            string res = null;
            try
            {
                // if no parent folder is specified then create folder in the root directory
                string pid = string.IsNullOrEmpty(parentFolderId) ? SelectedItem.Id : parentFolderId;
                // Checks the children returned by one request for a folder with exactly this name.
                // A file with the same name does not count.
                var folder = (await _OneDriveClient.Drive.Items[pid].Children.Request().GetAsync())
               .FirstOrDefault(i => (i.Name == folderName)  && i.Folder != null);
            
                if (folder != null)
                {
                    // Returning the existing folder makes repeated calls give back the same id
                    // instead of creating duplicates.
                    return folder.Id;
                }
                var newFolder = new DriveItem()
                {
                    Name = folderName,
                    Folder = new Folder()
                };
                // Creating a DriveItem with an empty Folder facet under the parent creates a new
                // folder.
                var result = await _OneDriveClient.Drive.Items[pid].Children.Request().AddAsync(newFolder);

                if (result != null)
                {
                    res = result.Id;
                }
            }
            catch (ServiceException ex)
            {
                PresentServiceException(ex);
            }
            catch (Exception exx)
            {
                PresentServiceException(exx);
            }
            // Null means the lookup or the creation failed.
            return res;
        }

        /// <summary>
        /// Method to sign out (remove) app permissions on the account
        /// used.
        /// </summary>
        internal void Signout()
        {
            // Signing out is skipped when SignIn never produced a client.
            if(_OneDriveClient!=null)
                OneDriveHelper.AuthenticationHelper.SignOut();
        }

        internal async Task<bool> DownloadFile(string fileIdToDownload, string destination)
        {
            var res = false;
            try
            {
                // Streams the item's content straight into the destination file. FileMode.Create
                // overwrites a file that is already there.
                using (Stream stream = await _OneDriveClient.Drive.Items[fileIdToDownload].Content.Request().GetAsync())
                using (FileStream outputStream = new FileStream(destination, FileMode.Create))
                    await stream.CopyToAsync(outputStream);

                // Any exception during the request or the copy leaves the result false.
                res = true;
            }
            catch(Exception e) { }
            return res;
        }

        internal async Task<bool> DeleteItem(string itemId)
        {
            try
            {
                await _OneDriveClient.Drive.Items[itemId].Request().DeleteAsync();
                return true;
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return false;
        }

        internal async Task<bool> RenameItem(string itemId, string newName)
        {
            try
            {
                // Only Name is set on the update, so the item's other properties are left
                // unchanged.
                await _OneDriveClient.Drive.Items[itemId].Request().UpdateAsync(new DriveItem { Name = newName });
                return true;
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return false;
        }

        /// <summary>
        /// A view link anyone can open, or null.
        /// </summary>
        internal async Task<string> CreateShareLink(string itemId)
        {
            try
            {
                // Asks Graph for a view-only link with anonymous scope, so anyone holding the URL
                // can open it without signing in. The result is null when the call fails or the
                // response has no link.
                var permission = await _OneDriveClient.Drive.Items[itemId].CreateLink("view", "anonymous").Request().PostAsync();
                return permission?.Link?.WebUrl;
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return null;
        }

        /// <summary>
        /// Gives the email read access to the item; RemovePermission takes it back.
        /// </summary>
        internal async Task<bool> Invite(string itemId, string email)
        {
            try
            {
                // The arguments require the recipient to sign in, grant only the read role, and
                // send an invitation to the address.
                await _OneDriveClient.Drive.Items[itemId].Invite(new[] { new DriveRecipient { Email = email } }, true, new[] { "read" }, true).Request().PostAsync();
                return true;
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return false;
        }

        internal async Task<bool> RemovePermission(string itemId, string email)
        {
            try
            {
                var permissions = await _OneDriveClient.Drive.Items[itemId].Permissions.Request().GetAsync();
                // Takes the first permission whose invitation email matches, ignoring case.
                // Permissions that carry no invitation never match.
                var permission = permissions.FirstOrDefault(i => string.Equals(i.Invitation?.Email, email, StringComparison.OrdinalIgnoreCase));
                if (permission != null)
                {
                    await _OneDriveClient.Drive.Items[itemId].Permissions[permission.Id].Request().DeleteAsync();
                    // False means either that no matching permission was found or that a request
                    // failed.
                    return true;
                }
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return false;
        }

        internal Task GetDriveInfo()
        {
            return null;
        }

        #region Helpers


        private static void PresentServiceException(Exception exception)
        {
            var serviceException = exception as ServiceException;
            if (serviceException != null)
            {
                // Handle Microsoft Graph errors
                // https://developer.microsoft.com/en-us/graph/docs/concepts/errors
                var message = $"{Environment.NewLine}{serviceException.ToString()}";
            }
            else
            {
                
                var message = exception.Message;
            }
        }

        /// <summary>
        /// A null path loads the drive root. Otherwise the path is resolved from the root with a
        /// leading slash added, so "IxnoNor/songs" becomes "/IxnoNor/songs". The result is false
        /// when there is no client or the request fails.
        /// </summary>
        public async Task<bool> LoadFolderFromPath(string path = null)
        {
            var res = false;

            if (_OneDriveClient != null)
            {
                LoadChildren(new DriveItem[] { });

                try
                {
                    // Consumer accounts also get thumbnails expanded on each child, while other
                    // accounts get only the children's own data.
                    var currentFolderExpands = clientType == ClientType.Consumer ? "thumbnails,children($expand=thumbnails)" : "thumbnails,children";
                    DriveItem folder = null;
                    if (path == null)
                    {
                        folder = await _OneDriveClient.Drive.Root.Request().Expand(currentFolderExpands).GetAsync();
                        SelectedItem = folder;
                    }
                    else
                    {
                        // Asking for a path that does not exist throws, and the catch below turns
                        // that into false.
                        folder = await _OneDriveClient.Drive.Root.ItemWithPath("/" + path).Request().Expand(currentFolderExpands).GetAsync();
                    }
                    ProcessFolder(folder);
                    res = true;
                }
                catch (Exception e)
                {
                    PresentServiceException(e);
                }
            }
            return res;
        }

        public async Task<bool> LoadFolderFromId(string id)
        {
            var res = false;
            try
            {
                if (_OneDriveClient != null)
                {
                    LoadChildren(new DriveItem[] { });

                    var currentFolderExpands = clientType == ClientType.Consumer ? "thumbnails,children($expand=thumbnails)" : "thumbnails,children";
                    // The id can be any item id, including the "root" alias. The item and its
                    // children arrive together through the expand.
                    ProcessFolder(await _OneDriveClient.Drive.Items[id].Request().Expand(currentFolderExpands).GetAsync());
                    res = true;
                }
                
            }
            catch (Exception e)
            {
                PresentServiceException(e);
            }
            return res;
        }

        /// <summary>
        /// Records the loaded item as both the current and the selected folder.
        /// </summary>
        private void ProcessFolder(DriveItem folder)
        {
            try
            {
                if (folder != null)
                {
                    CurrentFolder = folder;
                    SelectedItem = folder;
                    // Items is replaced only when the item is a folder and the response carries a
                    // page of children. Otherwise Items keeps whatever it held before.
                    if (folder.Folder != null && folder.Children != null && folder.Children.CurrentPage != null)
                    {
                        Items.Clear();
                        LoadChildren(folder.Children.CurrentPage);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Appends each item in order without clearing, so callers that want a fresh list clear
        /// Items first.
        /// </summary>
        void LoadChildren(IList<DriveItem> items)
        {
            try
            {
                foreach (var child in items)
                {
                    Items.Add(child);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to get root folders or the folders underneath the specified folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task GetFolders(string path = null)
        {
            try
            {
                await LoadFolderFromPath(path);
                
            }
            catch (ServiceException e)
            {
                PresentServiceException(e);
                // Dropping the client makes later loads return false until SignIn runs again.
                _OneDriveClient = null;
            }
        }
        #endregion

        /// <summary>
        /// Uploads into the folder that was loaded last (SelectedItem), so the destination folder
        /// has to be loaded before this is called. The result is false when the local file does not
        /// exist or the upload fails.
        /// </summary>
        public async Task<bool> UploadFile(string filepathToUpload, string parentFolderIdToUpload)
        {
            Microsoft.Graph.DriveItem uploadedFile = null;
            var res = false;
            try
            {
                string fileName = filepathToUpload;
                if (System.IO.File.Exists(fileName) == false) return res;

                var parentFolder = SelectedItem;

                using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName))
                {
                    if (stream != null)
                    {
                        var parentfolderurl = "";
                        if (parentFolder != null)
                        {
                            // Graph parent paths start with the 12 characters "/drive/root:", and
                            // removing them leaves a root-relative path. For example, a folder
                            // "songs" whose parent path is "/drive/root:/IxnoNor" gives
                            // "/IxnoNor/songs". An empty parent path leaves the prefix empty, and
                            // the file goes to the root.
                            if(!string.IsNullOrEmpty( parentFolder.ParentReference.Path))
                            parentfolderurl = parentFolder.ParentReference.Path.Remove(0, 12) + "/" + Uri.EscapeUriString(parentFolder.Name);
                        }
                        // The file name is URI-escaped, so "my song.mp3" becomes
                        // "/IxnoNor/songs/my%20song.mp3".
                        var uploadFileUri = parentfolderurl+ "/" + Uri.EscapeUriString(Path.GetFileName(filepathToUpload));
                        try
                        {
                            // Sends the whole stream in a single content request to the path. A
                            // file that already exists at that path has its content replaced.
                            uploadedFile = await _OneDriveClient.Drive
                          .Root.ItemWithPath(uploadFileUri)
                          .Content.Request().PutAsync<Microsoft.Graph.DriveItem>(stream);

                            res = true;
                        }
                        catch(Exception e)
                        {
                            PresentServiceException(e);
                        }

                    }
                }

            }
            catch (Exception e)
            {
                LogWriter.Log("ex UploadFile", e.Message);
            }
            return res;
        }
        /// <summary>
        /// Selects the expand string used in the folder loads.
        /// </summary>
        private enum ClientType
        {
            Consumer,
            Business,
        }
    }
}
