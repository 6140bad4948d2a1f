/*
 * Closes and saves the song-details editor, for either a primary song (`_Song`) or one of its
 * versions (`_SelectedVersionSong`). Cancel asks `CompareSongDetails` whether anything changed.
 * With no changes it stops playback and closes the secondary windows; otherwise it offers save,
 * discard or cancel. Save checks the title, any active recording and the audio file. It then
 * replaces the audio from a chosen file (tab 4) or a temporary recording (tab 2), drops the cloud
 * copy, renames the file on a title change (tabs 0 and 1) and stores version notes (tab 5). Last,
 * it writes the form into the model, updates the database, reloads `config._Songs` and closes.
 * Both handlers share `_SelectedTab`, the players and `config`, and file moves only happen after
 * the players let go of the old file.
 */
using CSCore.CoreAudioAPI;
using HtmlAgilityPack;
using MusicApp.Converters;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.ContactDetails;
using MusicApp.Models.SessionModel;
using MusicApp.Models.VersionModel;
using MusicApp.Views;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using File = System.IO.File;

namespace MusicApp
{
    public partial class EditSongDetailsWinSession
    {
        /// <summary>
        /// Hands the HTML straight to `XamlConverter.ConvertHtmlToText` and returns its result
        /// unchanged, so the class has one place to call for the conversion.
        /// </summary>
        public string ConvertHtmlToText(string htmlString)
        {
            return XamlConverter.ConvertHtmlToText(htmlString);
        }

        //Cancel Button
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {

            // The empty catch below swallows every exception, so a failure in any step leaves the
            // window as it was, with no message.
            try
            {
                // A true result leads to the plain close path, since the else branch is the one
                // with unsaved changes. That path stops playback, deletes the temporary recording
                // and closes every secondary window.
                if (await CompareSongDetails())
                {
                    // During a recording the window is never closed here. Yes stops the recording
                    // through `BtnStop_Click`, No leaves it running, and both return, so the user
                    // has to press Cancel again to close.
                    if (_IsRecording)
                    {
                        string msg = "Song is being recorded, are you sure you want to stop recording?";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", msg, true, true, false, false, false, false)))
                        {
                            BtnStop_Click(sender, e);
                        }

                        return;
                    }

                    // The main window's song list is refreshed, its shade overlay is hidden and
                    // its player closes the song, so the main window is back in its normal state
                    // before the editor goes.
                    _MainWin.SongView?.UpdateDisplaySongList();
                    _MainWin.GridShade.Visibility = Visibility.Hidden;
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    config.PlayfromLyrics = false;
                    // The temporary recording is deleted only inside this block, so only when
                    // `_musicPlayer` exists. It is removed after `Stop` and `CleanupPlayback`, so
                    // the player no longer holds it.
                    if (_musicPlayer != null)
                    {
                        // The media player is stopped only when it reports `CanPause`. Otherwise
                        // only the music player is stopped.
                        if (_mediaPlayer != null && _mediaPlayer.CanPause)
                        {
                            _mediaPlayer.Stop();
                        }

                        _musicPlayer.Stop();
                        _musicPlayer.CleanupPlayback();
                        string TempfilePath = Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                        if (File.Exists(TempfilePath))
                        {
                            File.Delete(TempfilePath);
                        }

                    }
                    // Stopping the player manager is separate from the block above and runs even
                    // when `_musicPlayer` is null.
                    if (_mediaPlayerManager != null)
                    {
                        _mediaPlayerManager.Stop();
                    }
                    // The recording length and size labels are reset to zero in case the window is
                    // shown again.
                    TxtRecLength.Text = "00:00:00";
                    TxtRecFileSize.Text = "0 KB";

                    // Every window other than the application's main window is closed, not just
                    // this editor, so any other open dialog or editor goes too.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window != Application.Current.MainWindow)
                        {
                            window.Close();
                        }
                    }

                    
                }
                else//unsaved changes present
                {
                    // Same recording guard as the no-changes branch. The handler returns whatever
                    // the answer, so no save prompt appears while recording.
                    if (_IsRecording)
                    {
                        string msg = "Song is being recorded, are you sure you want to stop recording?";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", msg, true, true, false, false, false, false)))
                        {
                            BtnStop_Click(sender, e);
                        }

                        return;
                    }
                    
                    
                        string msg1 = "Want to save your changes?";
                        // The result is cast through `MessageBoxResult` to short and compared with
                        // `ResultDialog` values, so the three buttons map to yes, no and anything
                        // else.
                        var result = await ShowDialogMessage2(new YesNoCancelMsgBox("Save Changes", msg1, true, true, false, false));

                        // Yes hands over to the save handler, which closes the window itself on
                        // success. Cancel returns without closing anything.
                        if ((short)(MessageBoxResult)result == (short)ResultDialog.yes)
                        {
                            // `BtnSave_Click` is async void and is not awaited, so this handler
                            // returns while the save is still running. The return also skips
                            // opening the parent song's editor below.
                            BtnSave_Click(sender, e);
                            return;
                        }
                        else if ((short)(MessageBoxResult)result == (short)ResultDialog.no)
                        {
                        // Discarding calls the window's load handler with null sender and event
                        // args and resets the playback buttons before closing. Unlike the
                        // no-changes path, it does not stop `_musicPlayer` or delete the temporary
                        // recording.
                        _MainWin.SongView?.UpdateDisplaySongList();
                        SessionDetails_Loaded(null, null);
                            PlaybackBtnController(false, true, true);
                            _MainWin.GridShade.Visibility = Visibility.Hidden;
                            config.PlayfromLyrics = false;

                            // As in the first branch, all secondary windows are closed, this
                            // editor included.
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
                // When a version was being edited, a fresh editor for its parent song is opened
                // after this one is closed without a save.
                if (_SelectedVersionSong != null)
                {
                    // This runs after the close loops above, so the new editor is not closed by
                    // them. It is built from the music-table row for the version's `MusicID` and
                    // centred on the main window.
                    var data = new EditSongDetailsWinSession(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID))
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    data.Show();
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// True shows the progress bar and starts its indeterminate animation. False hides it and
        /// stops the animation. Hidden keeps the bar's layout space. Exceptions are swallowed, so a
        /// missing control never breaks the caller.
        /// </summary>
        private void ShowHideProgress(bool shouldShow)
        {
            try
            {
                if (shouldShow)
                {
                    AppProgress.Visibility = Visibility.Visible;
                    AppProgress.IsIndeterminate = true;
                }
                else
                {
                    AppProgress.Visibility = Visibility.Hidden;
                    AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every validation failure returns early with the window open. Any exception thrown in
            // either branch reaches the catch at the end and is shown as a "Save Failed" dialog.
            try
            {
                // The primary branch runs only when a song is loaded and no version is selected.
                // Every other case goes to the version branch, which reads `_SelectedVersionSong`
                // at once.
                if (_Song != null && _SelectedVersionSong == null)//if primary file is selected
                {
                    // The main player closes the song before any file is copied, deleted or moved.
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    // Only a null or empty title is rejected. A title of spaces passes this check.
                    if (string.IsNullOrEmpty(TxtSongTitle.Text))
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false, false, false, false, false));

                        return;
                    }

                    // While recording the save never goes ahead. The dialog can stop the
                    // recording, but the user must press Save again afterwards.
                    if (_IsRecording)
                    {
                        string msg = "Song is being recorded, please stop recording to proceed.";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", msg, true, true, false, false, false, false)))
                        {
                            BtnStop_Click(sender, e);
                        }
                        return;
                    }
                    // The song counts as valid when it has no stored path, or its file exists and
                    // is not empty, or its lyrics differ from the stored ones or are empty.
                    // Example: a path to a 0-byte file with unchanged, non-empty lyrics gives
                    // false, and the invalid-file dialog is shown.
                    bool ifFile = false;
                    var filepath = _Song.FilePath;
                    originalFilePath = filepath;
                    // This only hides the progress bar. Nothing in the save shows it.
                    ShowHideProgress(false);
                    if (!string.IsNullOrEmpty(filepath))
                    {

                        FileInfo fileInfo = new FileInfo(filepath);
                        if (File.Exists(fileInfo.FullName) && fileInfo.Length > 0)
                        {
                            ifFile = true;
                        }
                    }
                    else
                    {
                        ifFile = true;
                    }
                    var playerlyrics = _Song.Lyrics;
                    // The stored row is the baseline for the lyrics, title, path and cloud id
                    // comparisons that follow. If no row matches the song id, the next line throws
                    // and the error is shown.
                    var getlyrics = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.SongId == _Song.SongId);
                    var existingLyrics = getlyrics.Lyrics;
                    // The comparison uses the lyrics on the in-memory model, not the editor's
                    // text. The editor's text is read later, when the model is filled.
                    if (playerlyrics != existingLyrics || string.IsNullOrEmpty(playerlyrics))
                    {
                        ifFile = true;
                    }

                    if (!ifFile)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", "Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));

                        return;
                    }
                    var dat = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);
                    string songExtension = Path.GetExtension(dat.FilePath);

                    string newSongTitle = TxtSongTitle.Text;

                    // `destinationFilePath` stays empty unless a replacement or recording below
                    // sets it. Empty means the audio is unchanged. That drives the cloud check,
                    // and the stored path is used as a fallback further down.
                    var destinationFilePath = string.Empty;

                    // The duplicate check looks for the chosen file's name in the song folder.
                    // Example: choosing C:\x\Demo.mp3 while the folder already has Demo.mp3 stops
                    // the save, even if that file is this song's own.
                    if (_SelectedTab == 4)//replacement
                    {
                        var filepathdata = TxtExistingSongFilePath.Text;
                        string songFileName = Path.GetFileName(filepathdata);
                        if (File.Exists(AppInfo.AppSongDir + "\\" + songFileName))
                        {
                            await ShowDialogMessage(new YesNoMsgBox("Duplicate File", $"{songFileName} already exists! Did you want to \"Save as new version\"?.", false, false, false, false, false, false));
                            return;
                        }
                        string newSongExtension = Path.GetExtension(filepathdata);

                        if (System.IO.File.Exists(filepathdata))
                        {
                            // The media player is closed and released before the old audio is
                            // removed, so it does not keep the file open during the delete.
                            if (_mediaPlayer != null)
                            {
                                _mediaPlayer.Close();
                                _musicPlayer.CleanupPlayback();
                                _mediaPlayer = null;
                            }
                            // The new file keeps the song's base name and takes the chosen file's
                            // extension. Example: `FileName` "Demo" and chosen take2.wav give
                            // Demo.wav in the song folder. Text after the last dot of `FileName`
                            // is dropped, so "Live v1.2" becomes "Live v1.wav".
                            string replacementFileName = Path.GetFileNameWithoutExtension(_Song.FileName) + newSongExtension;
                            string outputFilePath = Path.Combine(AppInfo.AppSongDir, replacementFileName);
                            try
                            {
                                // The copy goes to a .tmp file first, and FileMode.Create truncates
                                // any leftover one. If the copy fails, the old audio is still in
                                // place when the message is shown.
                                using (var sourceStream = new FileStream(filepathdata, FileMode.Open, FileAccess.Read, FileShare.Read))
                                using (var destinationStream = new FileStream(outputFilePath + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    await sourceStream.CopyToAsync(destinationStream);
                                }
                                destinationFilePath = outputFilePath;
                            }
                            catch (Exception ex)
                            {
                                Utility.RemoveFileIfExists(outputFilePath + ".tmp");
                                await ShowDialogMessage(new YesNoMsgBox("Copy Error", "Failed to copy the file:\n" + ex.Message, false, false, false, false, false, false));
                                return;
                            }
                            // The old audio file and its .wav copy of the same base name are both
                            // removed, then the copy takes the target name.
                            Utility.RemoveFileIfExists(_Song.FilePath);
                            string wavFileName = Path.GetFileNameWithoutExtension(_Song.FilePath) + ".wav";
                            Utility.RemoveFileIfExists(Path.Combine(AppInfo.AppSongDir, wavFileName));
                            // `File.Move` without an overwrite flag throws if the target exists,
                            // so any file left at the target is removed first. Example: old
                            // Demo.mp3 replaced by a .wav removes Demo.mp3 and Demo.wav, then
                            // renames Demo.wav.tmp to Demo.wav.
                            if (File.Exists(outputFilePath))
                            {
                                Utility.RemoveFileIfExists(outputFilePath);
                            }
                            File.Move(outputFilePath + ".tmp", outputFilePath);
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{songFileName} does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }
                    

                    // Tab 2 changes the audio only when the temporary recording file exists.
                    // Otherwise this step does nothing and the current audio is kept.
                    if (_SelectedTab == 2 && System.IO.File.Exists(AppInfo.tmpRecordingFile))
                    {
                        var filepathdata = TxtExistingSongFilePath.Text;
                        var filepathdata1 = AppInfo.tmpRecordingFile;
                        var tempRecordingFileName = Path.GetFileName(filepathdata1);
                        // The new file takes the base name from the path text box and the
                        // recording's extension. Example: text box ...\Demo.mp3 and recording
                        // tmp.wav remove Demo.mp3 from the song folder and copy the recording to
                        // Demo.wav there, overwriting any file of that name.
                        var songFileName1 = Path.GetFileNameWithoutExtension(filepathdata);
                        string songFileName = Path.GetFileName(filepathdata);
                        if (System.IO.File.Exists(filepathdata1))
                        {
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + songFileName);
                            string newSongExtension = Path.GetExtension(filepathdata1);
                            string destinationFilePath1 = AppInfo.AppSongDir + "\\" + songFileName1 + newSongExtension;
                            File.Copy(filepathdata1, destinationFilePath1, true);
                            destinationFilePath = destinationFilePath1;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{tempRecordingFileName} does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // The cloud copy is deleted when the title or the audio changed, and kept
                    // otherwise. New audio has replaced the local file above, and a new title
                    // renames it below, so the old cloud id is dropped and the next upload sends
                    // the song again.
                    if (getlyrics.FileName != TxtSongTitle.Text || !string.IsNullOrEmpty(destinationFilePath))//if song changed
                    {
                        var fileid = _Song.FilePath;
                        ICloudDrive cloudDrive = null;
                        if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                        {
                            cloudDrive = new GoogleDriveManager();
                        }
                        else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                        {
                            cloudDrive = new DropBoxManager();
                        }

                        if (cloudDrive != null)
                        {
                            // The drive is authenticated before the delete call, which is given
                            // the cloud id from the stored row. With neither cloud option
                            // connected, nothing is deleted and the id is kept.
                            await cloudDrive.AuthenticateDrive();
                            await cloudDrive.DeleteFile(getlyrics.CloudFileId);
                            // Only the in-memory song loses its cloud id here. It is written when
                            // the song details are saved below.
                            _Song.CloudFileId = null;
                        }
                    }

                    // When neither a replacement nor a recording set a new path, the stored path
                    // is kept, so the model never gets an empty path from this step alone.
                    if (string.IsNullOrEmpty(destinationFilePath))
                    {
                        destinationFilePath = getlyrics.FilePath;
                    }

                    // Renaming happens only on tabs 0 and 1, so it never competes with the
                    // replacement or recording steps, which set their own paths. On other tabs a
                    // new title changes the stored name but not the file name.
                    if (getlyrics.FileName != TxtSongTitle.Text)
                    {
                        if (_SelectedTab == 1 || _SelectedTab == 0)
                        {
                            // The title check ignores case and covers every music-table row, the
                            // song's own row included. Changing only the case, say "demo" to
                            // "Demo", matches its own row and is rejected.
                            if (config._SqliteManager.GetDataFrommusictable().FirstOrDefault(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower()) != null)
                            {
                                string msg1 = "This song is already listed in app. Please enter different Song Title.";
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", msg1, false, false, false, false, false, false));
                                return;
                            }

                            string localsongdirectory = string.Empty;
                            string destinationFilePath1 = string.Empty;
                            string renameWavFilePath = string.Empty;
                            // With no stored path the directory stays empty, both target paths
                            // stay empty and no file is moved.
                            if (!string.IsNullOrWhiteSpace(getlyrics?.FilePath))
                            {
                                localsongdirectory = Path.GetDirectoryName(getlyrics.FilePath) ?? string.Empty;
                            }
                            // The new name is the title plus the old extension, in the old
                            // directory. Example: stored D:\Songs\Demo.mp3 with title "Sunrise"
                            // gives D:\Songs\Sunrise.mp3, and the .wav to delete is
                            // D:\Songs\Demo.wav, named from the old title.
                            string renameSongExtension = TxtSongTitle.Text + Path.GetExtension(getlyrics.FilePath);
                            var renamedSongWavFile = getlyrics.FileName + ".wav";
                            if (!string.IsNullOrEmpty(localsongdirectory))
                            {
                                destinationFilePath1 = Path.Combine(localsongdirectory, renameSongExtension);
                                renameWavFilePath = Path.Combine(localsongdirectory, renamedSongWavFile);
                            }
                            if (System.IO.File.Exists(getlyrics.FilePath))
                            {
                                // The player releases the current file before the move. A file
                                // already at the new name is deleted because `File.Move` would
                                // otherwise throw.
                                _musicPlayer.CleanupPlayback();
                                if (System.IO.File.Exists(destinationFilePath1))
                                {
                                    System.IO.File.Delete(destinationFilePath1);
                                }

                                File.Move(getlyrics.FilePath, destinationFilePath1);
                            }
                            if (System.IO.File.Exists(renameWavFilePath))
                            {
                                System.IO.File.Delete(renameWavFilePath);

                            }
                            // The new path is used even when the old file was missing and nothing
                            // was moved.
                            destinationFilePath = destinationFilePath1;
                        }
                    }

                    // Tab 5 stores each listed version's share target and change notes. Each
                    // ternary yields the list's value whether or not it differs from the stored
                    // one. Example: stored sentTo "A", list "B" saves "B". A version with no
                    // stored row is written with empty strings.
                    if (_SelectedTab == 5)
                    {
                        try
                        {
                            if (versionList.ItemsSource is IEnumerable<VersionData> versionItemSource)
                            {
                                var versionDataList = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId);

                                foreach (VersionData versionItem in versionItemSource)
                                {
                                    var foundVersion = versionDataList.FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);
                                    var shareTo = "";
                                    var chanLogs = "";
                                    if (foundVersion != null)
                                    {
                                        shareTo = versionItem.sentTo != foundVersion.sentTo ? versionItem.sentTo : foundVersion.sentTo;
                                        chanLogs = versionItem.changes != foundVersion.changes ? versionItem.changes : foundVersion.changes;
                                    }

                                    int updateId = versionItem.VersionSongId;


                                    await config._SqliteManager.updateVerisonDetails(updateId, shareTo, chanLogs);

                                }

                                // The version list is reloaded after the writes, so it shows what
                                // was stored.
                                getVesrions(_Song.SongId);
                            }

                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    // An empty ISRC is stored as an empty string.
                    _Song.FileName = TxtSongTitle.Text;
                    _Song.ISRC = !string.IsNullOrEmpty(TxtISRC.Text) ? TxtISRC.Text : "";
                    _Song.FilePath = destinationFilePath;

                    // The music player is reopened on the final path with the chosen output
                    // device, so it plays the renamed or replaced file.
                    _musicPlayer.Open(destinationFilePath, _MMDevice);
                    _Song.Style = CmbStyle.Text;

                    // Tempo, moods and the status fields store the combo box's selected index,
                    // which WPF reports as -1 when nothing is selected. Rating goes through
                    // `GetRatingValue` instead.
                    _Song.Tempo = CmbTempo.SelectedIndex;
                    _Song.Mood1 = CmbMood1.SelectedIndex;
                    _Song.Mood2 = CmbMood2.SelectedIndex;
                    _Song.Cowriters = txtCowriters.Text;
                    _Song.Rating = Models.Utility.GetRatingValue(CmbRating.SelectedIndex);
                    _Song.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    _Song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    _Song.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    _Song.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    _Song.Comments = TxtComments.Text;
                    // The lyrics are read from the rich text box as XAML and stored as HTML.
                    string htmlLyric = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    _Song.Lyrics = htmlLyric;
                    _Song.LastEdited = DateTime.Now;
                    _Song.UpdateLyricsTitle();

                    // Check and update contact details
                    CheckContactDetailsAndUpdate();

                    // The contact check runs before the update so co-writer names are in the
                    // contacts table first. The session save call runs whether or not the update
                    // succeeds. A false result shows no message and leaves the window open.
                    bool isUpdated = config._SqliteManager.UpdateSongDetails(_Song);
                    BtnSaveSession_Click(null, null);
                    if (isUpdated)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true, false, false, false));

                        // The shared song collection is cleared and refilled in place, so code
                        // holding that same collection sees the new rows.
                        List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (MusicFileData song in songs)
                        {
                            config._Songs.Add(song);
                        }

                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList();
                        config.PlayfromLyrics = false;

                        if (_mediaPlayer != null && _mediaPlayer.CanPause)
                        {
                            _mediaPlayer.Stop();
                        }
                        // The editor closes only after a successful update.
                        Close();
                        return;
                    }
                }
                else
                {
                    // This branch also runs when `_Song` is null and no version is selected. In
                    // that case reading the version's file path throws, and "Save Failed" is
                    // shown.
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    if (string.IsNullOrEmpty(TxtSongTitle.Text))
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false, false, false, false, false));

                        return;
                    }
                    if (_IsRecording)
                    {
                        string msg = "Song is being recorded, please stop recording to proceed.";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Recording", msg, true, true, false, false, false, false)))
                        {
                            BtnStop_Click(sender, e);
                        }

                        return;
                    }
                    // Same validity rule as the primary branch, applied to the version's file and
                    // the version row's lyrics.
                    bool ifFile = false;
                    var str = _SelectedVersionSong.FilePath;
                    originalFilePath = str;
                    ShowHideProgress(false);
                    if (!string.IsNullOrEmpty(str))
                    {
                        FileInfo fileInfo = new FileInfo(str);
                        if (File.Exists(fileInfo.FullName) && fileInfo.Length > 0)
                        {
                            ifFile = true;
                        }
                    }
                    else
                    {
                        ifFile = true;
                    }
                    var playerlyrics = _SelectedVersionSong.Lyrics;
                    // The baseline is the stored version row. If no version id matches, the next
                    // line throws and the error is shown.
                    var getlyrics = config._SqliteManager.GetAllVersionmusictable().FirstOrDefault(x => x.VersionSongId == _SelectedVersionSong.VersionSongId);
                    var existingLyrics = getlyrics.Lyrics;
                    if (playerlyrics != existingLyrics || string.IsNullOrEmpty(playerlyrics))
                    {
                        ifFile = true;
                    }
                    if (!ifFile)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", "Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));

                        return;
                    }
                    var dat = config._SqliteManager.GetSingleDataFromVersionMusicTable(_SelectedVersionSong.VersionSongId);
                    string songExtension = Path.GetExtension(dat.FilePath);

                    string newSongTitle = TxtSongTitle.Text;

                    var destinationFilePath = string.Empty;
                    // Version replacement copies the chosen file to a .tmp name, removes the
                    // version's own file and .wav, then moves the copy to its own name without
                    // overwriting, so a failed copy keeps the version's file.
                    if (_SelectedTab == 4)
                    {
                        var filepathdata = TxtExistingSongFilePath.Text;
                        string songFileName = Path.GetFileName(filepathdata);

                        if (System.IO.File.Exists(filepathdata))
                        {
                            // The target keeps the chosen file's own name. Example: version file
                            // Demo_v2.wav with chosen Demo_v2.mp3 passes even if that name exists,
                            // because the base names match. Chosen Other.mp3 is rejected when
                            // Other.mp3 is already there.
                            string destinationFilePath1 = AppInfo.AppSongDir + "\\" + songFileName;
                            // A file of that name that is not the version's own is another song's,
                            // so the save stops before anything is removed.
                            if (File.Exists(destinationFilePath1) && !Path.GetFileNameWithoutExtension(songFileName).Equals(Path.GetFileNameWithoutExtension(_SelectedVersionSong.FilePath), StringComparison.OrdinalIgnoreCase))
                            {
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", "A song file named " + songFileName + " is already in the app. Please select a file with a different name.", false, false, false, false, false, false));
                                return;
                            }
                            // The copy overwrites any leftover .tmp file. The removals only clear
                            // the version's own file and its .wav, so `File.Move` throws if
                            // another file still holds the target name, and "Save Failed" is
                            // shown.
                            File.Copy(filepathdata, destinationFilePath1 + ".tmp", true);
                            Utility.RemoveFileIfExists(_SelectedVersionSong.FilePath);
                            string wavFileName = Path.GetFileNameWithoutExtension(_SelectedVersionSong.FilePath) + ".wav";
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + wavFileName);
                            File.Move(destinationFilePath1 + ".tmp", destinationFilePath1);

                            destinationFilePath = destinationFilePath1;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{songFileName} does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }
                    // Same recording step as the primary branch. It names the new file from the
                    // path text box and the recording's extension.
                    if (_SelectedTab == 2 && System.IO.File.Exists(AppInfo.tmpRecordingFile))
                    {
                        var filepathdata = TxtExistingSongFilePath.Text;
                        var filepathdata1 = AppInfo.tmpRecordingFile;
                        var tempRecordingFileName = Path.GetFileName(filepathdata1);
                        var songFileName1 = Path.GetFileNameWithoutExtension(filepathdata);
                        string songFileName = Path.GetFileName(filepathdata);
                        if (System.IO.File.Exists(filepathdata1))
                        {
                            Utility.RemoveFileIfExists(AppInfo.AppSongDir + "\\" + songFileName);
                            string newSongExtension = Path.GetExtension(filepathdata1);
                            string destinationFilePath1 = AppInfo.AppSongDir + "\\" + songFileName1 + newSongExtension;
                            File.Copy(filepathdata1, destinationFilePath1, true);
                            destinationFilePath = destinationFilePath1;
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{tempRecordingFileName} does not exist.", false, false, false, false, false, false));
                            return;
                        }
                    }

                    // For versions, the cloud copy is deleted only when the title changed and a
                    // file path is stored. The delete is given the version's file path.
                    if (getlyrics.FileName != TxtSongTitle.Text && !string.IsNullOrEmpty(str))
                    {
                        var fileid = _SelectedVersionSong.FilePath;
                        ICloudDrive cloudDrive = null;
                        if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                        {
                            cloudDrive = new GoogleDriveManager();
                        }
                        else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                        {
                            cloudDrive = new DropBoxManager();
                        }

                        if (cloudDrive != null)
                        {
                            // The delete goes through an upload view built from the enabled songs
                            // and the connected drive, after the drive is authenticated.
                            var viewUploadSong = new UploadSongView(config._Songs.Where(x => x.IsEnabled).ToList(), cloudDrive);
                            await cloudDrive.AuthenticateDrive();
                            await viewUploadSong.Deletesongincloud(fileid);

                            // Only the in-memory version loses its cloud id.
                            _SelectedVersionSong.CloudFileId = null;
                        }
                    }

                    if (string.IsNullOrEmpty(destinationFilePath))
                    {
                        destinationFilePath = getlyrics.FilePath;
                    }
                    // Same title rename as the primary branch, and the duplicate check uses the
                    // music table only. Here an existing file at the new name is not removed
                    // first, so `File.Move` throws and "Save Failed" is shown.
                    if (getlyrics.FileName != TxtSongTitle.Text)
                    {
                        if (_SelectedTab == 1 || _SelectedTab == 0)
                        {
                            if (config._SqliteManager.GetDataFrommusictable().FirstOrDefault(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower()) != null)
                            {
                                string msg1 = "This song is already listed in app. Please enter different Song Title.";
                                await ShowDialogMessage(new YesNoMsgBox("Existing Song", msg1, false, false, false, false, false, false));
                                return;
                            }

                            string localsongdirectory = string.Empty;
                            string destinationFilePath1 = string.Empty;
                            string renameWavFilePath = string.Empty;
                            if (!string.IsNullOrWhiteSpace(getlyrics?.FilePath))
                            {
                                localsongdirectory = Path.GetDirectoryName(getlyrics.FilePath) ?? string.Empty;
                            }
                            string renameSongExtension = TxtSongTitle.Text + Path.GetExtension(getlyrics.FilePath);
                            var renamedSongWavFile = getlyrics.FileName + ".wav";
                            if (!string.IsNullOrEmpty(localsongdirectory))
                            {
                                destinationFilePath1 = Path.Combine(localsongdirectory, renameSongExtension);
                                renameWavFilePath = Path.Combine(localsongdirectory, renamedSongWavFile);
                            }
                            if (System.IO.File.Exists(getlyrics.FilePath))
                            {
                                _musicPlayer.CleanupPlayback();
                                File.Move(getlyrics.FilePath, destinationFilePath1);
                            }
                            if (System.IO.File.Exists(renameWavFilePath))
                            {
                                System.IO.File.Delete(renameWavFilePath);
                            }
                            destinationFilePath = destinationFilePath1;
                        }
                    }

                    // This uses `_Song`'s id. When `_Song` is null, that throws inside this try
                    // and the version notes are skipped with no message.
                    if (_SelectedTab == 5)
                    {
                        try
                        {
                            if (versionList.ItemsSource is IEnumerable<VersionData> versionItemSource)
                            {
                                var versionDataList = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId);

                                foreach (VersionData versionItem in versionItemSource)
                                {
                                    var foundVersion = versionDataList.FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);
                                    var shareTo = "";
                                    var chanLogs = "";
                                    if (foundVersion != null)
                                    {
                                        shareTo = versionItem.sentTo != foundVersion.sentTo ? versionItem.sentTo : foundVersion.sentTo;
                                        chanLogs = versionItem.changes != foundVersion.changes ? versionItem.changes : foundVersion.changes;
                                    }

                                    int updateId = versionItem.VersionSongId;

                                    await config._SqliteManager.updateVerisonDetails(updateId, shareTo, chanLogs);
                                }

                                getVesrions(_Song.SongId);
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    // `_Song` can only be set here if a version is also selected, since the outer
                    // test failed. Then the form, with the version's new file path, is written to
                    // `_Song` through `UpdateSongDetails`, and `_SelectedVersionSong` is not
                    // updated.
                    if (_Song != null)
                    {

                        _Song.FileName = TxtSongTitle.Text;
                        _Song.FilePath = destinationFilePath;
                        _Song.Style = CmbStyle.Text;
                        _Song.Tempo = CmbTempo.SelectedIndex;
                        _Song.Mood1 = CmbMood1.SelectedIndex;
                        _Song.Mood2 = CmbMood2.SelectedIndex;
                        _Song.Rating = Models.Utility.GetRatingValue(CmbRating.SelectedIndex);
                        _Song.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                        _Song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                        _Song.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                        _Song.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                        _Song.Comments = TxtComments.Text;
                        // The lyrics are stored as HTML, as for the primary song.
                        _Song.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                        _Song.LastEdited = DateTime.Now;
                        _Song.UpdateLyricsTitle();


                        // On success the shared song collection is refilled in place and playback
                        // is reset before the message and the close.
                        if (config._SqliteManager.UpdateSongDetails(_Song))
                        {
                            List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();
                            config._Songs.Clear();
                            foreach (MusicFileData song in songs)
                            {
                                config._Songs.Add(song);
                            }

                            PlaybackBtnController(false, true, true);
                            _MainWin.SongView?.UpdateDisplaySongList();
                            config.PlayfromLyrics = false;

                            if (_mediaPlayer != null && _mediaPlayer.CanPause)
                            {
                                _mediaPlayer.Stop();
                            }

                            await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true, false, false, false));

                            Close();
                            return;
                        }
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        // Only when `_Song` is null is the version row itself updated. Moods,
                        // co-writers and ISRC are not copied to it.
                        _SelectedVersionSong.FileName = TxtSongTitle.Text;
                        _SelectedVersionSong.FilePath = destinationFilePath;
                        _SelectedVersionSong.Style = CmbStyle.Text;
                        _SelectedVersionSong.Tempo = CmbTempo.SelectedIndex;
                        _SelectedVersionSong.Rating = Models.Utility.GetRatingValue(CmbRating.SelectedIndex);
                        _SelectedVersionSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                        _SelectedVersionSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                        _SelectedVersionSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                        _SelectedVersionSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                        _SelectedVersionSong.Comments = TxtComments.Text;
                        _SelectedVersionSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                        _SelectedVersionSong.LastEdited = DateTime.Now;
                        _SelectedVersionSong.UpdateLyricsTitle();

                        // On a false result nothing is shown and the window stays open. On success
                        // the song view is refreshed after the message, then the editor closes.
                        if (config._SqliteManager.UpdateVersionSongDetails(_SelectedVersionSong))
                        {
                            PlaybackBtnController(false, true, true);

                            if (_mediaPlayer != null && _mediaPlayer.CanPause)
                            {
                                _mediaPlayer.Stop();
                            }

                            await ShowDialogMessage(new YesNoMsgBox("Song Details Updated", "Song details updated successfully.", false, false, true, false, false, false));
                            _MainWin.SongView.RefreshContent();

                            Close();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either branch, including file, cloud and database errors,
                // ends here, and only its message is shown.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false, false, false, false, false));
            }
        }

        /// <summary>
        /// Co-writer names are split on commas and semicolons, trimmed, and empty entries dropped.
        /// Each name missing from the contacts is added with its first two space-separated parts as
        /// first and last name. Errors are swallowed, so the song save goes on.
        /// </summary>
        private void CheckContactDetailsAndUpdate()
        {
            try
            {
                if (!string.IsNullOrEmpty(txtCowriters.Text))
                {
                    var names = txtCowriters.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                                                  .Select(name => name.Trim())
                                                  .Where(name => !string.IsNullOrEmpty(name))
                                                  .ToList();

                    // Check if each credit name exists in the contacts stored in the database
                    foreach (string name in names)
                    {
                        // The contact list is read again for each name, so contacts added for
                        // earlier names are part of the lookup.
                        List<ContactDetailsModel> allContacts = config._SqliteManager.GetAllContacts();
                        ContactDetailsModel contact = allContacts.FirstOrDefault(c => c.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));

                        // If contact doesn't exist, create a new one and add it to the database
                        if (contact == null)
                        {
                            // Example: "Ann Lee" gives Ann and Lee, "Bob" gives Bob and an empty
                            // last name, and "Mary Ann Lee" gives Mary and Ann, dropping Lee. Two
                            // spaces in "Ann  Lee" give an empty last name.
                            string[] nameParts = name.Split(' ');
                            string firstName = nameParts.Length > 0 ? nameParts[0] : string.Empty;
                            string lastName = nameParts.Length > 1 ? nameParts[1] : string.Empty;

                            ContactDetailsModel newContact = new ContactDetailsModel
                            {
                                FirstName = firstName,
                                LastName = lastName,
                                CreatedDate = DateTime.Now,
                                UpdatedDate = DateTime.Now,
                                Email = string.Empty
                            };

                            config._SqliteManager.InsertContact(newContact);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
