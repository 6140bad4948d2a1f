/*
 * Saves a new numbered version of a song from the edit window. It checks the title, the recording
 * state and the source file, derives the next "_vN" file name, copies or re-encodes the audio on
 * the recording or import tab, writes the record through config._SqliteManager and reopens an edit
 * window on the refreshed song. Two save handlers share that flow and differ in which tab supplies
 * the audio and whether it is converted to MP3. Separate helpers merge a recording onto a WAV song
 * or replace the song with it, sharing the originalFilePath and recordedFilePath fields. When the
 * window opens, it loads input and output audio devices and enables or dims the recording controls
 * from what it found, and a browse handler fills the existing-file box while rejecting files
 * already listed in config._Songs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CSCore.CoreAudioAPI;
using MusicApp.Models;
using MusicApp.Models.VersionModel;
using NAudio.Lame;
using NAudio.Wave;
using Path = System.IO.Path;


namespace MusicApp
{
    public partial class EditSongDetailsWin : Window
    {
        /// <summary>
        /// Saves a version from the recording tab. Any exception inside the try, including a failed
        /// copy or MP3 encode, lands in the catch and is shown as a "Save Failed" dialog with the
        /// exception message. The window reads _Song when it was opened on a song, and the else
        /// branches dereference _SelectedVersionSong whenever _Song is null.
        /// </summary>
        private async void BtnVersionSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Playback is closed before any check, so even a save rejected below stops the
                // current song.
                _MainWin.MusicPlayControl.Closesong(sender, e);
                if (string.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false, false, false, false, false));
                    return;
                }

                if (_IsRecording)
                {
                    // The cast assumes the dialog returns a bool. Answering yes stops the
                    // recording, but the method returns either way, so the user has to press save
                    // again once recording has stopped.
                    bool result = (bool)await ShowDialogMessage(new YesNoMsgBox("Recording", "Song is being recorded, please stop recording to proceed.", true, true, false, false, false, false));

                    if (result)
                    {
                        BtnStop_Click(sender, e);
                    }
                    return;
                }

                // IsFileValid starts false. It becomes true when there is no path to check, when
                // the path names an existing non-empty file, or, further down, when the lyrics
                // differ from the stored ones or are empty.
                bool IsFileValid = false;
                string FilePathToCheck = null;

                if (_Song != null)
                {
                    FilePathToCheck = _Song.FilePath;
                }
                else
                {
                    // When the window was opened on a version, the version's own file is the one
                    // checked.
                    FilePathToCheck = _SelectedVersionSong.FilePath;
                }

                ShowHideProgress(false);

                //Check file to store
                if (!string.IsNullOrEmpty(FilePathToCheck))
                {
                    FileInfo IsFileInfo = new FileInfo(FilePathToCheck);
                    // File.Exists is tested first because FileInfo.Length throws
                    // FileNotFoundException for a missing file, and the && keeps Length from being
                    // read in that case. A zero-byte file counts as invalid.
                    if (File.Exists(IsFileInfo.FullName) && IsFileInfo.Length > 0)
                    {
                        IsFileValid = true;
                    }
                }
                else
                {
                    // An empty stored path counts as valid, so a record without audio passes this
                    // check.
                    IsFileValid = true;
                }



                string newSongName;
                string storeSongName;
                string destinationFilePath = string.Empty;
                if (_Song != null)
                {
                    //Check song lyrics with version associated with song.
                    string NewSongLyrics = _Song.Lyrics;

                    // Loads every row of the music table and picks the one whose SongId matches,
                    // so the lyrics held in memory can be compared with the stored lyrics.
                    MusicFileData SongDataFromDb = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(song => song.SongId == _Song.SongId);

                    string OldSongLyricsFromDb = SongDataFromDb.Lyrics;


                    // Changed lyrics, or empty lyrics, count as a valid save even when the file
                    // check above failed. A version can therefore be saved with lyrics only.
                    // SongDataFromDb is null when the song is no longer in the music table, and
                    // the dereference then throws; the catch at the end shows "Save Failed".
                    if (NewSongLyrics != OldSongLyricsFromDb || string.IsNullOrEmpty(NewSongLyrics))
                    {
                        IsFileValid = true;
                    }

                    if (!IsFileValid)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", $"Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }



                    // The extension comes from the song's stored file path, read again by id, and
                    // not from the title. If the title is "Night Drive" and the stored path ends
                    // in ".wav", the title box becomes "Night Drive.wav". A title already ending
                    // in ".WAV" is left alone because the test ignores case.
                    string SongFileExtention = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath);

                    // Only the title box text is changed here; newSongName below is built from
                    // stored or current file names, not from this text.
                    if (!TxtSongTitle.Text.EndsWith(SongFileExtention, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += SongFileExtention;
                    }

                    // Looks up the stored version name for this song by the song id. An empty or
                    // null result makes the naming step below use the song's own file name
                    // instead.
                    storeSongName = await config._SqliteManager.getVersionDetailsById(_Song.SongId);


                }
                else
                {

                    //Check song lyrics with version associated with song.
                    string NewSongLyrics = _SelectedVersionSong.Lyrics;

                    // A version is matched to its parent song through MusicID, so the lyrics
                    // comparison and the extension lookup below both use the parent song's row.
                    MusicFileData SongDataFromDb = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(song => song.SongId == _SelectedVersionSong.MusicID);

                    string OldSongLyricsFromDb = SongDataFromDb.Lyrics;


                    if (NewSongLyrics != OldSongLyricsFromDb || string.IsNullOrEmpty(NewSongLyrics))
                    {
                        IsFileValid = true;
                    }

                    if (!IsFileValid)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", $"Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }


                    string SongFileExtention = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(SongFileExtention, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += SongFileExtention;
                    }

                    // Keyed by the parent song's MusicID, the same id used on the song path, so
                    // both paths continue from the same stored version name.
                    storeSongName = await config._SqliteManager.getVersionDetailsById(_SelectedVersionSong.MusicID);
                }

                // Derives the next version name. The pattern only matches "_v" plus digits at the
                // end of the name without its extension. "Song_v3.mp3" becomes "Song_v4.mp3",
                // "Mix_v2_v7.wav" becomes "Mix_v2_v8.wav", and "Song.mp3" with no suffix becomes
                // "Song_v1.mp3".
                if (!string.IsNullOrEmpty(storeSongName))
                {
                    string fileName = Path.GetFileNameWithoutExtension(storeSongName);
                    string extension = Path.GetExtension(storeSongName);

                    var regex = new Regex(@"_v(\d+)$");
                    var match = regex.Match(fileName);

                    if (match.Success)
                    {
                        // The digits match \d+ and are non-negative, but a run too long for an int
                        // makes int.Parse throw. The catch at the end of the method then shows
                        // "Save Failed", and nothing is saved.
                        int version = int.Parse(match.Groups[1].Value);
                        version++;
                        // Replace rewrites only the match at the end, so an earlier "_v" plus
                        // digits inside the name is left alone. Leading zeros are not kept: "_v09"
                        // becomes "_v10" and "_v007" becomes "_v8".
                        fileName = regex.Replace(fileName, $"_v{version}");
                    }
                    else
                    {
                        fileName += "_v1";
                    }

                    newSongName = fileName + extension;
                }
                else
                {
                    // This branch is reached when there is no stored version name. The name comes from
                    // _Song, or from _SelectedVersionSong when the window was opened on a version.
                    string fileName = Path.GetFileNameWithoutExtension(_Song != null ? _Song.FileName : _SelectedVersionSong.FileName);
                    string extension = Path.GetExtension(_Song != null ? _Song.FileName : _SelectedVersionSong.FileName);

                    // Applies the same numbering to the current file name. For example, "Demo.wav"
                    // gives "Demo_v1.wav".
                    var regex = new Regex(@"_v(\d+)$");
                    var match = regex.Match(fileName);

                    if (match.Success)
                    {
                        int version = int.Parse(match.Groups[1].Value);
                        version++;
                        fileName = regex.Replace(fileName, $"_v{version}");
                    }
                    else
                    {
                        fileName += "_v1";
                    }

                    newSongName = fileName + extension;
                }

                // Tab 2 is the recording tab. A fresh temp recording takes priority over the
                // chosen existing file. Either source is written beside the existing file, or in the
                // song folder when none is chosen, as "<newname>.mp3", and non-MP3 input is
                // re-encoded. The MP3 name is always used,
                // whatever extension newSongName carries.
                if (_SelectedTab == 2)
                {
                    // Both sources are read at save time: the text in the existing-file box and
                    // the shared temp recording path in AppInfo.
                    string originalFilePath = TxtExistingSongFilePath.Text;
                    string recordedFile = AppInfo.tmpRecordingFile;
                    string tempRecordedFilePath = Path.GetFileName(recordedFile);

                    string originalFileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFilePath);
                    string originalExtension = Path.GetExtension(originalFilePath);

                    // An empty existing-file box sends the output to the app's song folder.
                    // Otherwise the output goes beside the chosen file.
                    string baseDir = string.IsNullOrEmpty(originalFilePath) ? AppInfo.AppSongDir : Path.GetDirectoryName(originalFilePath);


                    // Only the base name of newSongName is used for the output file. For
                    // newSongName "Song_v2.wav", the file written is "Song_v2.mp3" in baseDir.
                    string produceNewSongName = Path.GetFileNameWithoutExtension(newSongName);
                    string NewSongExtention = Path.GetExtension(newSongName);

                    string newFileName = Path.Combine(baseDir, produceNewSongName + originalExtension);
                    if (File.Exists(recordedFile))
                    {
                        string tempRecordedFileExtension = Path.GetExtension(recordedFile);
                        // The extension is lowercased before the test, so a recording ending in
                        // ".MP3" is copied without re-encoding.
                        if (Path.GetExtension(recordedFile).ToLowerInvariant() == ".mp3")
                        {
                            string newFileNameMp3 = Path.Combine(baseDir, produceNewSongName + ".mp3");
                            // overwrite: true replaces any file already at the target name, such
                            // as one left by an earlier save that produced the same version name.
                            File.Copy(recordedFile, newFileNameMp3, overwrite: true);
                            destinationFilePath = newFileNameMp3;
                        }
                        else
                        {
                            string newFileNameMp3 = Path.Combine(baseDir, produceNewSongName + ".mp3");
                            // Any other extension, such as a WAV recording, is decoded and written
                            // as a new MP3 at the target path by ConvertToMp3.
                            ConvertToMp3(recordedFile, newFileNameMp3);
                            destinationFilePath = newFileNameMp3;
                        }
                    }
                    else if (File.Exists(originalFilePath))
                    {
                        string originalExtensionl = Path.GetExtension(originalFilePath);

                        // The chosen existing file gets the same treatment: an MP3 is copied and
                        // anything else is re-encoded.
                        if (Path.GetExtension(originalFilePath).ToLowerInvariant() == ".mp3")
                        {
                            string newFileNameMp3 = Path.Combine(baseDir, produceNewSongName + ".mp3");
                            File.Copy(originalFilePath, newFileNameMp3, overwrite: true);
                            destinationFilePath = newFileNameMp3;
                        }
                        else
                        {
                            string newFileNameMp3 = Path.Combine(baseDir, produceNewSongName + ".mp3");
                            ConvertToMp3(originalFilePath, newFileNameMp3);
                            destinationFilePath = newFileNameMp3;
                        }
                    }
                    else
                    {
                        // The message names the temp recording file even though the existing-file
                        // path was not found either. No audio has been written at this point, and
                        // the method returns without saving the record.
                        await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{tempRecordedFilePath} does not exist.", false, false, false, false, false, false));
                        return;
                    }
                }
                // When _SelectedTab is not 2, destinationFilePath is still the empty string it
                // started as, so the saved record's FilePath is empty.
                if (_Song != null)
                {
                    // Every editable field is copied from the form into the song object before it
                    // is passed on as a version. Combo box fields store SelectedIndex, which WPF
                    // reports as -1 when nothing is selected. Style is the exception and stores
                    // the displayed text.
                    MusicFileData updatedSong = _Song;
                    updatedSong.FileName = newSongName;
                    updatedSong.CloudFileId = string.Empty;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Mood1 = CmbMood1.SelectedIndex;
                    updatedSong.Mood2 = CmbMood2.SelectedIndex;
                    // The rating index is mapped through Utility.GetRatingValue instead of being
                    // stored as the raw index.
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedSong.Comments = TxtComments.Text;
                    // The rich text box content is read as XAML and converted to an HTML string,
                    // so the lyrics are stored as HTML.
                    updatedSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedSong.LastEdited = DateTime.Now;

                    updatedSong.UpdateLyricsTitle();
                    // Marks the song as having a version. This flag is set only on the song path.
                    updatedSong.AssociatedWithVersion = 1;

                    // The version table is created if needed before the insert, so the first
                    // version ever saved has a table to go into.
                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();

                    bool RESPONS = await config._SqliteManager.AddSongVersionDetails(updatedSong, updatedSong.SongId);

                    // A false result ends the method silently: no message, no refresh, and the
                    // window stays open.
                    if (RESPONS == true)
                    {
                        // After a successful insert, the song's last-edit data is updated and
                        // config._Songs is rebuilt from the music table. Clearing the list first
                        // keeps it from holding duplicates of songs already in it.
                        config._SqliteManager.UpdateMusicLastEdit(updatedSong, true);
                        var dataFromDb = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var songData in dataFromDb)
                        {
                            config._Songs.Add(songData);
                        }
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList(false);
                        config.PlayfromLyrics = false;
                        // The success dialog is awaited, so the reopen below happens only after
                        // the user dismisses it.
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true, false, false, false));
                        _IsVersionSave = true;

                        // The song is read again by id. When it is found, this window is closed
                        // and an EditSongDetailsWinSession is opened on the fresh record, owned by
                        // the main window and centred over it. If it is not found, this window
                        // stays open.
                        MusicFileData findNewData = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);
                        if (findNewData != null)
                        {
                            this.Close();
                            EditSongDetailsWinSession ow = new EditSongDetailsWinSession(findNewData, false, null, true, null)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            ow.Show();

                        }

                        // Tab 4 is selected on this window after the reopen step, whether or not a
                        // new window was opened.
                        MainWinTab.SelectedIndex = 4;
                    }
                }
                else
                {
                    // The version path copies the same form fields except the two moods, and it
                    // does not set AssociatedWithVersion.
                    VersionData updatedSong = _SelectedVersionSong;
                    updatedSong.FileName = newSongName;
                    updatedSong.CloudFileId = string.Empty;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedSong.Comments = TxtComments.Text;
                    updatedSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedSong.LastEdited = DateTime.Now;

                    updatedSong.UpdateLyricsTitle();

                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();

                    // A version opened from the version list is saved through
                    // AddNewSongVersionDetails under its parent MusicID. Unlike the song path, a
                    // success here does not update the last-edit data or rebuild config._Songs.
                    bool RESPONS = await config._SqliteManager.AddNewSongVersionDetails(updatedSong, updatedSong.MusicID);

                    if (RESPONS == true)
                    {
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList(false);
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true, false, false, false));

                        // The reopened window shows the parent song, looked up by MusicID, and not
                        // the version that was open.
                        MusicFileData findNewData = config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID);

                        if (findNewData != null)
                        {
                            this.Close();
                            EditSongDetailsWin ow = new EditSongDetailsWin(findNewData, false, null, true, null)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            ow.Show();

                        }
                        MainWinTab.SelectedIndex = 4;

                    }
                }


            }
            catch (Exception ex)
            {
                // Steps that finished before the failure, such as a copied file or the extended
                // title box, are not undone.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false, false, false, false, false));
            }
        }

        /// <summary>
        /// Decodes any format AudioFileReader can open, not only WAV, and encodes it with the LAME
        /// V1 variable-bitrate preset, using the reader's sample rate and channel count. The nested
        /// using blocks dispose the writer, which finishes the MP3 file, before the reader. An
        /// exception from either one propagates to the caller.
        /// </summary>
        private void ConvertToMp3(string wavFilePath, string mp3FilePath)
        {
            using (var reader = new AudioFileReader(wavFilePath))
            using (var writer = new LameMP3FileWriter(mp3FilePath, reader.WaveFormat, LAMEPreset.V1))
            {
                reader.CopyTo(writer);
            }
        }

        /// <summary>
        /// Saves a version like BtnVersionSave_Click, with the same checks and naming. It takes the
        /// audio from tab 4 and copies files as they are instead of re-encoding them.
        /// </summary>
        private async void btnImportVersionSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.MusicPlayControl.Closesong(sender, e);
                if (string.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false, false, false, false, false));
                    return;
                }

                if (_IsRecording)
                {
                    bool result = (bool)await ShowDialogMessage(new YesNoMsgBox("Recording", "Song is being recorded, please stop recording to proceed.", true, true, false, false, false, false));

                    if (result)
                    {
                        BtnStop_Click(sender, e);
                    }
                    return;
                }

                bool IsFileValid = false;
                string FilePathToCheck = null;

                if (_Song != null)
                {
                    FilePathToCheck = _Song.FilePath;
                }
                else
                {
                    FilePathToCheck = _SelectedVersionSong.FilePath;
                }

                ShowHideProgress(false);

                //Check file to store
                if (!string.IsNullOrEmpty(FilePathToCheck))
                {
                    FileInfo IsFileInfo = new FileInfo(FilePathToCheck);
                    if (File.Exists(IsFileInfo.FullName) && IsFileInfo.Length > 0)
                    {
                        IsFileValid = true;
                    }
                }
                else
                {
                    IsFileValid = true;
                }



                string newSongName;
                string storeSongName;
                string destinationFilePath = string.Empty;
                // Validation, the lyrics override and the extension handling repeat the
                // recording-tab handler step for step.
                if (_Song != null)
                {
                    //Check song lyrics with version associated with song.
                    string NewSongLyrics = _Song.Lyrics;

                    MusicFileData SongDataFromDb = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(song => song.SongId == _Song.SongId);

                    string OldSongLyricsFromDb = SongDataFromDb.Lyrics;


                    if (NewSongLyrics != OldSongLyricsFromDb || string.IsNullOrEmpty(NewSongLyrics))
                    {
                        IsFileValid = true;
                    }

                    if (!IsFileValid)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", $"Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }



                    string SongFileExtention = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(SongFileExtention, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += SongFileExtention;
                    }

                    storeSongName = await config._SqliteManager.getVersionDetailsById(_Song.SongId);


                }
                else
                {

                    //Check song lyrics with version associated with song.
                    string NewSongLyrics = _SelectedVersionSong.Lyrics;

                    MusicFileData SongDataFromDb = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(song => song.SongId == _SelectedVersionSong.MusicID);

                    string OldSongLyricsFromDb = SongDataFromDb.Lyrics;


                    if (NewSongLyrics != OldSongLyricsFromDb || string.IsNullOrEmpty(NewSongLyrics))
                    {
                        IsFileValid = true;
                    }

                    if (!IsFileValid)
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Invalid Song File", $"Selected song file is not valid. Please select / record a valid song file to save song details.", false, false, false, false, false, false));
                        return;
                    }


                    string SongFileExtention = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(SongFileExtention, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += SongFileExtention;
                    }

                    storeSongName = await config._SqliteManager.getVersionDetailsById(_SelectedVersionSong.MusicID);
                }

                // Uses the same version numbering as in BtnVersionSave_Click.
                if (!string.IsNullOrEmpty(storeSongName))
                {
                    string fileName = Path.GetFileNameWithoutExtension(storeSongName);
                    string extension = Path.GetExtension(storeSongName);

                    var regex = new Regex(@"_v(\d+)$");
                    var match = regex.Match(fileName);

                    if (match.Success)
                    {
                        int version = int.Parse(match.Groups[1].Value);
                        version++;
                        fileName = regex.Replace(fileName, $"_v{version}");
                    }
                    else
                    {
                        fileName += "_v1";
                    }

                    newSongName = fileName + extension;
                }
                else
                {
                    string fileName = Path.GetFileNameWithoutExtension(_Song.FileName);
                    string extension = Path.GetExtension(_Song.FileName);

                    var regex = new Regex(@"_v(\d+)$");
                    var match = regex.Match(fileName);

                    if (match.Success)
                    {
                        int version = int.Parse(match.Groups[1].Value);
                        version++;
                        fileName = regex.Replace(fileName, $"_v{version}");
                    }
                    else
                    {
                        fileName += "_v1";
                    }

                    newSongName = fileName + extension;
                }
               
                // On tab 4 the source is the file chosen in the existing-file box. The output goes
                // into the folder of the song's current file, not the app's song folder.
                if (_SelectedTab == 4)
                {

                    string originalFilePath = _Song.FilePath;
                    string recordedFile = TxtExistingSongFilePath.Text;
                    string tempRecordedFilePath = Path.GetFileName(recordedFile);

                    string originalFileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFilePath);
                    string originalExtension = Path.GetExtension(originalFilePath);

                    string baseDir = Path.GetDirectoryName(originalFilePath);
                    string produceNewSongName = Path.GetFileNameWithoutExtension(newSongName);
                    string NewSongExtention = Path.GetExtension(newSongName);

                    string newFileName = Path.Combine(baseDir, produceNewSongName + originalExtension);
                    // The chosen file is copied with its own extension and no conversion. A chosen
                    // "take.wav" with newSongName "Song_v2.mp3" is written as "Song_v2.wav" in
                    // baseDir.
                    if (File.Exists(recordedFile))
                    {
                        string tempRecordedFileExtension = Path.GetExtension(recordedFile);
                        string newFileNameMp3 = Path.Combine(baseDir, produceNewSongName + tempRecordedFileExtension);
                        File.Copy(recordedFile, newFileNameMp3, overwrite: true);
                        destinationFilePath = newFileNameMp3;
                    }
                    else if (File.Exists(originalFilePath))
                    {
                        // When the chosen file does not exist, the song's current file is copied
                        // under the new name with its original extension. A version can therefore
                        // still be saved from the existing audio.
                        File.Copy(originalFilePath, newFileName, overwrite: true);
                        destinationFilePath = newFileName;
                    }
                    else
                    {
                        // tempRecordedFilePath here is the file name taken from the box's path, so
                        // the message names the file the user chose.
                        await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{tempRecordedFilePath} does not exist.", false, false, false, false, false, false));
                        return;
                    }
                }

                // From here on, the record update, refresh and reopen match the recording-tab
                // handler, except that the song path reopens an EditSongDetailsWin.
                if (_Song != null)
                {
                    MusicFileData updatedSong = _Song;
                    updatedSong.FileName = newSongName;
                    updatedSong.CloudFileId = string.Empty;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Mood1 = CmbMood1.SelectedIndex;
                    updatedSong.Mood2 = CmbMood2.SelectedIndex;
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedSong.Comments = TxtComments.Text;
                    updatedSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedSong.LastEdited = DateTime.Now;

                    updatedSong.UpdateLyricsTitle();
                    updatedSong.AssociatedWithVersion = 1;

                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();

                    bool RESPONS = await config._SqliteManager.AddSongVersionDetails(updatedSong, updatedSong.SongId);

                    if (RESPONS == true)
                    {
                        config._SqliteManager.UpdateMusicLastEdit(updatedSong, true);
                        var dataFromDb = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var songData in dataFromDb)
                        {
                            config._Songs.Add(songData);
                        }
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList(false);
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true, false, false, false));
                        _IsVersionSave = true;

                        MusicFileData findNewData = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);
                        if (findNewData != null)
                        {
                            this.Close();
                            EditSongDetailsWin ow = new EditSongDetailsWin(findNewData, false, null, true, null)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            ow.Show();

                        }

                        MainWinTab.SelectedIndex = 4;
                    }
                }
                else
                {
                    VersionData updatedSong = _SelectedVersionSong;
                    updatedSong.FileName = newSongName;
                    updatedSong.CloudFileId = string.Empty;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedSong.Comments = TxtComments.Text;
                    updatedSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedSong.LastEdited = DateTime.Now;

                    updatedSong.UpdateLyricsTitle();

                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();

                    bool RESPONS = await config._SqliteManager.AddNewSongVersionDetails(updatedSong, updatedSong.MusicID);

                    if (RESPONS == true)
                    {
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList(false);
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true, false, false, false));

                        MusicFileData findNewData = config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID);
                        if (findNewData != null)
                        {
                            this.Close();
                            EditSongDetailsWin ow = new EditSongDetailsWin(findNewData, false, null, true, null)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            ow.Show();

                        }

                        MainWinTab.SelectedIndex = 4;
                    }
                }


            }
            catch (Exception ex)
            {
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false, false, false, false, false));
            }
        }

        /// <summary>
        /// Appends the new recording to the original song and overwrites the song file in place.
        /// When originalFilePath is empty, it replaces the song with the recording instead. Merging
        /// happens only for WAV songs, and any other type returns true without changes. Exceptions
        /// are swallowed and return false.
        /// </summary>
        private async Task<bool> ApplySelectedMergeOptions()
        {
            bool res = true;
            try
            {

                // originalFilePath and recordedFilePath are fields set elsewhere in the class.
                // Only an exactly empty originalFilePath selects the override path; a null one
                // does not.
                if (originalFilePath != "")
                {
                    string tempDir = System.IO.Path.GetDirectoryName(originalFilePath);


                    if (_Song.SongFileType == SongFileTypeOptions.WAV)
                    {
                        // The recording is converted to tmpRecording.mp3 in the app temp folder
                        // before anything is merged.
                        string convertedMp3 = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.mp3");
                        res = FileMerger.ConvertWaveToMp3(recordedFilePath, convertedMp3);
                        if (res && System.IO.File.Exists(convertedMp3))
                        {
                            // recordedFilePath is reassigned to the MP3, so code that reads the
                            // field after this call sees the converted file and not the original
                            // recording.
                            recordedFilePath = convertedMp3;

                            string fileName = Path.GetFileNameWithoutExtension(originalFilePath.Trim());
                            string mergedFile = Path.Combine(AppInfo.AppDataTempDirPath, fileName + ".mp3");
                            // The list order sets the order of the result: the original song comes
                            // first and the new recording is appended after it. The merged file is
                            // built in the temp folder under the song's base name.
                            res = FileMerger.ConcatenateMp3Files(new List<string> { originalFilePath, recordedFilePath }, mergedFile);
                            // A fixed two-second wait follows the concatenation before the merged
                            // file is copied over the song.
                            await Task.Delay(2000);

                            if (res)
                            {
                                // Path.Combine with a single argument returns it unchanged, so the
                                // target is the song's own FilePath.
                                string fileNameInAppSongDir = System.IO.Path.Combine(_Song.FilePath.ToString());
                                Utility.RemoveFileIfExists(fileNameInAppSongDir);
                                Utility.RemoveFileIfExists(fileNameInAppSongDir);
                                // File.Copy without overwrite throws IOException if the target
                                // still exists, so the removal before it is required. Such a throw
                                // is caught below and returns false.
                                System.IO.File.Copy(mergedFile, fileNameInAppSongDir);
                                // The temp folder is cleared only after the merged file has been
                                // copied into place.
                                Utility.ClearTmpFolder();
                                res = true;
                            }
                            else
                            {
                                res = false;
                            }
                        }


                    }


                }
                else
                {

                    // With no original file there is nothing to merge, so the result comes from
                    // replacing the song with the recording.
                    if (await ApplySelectedOverrideOption())
                    {
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Replaces the song file with the recording converted to MP3 when the song type is WAV.
        /// For any other type it returns true and changes nothing. Exceptions are swallowed and
        /// return false.
        /// </summary>
        private async Task<bool> ApplySelectedOverrideOption()
        {
            bool res = true;
            try
            {
                string actualFileName = _Song.FilePath;
                string tempDir = System.IO.Path.GetDirectoryName(actualFileName);


                if (_Song.SongFileType == SongFileTypeOptions.WAV)
                {
                    string convertedMp3 = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.mp3");
                    res = FileMerger.ConvertWaveToMp3(recordedFilePath, convertedMp3);
                    // The conversion result is overwritten by the checks below. Success is decided
                    // by whether the MP3 exists after a fixed three-second wait.
                    await Task.Delay(3000);
                    if (System.IO.File.Exists(convertedMp3))
                    {
                        // Path.Combine discards AppSongDir when _Song.FilePath is rooted. An
                        // absolute stored path is therefore used as it is, and only a relative one
                        // is placed under the song folder.
                        string fileNameInAppSongDir = System.IO.Path.Combine(AppInfo.AppSongDir, _Song.FilePath);
                        Utility.RemoveFileIfExists(recordedFilePath);
                        Utility.RemoveFileIfExists(originalFilePath);
                        // This copy overwrites the target file when it already exists. Only the
                        // recording and originalFilePath are deleted before it.
                        System.IO.File.Copy(convertedMp3, fileNameInAppSongDir, overwrite: true);
                        // ClearTmpFolder runs only after the converted file has been copied out.
                        Utility.ClearTmpFolder();
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }

            }
            catch (Exception)
            {
                res = false;
            }

            return res;

        }

        /// <summary>
        /// Lets the user pick an MP3 or WAV file for the existing-file box. Cancelling leaves the
        /// box unchanged, and any exception is ignored.
        /// </summary>
        private async void BtnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                Microsoft.Win32.OpenFileDialog open = new Microsoft.Win32.OpenFileDialog()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    Title = "Select Song File",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "MP3 files (*.mp3)|*.mp3|WAV files (*.wav)|*.wav",
                    FilterIndex = 0,
                    RestoreDirectory = true,
                    ReadOnlyChecked = true,
                    ShowReadOnly = true,
                };

                bool? result = open.ShowDialog();

                if (result == true)
                {
                    // Both paths are lowercased before they are compared, so a file already in
                    // config._Songs is found whatever its letter case. Only the first match is
                    // reported.
                    MusicFileData songDetailModel = config._Songs.FirstOrDefault(i => i.FilePath.ToLower() == open.FileName.ToLower());

                    if (songDetailModel != null)
                    {
                        string errorMsg = $"This song file is already listed in app as '{songDetailModel.FileName}'. Please try selecting different file.";
                        await ShowDialogMessage(new YesNoMsgBox("Existing Song", errorMsg, false, false, false, false, false, false));
                        return;
                    }


                    // Only the path text is stored here. No file is copied until a save handler
                    // reads the box.
                    TxtExistingSongFilePath.Text = open.FileName;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hides the main window's shade overlay when this window closes. Errors are ignored, so a
        /// failure here does not stop the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_MainWin.GridShade.Visibility == Visibility.Visible)
                {
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets up the window once it has loaded. The dialog hosts and the lyrics change handler
        /// are added before any tab is chosen.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();
                AddAndInitializeDialogHost1();
                TxtLyrics.TextChanged += TxtLyrics_TextChanged;

                // Tab choices are applied in order, so _ShowVersion overrides _ShowLyrics: with
                // both set, tab 4 is selected.
                if (_ShowLyrics)
                {
                    MainWinTab.SelectedIndex = 2;
                }

                if (_ShowVersion && _Song != null)
                {
                    MainWinTab.SelectedIndex = 4;
                }
                else if (_ShowVersion)
                {
                    MainWinTab.SelectedIndex = 4;
                    if (_ShowVersion && _SelectedVersionSong != null)
                    {
                        // When the window is opened on a version without a song, the version's
                        // file name is shown with its underscores doubled. WPF Label content
                        // treats a single underscore as an access-key marker, and doubling keeps
                        // it visible.
                        VersionSongTitle.Visibility = Visibility.Visible;
                        VersionTitleLable.Content = _SelectedVersionSong.FileName.ToString().Replace("_", "__");

                        // Selects tab 1 and enables only that tab, disabling the rest.
                        // ContainerFromIndex returns null for a tab whose container has not been
                        // generated yet; the pattern test skips it, leaving that tab as it was.
                        for (int i = 0; i < MainWinTab.Items.Count; i++)
                        {
                            MainWinTab.SelectedIndex = 1;

                            if (MainWinTab.ItemContainerGenerator.ContainerFromIndex(i) is TabItem tabItem)
                            {
                                tabItem.IsEnabled = (i == 1);
                            }
                        }

                    }
                }
                // Input devices are loaded before UpdateRecordControls, which reads InputDevices.
                // LoadOutputDevices sets GridRecordControls from the speaker list, but
                // UpdateRecordControls runs last, so its mic-based result is the one the grid ends
                // up with.
                LoadInputDevices();
                LoadOutputDevices();
                UpdateRecordControls();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills InputDevices and the mic combo with active capture devices found by CSCore, with a
        /// placeholder at index 0 of the combo only. The device whose FriendlyName equals
        /// config.DefaultMic is selected; otherwise the placeholder stays selected.
        /// </summary>
        private void LoadInputDevices()
        {
            try
            {

                string DefaultInputDevice = config.DefaultMic;
                using (MMDeviceCollection devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
                {
                    // With no active device the method returns before clearing, so both lists keep
                    // whatever they held.
                    if (!devices.Any())
                    {
                        return;
                    }
                    InputDevices.Clear();
                    CmbMic.Items.Clear();
                    CmbMic.Items.Add("Select input device");
                    bool isDefaultSelected = false;

                    foreach (MMDevice device in devices)
                    {
                        InputDevices.Add(device);
                        CmbMic.Items.Add(device);

                        if (device.FriendlyName == DefaultInputDevice)
                        {
                            CmbMic.SelectedItem = device;
                            isDefaultSelected = true;
                        }
                        else if (!isDefaultSelected)
                        {
                            CmbMic.SelectedItem = CmbMic.Items[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Rebuilds _OutputDevice as a list of speaker names with "Select output device" at index
        /// 0. It selects the device named in config.DefaultSpeaker, or else the first real device.
        /// </summary>
        private void LoadOutputDevices()
        {
            try
            {


                if (_OutputDevice != null)
                {
                    _OutputDevice.Clear();
                }

                string defaultSpeaker = config.DefaultSpeaker;

                using (MMDeviceCollection outputDevices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active))
                {
                    if (!outputDevices.Any())
                    {
                        // The list was already cleared, so UpdateSpeakerStatus sees a count of
                        // zero and dims the record controls. The return also skips the call after
                        // the catch, which is why the call is made here.
                        UpdateSpeakerStatus();
                        LogWriter.Log("LoadOutputDevices", "No devices found.");
                        return;
                    }

                    _OutputDevice.Add("Select output device");

                    int FindDefaultSpeakerIndex = -1;

                    foreach (MMDevice outputDevice in outputDevices)
                    {
                        _OutputDevice.Add(outputDevice.FriendlyName);

                        if (outputDevice.FriendlyName == defaultSpeaker)
                        {
                            // IndexOf returns the first entry with this name. With entries "Select
                            // output device", "Speakers", "Headphones" and a default of
                            // "Headphones", the index is 2.
                            FindDefaultSpeakerIndex = _OutputDevice.IndexOf(outputDevice.FriendlyName);
                        }
                    }


                    if (FindDefaultSpeakerIndex != -1)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[FindDefaultSpeakerIndex];
                    }
                    else if (_OutputDevice.Count > 1)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[1];
                    }
                    else
                    {
                        CmbSpeaker.SelectedItem = null;
                    }

                    // Reaching this point means at least one device was added, so the count is at
                    // least 2 and index 1 is a real device. The selection is set again after
                    // ItemsSource is assigned, picking the default or index 1.
                    if (_OutputDevice.Count > 0)
                    {
                        CmbSpeaker.ItemsSource = _OutputDevice;
                        CmbSpeaker.SelectedItem = _OutputDevice[FindDefaultSpeakerIndex != -1 ? FindDefaultSpeakerIndex : 1];
                    }

                }
            }
            catch (Exception)
            {
            }

            // Runs after a normal finish or after an exception swallowed above.
            UpdateSpeakerStatus();
        }

        /// <summary>
        /// Shows the no-speaker message and disables the record controls at 60% opacity when
        /// _OutputDevice is empty. A loaded list includes the placeholder, so any successful load
        /// counts as having a speaker.
        /// </summary>
        private void UpdateSpeakerStatus()
        {
            try
            {
                if (_OutputDevice.Count > 0)
                {
                    TxtNoCmbSpeakerStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1.0;
                }
                else
                {
                    TxtNoCmbSpeakerStatus.Visibility = Visibility.Visible;
                    GridRecordControls.IsEnabled = false;
                    GridRecordControls.Opacity = 0.6;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the same toggle keyed on InputDevices. Unlike the mic combo, InputDevices holds
        /// no placeholder, so a count of zero means no active microphone. It shares
        /// GridRecordControls with UpdateSpeakerStatus, so whichever runs later decides the grid's
        /// state.
        /// </summary>
        private void UpdateRecordControls()
        {
            try
            {
                if (InputDevices.Count > 0)
                {
                    TxtNoMicStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1.0;
                }
                else
                {
                    TxtNoMicStatus.Visibility = Visibility.Visible;
                    GridRecordControls.IsEnabled = false;
                    GridRecordControls.Opacity = 0.6;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
