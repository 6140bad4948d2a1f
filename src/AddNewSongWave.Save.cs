/*
 * Finishes the add-song dialog by saving the entered song details, reloading the waveform view,
 * trimming quiet audio from the end of a recording, and toggling a busy overlay. BtnSave_Click
 * stops main-window playback and refuses to run during a recording. It validates the title, then
 * for a new recording passes the temporary file to ConvertWaveToMp3 with a target in the song
 * folder. It then copies the form fields into the shared _Song, writes it to the SQLite store,
 * looks up its id and adds it to config._Songs. _Song.FilePath is first read as the recording's
 * source path and then overwritten with the final path, so its meaning changes partway through the
 * save.
 */
using CSCore.Codecs.WAV;
using Microsoft.Win32;
using MusicApp.Converters;
using MusicApp.Models;
using NAudio.Lame;
using NAudio.Utils;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicApp
{
    /// <summary>
    /// Handles adding songs to the database either by recording a new song or by importing an existing one.
    /// </summary>
    public partial class AddNewSongWave : Window
    {
        /// <summary>
        /// Recording section options
        /// </summary>
        private enum RecordingSectionOptions
        {
            RecordSong,                     // For recording a song
            AddExistingSong,                // For adding an existing song from the device
            SaveDetailsOnly,                // For saving song details without a song file
        }
        #region Event Handlers
        /// <summary>
        /// Saves the song details to the database, including the title, style, tempo, rating, and recording status.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Called before any check, so playback in the main window stops even when the save
                // is later refused.
                _MainWin.MusicPlayControl.Closesong(sender, e);

                // Clearing the record option makes every later RadioRecordSong check take the
                // non-recording path: no conversion, and "No" as the default recording status.
                if (RadioWithoutSongFile.IsChecked == true)
                {
                    RadioRecordSong.IsChecked = false;
                }

                // Either flag blocks the save, so an enabled Stop button counts as recording even
                // when _IsRecording is false.
                if (_IsRecording || BtnStop.IsEnabled)        // Checking if already recording
                {
                    string content = "Song is being recorded, please stop recording to proceed.";
                    await ShowDialogMessage(new YesNoMsgBox("Recording", content, false, false, false, false, false, false));
                    return;
                }

                bool isSongPathSuccess = false;
                var songPath = "";
                // Checking for invalid song title index
                if (await CheckForInvalidSongTitle())
                {
                    return;
                }
                // Stays false unless the record branch runs, so the missing-file check below
                // applies only to new recordings.
                var newFileSaved = false;            // For Weather file is saved again - used for new recordings
                if (RadioRecordSong.IsChecked == true) // User is recording a new song
                {
                    newFileSaved = true;        // Trying to save last recording
                    // Conversion errors are swallowed; isSongPathSuccess stays false and the check
                    // below shows the no-file message.
                    try
                    {
                        var originalFile = _Song.FilePath;
                        // The target is named after the trimmed title, e.g. " Blue Sky " becomes
                        // "Blue Sky.mp3" in AppInfo.AppSongDir.
                        string newSaveFile = Path.Combine(AppInfo.AppSongDir, TxtSongTitle.Text.Trim() + ".mp3");
                        if (ConvertWaveToMp3(originalFile, newSaveFile))
                        {
                            // Success needs both a true result from the converter and a non-empty
                            // output file; only then is the temp folder cleared, so a failed
                            // attempt leaves the recording in place.
                            if (File.Exists(newSaveFile) && new FileInfo(newSaveFile).Length > 0)
                            {
                                isSongPathSuccess = true;
                                songPath = newSaveFile;
                                Utility.ClearTmpFolder();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (RadioWithoutSongFile.IsChecked == true)
                {
                    newFileSaved = false;
                }
                // Re-checks any non-empty songPath; an empty path leaves isSongPathSuccess
                // unchanged.
                if (!string.IsNullOrEmpty(songPath))
                {
                    if (File.Exists(songPath) && new FileInfo(songPath).Length > 0)
                    {
                        isSongPathSuccess = true;
                    }
                }

                if (newFileSaved && !isSongPathSuccess)       // Song file path not updated
                {
                    string content = "Please create a new song recording or Select an existing song file to save song details." + Environment.NewLine + Environment.NewLine + "Or select 'Save details without Song File'."; 
                    await ShowDialogMessage(new YesNoMsgBox("No Song File!",
                        content,
                        false, false, false, false, false, false));
                    return;
                }

                // Combo indices are stored as they are, except the rating, which is mapped through
                // Utility.GetRatingValue.
                _Song.FileName = TxtSongTitle.Text;
                _Song.Style = CmbStyle.Text;
                _Song.Tempo = CmbTempo.SelectedIndex;
                _Song.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                _Song.CompletedStatus = CmbCompleteStatus.SelectedIndex;

                if (RadioRecordSong.IsChecked == true)
                {
                    // Index 0 is replaced by a default looked up in Utility.RecordStatus: "Voice
                    // Memo" for a new recording, "No" otherwise.
                    if (CmbRecordStatus.SelectedIndex == 0)
                    {
                        _Song.RecordingStatus = Utility.RecordStatus.IndexOf("Voice Memo");
                    }
                    else
                    {
                        _Song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    }
                }
                else
                {
                    if (CmbRecordStatus.SelectedIndex == 0)
                    {
                        _Song.RecordingStatus = Utility.RecordStatus.IndexOf("No");
                    }
                    else
                    {
                        _Song.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    }
                }
                _Song.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                _Song.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                _Song.Comments = TxtComments.Text;
                // Replaces the temporary recording path read earlier; from here FilePath holds the
                // saved mp3 path or an empty string.
                _Song.FilePath = songPath;
                // Lyrics are stored as HTML converted from the RichTextBox's XAML content.
                string _richtextbox = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                _Song.Lyrics = _richtextbox;
                // DateImported and LastEdited are cleared and DateRecorded is set to now, marking
                // the song as created in this dialog.
                _Song.DateImported = null;
                _Song.LastEdited = null;
                _Song.DateRecorded = DateTime.Now;
                _Song.IsEnabled = true;
                _Song.UpdateLyricsTitle();

                // When AddSongDetails returns false nothing else happens: the dialog stays open
                // and no message is shown.
                if (await config._SqliteManager.AddSongDetails(_Song))
                {
                    var musicData = config._SqliteManager.GetDataFrommusictable();

                    // The id is recovered by matching FileName in the reloaded table, and the
                    // first match wins. If no row matches, FirstOrDefault gives null and reading
                    // SongId throws, which the outer catch turns into DialogResult false.
                    var songId = musicData.ToList().FirstOrDefault(x => x.FileName == _Song.FileName).SongId;
                    _Song.SongId = songId;
                    config._Songs.Add(_Song);
                    _MainWin.SongView?.UpdateDisplaySongList();
                    // Unregistered copies count each saved song and persist the new count through
                    // SetLicenseData.
                    if (config.IsRegistered == false)
                    {
                        config.FreeSongCount++;
                        config.SetLicenseData();
                    }

                    PlaybackBtnController(false, true, true);

                    string content = "Song details saved successfully.";
                    await ShowDialogMessage(new YesNoMsgBox("Song Details Saved",
                        content,
                        false, false, true, false, false, false));
                    // Records whether a real file was saved; setting DialogResult then closes the
                    // dialog with a success result.
                    hasValidSongFile = isSongPathSuccess;
                    DialogResult = true;
                }
            }
            catch (Exception)
            {
                // Any exception in the save closes the dialog with a false result, even if the
                // database write already happened.
                DialogResult = false;
            }
        }
        /// <summary>
        /// Starts playback and pauses it again without splitting the audio.
        /// </summary>
        private async void ResetPlayback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The no-split flag is raised only around the two handler calls below and is
                // lowered afterwards.
                _IsDontSplitAudio = true;
                // A new Button whose Content is "BtnPlay" serves as the sender for both handler
                // calls.
                Button playButton = new Button();
                playButton.Content = "BtnPlay";
                // Playing and then pausing straight away leaves playback in a paused state.
                BtnPlay_Click(playButton, e);
                BtnListenPause_Click(playButton, e);
                _IsDontSplitAudio = false;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Methods for waveform display
        /// <summary>
        /// Load waveform display after delay
        /// </summary>
        public async Task LoadFileAndWaveAfterDelayAsync()
        {
            try
            {
                // Show the waveform display if the song file exists
                if (File.Exists(_Song.FilePath))
                {
                    // The reader is disposed before the waveform is drawn, so the file is not held
                    // open during drawing.
                    double durationInSeconds = 0;

                    using (var reader = new AudioFileReader(_Song.FilePath))
                    {
                        durationInSeconds = reader.TotalTime.TotalSeconds;
                    }

                    // Kept in a field so the playback controls can use the length without
                    // reopening the file.
                    _durationInSeconds = durationInSeconds; // Store for playback controls

                    // Load the file and draw the waveform
                    var samples = GetWaveformSamples(_Song.FilePath);
                    DrawWaveform(samples, durationInSeconds);

                    TxtCurrentPosition.Text = "00:00:00";

                    TimeSpan duration = TimeSpan.FromSeconds(durationInSeconds);
                    // Shown as hours:minutes:seconds, e.g. 3725.4 s gives 01:02:05. Whole days are
                    // not shown, so 25 hours would display as 01.
                    TxtTotalLength.Text = $"{duration.Hours:D2}:{duration.Minutes:D2}:{duration.Seconds:D2}";
                }
                else
                {
                    // Clear the waveform if the file doesn't exist
                    WaveformCanvas.Children.Clear();
                    // With no file, the canvas is cleared and DrawWaveform gets no samples and
                    // zero length.
                    DrawWaveform(null, 0);
                    TxtTotalLength.Text = "00:00:00";
                    _durationInSeconds = 0; // Reset duration
                }
                // Enable or disable the Play button based on whether the song file exists
                BtnPlay.IsEnabled = File.Exists(_Song.FilePath);
                BtnRecord.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region Methods for trimming the end of the recording
        /// <summary>
        /// Trims the end of the recording if needed.
        /// </summary>
        /// <param name="filePath">Song file path</param>
        private async Task TrimEndOfRecording(string filePath)
        {
            try
            {
                // The player is cleaned up and disposed before the file is read and replaced on
                // disk.
                _musicPlayer.CleanupPlayback();
                _musicPlayer.Dispose();
                // The temporary output sits beside the source, e.g. "a.wav" becomes "a.wav.tmp".
                string trimmedPath = filePath + ".tmp";

                WaveFormat originalFormat;
                List<float> audioSamples = new List<float>();

                // AudioFileReader yields float samples interleaved across channels, and the whole
                // file is buffered in memory.
                using (var reader = new AudioFileReader(filePath))
                {
                    originalFormat = reader.WaveFormat;
                    float[] buffer = new float[1024];
                    int read;

                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i++)
                            audioSamples.Add(buffer[i]);
                    }
                }

                // An empty file is left untouched.
                if (audioSamples.Count == 0)
                    return;

                // Detect true silence
                int lastNonSilent = -1;
                // Scans back from the end for the last sample whose magnitude is above 0.008,
                // treating anything quieter as silence.
                for (int i = audioSamples.Count - 1; i >= 0; i--)
                {
                    if (Math.Abs(audioSamples[i]) > 0.008f)
                    {
                        lastNonSilent = i;
                        break;
                    }
                }

                // If every sample is quiet (-1), or only the first one is loud, the file is not
                // rewritten.
                if (lastNonSilent > 0)
                {
                    // Keeps SampleRate × 0.1 samples past the last loud one, e.g. 4410 at 44100
                    // Hz, clamped to the total. Because samples are interleaved, stereo keeps only
                    // about 0.05 s.
                    int trimEnd = Math.Min(lastNonSilent + (int)(originalFormat.SampleRate * 0.1), audioSamples.Count);

                    // The writer uses the reader's format, which for AudioFileReader is IEEE
                    // float, so the output is a float wave file.
                    using (var writer = new WaveFileWriter(trimmedPath, originalFormat))
                    {
                        for (int i = 0; i < trimEnd; i++)
                            writer.WriteSample(audioSamples[i]);
                    }

                    if (File.Exists(trimmedPath))
                    {
                        // File.Replace with no backup puts the trimmed file in place of the
                        // original and removes the .tmp file.
                        File.Replace(trimmedPath, filePath, null);
                        
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Shows or hides the overlay grid based on the specified parameter.
        /// </summary>
        /// <param name="enable">True to show the overlay, false to hide it</param>
        /// <returns>True if the overlay was updated, otherwise false</returns>
        private async Task<bool> ShowOverlay(bool enable)
        {
            try
            {
                // Mouse.OverrideCursor sets the wait cursor for the whole application until it is
                // reset to null.
                if (enable)
                {
                    OverlayGrid.Visibility = Visibility.Visible;
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    OverlayGrid.Visibility = Visibility.Collapsed;
                    Mouse.OverrideCursor = null;
                }
                // The method contains no await, so it finishes synchronously and returns false
                // only if setting the overlay or cursor throws.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
