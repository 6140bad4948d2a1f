/*
 * Shows one song's details in a side panel, lets the user edit them, and saves them back to the
 * SQLite music table. On construction it reads the song whose id is held in the shared
 * configuration, fills the combo boxes from the Utility lists and keeps a JSON snapshot of the
 * loaded record. Closing the panel compares the controls against that snapshot and, if anything
 * differs, asks through a Material Design dialog whether to save. Saving can rename the audio file
 * on disk, remove the cloud copy, write the record, reload the shared song list and refresh the
 * main window's views.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for sidepannel.xaml
    /// </summary>
    public partial class sidepannel : UserControl
    {
        public ICloudDrive cloudDrive { get; private set; }
        /// <summary>
        /// Shared singleton that supplies the song id, the SQLite manager, the shared song
        /// collection, the current view mode and the popup that hosts this panel.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        public ObservableCollection<MusicFileData> _Songs;
        private MusicFileData _selectedSong;
        private MainWindow _MainWin;
        /// <summary>
        /// JSON of the song as loaded, taken once at start-up; CompareSongDetails parses it to tell
        /// whether the user changed anything. It stays empty until InitializeSettings reaches its
        /// last step.
        /// </summary>
        private string metadataJson = "";
        public sidepannel()
        {
            // Required to initialize variables
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// The order matters: the dialog host is added before anything can show a dialog, and the
        /// snapshot is serialized only after LoadSongData has replaced the placeholder song. Any
        /// exception is swallowed, so a failure skips every later step.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _selectedSong = new MusicFileData();
                _MainWin = Application.Current.MainWindow as MainWindow;
                AddAndInitializeDialogHost();
                LoadSongData();

                this.DataContext = _selectedSong;
                metadataJson = JsonConvert.SerializeObject(_selectedSong);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Fills every combo box, loads the record for config.songid and selects each stored value.
        /// Stored numeric fields are used directly as list positions, so they must follow the order
        /// of the matching Utility list.
        /// </summary>
        private void LoadSongData()
        {
            try
            {
                // ToList makes copies, so turning the first entry into "Blank" changes only what
                // these combo boxes show and leaves the Utility lists as they are.
                var Styles = Utility.Styles.ToList();
                Styles[0] = "Blank";
                var Ratings = Utility.Ratings.ToList();
                Ratings[0] = "Blank";
                var Tempos = Utility.Tempos.ToList();
                var Moods = Utility.Moods.ToList();
                var CompleteStatus = Utility.SongCompletedStatus.ToList();
                var RecordStatus = Utility.RecordStatus.ToList();
                var CopyrightStatus = Utility.CopyrightStatus.ToList();
                var RegisteredWithProStatus = Utility.RegisteredWithProStatus.ToList();

                CmbStyle.ItemsSource = null;
                CmbStyle.ItemsSource = Styles;
                CmbRating.ItemsSource = Ratings;
                CmbTempo.ItemsSource = Tempos;
                CmbMood1.ItemsSource = Moods;
                CmbMood2.ItemsSource = Moods;
                // Only the first four completion statuses can be chosen here.
                CmbCompleteStatus.ItemsSource = CompleteStatus.Take(4).ToList();
                CmbRecordStatus.ItemsSource = RecordStatus;
                CmbCopyrightStatus.ItemsSource = CopyrightStatus;
                CmbRegProStatus.ItemsSource = RegisteredWithProStatus;
                // The record read here becomes the panel's data context and the object that the
                // save writes back.
                MusicFileData song = config._SqliteManager.GetDataForIdFromMusicTable(config.songid);
                _selectedSong=song;

                this.DataContext = _selectedSong;

                // Display file name instead of complete path
                PTxtSongTitle.Text = song.FileName;


                PTxtComments.Text = song.Comments;
                if (song != null)
                {
                    if (song.Tempo != null)
                    {
                        CmbTempo.SelectedIndex = song.Tempo;
                    }
                    if (song.Mood1 != null)
                    {
                        CmbMood1.SelectedIndex = song.Mood1;
                    }
                    if (song.Mood2 != null)
                    {
                        CmbMood2.SelectedIndex = song.Mood2;
                    }
                    if (song.Style != null)
                    {
                        // The check runs against the unmodified Utility.Styles list. A stored
                        // style that is not in it is shown as "Blank", and saving then writes
                        // "Blank".
                        var itemexists = Utility.Styles.Contains(song.Style);
                        CmbStyle.Text = itemexists ? song.Style : "Blank";
                    }
                    if (song.Rating != null)
                    {
                        // The stored rating is turned into a list position by
                        // Utility.GetRatingValue. Saving calls the same helper on SelectedIndex to
                        // turn the position back into a rating.
                        CmbRating.SelectedIndex = Utility.GetRatingValue(song.Rating);
                    }
                    if (song.CompletedStatus != null)
                    {
                        CmbCompleteStatus.SelectedIndex = song.CompletedStatus;
                    }
                    if (song.RecordingStatus != null)
                    {
                        CmbRecordStatus.SelectedIndex = song.RecordingStatus;
                    }
                    if (song.CopyrightStatus != null)
                    {
                        CmbCopyrightStatus.SelectedIndex = song.CopyrightStatus;
                    }
                    if (song.RegisteredWithPro != null)
                    {
                        CmbRegProStatus.SelectedIndex = song.RegisteredWithPro;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnClosePreviewPane_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnPLyrics_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PreviewSongDetails_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void PreviewSongDetails_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void PreviewSongDetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Returns true only when every field shown in the panel still equals the snapshot in
        /// metadataJson. The first difference found makes it return false. Rating is compared after
        /// the same GetRatingValue conversion that the save uses, so an unchanged selection
        /// matches.
        /// </summary>
        public async Task<bool> CompareSongDetails()
        {
            // Dynamic access on the parsed JObject reads each field by the property name it was
            // serialized under.
            dynamic object1 = JObject.Parse(metadataJson);

            if (object1.FileName != this.PTxtSongTitle.Text || object1.Style != this.CmbStyle.Text ||
                object1.Tempo != this.CmbTempo.SelectedIndex || object1.Mood1 != this.CmbMood1.SelectedIndex ||
                object1.Mood2 != this.CmbMood2.SelectedIndex || object1.Rating != Utility.GetRatingValue(this.CmbRating.SelectedIndex) ||
                object1.CompletedStatus != this.CmbCompleteStatus.SelectedIndex || object1.RecordingStatus != this.CmbRecordStatus.SelectedIndex ||
                object1.CopyrightStatus != this.CmbCopyrightStatus.SelectedIndex || object1.RegisteredWithPro != this.CmbRegProStatus.SelectedIndex ||
                object1.Comments != this.PTxtComments.Text)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Closes the panel at once when nothing changed. Otherwise it asks whether to save: Yes
        /// saves through BtnPreviewPaneSaveHide_Click, No closes without saving, and Cancel or any
        /// other result leaves the panel open.
        /// </summary>
        private async void BtnPreviewPaneHide_Click(object sender, RoutedEventArgs e)
        {
            if (await CompareSongDetails())
            {
                config.sidePreviewpopup.btnClose_Click(sender, e);
            }
            else
            {
                var msg = $"Want to save your changes?";
                var yesNoMsgBox = new YesNoCancelMsgBox("Save Changes", msg, true
                                                        , true, false, false);
                var result = await ShowDialogMessage(yesNoMsgBox);
                // The dialog closes with Yes (save), No (close without saving) or Cancel (stay
                // open). ShowDialogMessage returns false when the dialog cannot be shown, which
                // closes the panel without saving.
                if (result is bool)
                {
                    if ((bool)result == false)
                    {
                        config.sidePreviewpopup.btnClose_Click(sender, e);
                    }
                }
                else if (result is MessageBoxResult)
                {
                    if ((MessageBoxResult)result == MessageBoxResult.Yes)
                    {
                        BtnPreviewPaneSaveHide_Click(sender, e);
                    }
                    else if ((MessageBoxResult)result == MessageBoxResult.No)
                    {
                        config.sidePreviewpopup.btnClose_Click(sender, e);
                    }
                }
            }
        }


        /// <summary>
        /// This method is used to add and initialize DialogHost instance to 
        /// root grid container at run-time, DialogHost is used to show pop-ups 
        /// on material design
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            // The identifier given here has to match the one ShowDialogMessage passes to
            // DialogHost.Show, or the dialog has no host to open in.
            try
            {
                var dialogHostInstance = new DialogHost
                {
                    Identifier = "WinDialogHost29"
                };
                RootGrid.Children.Add(dialogHostInstance);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns whatever the dialog closes with. If showing it throws, the exception is
        /// swallowed and the method returns false, which the caller reads as closing without
        /// saving.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoCancelMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost29");
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Tries to open the file for read and write with no sharing. Success means no other handle
        /// holds it, and an IOException is read as locked. FileNotFoundException derives from
        /// IOException, so a missing file also counts as locked.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
        /// <summary>
        /// Writes the panel's values into the song and stores them. When the title text differs
        /// from the stored file name, the file is first renamed inside the app song folder and any
        /// cloud copy is deleted. Afterwards the shared list is reloaded and the active view
        /// selects the song.
        /// </summary>
        private async void BtnPreviewPaneSaveHide_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedSong != null)
            {
                // Playback is closed before the lock check and the rename below.
                _MainWin.MusicPlayControl.Closesong(sender, e);
                // The full table is read once and serves two purposes: finding the stored record
                // for this song and checking whether a new path would collide with another entry.
                var musicTable = config._SqliteManager.GetDataFrommusictable();
                var getlyrics = musicTable.FirstOrDefault(x => x.SongId == _selectedSong.SongId);

                string ext = System.IO.Path.GetExtension(getlyrics.FilePath);
                var _renamedFileVisblityData = PTxtSongTitle.Text;
           
                var destinationFilePath = string.Empty;
                // A rename happens only when the typed title differs from the stored file name and
                // the record has a file path. In every other case the path stays the same.
                if (getlyrics.FileName != _renamedFileVisblityData && !string.IsNullOrEmpty(getlyrics.FilePath))
                {
                    string destinationextension = System.IO.Path.GetExtension(getlyrics.FilePath);
                    // The new path keeps the old extension. For example, with the title "Demo" and
                    // an old file "take1.mp3", the target is AppSongDir followed by "\Demo.mp3".
                    destinationFilePath = AppInfo.AppSongDir+"\\"+ PTxtSongTitle.Text + destinationextension;

                    // A file at the target name that a listed song points to (another song, or
                    // this one on a case-only rename) is kept, and nothing is changed.
                    if (musicTable.Any(x => string.Equals(x.FilePath, destinationFilePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("This song is already listed in app. Please enter different Song Title.");
                        return;
                    }
                    // Retry logic to handle file locks
                    for (int retryCount = 5; retryCount > 0 && IsFileLocked(getlyrics.FilePath); retryCount--)
                    {
                        await Task.Delay(500); // Wait and retry after 500 milliseconds
                    }

                    // The lock checks before this line run up to five times with a 500 ms pause
                    // between them, about 2.5 s at most. This final check decides between moving
                    // the file and giving up.
                    if (!IsFileLocked(getlyrics.FilePath))
                    {
                        // A file at the target name that no song points to is replaced.
                        if (File.Exists(destinationFilePath))
                        {
                            File.Delete(destinationFilePath);
                        }
                        File.Move(getlyrics.FilePath, destinationFilePath);
                    }
                    else
                    {
                        // Handle the situation where the file is still locked after multiple retries
                        MessageBox.Show("File is in use by another process. Try again later.");
                        return;
                    }

                    // Only Google Drive and Dropbox have managers here. With any other setting, no
                    // cloud call is made.
                    ICloudDrive _DriveManager = null;
                    if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                    {
                        _DriveManager = new GoogleDriveManager();
                    }
                    else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                    {
                        _DriveManager = new DropBoxManager();
                    }

                    if (_DriveManager != null)
                    {
                        await _DriveManager.AuthenticateDrive();
                        // Delete the cloud copy stored under the old name
                        await _DriveManager.DeleteFile(getlyrics.CloudFileId);
                        // The cloud id is cleared so that the saved record no longer points at the
                        // deleted cloud file.
                        _selectedSong.CloudFileId = null;
                    }
                }
                else
                {
                    destinationFilePath= getlyrics.FilePath;
                }
                

                // This is the same object that serves as the panel's data context, so the
                // assignments below change it in place.
                var song = _selectedSong;
                song.FileName = PTxtSongTitle.Text;
                song.CloudFileId = song.CloudFileId;
                song.FilePath = destinationFilePath;
                song.Style = CmbStyle.Text;
                song.Tempo = CmbTempo.SelectedIndex;
                song.Mood1 = CmbMood1.SelectedIndex;
                song.Mood2 = CmbMood2.SelectedIndex;
                song.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                song.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                song.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                song.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                // The literal "..." is treated as an empty comment and stored as an empty string.
                song.Comments = PTxtComments.Text != "..." ? PTxtComments.Text : "";
                song.LastEdited = DateTime.Now;
                // The shared collection is emptied and refilled rather than replaced, so anything
                // bound to that same collection instance sees the reloaded rows.
                if (config._SqliteManager.UpdateSongDetails(song))
                {
                    var updateSongs = config._SqliteManager.GetDataFrommusictable();
                    config._Songs.Clear();
                    foreach (var up in updateSongs)
                    {
                        config._Songs.Add(up);
                    }
                    var getmsg = "Song details updated successfully.";
                    await DialogHost.Show(new YesNoMsgBox("Song Details Updated", getmsg, false
                                            , false, true, false
                                            , false, false));


                }
                // The song is selected and scrolled into view in whichever of the three list views
                // is active. With any other view mode, only the refresh below runs.
                if (config._CurrentView == SongViewOptions.TilesView)
                {

                    _MainWin.SongView.ListThumbnails.SelectedItem = song;
                    _MainWin.SongView.ListThumbnails.ScrollIntoView(song);
                }
                else if (config._CurrentView == SongViewOptions.LyricsView)
                {
                    _MainWin.SongView.ListDetails.SelectedItem = song;
                    _MainWin.SongView.ListDetails.ScrollIntoView(song);
                }
                else if (config._CurrentView == SongViewOptions.TableView)
                {
                    _MainWin.SongView.TableDetails.SelectedItem = song;
                    _MainWin.SongView.TableDetails.ScrollIntoView(song);
                }
                // The song view is refreshed in every case, even when the database update returned
                // false. The album view is refreshed only if it exists.
                await _MainWin.SongView.RefreshContent();
                if (_MainWin.AlbumView != null)
                {
                    _MainWin.AlbumView.RefreshAlbums();
                    _MainWin.AlbumView.RefreshSongs();
                }
            }
        }

        private void BtnTagUntagAlbum_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedSong != null)
            {
                // Opens the album tagging window for this song as a modal dialog centred on the
                // main window. ShowDialog blocks until that window closes.
                var taggedwin = new TagAlbumsWin(_selectedSong, false);
                taggedwin.Owner = _MainWin;
                taggedwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                taggedwin.ShowDialog();

            }
        }
    }


}
