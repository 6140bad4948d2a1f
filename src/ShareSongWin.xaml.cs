/*
 * Shares one song or one song version by email through the connected cloud drive. A constructor
 * stores the song and fills in the song name. When the window loads, it adds a dialog host for
 * message boxes and creates and authenticates the manager for the configured drive. Clicking Share
 * checks the comma-separated addresses and reads the stored cloud file id. If the song has a file
 * path, it calls the drive's permission change. It then gets a share link and posts a request that
 * carries Base64-encoded JSON details. On success it refreshes the share history, reports it and
 * closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using System.Windows.Controls;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.APIModels;
using MusicApp.Views.CloudViews;
using MusicApp.Models.VersionModel;
using Newtonsoft.Json;
using System.IO; 

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for ShareSongWin.xaml
    /// </summary>
    public partial class ShareSongWin : Window
    {
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Set only by InitiailizeCloudDrive when the window loads, and only for Google Drive or
        /// Dropbox. With any other drive option it stays null, so sharing ends in the catch with
        /// the failure message.
        /// </summary>
        ICloudDrive _DriveManager;
        MainWindow _MainWin;
        bool _IsEditWin = false;
        /// <summary>
        /// Decides which local table is searched and which share-history detail type is built in
        /// BtnShare_Click.
        /// </summary>
        bool _IsVersion;
        /// <summary>
        /// Holds either a MusicFileData or a VersionData. Its members (FileName, CloudFileId,
        /// FilePath, Style, SongId or VersionSongId) are resolved at run time.
        /// </summary>
        dynamic _song;
        public ShareSongWin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to this() so InitializeComponent has created TxtSongName before
        /// InitializeSettings writes to it.
        /// </summary>
        public ShareSongWin(MusicFileData song):this()
        {
            try
            {
                _song = song;
                InitializeSettings();
            }
            catch (Exception ) { }
        }
        public ShareSongWin(VersionData song) : this()
        {
            try
            {
                _song = song;
                _IsVersion = true;
                InitializeSettings();
            }
            catch (Exception ) { }
        }
        void InitializeSettings()
        {
            try
            {
                // The as cast yields null if the application's main window is not a MainWindow,
                // and Owner is then left unset.
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                if (_song !=null)
                {
                    TxtSongName.Text = _song.FileName;
                }
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Called from Window_Loaded rather than a constructor, so the drive is authenticated each
        /// time this window loads.
        /// </summary>
        void InitiailizeCloudDrive()
        {
            try
            {
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    _DriveManager = new GoogleDriveManager();
                    _DriveManager.AuthenticateDrive();
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    _DriveManager = new DropBoxManager();
                    _DriveManager.AuthenticateDrive();
                }
            }
            catch (Exception ) { }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ) { }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ) { }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BtnCancel_Click(null , null);
        }

        private async void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProgress(true);
                var emailAddresses = TxtToEmail.Text.Split(',').Select(x=>x.Trim()).Where(x=>!string.IsNullOrEmpty(x)).ToList();
                // The early returns below still reach the finally block, so the progress bar stops
                // and the buttons are enabled again.
                if(emailAddresses.Count == 0)
                {
                    await this.ShowDialogMessage(new YesNoMsgBox("Invalid Email", "Please enter at least one email address.", false, false, false, false, false, false));
                    return;
                }
                foreach (var email in emailAddresses)
                {
                    if(!Utility.IsEmailValid(email))
                    {
                        await this.ShowDialogMessage(new YesNoMsgBox("Invalid Email", $"'{email}' is not a valid email address.", false, false, false, false, false, false));
                        return;
                    }
                }
                
                // A blank name becomes null, while blank notes become empty strings.
                var SharedToName = string.IsNullOrWhiteSpace(TxtName.Text) ? null : TxtName.Text.Trim();
                var Notes = string.IsNullOrWhiteSpace(TxtNotes.Text) ? "" : TxtNotes.Text.Trim();
                var RevisionNotes = string.IsNullOrWhiteSpace(TxtRevisionNotes.Text) ? "" : TxtRevisionNotes.Text.Trim();
                dynamic song;
                dynamic songDetails;
                if (!_IsVersion)
                {
                    // The cloud file id is taken from the stored record whose id matches. If no
                    // record matches, null is written onto the song object passed in.
                    song = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.SongId == _song.SongId);
                    songDetails = new SongDetailsShareHistory(_song);
                }
                else
                {
                    song = config._SqliteManager.GetAllVersionmusictable().FirstOrDefault(x => x.VersionSongId == _song.VersionSongId);
                    songDetails = new SongVersionDetailsShareHistory(_song);
                }
                _song.CloudFileId = song == null ? null : song.CloudFileId;
                dynamic shareFileId = _song.CloudFileId;
                // The permission call runs only when the song has a file path. It gets the raw
                // text of the email box rather than the parsed list.
                if (!string.IsNullOrEmpty(_song.FilePath))
                {
                    var isSuccessPermission = await _DriveManager.ChangeFilepermission(TxtToEmail.Text, shareFileId);
                    if (isSuccessPermission)
                    {
                        // For both drive options GetShareFileId returns the same CloudFileId, so
                        // shareFileId keeps the same value.
                        shareFileId = GetShareFileId(_song);
                    }
                }
                songDetails.DriveType = GetDriveType();
                songDetails.DriveShareURL = await _DriveManager.GetSongShareLink(shareFileId);
                // IsChecked is nullable, so both false and null clear the lyrics.
                songDetails.Lyrics = lyricsInclude.IsChecked != true ? "" : songDetails.Lyrics;
                // Song name and genre are URL-escaped. The details object is serialized to JSON,
                // UTF-8 encoded and Base64 encoded. SharedOnDT holds Utility's Unix-time value for
                // local DateTime.Now, cast to int.
                ReqSongShareHistory reqSongShareHistory = new ReqSongShareHistory()
                {
                     Email=config.Email,
                    SongName = !string.IsNullOrEmpty(_song.FileName) ? Uri.EscapeDataString(_song.FileName) : "",
                    SongDetails = Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(songDetails))),
                    SharingCode = "",
                    CloudFileShareId = shareFileId,
                    SharedCloudUserEmail = _DriveManager.CloudUserEmail,
                        DriveShareURL = songDetails.DriveShareURL,
                        GenreName = Uri.EscapeDataString(_song.Style ?? ""),
                    ShredToEmails = emailAddresses,
                    Notes = Notes,
                        RevisionNotes=RevisionNotes,
                    ShareStatus = 0,
                    SharedOnDT = (int)Utility.ConvertToUnixTime(DateTime.Now),
                    ExpiredOnDT = 0,
                    CloudDriveUserEmail = _DriveManager.CloudUserEmail,
                    SharedToName = SharedToName
                };
                var isSent = await new HttpCom().SendSongShareDetails(reqSongShareHistory);
                if (isSent)
                {
                    // The history is refreshed before the success message. The message shows the
                    // email box text as typed.
                    var isSuccess = await new CloudSettings().FetchShareSongHistory();
                    await this.ShowDialogMessage(new YesNoMsgBox("Share Song", $"Song shared successfully with '{TxtToEmail.Text}'.", false, false, true, false, false, false));
                        Close();
                }
                else
                {
                    await this.ShowDialogMessage(new YesNoMsgBox("Share Song", "Failed to share the song.", false, false, false, false, false, false));
                }
            }
            catch (Exception )
            {
                await this.ShowDialogMessage(new YesNoMsgBox("Share Song", "Failed to share the song.", false, false, false, false, false, false));
            }
            finally
            {
                ShowProgress(false);
            }
        }
        /// <summary>
        /// Sends the numeric value of the configured drive enum as the drive type.
        /// </summary>
        int GetDriveType()
        {
            return (int)config.ConnectedCloudDrive;
        }
        /// <summary>
        /// Builds a Google Drive file link from the id. For Dropbox or any other option it returns
        /// null.
        /// </summary>
        string GetSharedLink(string cloudFileId)
        {
            string link = null;
            try
            {
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    link = $"https://drive.google.com/file/d/{cloudFileId}";
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {

                }
            }
            catch (Exception ) { }
            return link;
        }
        /// <summary>
        /// Returns CloudFileId for Google Drive or Dropbox and an empty string for other options.
        /// It returns null only if reading the dynamic member throws.
        /// </summary>
        string GetShareFileId(dynamic song)
        {
            try
            {
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    return song.CloudFileId;
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    return song.CloudFileId;
                }
                return "";
            }
            catch (Exception ) { }
            return null;
        }
        /// <summary>
        /// Disables the button grid while a share is running, so Share cannot be started again
        /// before the request finishes.
        /// </summary>
        void ShowProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    AppProgress.IsIndeterminate = true;
                    GridButtons.IsEnabled = false;
                }
                else
                {
                    AppProgress.IsIndeterminate = false;
                    GridButtons.IsEnabled = true;
                }
            }
            catch (Exception ) { }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog host must exist before ShowDialogMessage runs, because messages are
                // routed to it by identifier.
                AddAndInitializeDialogHost();
                InitiailizeCloudDrive();
            }
            catch (Exception ) { }
        }
        void AddAndInitializeDialogHost()
        {
            try
            {
                var dialog = new DialogHost();
                // This identifier has to match the one used in ShowDialogMessage.
                dialog.Identifier = "WinDialogHost12";
                RootGrid.Children.Add(dialog);
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Returns the dialog's result, or false when DialogHost.Show throws, for example if no
        /// host with this identifier is present.
        /// </summary>
        async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost12");
            }
            catch (Exception ) { }
            return false;
        }
    }
}
