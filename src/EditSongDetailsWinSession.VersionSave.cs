/*
 * Handles saving a song as a new numbered version from the edit window. It also creates missing
 * contacts, merges or replaces a recording into an MP3 song file, picks an existing audio file,
 * and sets up the window and microphone list on load. Both save handlers work in the same order:
 * they validate the form, derive the next "_vN" file name, copy or convert audio into place, and
 * copy the form fields onto the song model. They then write the version row through
 * config._SqliteManager and reopen the window on the refreshed record. The handlers share window
 * state: _Song or _SelectedVersionSong (whichever is non-null decides the branch), _SelectedTab,
 * _IsRecording and the form controls.
 */
using CSCore.CoreAudioAPI;
using Microsoft.Win32;
using MusicApp.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Documents;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using MaterialDesignThemes.Wpf;
using HtmlAgilityPack;
using NAudio.Lame;
using System.Web;
using System.Security.Policy;
using System.Diagnostics.PerformanceData;
using MusicApp.Models.ContactDetails;
using System.Media;
using MusicApp.Models.VersionModel;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWinSession.xaml
    /// </summary>
    public partial class EditSongDetailsWinSession : Window
    {
        /// <summary>
        /// Looks up every stored contact and inserts a new one only when no contact matches
        /// FullName or Email, ignoring case; an existing match is left untouched. Any exception,
        /// including a failed insert, is swallowed, so the caller never learns whether a row was
        /// written.
        /// </summary>
        private void CheckContactDetailsAndUpdate(string FullName, string Email)
        {
            try
            {
                // The whole contact table is loaded and searched in memory, so the cost grows with
                // the number of contacts.
                var contacts = config._SqliteManager.GetAllContacts();
                // Either field matching is enough. A contact with the same email but a different
                // name counts as existing and blocks the insert.
                var existingContact = contacts.FirstOrDefault(c => c.FullName.Equals(FullName, StringComparison.OrdinalIgnoreCase) || c.Email.Equals(Email, StringComparison.OrdinalIgnoreCase));

                // Only the no-match case does any work; when a contact is found the method ends
                // without changes.
                if (existingContact == null)
                {
                    // Assuming 'FullName' contains the first and last name separated by a space
                    string[] names = FullName.Split(' ');
                    // Only the first two space-separated parts are used. "Anna Maria Lee" gives
                    // FirstName "Anna" and LastName "Maria", and "Anna" alone gives an empty
                    // LastName.
                    string firstName = names.Length > 0 ? names[0] : string.Empty;
                    string lastName = names.Length > 1 ? names[1] : string.Empty;

                    // Created and updated stamps come from two separate DateTime.Now reads, so
                    // they can differ by a tick.
                    var newContactDetails = new ContactDetailsModel()
                    {
                        FirstName = firstName,
                        LastName = lastName,
                        CreatedDate = DateTime.Now,
                        UpdatedDate = DateTime.Now,
                        Email = Email
                    };
                    // The insert goes through the shared config._SqliteManager, the same store the
                    // save handlers write song versions to.
                    config._SqliteManager.InsertContact(newContactDetails);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves the current edit as a new version of the song. When the recording tab (index 2) is
        /// active, the audio comes from the temporary recording or the chosen file and is written
        /// as an MP3. The steps run in a fixed order: guard checks, file validity, next version
        /// name, audio copy, model update, database write, and then reopening the window on the
        /// refreshed record. Any exception thrown along the way is shown in a "Save Failed" dialog
        /// instead of escaping the async void handler.
        /// </summary>
        private async void BtnVersionSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Playback is closed first so the song file is not held open while it is copied or
                // replaced below.
                _MainWin.MusicPlayControl.Closesong(sender, e);
                // An empty title stops the save before any file or database work.
                if (string.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    var result = await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false));
                    return;
                }

                // While recording is active the save never continues. Answering yes only stops the
                // recording, and the user must press save again.
                if (_IsRecording)
                {
                    var result = await ShowDialogMessage(new YesNoMsgBox("Recording", "Song is being recorded, please stop recording to proceed.", true, true));
                    if ((bool)result)
                    {
                        BtnStop_Click(sender, e);
                    }
                    return;
                }
                // The next statements pick which record is being versioned: _Song when set,
                // otherwise _SelectedVersionSong. Every later branch repeats this same choice.
                bool doesFileExist = false;
                string filepath = null;

                if (_Song != null)
                {
                    filepath = _Song.FilePath;
                }
                else
                {
                    filepath = _SelectedVersionSong.FilePath;
                }

                // The progress display is switched before the file checks, so it is already
                // changed when the validation dialogs return early.
                ShowHideProgress(false);

                // The file counts as valid only if it exists and is non-empty. An empty or null
                // path is treated as valid here, so a record without a file is not blocked.
                if (!String.IsNullOrEmpty(filepath))
                {
                    FileInfo filInfo = new FileInfo(filepath);

                    if (File.Exists(filInfo.FullName))
                    {
                        if (filInfo.Length > 0)
                            doesFileExist = true;
                    }
                }
                else
                    doesFileExist = true;

                // destinationFilePath stays empty unless the recording-tab branch below writes a
                // file, and whatever it holds is saved as the version's FilePath.
                string destinationFilePath = String.Empty;

                // The next statement re-reads the whole music table to compare the edited lyrics
                // with the stored ones for this SongId.
                if (_Song != null)
                {
                    // Changed lyrics, or empty lyrics, force doesFileExist to true, so a
                    // lyrics-only edit can be saved even when the audio file check failed.
                    if (_Song.Lyrics != config._SqliteManager.GetDataFrommusictable().FirstOrDefault(m => m.SongId == _Song.SongId).Lyrics ||
                        String.IsNullOrEmpty(_Song.Lyrics))
                        doesFileExist = true;

                    if (doesFileExist == false)
                    {
                        var msgResult = await ShowDialogMessage(new YesNoMsgBox("Invalid Song File",
                          $"Selected song file is not valid. Please select / record a valid song file to save song details.",
                          false, false));
                        return;
                    }

                    // The extension comes from the stored row, not from the in-memory model. For
                    // example, a title "Rain" with a stored file "a.mp3" becomes "Rain.mp3". If
                    // the stored path has no extension, ext is empty and EndsWith returns true, so
                    // nothing is appended.
                    string ext = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += ext;
                    }

                    // The returned string replaces filepath. When it is non-empty, it becomes the
                    // base name for the next version number below.
                    filepath = await config._SqliteManager.getVersionDetailsById(_Song.SongId);
                }
                else
                {
                    // This branch matches the version record to the music table through MusicID
                    // instead of SongId, and otherwise applies the same lyrics rule as the _Song
                    // branch.
                    if (_SelectedVersionSong.Lyrics != config._SqliteManager.GetDataFrommusictable().FirstOrDefault(m => m.SongId == _SelectedVersionSong.MusicID).Lyrics ||
                        String.IsNullOrEmpty(_SelectedVersionSong.Lyrics))
                        doesFileExist = true;

                    if (doesFileExist == false)
                    {
                        var msgResult = await ShowDialogMessage(new YesNoMsgBox("Invalid Song File",
                          $"Selected song file is not valid. Please select / record a valid song file to save song details.",
                          false, false));
                        return;
                    }

                    // The extension again comes from the parent music row, looked up by MusicID.
                    string ext = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += ext;
                    }

                    // This is the same lookup as the _Song branch, keyed by the parent MusicID.
                    filepath = await config._SqliteManager.getVersionDetailsById(_SelectedVersionSong.MusicID);
                }
                // The filename is built next with the regex "_v(\d+)$", which only matches a
                // version suffix at the very end of the name, before the extension.
                String filename;

                // If previous versions exist, derive the next version name from the latest one
                if (!String.IsNullOrEmpty(filepath))
                {
                    // Get the base file name without extension
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filepath);
                    string extension = Path.GetExtension(filepath);

                    // Check if the existing file name ends with "_v" followed by a number
                    Regex regex = new Regex(@"_v(\d+)$");
                    // Worked example: "Rain_v2.mp3" gives the stem "Rain_v2", which matches with
                    // group "2" and becomes "Rain_v3.mp3". "Rain_v2a" does not match and becomes
                    // "Rain_v2a_v1".
                    Match match = regex.Match(fileNameWithoutExtension);
                    if (match.Success)
                    {
                        // Increment the version number
                        int version = int.Parse(match.Groups[1].Value);
                        // A suffix with more digits than an int can hold makes int.Parse throw
                        // OverflowException, which the outer catch reports as a failed save.
                        version += 1;
                        // Replace the existing version number with the new version number
                        fileNameWithoutExtension = regex.Replace(fileNameWithoutExtension, $"_v{version}");
                    }
                    else
                    {
                        // Append "_v1" to the base file name
                        fileNameWithoutExtension += "_v1";
                    }

                    // Construct the new file name and save the file
                    filename = fileNameWithoutExtension + extension;
                }
                else
                {
                    // If none exist, set the file name with "_v1"
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_Song != null ? _Song.FileName : _SelectedVersionSong.FileName);
                    // With no earlier version found, the name comes from the current record's
                    // FileName, so a file already named "Rain_v4.mp3" yields "Rain_v5.mp3", not
                    // "_v1".
                    string extension = Path.GetExtension(_Song != null ? _Song.FileName : _SelectedVersionSong.FileName);

                    // Check if the existing file name ends with "_v" followed by a number
                    Regex regex = new Regex(@"_v(\d+)$");
                    // This uses the same suffix rule as the branch above, applied to the record's
                    // own FileName.
                    Match match = regex.Match(fileNameWithoutExtension);
                    if (match.Success)
                    {
                        // Increment the version number
                        int version = int.Parse(match.Groups[1].Value);
                        version += 1;
                        // Replace the existing version number with the new version number
                        fileNameWithoutExtension = regex.Replace(fileNameWithoutExtension, $"_v{version}");
                    }
                    else
                    {
                        // Append "_v1" to the base file name
                        fileNameWithoutExtension += "_v1";
                    }

                    // Construct the new file name and save the file
                    filename = fileNameWithoutExtension + extension;
                }

                // Tab index 2 is the only case where this handler writes audio. On any other tab
                // it keeps destinationFilePath empty and saves an empty FilePath.
                if (_SelectedTab == 2)
                {
                    string filePath = TxtExistingSongFilePath.Text;
                    string tmpSource = AppInfo.tmpRecordingFile;
                    // Extract the file name from the path, excluding any path
                    string fileName = System.IO.Path.GetFileName(tmpSource);

                    string sourceFilePath = filePath;
                    // With no file chosen in the path box, output goes to AppInfo.AppSongDir;
                    // otherwise it goes next to the chosen file.
                    string sourceDirectory = string.IsNullOrEmpty(sourceFilePath) ? AppInfo.AppSongDir : Path.GetDirectoryName(sourceFilePath);

                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

                    // A pending temporary recording takes precedence over the file chosen in the
                    // path box. Either source ends up as an MP3 named after the new version, in
                    // the chosen file's folder, or in the song folder when none is chosen.
                    if (File.Exists(tmpSource))
                    {
                        string destinationFileName;

                        // Convert WAV to MP3 using NAudio.Lame
                        if (Path.GetExtension(tmpSource).ToLowerInvariant() == ".mp3")
                        {
                            // An MP3 source is copied byte for byte, with overwrite enabled, so an
                            // existing file with the same version name is replaced.
                            destinationFileName = System.IO.Path.Combine(sourceDirectory, filenameWithoutExtension + ".mp3");
                            File.Copy(tmpSource, destinationFileName, true);
                        }
                        else
                        {
                            destinationFileName = System.IO.Path.Combine(sourceDirectory, filenameWithoutExtension + ".mp3");
                            // Any non-MP3 source is re-encoded through ConvertToMp3, so the saved
                            // version is always an .mp3 whatever the source format.
                            ConvertToMp3(tmpSource, destinationFileName);
                        }

                        // The written path becomes the version's FilePath when the model is
                        // updated below.
                        destinationFilePath = destinationFileName;
                    }
                    else if (File.Exists(sourceFilePath))
                    {
                        string destinationFileName;

                        // Convert WAV to MP3 using NAudio.Lame
                        if (Path.GetExtension(sourceFilePath).ToLowerInvariant() == ".mp3")
                        {
                            destinationFileName = System.IO.Path.Combine(sourceDirectory, filenameWithoutExtension + ".mp3");
                            File.Copy(sourceFilePath, destinationFileName, true);
                        }
                        else
                        {
                            destinationFileName = System.IO.Path.Combine(sourceDirectory, filenameWithoutExtension + ".mp3");
                            ConvertToMp3(sourceFilePath, destinationFileName);
                        }

                        destinationFilePath = destinationFileName;
                    }
                    else
                    {
                        // The message names the temporary recording file, even though the chosen
                        // path was checked as well.
                        var result = await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{fileName} does not exist.", false));
                        return;
                    }
                }

                // The record being versioned decides which table method is used:
                // AddSongVersionDetails for a song, AddNewSongVersionDetails for an existing
                // version.
                if (_Song != null)
                {
                    // updatedSong refers to the same object as _Song, so every assignment below
                    // also changes _Song itself, even if the database write later fails.
                    var updatedSong = _Song;
                    updatedSong.FileName = filename;

                    // CloudFileId is cleared because the new version's file is a new local file,
                    // not the one stored in the cloud under the old id.
                    updatedSong.CloudFileId = String.Empty;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Mood1 = CmbMood1.SelectedIndex;
                    updatedSong.Mood2 = CmbMood2.SelectedIndex;
                    // The rating index from the combo box is mapped through
                    // Utility.GetRatingValue, while the other combo boxes store their raw
                    // SelectedIndex.
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedSong.Comments = TxtComments.Text;

                    // Lyrics are stored as HTML from the rich text box. `UpdateLyricsTitle` runs
                    // after they are set so it sees the new text.
                    updatedSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedSong.LastEdited = DateTime.Now;
                    updatedSong.UpdateLyricsTitle();
                    // AssociatedWithVersion is set only on this song branch; the version-record
                    // branch below leaves it as it was.
                    updatedSong.AssociatedWithVersion = 1;
                    // The version table is created if needed before the insert, so the first save
                    // on a fresh database does not fail.
                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();
                    // Everything after the insert runs only when it reports success. On false, the
                    // method ends with no message and the window stays open.
                    if (await config._SqliteManager.AddSongVersionDetails(updatedSong, updatedSong.SongId))
                    {
                        // The parent song's last-edit data is updated alongside the new version
                        // row.
                        config._SqliteManager.UpdateMusicLastEdit(updatedSong, true);

                        // The song list is reloaded from the database and config._Songs is
                        // refilled in place, so code holding that same collection sees the saved
                        // state.
                        var songs = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var eachSong in songs)
                        {
                            config._Songs.Add(eachSong);
                        }

                        //Display list
                        PlaybackBtnController(false, true, true);
                        // SongView may be null, so the list refresh is skipped when the main
                        // window has no song view.
                        _MainWin.SongView?.UpdateDisplaySongList();
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true));
                        // _IsVersionSave is set only after the success dialog closes, and only on
                        // this song branch.
                        _IsVersionSave = true;
                        // The parent row is read fresh so the reopened window shows what was
                        // actually stored.
                        var updatedSongVersion = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);

                        if (updatedSongVersion != null)
                        {
                            // The current window closes before the replacement opens. The
                            // replacement is built with its fourth constructor argument true, the
                            // same values every save path uses.
                            this.Close(); // Close the current window
                            var editWin = new EditSongDetailsWinSession(updatedSongVersion, false, null, true, null);
                            editWin.Owner = _MainWin;
                            editWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            editWin.Show();
                        }
                        // This tab selection runs after Close, so it acts on the window that has
                        // just been closed.
                        MainWinTab.SelectedIndex = 4;
                    }
                }
                else
                {
                    // updatedVersionSong refers to _SelectedVersionSong, so its fields change in
                    // place as they are assigned.
                    var updatedVersionSong = _SelectedVersionSong;
                    updatedVersionSong.FileName = filename;

                    updatedVersionSong.CloudFileId = String.Empty;
                    updatedVersionSong.FilePath = destinationFilePath;
                    // Unlike the song branch, Mood1 and Mood2 are not copied here, so a version
                    // record keeps its earlier mood values.
                    updatedVersionSong.Style = CmbStyle.Text;
                    updatedVersionSong.Tempo = CmbTempo.SelectedIndex;
                    updatedVersionSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedVersionSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedVersionSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedVersionSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedVersionSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedVersionSong.Comments = TxtComments.Text;

                    updatedVersionSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedVersionSong.LastEdited = DateTime.Now;
                    updatedVersionSong.UpdateLyricsTitle();
                    // The table is ensured here as well, because a version record can be saved
                    // without going through the song branch first.
                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();
                    // This path does not refill config._Songs or set _IsVersionSave; it only
                    // refreshes the display and reopens the window.
                    if (await config._SqliteManager.AddNewSongVersionDetails(updatedVersionSong, updatedVersionSong.MusicID))
                    {

                        //Display list
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList();
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true));
                        // The reopened window gets the parent music row, found through MusicID,
                        // not the version record.
                        var updatedSongVersion = config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID);

                        if (updatedSongVersion != null)
                        {
                            this.Close(); // Close the current window
                            var editWin = new EditSongDetailsWinSession(updatedSongVersion, false, null, true, null);
                            editWin.Owner = _MainWin;
                            editWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            editWin.Show();
                        }
                        MainWinTab.SelectedIndex = 4;
                    }
                }
            }

            catch (Exception ex)
            {
                // Only the exception message is shown. Files already copied or converted before
                // the failure are left on disk.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false));
            }
        }

        /// <summary>
        /// Decodes the source with NAudio's AudioFileReader and re-encodes it to MP3 with LAME's V1
        /// variable-bitrate preset. The using blocks dispose the writer, which flushes and finishes
        /// the MP3 file, before the method returns.
        /// </summary>
        private void ConvertToMp3(string wavFilePath, string mp3FilePath)
        {
            // AudioFileReader accepts any format NAudio can decode, so despite the parameter name
            // the input is not limited to WAV.
            using (var reader = new AudioFileReader(wavFilePath))
            using (var writer = new LameMP3FileWriter(mp3FilePath, reader.WaveFormat, LAMEPreset.V1))
            {
                // CopyTo streams every decoded sample into the encoder in one pass. The whole file
                // is encoded on the calling thread, which is the UI thread when called from the
                // save handler.
                reader.CopyTo(writer);
            }
        }

        /// <summary>
        /// Saves a new version when the import tab (index 4) is active. It follows the same steps
        /// as BtnVersionSave_Click, but the audio file is copied with its own extension instead of
        /// being converted to MP3. Validation, version naming and the database update match that
        /// handler step for step.
        /// </summary>
        private async void btnImportVersionSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Playback is closed so the current song file can be read and copied.
                _MainWin.MusicPlayControl.Closesong(sender, e);
                if (string.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    var result = await ShowDialogMessage(new YesNoMsgBox("Title not found.", "Title is required.", false, false));
                    return;
                }

                if (_IsRecording)
                {
                    var result = await ShowDialogMessage(new YesNoMsgBox("Recording", "Song is being recorded, please stop recording to proceed.", true, true));
                    if ((bool)result)
                    {
                        BtnStop_Click(sender, e);
                    }
                    return;
                }
                bool doesFileExist = false;
                string filepath = null;

                if (_Song != null)
                {
                    filepath = _Song.FilePath;
                }
                else
                {
                    filepath = _SelectedVersionSong.FilePath;
                }

                ShowHideProgress(false);

                if (!String.IsNullOrEmpty(filepath))
                {
                    FileInfo filInfo = new FileInfo(filepath);

                    if (File.Exists(filInfo.FullName))
                    {
                        if (filInfo.Length > 0)
                            doesFileExist = true;
                    }
                }
                else
                    doesFileExist = true;

                // As in the other handler, destinationFilePath stays empty unless the tab-4 branch
                // writes a file.
                string destinationFilePath = String.Empty;

                if (_Song != null)
                {
                    if (_Song.Lyrics != config._SqliteManager.GetDataFrommusictable().FirstOrDefault(m => m.SongId == _Song.SongId).Lyrics ||
                        String.IsNullOrEmpty(_Song.Lyrics))
                        doesFileExist = true;

                    if (doesFileExist == false)
                    {
                        var msgResult = await ShowDialogMessage(new YesNoMsgBox("Invalid Song File",
                          $"Selected song file is not valid. Please select / record a valid song file to save song details.",
                          false, false));
                        return;
                    }

                    string ext = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += ext;
                    }

                    // The latest version path, when one exists, drives the next "_vN" name below.
                    filepath = await config._SqliteManager.getVersionDetailsById(_Song.SongId);
                }
                else
                {
                    if (_SelectedVersionSong.Lyrics != config._SqliteManager.GetDataFrommusictable().FirstOrDefault(m => m.SongId == _SelectedVersionSong.MusicID).Lyrics ||
                        String.IsNullOrEmpty(_SelectedVersionSong.Lyrics))
                        doesFileExist = true;

                    if (doesFileExist == false)
                    {
                        var msgResult = await ShowDialogMessage(new YesNoMsgBox("Invalid Song File",
                          $"Selected song file is not valid. Please select / record a valid song file to save song details.",
                          false, false));
                        return;
                    }

                    string ext = Path.GetExtension(config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID).FilePath);

                    if (!TxtSongTitle.Text.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        TxtSongTitle.Text += ext;
                    }

                    filepath = await config._SqliteManager.getVersionDetailsById(_SelectedVersionSong.MusicID);
                }

                // The same end-anchored "_vN" rule as the other handler builds the next name.
                String filename;

                // If previous versions exist, derive the next version name from the latest one
                if (!String.IsNullOrEmpty(filepath))
                {
                    // Get the base file name without extension
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filepath);
                    string extension = Path.GetExtension(filepath);

                    // Check if the existing file name ends with "_v" followed by a number
                    Regex regex = new Regex(@"_v(\d+)$");
                    Match match = regex.Match(fileNameWithoutExtension);
                    if (match.Success)
                    {
                        // Increment the version number
                        int version = int.Parse(match.Groups[1].Value);
                        version += 1;
                        // Replace the existing version number with the new version number
                        fileNameWithoutExtension = regex.Replace(fileNameWithoutExtension, $"_v{version}");
                    }
                    else
                    {
                        // Append "_v1" to the base file name
                        fileNameWithoutExtension += "_v1";
                    }

                    // Construct the new file name and save the file
                    filename = fileNameWithoutExtension + extension;
                }
                else
                {
                    // If none exist, set the file name with "_v1"
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_Song.FileName);
                    // This fallback reads _Song.FileName directly, without the
                    // _SelectedVersionSong alternative used in the other handler.
                    string extension = Path.GetExtension(_Song.FileName);

                    // Check if the existing file name ends with "_v" followed by a number
                    Regex regex = new Regex(@"_v(\d+)$");
                    Match match = regex.Match(fileNameWithoutExtension);
                    if (match.Success)
                    {
                        // Increment the version number
                        int version = int.Parse(match.Groups[1].Value);
                        version += 1;
                        // Replace the existing version number with the new version number
                        fileNameWithoutExtension = regex.Replace(fileNameWithoutExtension, $"_v{version}");
                    }
                    else
                    {
                        // Append "_v1" to the base file name
                        fileNameWithoutExtension += "_v1";
                    }

                    // Construct the new file name and save the file
                    filename = fileNameWithoutExtension + extension;
                }

                // Tab 4 places the new file in the current song's folder, not next to the imported
                // file.
                if (_SelectedTab == 4)
                {
                    // The current song file is the fallback source when no import file has been
                    // chosen.
                    string tmpSource = _Song.FilePath;
                    string filePath = TxtExistingSongFilePath.Text;
                    // Extract the file name from the path, excluding any path
                    string fileName = System.IO.Path.GetFileName(filePath);

                    string extension = Path.GetExtension(tmpSource);

                    string sourceFilePath = tmpSource;
                    // The output folder comes from the song's own path, so the new version sits
                    // beside the original.
                    string sourceDirectory = Path.GetDirectoryName(sourceFilePath);

                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                    // The fallback target keeps the song's extension. For example,
                    // "C:\Music\Rain.wav" with version name "Rain_v1" gives
                    // "C:\Music\Rain_v1.wav".
                    string versionFilePath = Path.Combine(sourceDirectory, filenameWithoutExtension + extension);

                    // A chosen import file takes precedence over the current song file.
                    if (File.Exists(filePath))
                    {
                        string fileExt = Path.GetExtension(filePath);
                        // The imported file keeps its own extension, so a .wav import stays .wav
                        // under the new version name.
                        string destinationFileName = System.IO.Path.Combine(sourceDirectory, filenameWithoutExtension + fileExt);

                        // Copy and rename the file
                        File.Copy(filePath, destinationFileName, true);
                        destinationFilePath = destinationFileName;
                    }
                    else if (File.Exists(sourceFilePath))
                    {
                        // Without an import file, the current song file is copied as the new
                        // version, overwriting any file already at that name.
                        File.Copy(sourceFilePath, versionFilePath, true);
                        destinationFilePath = versionFilePath;
                    }
                    else
                    {
                        // The message uses the name from the import path box, which is empty when
                        // nothing was chosen.
                        var result = await ShowDialogMessage(new YesNoMsgBox("File Not Found", $"{fileName} does not exist.", false));
                        return;
                    }
                }

                if (_Song != null)
                {

                    // From here on, the update and refresh steps are the same as in
                    // BtnVersionSave_Click.
                    var updatedSong = _Song;
                    updatedSong.FileName = filename;

                    updatedSong.CloudFileId = String.Empty;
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
                    // As in the other handler, only the song branch marks AssociatedWithVersion.
                    updatedSong.AssociatedWithVersion = 1;
                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();
                    // A false result from the insert ends the handler silently, with the window
                    // left open.
                    if (await config._SqliteManager.AddSongVersionDetails(updatedSong, updatedSong.SongId))
                    {
                        config._SqliteManager.UpdateMusicLastEdit(updatedSong, true);

                        var songs = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var eachSong in songs)
                        {
                            config._Songs.Add(eachSong);
                        }

                        //Display list
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList();
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true));
                        _IsVersionSave = true;
                        var updatedSongVersion = config._SqliteManager.GetDataForIdFromMusicTable(_Song.SongId);

                        if (updatedSongVersion != null)
                        {
                            this.Close(); // Close the current window
                            var editWin = new EditSongDetailsWinSession(updatedSongVersion, false, null, true, null);
                            editWin.Owner = _MainWin;
                            editWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            editWin.Show();
                        }
                        MainWinTab.SelectedIndex = 4;
                    }
                }
                else
                {
                    // This version-record branch skips the mood fields and the song list reload,
                    // as in the other handler.
                    var updatedVersionSong = _SelectedVersionSong;
                    updatedVersionSong.FileName = filename;

                    updatedVersionSong.CloudFileId = String.Empty;
                    updatedVersionSong.FilePath = destinationFilePath;
                    updatedVersionSong.Style = CmbStyle.Text;
                    updatedVersionSong.Tempo = CmbTempo.SelectedIndex;
                    updatedVersionSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedVersionSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedVersionSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedVersionSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedVersionSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    updatedVersionSong.Comments = TxtComments.Text;

                    updatedVersionSong.Lyrics = Converters.XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                    updatedVersionSong.LastEdited = DateTime.Now;
                    updatedVersionSong.UpdateLyricsTitle();
                    config._SqliteManager.CreateTblMusicVersionDataIfNotAvailable();
                    // The version is keyed by the parent MusicID.
                    if (await config._SqliteManager.AddNewSongVersionDetails(updatedVersionSong, updatedVersionSong.MusicID))
                    {

                        //Display list
                        PlaybackBtnController(false, true, true);
                        _MainWin.SongView?.UpdateDisplaySongList();
                        config.PlayfromLyrics = false;
                        await ShowDialogMessage(new YesNoMsgBox("Song Version Details Updated", "Song Version details updated successfully.", false, false, true));
                        var updatedSongVersion = config._SqliteManager.GetDataForIdFromMusicTable(_SelectedVersionSong.MusicID);

                        if (updatedSongVersion != null)
                        {
                            this.Close(); // Close the current window
                            var editWin = new EditSongDetailsWinSession(updatedSongVersion, false, null, true, null);
                            editWin.Owner = _MainWin;
                            editWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            editWin.Show();
                        }
                        MainWinTab.SelectedIndex = 4;
                    }
                }
            }

            catch (Exception ex)
            {
                // Files already copied before the failure remain on disk.
                await ShowDialogMessage(new YesNoMsgBox("Save Failed", ex.Message, false, false));
            }
        }

        /// <summary>
        /// Appends the new recording to the end of the existing song file, or falls back to
        /// ApplySelectedOverrideOption when there is no original file. Returns false on any
        /// exception. When the song type is not MP3, nothing is done and true is returned.
        /// </summary>
        private async Task<bool> ApplySelectedMergeOptions()
        {

            bool res = true;
            try
            {
                // An empty originalFilePath means there is nothing to merge onto, so the recording
                // replaces the song instead.
                if (originalFilePath != "")
                {
                    // Only MP3 songs are merged; for other types res keeps its initial true.
                    if (_Song.SongFileType == SongFileTypeOptions.MP3)
                    {
                        // The recording is first encoded to a fixed temporary name, so both inputs
                        // are MP3 before they are joined.
                        string tempPath = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.mp3");
                        // If the conversion reports success but the temporary file is missing, res
                        // stays true and the song file is left unchanged.
                        res = FileMerger.ConvertWaveToMp3(recordedFilePath, tempPath);
                        // recordedFilePath is reassigned to the MP3, so later code that uses this
                        // field sees the converted file.
                        if (res && File.Exists(tempPath))
                        {
                            recordedFilePath = tempPath;

                            string originalFilename = Path.GetFileNameWithoutExtension(originalFilePath.Trim());
                            string mergedFile = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, originalFilename + ".mp3");
                            // The order in the list makes the original play first and the
                            // recording after it.
                            res = FileMerger.ConcatenateMp3Files(new List<string> { originalFilePath, recordedFilePath }, mergedFile);
                            // A fixed two-second wait follows the merge before its result is used.
                            await Task.Delay(2000);
                            if (res)
                            {
                                // The merged output overwrites the song's own path, after any
                                // existing file there is removed.
                                string destinationFile = _Song.FilePath.ToString();
                                Utility.RemoveFileIfExists(destinationFile);
                                Utility.RemoveFileIfExists(destinationFile);
                                // File.Copy here does not overwrite, so it depends on the removal
                                // above having succeeded.
                                File.Copy(mergedFile, destinationFile);
                                // The temporary folder is emptied only after the merged file has
                                // been copied out of it.
                                Utility.ClearTmpFolder();
                                res = true;
                            }
                            else
                                res = false;
                        }
                    }
                }
                else
                {
                    // The override result is returned unchanged.
                    var newOption = await ApplySelectedOverrideOption();

                    if (newOption)
                        res = true;
                    else
                        res = false;
                }
            }
            catch (Exception)
            {
                // Any failure during conversion, merging or copying makes the method return false.
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Replaces the song file with the new recording encoded as MP3, then deletes the recording
        /// and the original file. Only MP3 songs are handled; for other types true is returned with
        /// nothing done. Exceptions are swallowed and res is returned as it stood when the
        /// exception was thrown.
        /// </summary>
        private async Task<bool> ApplySelectedOverrideOption()
        {
            bool res = true;
            try
            {
                
                string filepath = Path.GetDirectoryName(_Song.FilePath);

                // The type check guards every file operation below.
                if (_Song.SongFileType == SongFileTypeOptions.MP3)
                {
                    string convertedMp3 = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.mp3");
                    // The recording is encoded to the same temporary name the merge path uses.
                    res = FileMerger.ConvertWaveToMp3(recordedFilePath, convertedMp3);
                    // A fixed three-second wait comes before checking for the converted file.
                    await Task.Delay(3000);
                    if (File.Exists(convertedMp3))
                    {
                        // Path.Combine returns the second argument alone when it is an absolute
                        // path, so a full FilePath is used as is, and a relative one is placed
                        // under AppInfo.AppSongDir.
                        string destinationPath = System.IO.Path.Combine(AppInfo.AppSongDir, _Song.FilePath);
                        // The source recording and the original file are deleted before the copy.
                        // If the copy then fails, neither remains.
                        Utility.RemoveFileIfExists(recordedFilePath);
                        Utility.RemoveFileIfExists(originalFilePath);
                        // File.Copy without overwrite throws if destinationPath still exists. The
                        // empty catch then returns the conversion result held in res.
                        File.Copy(convertedMp3, destinationPath);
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
            }
            // res is true on the successful path, false when the converted file is missing, and
            // the conversion result after a swallowed exception.
            return res;
        }

        /// <summary>
        /// Lets the user pick an MP3 or WAV file and puts its path in TxtExistingSongFilePath for
        /// the save handlers to use. A file already listed in the app is rejected. Nothing is
        /// copied or saved here.
        /// </summary>
        private async void BtnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CheckFileExists and CheckPathExists make the dialog itself refuse paths that do
                // not exist.
                OpenFileDialog od = new OpenFileDialog()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    Title = "Select Song File",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "MP3 files (*.mp3)|*.mp3|WAV files (*.wav)|*.wav",
                    FilterIndex = 0,
                    RestoreDirectory = true,
                    ReadOnlyChecked = true,
                    ShowReadOnly = true
                };

                // ShowDialog returns a nullable bool, so only an explicit true counts as a
                // confirmed choice.
                if (od.ShowDialog() == true)
                {
                    // Paths are compared after lowering both sides, so "C:\Music\A.mp3" and
                    // "c:\music\a.mp3" count as the same song.
                    var selectedSong = config._Songs.FirstOrDefault(i => i.FilePath.ToLower() == od.FileName.ToLower());
                    if (selectedSong != null)
                    {
                        string msg = "This song file is already listed in app as '" + selectedSong.FileName + "'. Please try selecting different file.";
                        await ShowDialogMessage(new YesNoMsgBox("Existing Song", msg, false));
                        return;
                    }
                    // The path box keeps its previous value when the dialog is cancelled or the
                    // file is rejected.
                    TxtExistingSongFilePath.Text = od.FileName;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides the main window's shade overlay when this window closes. Any error is swallowed so
        /// closing is never blocked.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The overlay is changed only when it is visible.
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
        /// Sets up dialog hosts, the lyrics change handler, the starting tab and the audio device
        /// lists once the window is loaded. Any exception stops the remaining steps and is
        /// swallowed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both dialog hosts are added first, before any step that can show a message.
                AddAndInitializeDialogHost();
                AddAndInitializeDialogHost1();


                // The handler is attached at load, so text set on the lyrics box before this point
                // raises no event.
                TxtLyrics.TextChanged += TxtLyrics_TextChanged;
                // The lyrics tab is selected first; a version view below overrides it with tab 4.
                if (_ShowLyrics)
                {
                    MainWinTab.SelectedIndex = 2;
}

                // With a song and a version view requested, the window opens on tab 4 with all
                // tabs left enabled.
                if (_ShowVersion && _Song != null)
                {

                    MainWinTab.SelectedIndex = 4;
                }
                else if (_ShowVersion)
                {
                    // Without a song, tab 4 is selected first and is then replaced by tab 1 when a
                    // version record is present.
                    MainWinTab.SelectedIndex = 4;
                    if (_ShowVersion && _SelectedVersionSong != null)
                    {
                        VersionSongTitle.Visibility = Visibility.Visible;
                        // Underscores are doubled because a single underscore in WPF Label content
                        // marks an access key and is not displayed. "Rain_v2.mp3" therefore shows
                        // as written.
                        VersionTitleLable.Content = _SelectedVersionSong.FileName.ToString().Replace("_", "__"); 
                        // Tab 1 is selected on every pass, and each generated tab is enabled only
                        // if its index is 1. The result is that only tab 1 is selected and usable.
                        for (int i = 0; i < MainWinTab.Items.Count; i++)
                        {
                            MainWinTab.SelectedIndex = 1;
                            var tabItem = MainWinTab.ItemContainerGenerator.ContainerFromIndex(i) as TabItem;
                            if (tabItem != null)
                            {
                                // Tabs whose container is not generated yet return null and are
                                // skipped, so they keep their current enabled state.
                                tabItem.IsEnabled = i == 1;
                            }
                        }
                    }


                }

                // The device lists and recording controls load last, after the tab choice.
                LoadInputDevices();
                LoadOutputDevices();
                UpdateRecordControls();


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills CmbMic and InputDevices with the active capture devices. A placeholder sits at
        /// index 0, and the device whose FriendlyName equals config.DefaultMic is selected.
        /// Exceptions are swallowed, leaving whatever the lists held.
        /// </summary>
        private void LoadInputDevices()
        {
            try
            {
                // The saved microphone is matched by display name, so a renamed device no longer
                // matches.
                var selectedMic = config.DefaultMic;
                // The enumerator result is disposed at the end of the using block, after the
                // device objects have been added to both lists.
                using (var devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
                {
                    // With no active capture devices, the method returns before clearing, so
                    // earlier list contents remain.
                    if ((devices == null) || (!devices.Any()))
                        return;

                    // Both lists are cleared together, so InputDevices and the combo box stay in
                    // step, apart from the placeholder entry.
                    InputDevices.Clear();
                    CmbMic.Items.Clear();
                    // The placeholder takes index 0, so each device's combo index is one more than
                    // its index in InputDevices.
                    CmbMic.Items.Add("Select input device");
                    bool isSelected = false;
                    foreach (var device in devices)
                    {
                        InputDevices.Add(device);
                        CmbMic.Items.Add(device);

                        // Once a device matches, isSelected stays true and later devices do not
                        // reset the selection.
                        if (device.FriendlyName == selectedMic)
                        {
                            CmbMic.SelectedItem = device;
                            isSelected = true;
                        }
                        else if (!isSelected)
                        {
                            // Until a match is found the placeholder stays selected. If no device
                            // matches, the placeholder remains the final selection.
                            CmbMic.SelectedItem = CmbMic.Items[0];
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
