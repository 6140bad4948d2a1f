/*
 * Saves or abandons the edits made in the song details window, either to a song (_Song) or to one
 * of its versions (_SelectedVersionSong). Cancel asks CompareSongDetails whether anything changed.
 * If something did, it offers to save, discard or stay; when the window closes, it stops playback
 * and closes every window except the main one. Save first checks the title, the recording state
 * and the media file. It then does the file work for the selected tab: importing a file, copying
 * the temporary recording, renaming the stored file or writing version notes. Finally it copies
 * the form values into the record, writes them through config._SqliteManager and refreshes the
 * song list before closing.
 */
using CSCore.CoreAudioAPI;
using HtmlAgilityPack;
using Microsoft.VisualBasic.ApplicationServices;
using MusicApp.Converters;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.MediaPlayer;
using MusicApp.Models.VersionModel;
using MusicApp.Views;
using NAudio.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWin.xaml
    /// </summary>
    public partial class EditSongDetailsWin : Window
    {
        /// <summary>
        /// Passes the HTML straight to XamlConverter.ConvertHtmlToText and returns its result
        /// unchanged.
        /// </summary>
        public string ConvertHtmlToText(string htmlString)
        {
            return XamlConverter.ConvertHtmlToText(htmlString);
        }

        /// <summary>
        /// Handles Cancel. When CompareSongDetails returns true, the window closes without asking;
        /// otherwise the user picks save, discard or stay. While a recording is running, both paths
        /// only offer to stop it and then return, so the user has to press Cancel again. Any
        /// exception is swallowed, so a failure part way leaves things in whatever state they had
        /// reached.
        /// </summary>
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CompareSongDetails() == true)
                {
                    if (_IsRecording == true)
                    {
                        string yesnomessage = "Song is being recorded, are you sure you want to stop recording?";
                        // The dialog result is cast to bool. Yes stops the recording through the
                        // Stop button's handler, and either answer returns here without closing
                        // anything.
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", yesnomessage, true, true, false, false, false, false)) == true)
                        {
                            this.BtnStop_Click(sender, e);
                        }
                        return;
                    }
                    // Closing path with nothing to save: refresh the main song list, hide the main
                    // window's shade, close the song in the play control and clear the
                    // lyrics-playback flag.
                    _MainWin.SongView?.UpdateDisplaySongList(false, null);
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    config.PlayfromLyrics = false;
                    // Playback is torn down only when the music player exists. The media player is
                    // stopped first if it reports that it can pause; then the music player is
                    // stopped and cleaned up.
                    if (_musicPlayer != null)
                    {
                        if (_mediaPlayer != null && _mediaPlayer.CanPause == true)
                        {
                            _mediaPlayer.Stop();
                        }
                        _musicPlayer.Stop();
                        _musicPlayer.CleanupPlayback();

                        // The temporary recording in the app's temp folder is deleted, so an
                        // unsaved take does not outlive the cancel. This step runs only when the
                        // music player exists.
                        string recordedFile = Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                        if (File.Exists(recordedFile))
                        {
                            File.Delete(recordedFile);
                        }
                    }
                    // _mediaPlayerManager is stopped separately from the other two players,
                    // whether or not they exist.
                    if (_mediaPlayerManager != null)
                    {
                        _mediaPlayerManager.Stop();
                    }

                    // The recording length and size readouts are reset before the windows close.
                    TxtRecLength.Text = "00:00:00";
                    TxtRecFileSize.Text = "0 KB";
                    // Every window other than the application's main window is closed, which
                    // includes this one and any other open secondary window.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window != Application.Current.MainWindow)
                        {
                            window.Close();
                        }
                    }
                }
                else
                {
                    if (_IsRecording == true)
                    {
                        string yesnomessage = "Song is being recorded, are you sure you want to stop recording?";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", yesnomessage, true, true, false, false, false, false)) == true)
                        {
                            this.BtnStop_Click(sender, e);
                        }
                        return;
                    }
                    string message = "Want to save your changes?";
                    // Yes means save and No means discard and close.
                    // Any other value, such as cancel, leaves the window open with nothing
                    // changed.
                    var result = await ShowDialogMessage2(new YesNoCancelMsgBox("Save Changes", message, true, true, false, false));
                    if ((MessageBoxResult)result == MessageBoxResult.Yes)
                    {
                        // BtnSave_Click is async void and is not awaited, so the handler returns
                        // here and leaves the window to the save, as the Save button does.
                        this.BtnSave_Click(sender, e);
                        return;
                    }
                    else if ((MessageBoxResult)result == MessageBoxResult.No)
                    {
                        // Discard path: the stored record is left as it was. Unlike the path
                        // above, the players are not stopped and the temporary recording is not
                        // deleted; PlaybackBtnController gets the same arguments it gets after a
                        // successful save.
                        _MainWin.SongView?.UpdateDisplaySongList(false, null);
                        PlaybackBtnController(false, true, true);
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;

                        config.PlayfromLyrics = false;

                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window != Application.Current.MainWindow)
                            {
                                window.Close();
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // When a version was being edited, a session window for the parent song is
                // reopened once this window has closed without a save.
                if (_SelectedVersionSong != null)
                {
                    // The parent song is loaded fresh from the music table by
                    // _SelectedVersionSong.MusicID and shown centred over the main window, owned
                    // by it.
                    EditSongDetailsWinSession Newwin = new EditSongDetailsWinSession(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID), false, null, true, null);
                    Newwin.Owner = _MainWin;
                    Newwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Newwin.Show();
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region "Event Handler"

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the progress bar as indeterminate, or collapses it and ends the animation; errors
        /// are ignored. The save below only calls it with false, which hides any bar still showing.
        /// </summary>
        private void ShowHideProgress(bool shouldShow)
        {
            try
            {
                if (shouldShow == true)
                {
                    AppProgress.Visibility = Visibility.Visible;
                    AppProgress.IsIndeterminate = true;
                }
                else
                {
                    AppProgress.Visibility = Visibility.Collapsed;
                    AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Handles Save. The first branch edits a song when no version is selected; the else branch
        /// runs whenever a version is selected or _Song is null. Each branch checks the title and
        /// recording state, validates the media, applies the tab-specific file work, clears the
        /// cloud copy when the file or title changed, writes the record and closes on success.
        /// Early returns after a dialog leave the window open. Other exceptions reach the outer
        /// catch and are shown as Save Failed.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Song != null && _SelectedVersionSong == null)
                {
                    // The song is closed in the main play control before any check, so even a save
                    // that stops early ends playback there.
                    _MainWin.MusicPlayControl.Closesong(sender, e);

                    // Only an empty title is rejected; a title made of spaces passes and becomes
                    // the file name used below.
                    if (string.IsNullOrEmpty(TxtSongTitle.Text) == true)
                    {
                        string yesnomessage = "Title is required.";
                        await ShowDialogMessage(new YesNoMsgBox("Title not found.", yesnomessage, false, false, false, false, false, false));
                        return;
                    }

                    // Unlike Cancel, stopping the recording here still returns without saving, so
                    // the user must press Save again after it stops.
                    if (_IsRecording == true)
                    {
                        string yesnomessage = "Song is being recorded, please stop recording to proceed.";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", yesnomessage, true, true, false, false, false, false)) == true)
                        {
                            this.BtnStop_Click(sender, e);
                        }
                        return;
                    }

                    // hasMedia turns true if the stored path points to an existing non-empty file,
                    // if there is no stored path, if the in-memory lyrics differ from the database
                    // copy, or if the lyrics are empty. Example: a path to a missing or
                    // zero-length file with unchanged, non-empty lyrics leaves it false and the
                    // save stops. The same missing file with edited lyrics passes.
                    bool hasMedia = false;
                    string filepath = _Song.FilePath;
                    // originalFilePath keeps the path the song had before this save in a field of
                    // the window.
                    originalFilePath = _Song.FilePath;
                    ShowHideProgress(false);

                    if (string.IsNullOrEmpty(filepath) == false)
                    {
                        FileInfo fileinfo = new FileInfo(filepath);
                        if (File.Exists(fileinfo.FullName) == true && fileinfo.Length > 0)
                        {
                            hasMedia = true;
                        }
                    }
                    else
                    {
                        hasMedia = true;
                    }

                    string lyrics = _Song.Lyrics;
                    // The stored row is found by scanning every row of the music table for this
                    // SongId. It supplies the stored lyrics, FileName, FilePath and CloudFileId
                    // used for the rest of the save.
                    MusicFileData getlyrics = config._SqliteManager.GetDataFrommusictable()
                    .FirstOrDefault(x => x.SongId == _Song.SongId);
                    // getlyrics is assumed to exist for _Song.SongId; a null here throws into the
                    // outer catch, which shows the error and stops the save.
                    string xamllyrics = getlyrics.Lyrics;

                    if (lyrics != xamllyrics || string.IsNullOrEmpty(lyrics))
                    {
                        hasMedia = true;
                    }

                    if (hasMedia == false)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", "Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }

                    string extension = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath);
                    string songname = TxtSongTitle.Text;
                    string destinationFilePath = string.Empty;

                    //import song
                    if (_SelectedTab == 4)
                    {
                        // Tab 4 imports a chosen file. The duplicate check looks in the song
                        // folder for the chosen file's own name, even though the copy is stored
                        // under the song's name. Example: choosing C:\Audio\take.mp3 stops the
                        // save if take.mp3 is already in the song folder.
                        string Selectsongfilename = Path.GetFileName(TxtExistingSongFilePath.Text);
                        string songFile = Path.Combine(AppInfo.AppSongDir, Selectsongfilename);

                        if (File.Exists(AppInfo.AppSongDir + "\\" + Selectsongfilename))
                        {
                            string message = $"{Selectsongfilename} already exists! Did you want to \"Save as new version\"?.";
                            await ShowDialogMessage(new YesNoMsgBox("Duplicate File", message, false, false, false, false, false, false));
                            return;
                        }

                        string sourcefilepath = TxtExistingSongFilePath.Text;
                        string filename = Path.GetFileName(sourcefilepath);
                        string fileextension = Path.GetExtension(sourcefilepath);

                        if (File.Exists(sourcefilepath))
                        {
                            // The media player is closed and dropped, and playback cleaned up,
                            // before the song's current file is deleted further down.
                            if (_mediaPlayer != null)
                            {
                                _mediaPlayer.Close();
                                _musicPlayer.CleanupPlayback();
                                _mediaPlayer = null;
                            }

                            // The imported file keeps the stem of the song's current FileName and
                            // takes the source's extension. Example: FileName Morning and source
                            // take.flac give Morning.flac in the song folder, written first as
                            // Morning.flac.tmp.
                            string songFileName = Path.GetFileNameWithoutExtension(_Song.FileName) + fileextension;

                            string outputfolder = Path.Combine(AppInfo.AppSongDir, songFileName);

                            int? hasError = 0;
                            Exception copyError = null;
                            try
                            {
                                // The copy is wrapped so that any I/O error is reported to the
                                // user instead of ending the save. It goes to a .tmp file first,
                                // so the old file is still in place when the copy fails.
                                using (FileStream sourceStream = new FileStream(sourcefilepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    using (FileStream destinationStream = new FileStream(outputfolder + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        await sourceStream.CopyToAsync(destinationStream);
                                    }
                                }

                                // destinationFilePath gets the final name here, although the file
                                // only reaches that name when the .tmp is moved at the end of this
                                // block.
                                destinationFilePath = outputfolder;
                            }
                            catch (Exception ex)
                            {
                                copyError = ex;
                                hasError = 1;
                            }

                            // After a failed copy, the partial .tmp is removed and the song's
                            // current file is left untouched.
                            if (hasError == 1)
                            {
                                Utility.RemoveFileIfExists(outputfolder + ".tmp");
                                await ShowDialogMessage(new YesNoMsgBox("Copy Error", "Failed to copy the file:\n" + copyError.Message, false, false, false, false, false, false));
                                return;

                            }

                            // Once the copy has succeeded, the song's old file and the .wav with
                            // the same stem in the song folder are removed. Any file still at the
                            // target name is then deleted, because File.Move does not overwrite.
                            Utility.RemoveFileIfExists(_Song.FilePath);

                            string wavlFile = Path.GetFileNameWithoutExtension(_Song.FilePath) + ".wav";
                            Utility.RemoveFileIfExists(Path.Combine(AppInfo.AppSongDir, wavlFile));

                            if (File.Exists(outputfolder))
                            {
                                Utility.RemoveFileIfExists(outputfolder);
                            }
                            // Moving the finished .tmp into place is the last step, so the target
                            // name only ever holds a complete copy.
                            File.Move(outputfolder + ".tmp", outputfolder);
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", filename + " does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // Tab 2 saves the temporary recording, but only when that file exists;
                    // otherwise this step is skipped and the stored file is kept. The file named
                    // in TxtExistingSongFilePath is deleted from the song folder, and the
                    // recording is copied there, overwriting, under that name's stem with the
                    // recording's extension. Example: Morning.mp3 and a .wav recording remove
                    // Morning.mp3 and write Morning.wav.
                    if (_SelectedTab == 2 && File.Exists(AppInfo.tmpRecordingFile))
                    {
                        string songFile = TxtExistingSongFilePath.Text;
                        string sourcefilePath = AppInfo.tmpRecordingFile;
                        string tmgFileName = Path.GetFileName(sourcefilePath);
                        string songFileName = Path.GetFileNameWithoutExtension(songFile);
                        string existingSongName = Path.GetFileName(songFile);

                        if (File.Exists(sourcefilePath))
                        {
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + existingSongName);
                            string fileextension = Path.GetExtension(sourcefilePath);
                            string outputfolder = AppInfo.AppSongDir + "\\" + songFileName + fileextension;
                            File.Copy(sourcefilePath, outputfolder, overwrite: true);
                            destinationFilePath = outputfolder;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", tmgFileName + " does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // check for the song is modified / changed. ( Lyrics is not considering)

                    if (getlyrics.FileName != songname || string.IsNullOrEmpty(destinationFilePath) == false)
                    {

                        string songFilePath = _Song.FilePath;

                        // The cloud copy is removed when the title differs from the stored
                        // FileName or when tab 4 or 2 placed a new file. Only a Google Drive or
                        // Dropbox connection gets a manager; with any other setting nothing is
                        // deleted. The file is deleted by the stored CloudFileId after
                        // authenticating, and the cleared id is part of _Song when it is written
                        // below.
                        ICloudDrive DriveManager = null;

                        if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                        {
                            DriveManager = new GoogleDriveManager();
                        }
                        else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                        {
                            DriveManager = new DropBoxManager();
                        }
                        if (DriveManager != null)
                        {
                            await DriveManager.AuthenticateDrive();
                            await DriveManager.DeleteFile(getlyrics.CloudFileId);

                            _Song.CloudFileId = null;
                        }
                    }

                    // When no tab placed a new file, the stored path stays the destination, so a
                    // details-only save keeps the current file.
                    if (string.IsNullOrEmpty(destinationFilePath))
                    {
                        destinationFilePath = getlyrics.FilePath;
                    }

                    if (getlyrics.FileName != songname)
                    {
                        // A title change renames the stored file only on tabs 0 and 1. On the
                        // other tabs, the new title is saved as FileName while the file keeps its
                        // old name.
                        if (_SelectedTab == 1 || _SelectedTab == 0)
                        {
                            // The new title is compared, ignoring case, with every song's
                            // FileName, including this song's own row. Example: renaming to
                            // evening is refused if any song is named Evening, even this one.
                            MusicFileData existingSong = config._SqliteManager.GetDataFrommusictable()
                            .FirstOrDefault(x => x.FileName.ToLower() == songname.ToLower());
                            var matchData = existingSong != null;

                            if (matchData == true)
                            {
                                // Warn user about duplicate
                                string yesnomessage = "This song is already listed in app. Please enter different Song Title.";
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", yesnomessage, false, false, false, false, false, false));
                                return; // Stop execution until user fixes the name
                            }

                            string targetDirectory = string.Empty;
                            string updatedpath = string.Empty;
                            string updatedwavpath = string.Empty;

                            // Safely get the directory from existing FilePath
                            if (!string.IsNullOrWhiteSpace(getlyrics?.FilePath))
                            {
                                targetDirectory = Path.GetDirectoryName(getlyrics.FilePath) ?? string.Empty;
                            }

                            // Build updated file names
                            var songExtension = Path.GetExtension(getlyrics.FilePath);
                            // The new path keeps the stored file's folder and extension and swaps
                            // the name for the title. Example: C:\Songs\Morning.mp3 with title
                            // Evening gives C:\Songs\Evening.mp3, and C:\Songs\Morning.wav is set
                            // for deletion.
                            var updatedfilename = songname + songExtension;

                            // Build full destination path only if directory is valid
                            string destinationPath = string.Empty;
                            string destinationPathWav = string.Empty;
                            string tmpWavFile = getlyrics.FileName + ".wav";

                            // If the stored path has no folder, both targets stay empty. The move
                            // below then throws into the outer catch if the file exists; otherwise
                            // an empty path is saved.
                            if (!string.IsNullOrEmpty(targetDirectory))
                            {
                                destinationPath = Path.Combine(targetDirectory, updatedfilename);
                                destinationPathWav = Path.Combine(targetDirectory, tmpWavFile);
                            }

                            // Playback is cleaned up before the move, and a file already at the
                            // new name is deleted first. If the stored file is missing, nothing
                            // moves, but the record still gets the new path.
                            if (File.Exists(getlyrics.FilePath))
                            {
                                _musicPlayer.CleanupPlayback();
                                if (File.Exists(destinationPath))
                                {
                                    File.Delete(destinationPath);
                                }
                                File.Move(getlyrics.FilePath, destinationPath);
                            }
                            // The .wav under the old title is deleted rather than renamed.
                            if (File.Exists(destinationPathWav))
                            {
                                File.Delete(destinationPathWav);
                            }
                            destinationFilePath = destinationPath;
                        }
                    }

                    // Get version data
                    if (_SelectedTab == 5)
                    {
                        // Tab 5 writes the sent-to and changes notes for each listed version. Each
                        // conditional yields the list item's value whether or not it differs, so
                        // every matched row is written with what the list shows, and an item with
                        // no stored match is written with empty strings. Any error here is caught
                        // and dropped, so the save carries on with the song details.
                        try
                        {
                            // Step 1: Retrieve version data from the ListView
                            if (versionList.ItemsSource is IEnumerable<VersionData> versionDataList1)
                            {
                                var oldVersionDataList = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId);

                                foreach (var versionItem in versionDataList1)
                                {
                                    var matchedversion = oldVersionDataList
                                                          .FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);

                                    string modifiedname = "";
                                    string modifiedchanges = "";
                                    if (matchedversion != null)
                                    {
                                        modifiedname = versionItem.sentTo != matchedversion.sentTo ? versionItem.sentTo : matchedversion.sentTo;
                                        modifiedchanges = versionItem.changes != matchedversion.changes ? versionItem.changes : matchedversion.changes;
                                    }

                                    int VersionsId = versionItem.VersionSongId;

                                    await config._SqliteManager.updateVerisonDetails(VersionsId, modifiedname, modifiedchanges);
                                }

                                // The version list is reloaded for the song after all of its rows
                                // are written.
                                getVesrions(_Song.SongId);
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    // The form values reach _Song only after all file work. An early return above
                    // can still have deleted the cloud copy and cleared CloudFileId on this
                    // object. An empty ISRC box is stored as an empty string.
                    _Song.FileName = songname;
                    _Song.ISRC = string.IsNullOrEmpty(TxtISRC.Text) ? "" : TxtISRC.Text;
                    _Song.FilePath = destinationFilePath;
                    // The music player is opened on the saved path with the _MMDevice output
                    // device before the remaining fields are copied.
                    _musicPlayer.Open(destinationFilePath, _MMDevice);
                    _Song.Style = CmbStyle.Text;
                    _Song.Tempo = CmbTempo.SelectedIndex;
                    _Song.Mood1 = CmbMood1.SelectedIndex;
                    _Song.Mood2 = CmbMood2.SelectedIndex;
                    // The rating is converted from its combo box index by Utility.GetRatingValue.
                    // The other combo boxes store raw indexes, except Style, which takes the box's
                    // text.
                    _Song.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    _Song.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    _Song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    _Song.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    _Song.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    _Song.Comments = TxtComments.Text;

                    // The lyrics are stored as HTML converted from the editor's XAML.
                    string lyrics_ = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());

                    _Song.Lyrics = lyrics_;
                    // LastEdited is stamped with local time.
                    _Song.LastEdited = DateTime.Now;
                    _Song.UpdateLyricsTitle();

                    // Only on a successful update is config._Songs refilled from the table. It is
                    // refilled in place, so anything holding that collection keeps the same
                    // instance. A false result leaves the window open with no message.
                    if (config._SqliteManager.UpdateSongDetails(_Song))
                    {
                        var updatedSongs = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var song in updatedSongs)
                        {
                            config._Songs.Add(song);
                        }

                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList(false, null);
                        config.PlayfromLyrics = false;

                        if (_mediaPlayer != null && _mediaPlayer.CanPause == true)
                        {
                            _mediaPlayer.Stop();
                        }

                        // The window closes only after the success dialog returns.
                        await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true));
                        this.Close();
                    }
                }
                else
                {
                    // This branch reads the file path and lyrics from _SelectedVersionSong, so if
                    // it and _Song are both null, the first access throws into the outer catch.
                    _MainWin.MusicPlayControl.Closesong(sender, e);

                    if (string.IsNullOrEmpty(TxtSongTitle.Text) == true)
                    {
                        string yesnomessage = "Title is required.";
                        await ShowDialogMessage(new YesNoMsgBox("Title not found.", yesnomessage, false, false, false, false, false, false));
                        return;
                    }

                    if (_IsRecording == true)
                    {
                        string yesnomessage = "Song is being recorded, please stop recording to proceed.";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", yesnomessage, true, true, false, false, false, false)) == true)
                        {
                            this.BtnStop_Click(sender, e);
                        }
                        return;
                    }

                    bool hasMedia = false;
                    string filepath = _SelectedVersionSong.FilePath;
                    originalFilePath = _SelectedVersionSong.FilePath;
                    ShowHideProgress(false);

                    if (string.IsNullOrEmpty(filepath) == false)
                    {
                        FileInfo fileinfo = new FileInfo(filepath);
                        if (File.Exists(fileinfo.FullName) == true && fileinfo.Length > 0)
                        {
                            hasMedia = true;
                        }
                    }
                    else
                    {
                        hasMedia = true;
                    }

                    string lyrics = _SelectedVersionSong.Lyrics;
                    // The stored version is found by scanning every version row for this
                    // VersionSongId. A missing row makes getlyrics null, and its first use throws
                    // into the outer catch.
                    VersionData getlyrics = config._SqliteManager.GetAllVersionmusictable()
                    .FirstOrDefault(x => x.VersionSongId == _SelectedVersionSong.VersionSongId);
                    string xamllyrics = getlyrics.Lyrics;

                    if (lyrics != xamllyrics || string.IsNullOrEmpty(lyrics))
                    {
                        hasMedia = true;
                    }

                    if (hasMedia == false)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", "Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }

                    string extension = Path.GetExtension(config._SqliteManager.GetSingleDataFromVersionMusicTable(_SelectedVersionSong.VersionSongId).FilePath);
                    string songname = TxtSongTitle.Text;
                    string destinationFilePath = string.Empty;

                    // Unlike the song branch, this import keeps the chosen file's name, so a file
                    // of that name that is not the version's own stops the save before anything
                    // is removed.
                    if (_SelectedTab == 4)
                    {
                        string sourcefilepath = TxtExistingSongFilePath.Text;
                        string filename = Path.GetFileName(sourcefilepath);

                        if (File.Exists(sourcefilepath))
                        {
                            // The file is copied to a .tmp name first, so a failed copy keeps the
                            // version's own file. That file and its .wav are then removed; the
                            // parent song's audio is left alone.
                            string outputfolder = AppInfo.AppSongDir + "\\" + filename;
                            // The check passes when no such file exists or when its stem matches
                            // the version's current file, ignoring case. Example: replacing
                            // Morning v2.mp3 with a chosen morning v2.mp3 is allowed, while
                            // choosing take.mp3 when take.mp3 is already in the folder is refused.
                            if (File.Exists(outputfolder) && !Path.GetFileNameWithoutExtension(filename).Equals(Path.GetFileNameWithoutExtension(_SelectedVersionSong.FilePath), StringComparison.OrdinalIgnoreCase))
                            {
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", "A song file named " + filename + " is already in the app. Please select a file with a different name.", false, false, false, false, false, false));
                                return;
                            }
                            // File.Copy overwrites any leftover .tmp. An error here is not caught
                            // locally, so it ends in the outer catch and the version's file is
                            // still in place.
                            File.Copy(sourcefilepath, outputfolder + ".tmp", true);

                            Utility.RemoveFileIfExists(_SelectedVersionSong.FilePath);

                            string wavlFile = Path.GetFileNameWithoutExtension(_SelectedVersionSong.FilePath) + ".wav";
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + wavlFile);

                            File.Move(outputfolder + ".tmp", outputfolder);

                            destinationFilePath = outputfolder;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", filename + " does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // Tab 2 works as in the song branch: the file named in TxtExistingSongFilePath
                    // is removed, and the recording is copied under its stem.
                    if (_SelectedTab == 2 && File.Exists(AppInfo.tmpRecordingFile))
                    {
                        string songFile = TxtExistingSongFilePath.Text;
                        string sourcefilePath = AppInfo.tmpRecordingFile;
                        string tmgFileName = Path.GetFileName(sourcefilePath);
                        string songFileName = Path.GetFileNameWithoutExtension(songFile);
                        string existingSongName = Path.GetFileName(songFile);

                        if (File.Exists(sourcefilePath))
                        {
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + existingSongName);
                            string fileextension = Path.GetExtension(sourcefilePath);
                            string outputfolder = AppInfo.AppSongDir + "\\" + songFileName + fileextension;
                            File.Copy(sourcefilePath, outputfolder, overwrite: true);
                            destinationFilePath = outputfolder;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", tmgFileName + " does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // check for the song is modified / changed. ( Lyrics is not considering)

                    if (getlyrics.FileName != songname && string.IsNullOrEmpty(filepath) == false)
                    {
                        // Here the cloud copy is removed only when the title changed and the
                        // version had a stored path. It is deleted by path, through an
                        // UploadSongView built from the enabled songs, and not by cloud id.
                        string songFilePath = _SelectedVersionSong.FilePath;

                        ICloudDrive DriveManager = null;

                        if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                        {
                            DriveManager = new GoogleDriveManager();
                        }
                        else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                        {
                            DriveManager = new DropBoxManager();
                        }
                        if (DriveManager != null)
                        {
                            UploadSongView _UploadSongView = new UploadSongView(config._Songs.Where(x => x.IsEnabled == true).ToList(), DriveManager);
                            await DriveManager.AuthenticateDrive();
                            await _UploadSongView.Deletesongincloud(songFilePath);

                            _SelectedVersionSong.CloudFileId = null;
                        }
                    }

                    // With no new file, the stored version path is kept, as in the song branch.
                    if (string.IsNullOrEmpty(destinationFilePath))
                    {
                        destinationFilePath = getlyrics.FilePath;
                    }

                    if (getlyrics.FileName != songname)
                    {
                        // The rename follows the song branch, but the duplicate check still runs
                        // against titles in the music table, not against version rows.
                        if (_SelectedTab == 1 || _SelectedTab == 0)
                        {
                            MusicFileData existingSong = config._SqliteManager.GetDataFrommusictable()
                            .FirstOrDefault(x => x.FileName.ToLower() == songname.ToLower());
                            var matchData = existingSong != null;

                            if (matchData == true)
                            {
                                // Warn user about duplicate
                                string yesnomessage = "This song is already listed in app. Please enter different Song Title.";
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", yesnomessage, false, false, false, false, false, false));
                                return; // Stop execution until user fixes the name
                            }

                            string targetDirectory = string.Empty;
                            string updatedpath = string.Empty;
                            string updatedwavpath = string.Empty;

                            // Safely get the directory from existing FilePath
                            if (!string.IsNullOrWhiteSpace(getlyrics?.FilePath))
                            {
                                targetDirectory = Path.GetDirectoryName(getlyrics.FilePath) ?? string.Empty;
                            }

                            // Build updated file names
                            var songExtension = Path.GetExtension(getlyrics.FilePath);
                            var updatedfilename = songname + songExtension;

                            // Build full destination path only if directory is valid
                            string destinationPath = string.Empty;
                            string destinationPathWav = string.Empty;
                            string tmpWavFile = getlyrics.FileName + ".wav";

                            if (!string.IsNullOrEmpty(targetDirectory))
                            {
                                destinationPath = Path.Combine(targetDirectory, updatedfilename);
                                destinationPathWav = Path.Combine(targetDirectory, tmpWavFile);
                            }

                            // No file at the new name is deleted first here, so if one exists,
                            // File.Move throws and the outer catch reports it.
                            if (File.Exists(getlyrics.FilePath))
                            {
                                _musicPlayer.CleanupPlayback();
                                File.Move(getlyrics.FilePath, destinationPath);
                            }
                            if (File.Exists(destinationPathWav))
                            {
                                File.Delete(destinationPathWav);
                            }
                            destinationFilePath = destinationPath;
                        }
                    }

                    // Get version data

                    if (_SelectedTab == 5)
                    {
                        // The notes step matches the song branch and reads the rows for
                        // _Song.SongId. With _Song null, it throws and the error is dropped by the
                        // catch below.
                        try
                        {
                            // Step 1: Retrieve version data from the ListView
                            if (versionList.ItemsSource is IEnumerable<VersionData> versionDataList1)
                            {
                                var oldVersionDataList = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId);

                                foreach (var versionItem in versionDataList1)
                                {
                                    var matchedversion = oldVersionDataList
                                                          .FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);

                                    string modifiedname = "";
                                    string modifiedchanges = "";
                                    if (matchedversion != null)
                                    {
                                        modifiedname = versionItem.sentTo != matchedversion.sentTo ? versionItem.sentTo : matchedversion.sentTo;
                                        modifiedchanges = versionItem.changes != matchedversion.changes ? versionItem.changes : matchedversion.changes;
                                    }

                                    int VersionsId = versionItem.VersionSongId;

                                    await config._SqliteManager.updateVerisonDetails(VersionsId, modifiedname, modifiedchanges);
                                }

                                getVesrions(_Song.SongId);
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    // When _Song is set, the form values are written into the object _Song refers
                    // to and saved as a song through UpdateSongDetails. _SelectedVersionSong is
                    // only updated when _Song is null.
                    if (_Song != null)
                    {
                        MusicFileData versiondata = _Song;
                        versiondata.FileName = songname;
                        versiondata.FilePath = destinationFilePath;
                        versiondata.Style = CmbStyle.Text;
                        versiondata.Tempo = CmbTempo.SelectedIndex;
                        versiondata.Mood1 = CmbMood1.SelectedIndex;
                        versiondata.Mood2 = CmbMood2.SelectedIndex;
                        versiondata.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                        versiondata.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                        versiondata.RecordingStatus = CmbRecordStatus.SelectedIndex;
                        versiondata.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                        versiondata.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                        versiondata.Comments = TxtComments.Text;
                        versiondata.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                        versiondata.LastEdited = DateTime.Now;
                        versiondata.UpdateLyricsTitle();

                        // As in the song branch, success refills config._Songs in place, resets
                        // the playback buttons and closes after the dialog; a false result leaves
                        // the window open.
                        if (config._SqliteManager.UpdateSongDetails(versiondata))
                        {
                            var updatedSongs = config._SqliteManager.GetDataFrommusictable();
                            config._Songs.Clear();
                            foreach (var song in updatedSongs)
                            {
                                config._Songs.Add(song);
                            }

                            PlaybackBtnController(false, true, true);
                            _MainWin.SongView?.UpdateDisplaySongList(false, null);
                            config.PlayfromLyrics = false;

                            if (_mediaPlayer != null && _mediaPlayer.CanPause == true)
                            {
                                _mediaPlayer.Stop();
                            }

                            await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true));
                            this.Close();
                        }
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        // A version gets the same fields as a song except Mood1, Mood2 and ISRC,
                        // which are not written here.
                        _SelectedVersionSong.FileName = songname;
                        _SelectedVersionSong.FilePath = destinationFilePath;
                        _SelectedVersionSong.Style = CmbStyle.Text;
                        _SelectedVersionSong.Tempo = CmbTempo.SelectedIndex;
                        _SelectedVersionSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                        _SelectedVersionSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                        _SelectedVersionSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                        _SelectedVersionSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                        _SelectedVersionSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                        _SelectedVersionSong.Comments = TxtComments.Text;
                        _SelectedVersionSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                        _SelectedVersionSong.LastEdited = DateTime.Now;
                        _SelectedVersionSong.UpdateLyricsTitle();

                        // After a successful version update, the list is refreshed through
                        // SongView.RefreshContent once the dialog closes, instead of reloading
                        // config._Songs.
                        if (config._SqliteManager.UpdateVersionSongDetails(_SelectedVersionSong))
                        {
                            PlaybackBtnController(false, true, true);
                            if (_mediaPlayer != null && _mediaPlayer.CanPause == true)
                            {
                                _mediaPlayer.Stop();
                            }

                            await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true));
                            await _MainWin.SongView.RefreshContent();
                            this.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either branch end here, apart from those dropped in the tab 5
                // step. The message is shown and the window stays open, with any file changes made
                // before the failure kept.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false, false, false, false, false));
            }
        }
        #endregion
    }
}
