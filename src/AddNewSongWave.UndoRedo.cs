/*
 * Edits a song's recorded WAV file in the waveform window and keeps a one-level undo and redo for
 * those edits. A destructive edit first calls SaveUndoStateAsync, which copies the song file to
 * the undo backup path. Undo and Redo each copy the current file into the opposite backup before
 * restoring their own, so the two can alternate. All of these paths share _Song.FilePath,
 * _musicPlayer and the _canUndo/_canRedo flags. The player is stopped before the file is
 * overwritten, then the waveform is redrawn and a new player is opened. The punch-in/out and split
 * check boxes are kept mutually exclusive, and marker positions use negative values to mean unset.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CSCore.CoreAudioAPI;
using NAudio.Wave;
using MusicApp.Models;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Linq;
using Newtonsoft.Json;
using MaterialDesignThemes.Wpf;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;

namespace MusicApp
{
    public partial class AddNewSongWave : Window
    {
        /// <summary>
        /// Copies inPath to outPath from secondsToSkip onward. The skip is rounded down to a whole
        /// frame so channels stay in order. For example, with a 32-bit stereo format a frame is 4*2
        /// = 8 bytes and a 44100 Hz rate gives 352800 bytes per second. Skipping 0.0001 s gives 35
        /// bytes, which rounds down to 32.
        /// </summary>
        private void TrimWavFile(string inPath, string outPath, double secondsToSkip)
        {
            using (var reader = new AudioFileReader(inPath))
            {
                using (var writer = new WaveFileWriter(outPath, reader.WaveFormat))
                {
                    int bytesPerSample = (reader.WaveFormat.BitsPerSample / 8) * reader.WaveFormat.Channels;
                    long bytesToSkip = (long)(reader.WaveFormat.AverageBytesPerSecond * secondsToSkip);
                    bytesToSkip -= bytesToSkip % bytesPerSample;

                    reader.Position = bytesToSkip;

                    // The buffer holds 1024 frames, which is 8192 bytes in the stereo float
                    // example, so each read also ends on a frame boundary.
                    byte[] buffer = new byte[1024 * bytesPerSample];
                    int bytesRead;

                    while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier highlight with one rectangle spanning the selection, whichever end
        /// was set first. For example, with a start of 30 s, an end of 10 s, a 60 s duration and a
        /// 600 px canvas, the rectangle's left edge is 100 px and its width is 300 - 100 = 200 px.
        /// </summary>
        private void DrawSelectionRectangle()
        {
            // Clear any existing selection rectangles
            if (selectionRectangle != null && WaveformCanvas.Children.Contains(selectionRectangle))
            {
                WaveformCanvas.Children.Remove(selectionRectangle);
            }

            // Calculate positions
            double startPositionPixels = (Math.Min(selectionStartTime, selectionEndTime) / _durationInSeconds) * WaveformCanvas.ActualWidth;
            double selectionWidth = Math.Abs((Math.Max(selectionStartTime, selectionEndTime) / _durationInSeconds) * WaveformCanvas.ActualWidth - startPositionPixels);

            // Create and configure rectangle
            selectionRectangle = new System.Windows.Shapes.Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(80, 100, 149, 237)), // semi-transparent blue
                Width = selectionWidth,
                Height = WaveformCanvas.ActualHeight
            };

            // Position the rectangle
            Canvas.SetLeft(selectionRectangle, startPositionPixels);
            Canvas.SetTop(selectionRectangle, 0);

            // Add rectangle to canvas
            WaveformCanvas.Children.Add(selectionRectangle);
        }

        /// <summary>
        /// Delete or Backspace cuts the selected range, but only while a selection rectangle is
        /// shown. The undo snapshot is awaited before the cut, so the backup holds the uncut audio.
        /// </summary>
        private async void AddNewSoneWave_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                if (selectionRectangle != null)
                {
                    // Get the start and end times for selection
                    double startTime = Math.Min(selectionStartTime, selectionEndTime);
                    double endTime = Math.Max(selectionStartTime, selectionEndTime);

                    // The take is saved for Undo before the cut, as before a recording
                    await SaveUndoStateAsync();

                    // Delete the selected audio section
                    DeleteAudioSection(startTime, endTime);

                    // Clear the selection rectangle
                    WaveformCanvas.Children.Remove(selectionRectangle);
                    selectionRectangle = null;
                }
            }
        }

        /// <summary>
        /// Removes the range from startTime to endTime by copying the audio before and after it
        /// into a temporary WAV, then swapping that file in for the song. Any failure is shown in a
        /// message box.
        /// </summary>
        private void DeleteAudioSection(double startTime, double endTime)
        {
            try
            {
                string inFileName = _Song.FilePath;
                // The temporary file sits in the song's own folder, which keeps it on the same
                // volume for File.Replace.
                string outFileName = Path.Combine(Path.GetDirectoryName(inFileName), "tmpRecording_deleted.wav");

                // 1. Stop and cleanup the player
                if (_musicPlayer != null)
                {
                    try
                    {
                        _musicPlayer.Stop();
                        _musicPlayer.CleanupPlayback();
                        _musicPlayer.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    // The field is cleared even if stopping throws, so later steps never reuse a
                    // disposed player.
                    _musicPlayer = null;
                }

                // Give Windows time to fully release the file handle
                System.Threading.Thread.Sleep(100);

                // 2. Cut the selected section out of the audio
                using (var reader = new AudioFileReader(inFileName))
                using (var writer = new WaveFileWriter(outFileName, reader.WaveFormat))
                {
                    // Calculate byte positions
                    int bytesPerSecond = reader.WaveFormat.AverageBytesPerSecond;
                    // Seconds are turned into byte offsets and then rounded down to a BlockAlign
                    // multiple. For example, with 352800 bytes per second and a block of 8, a
                    // range from 2.0 s to 3.5 s becomes bytes 705600 to 1234800, so the result is
                    // 1.5 s shorter.
                    int startBytePos = (int)(startTime * bytesPerSecond);
                    int endBytePos = (int)(endTime * bytesPerSecond);
                    int blockAlign = reader.WaveFormat.BlockAlign;

                    // Align to block boundaries
                    startBytePos = (startBytePos / blockAlign) * blockAlign;
                    endBytePos = (endBytePos / blockAlign) * blockAlign;

                    // Copy first part
                    reader.Position = 0;
                    byte[] buffer = new byte[1024];
                    // The first loop copies exactly startBytePos bytes from the beginning. Each
                    // read is cut down to a whole number of blocks, and the loop stops if a block
                    // is larger than the buffer or the reader runs dry.
                    int bytesToRead = startBytePos;

                    while (bytesToRead > 0)
                    {
                        int readSize = Math.Min(buffer.Length, bytesToRead);
                        readSize = (readSize / blockAlign) * blockAlign;
                        if (readSize == 0) break;

                        int bytesRead = reader.Read(buffer, 0, readSize);
                        if (bytesRead == 0) break;
                        writer.Write(buffer, 0, bytesRead);
                        bytesToRead -= bytesRead;
                    }

                    // Copy second part
                    reader.Position = endBytePos;
                    while (reader.Position < reader.Length)
                    {
                        int readSize = buffer.Length;
                        readSize = (readSize / blockAlign) * blockAlign;
                        if (readSize == 0) break;

                        int bytesRead = reader.Read(buffer, 0, readSize);
                        if (bytesRead == 0) break;
                        writer.Write(buffer, 0, bytesRead);
                    }
                }

                // Give Windows time to release file handles
                System.Threading.Thread.Sleep(100);

                // 3. Replace the original file
                // Replace swaps the cut file in for the original in one step, so a failure here
                // leaves the original song in place.
                File.Replace(outFileName, inFileName, null);

                // 4. Update the waveform
                using (var reader = new AudioFileReader(inFileName))
                {
                    // The duration is read again from the shortened file, so later pixel and
                    // marker maths use the new length.
                    _durationInSeconds = reader.TotalTime.TotalSeconds;
                    List<float> samples = GetWaveformSamples(inFileName);
                    DrawWaveform(samples, _durationInSeconds);
                }

                // 5. Reinitialize the player
                _musicPlayer = new MusicPlayer();
                if (_MMDevice != null)
                {
                    _musicPlayer.Open(_Song.FilePath, _MMDevice);
                    _musicPlayer.Volume = 100;
                }
            }
            catch (Exception ex)
            {
                // The player was released in step 1; a fresh one opens the song on the next Play.
                if (_musicPlayer == null) _musicPlayer = new MusicPlayer();
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// The slider scales only the waveform's height (amplitude), not its time axis. The null
        /// check covers the handler running before the transform is assigned.
        /// </summary>
        private void WaveformZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (WaveformScaleTransform != null)
            {
                WaveformScaleTransform.ScaleY = e.NewValue;
            }
        }

        /// <summary>
        /// Only sets the existing player's volume to 100; it does nothing when there is no player.
        /// </summary>
        private void InitializeAudioBuffer()
        {
            try
            {
                // Reset the player to full volume
                if (_musicPlayer != null)
                {
                    _musicPlayer.Volume = 100;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes originalFilePath hold the newest take. newRecord is preferred over mergedRecord,
        /// and the target is deleted first because File.Copy without overwrite fails on an existing
        /// file. Temp files in outputFolder are then cleaned up and a backup copy is made. Any
        /// exception is swallowed, so a failure partway through can leave only some of these steps
        /// done.
        /// </summary>
        private void PrepareAudioFileForPlayback(string outputFolder, string originalFilePath, string duplicateFilePath, string newRecord, string mergedRecord)
        {
            try
            {
                // Determine which file has the latest content
                if (File.Exists(newRecord))
                {
                    if (File.Exists(originalFilePath))
                    {
                        File.Delete(originalFilePath);
                    }
                    File.Copy(newRecord, originalFilePath);
                }
                else if (File.Exists(mergedRecord))
                {
                    if (File.Exists(originalFilePath))
                    {
                        File.Delete(originalFilePath);
                    }
                    File.Copy(mergedRecord, originalFilePath);
                }

                // Clean up temp artifacts
                CleanupTempArtifacts(outputFolder);

                // Create a backup copy in case we need it
                if (File.Exists(originalFilePath))
                {
                    File.Copy(originalFilePath, duplicateFilePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaving punch-in/out mode re-enables Split, clears all three punch flags and sets both
        /// markers to -1 (unset). The markers are then redrawn for that state.
        /// </summary>
        private void PunchInOutCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SplitCheckBox.IsEnabled = true;
                _startMarkerPositionSeconds = -1;
                _endMarkerPositionSeconds = -1;
                isPunchInOutMode = false;
                isPunchInOutRecording = false;
                isWaitingForPunchInStart = false;

                UpdateStartMarkerPosition();
                UpdateEndMarkerPosition();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Punch-in/out and Split exclude each other, so Split is unchecked and disabled here. The
        /// backward-button handler is called directly with null sender and arguments, so that
        /// handler must not rely on them.
        /// </summary>
        private void PunchInOutCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SplitCheckBox != null)
                {
                    if (SplitCheckBox.IsChecked == true)
                    {
                        SplitCheckBox.IsChecked = false; // Uncheck SplitCheckBox if PunchInOutCheckBox is checked
                    }
                    SplitCheckBox.IsEnabled = false;
                    BtnBackward_Click(null, null);
                }

                isPunchInOutMode = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A negative saved position means nothing was saved, and a zero duration leaves the marker
        /// alone. Otherwise the position is clamped into the playable range; for example, 75 s
        /// saved against a 60 s duration restores to 60 s.
        /// </summary>
        private void RestoreInsertMarkerPosition()
        {
            if (_savedInsertPositionSeconds < 0) return;

            double effectiveDuration = GetEffectiveDurationSeconds();
            if (effectiveDuration <= 0) return;

            // Clamp to valid range and restore
            _insertStartPositionSeconds = Math.Max(0, Math.Min(effectiveDuration, _savedInsertPositionSeconds));
            UpdateInsertMarkerPosition();
        }

        /// <summary>
        /// Disabled buttons are dimmed to half opacity rather than restyled, so theme styles stay
        /// untouched.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            // Only control enabled state, don't change style
            if (BtnUndo != null) BtnUndo.IsEnabled = _canUndo;
            if (BtnRedo != null) BtnRedo.IsEnabled = _canRedo;

            // Only change opacity, not the style resource
            if (BtnUndo != null) BtnUndo.Opacity = _canUndo ? 1.0 : 0.5;
            if (BtnRedo != null) BtnRedo.Opacity = _canRedo ? 1.0 : 0.5;
        }

        /// <summary>
        /// Takes the undo snapshot before an edit. A new edit discards any redo, and the backup is
        /// overwritten each time, so only one level is kept. _undoHadFile records whether the song
        /// existed, so Undo can delete a file the edit created.
        /// </summary>
        private async Task SaveUndoStateAsync()
        {
            try
            {
                _canUndo = true;
                _canRedo = false;
                if (File.Exists(_Song.FilePath))
                {
                    _undoHadFile = true;
                    // The copy runs off the UI thread so a large WAV does not freeze the window.
                    await Task.Run(() => File.Copy(_Song.FilePath, _undoBackupPath, true));
                }
                else
                {
                    _undoHadFile = false;
                }

                UpdateUndoRedoButtons();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves the current file as the redo snapshot, stops playback so the file can be
        /// overwritten, then restores the undo backup. Undo is then cleared.
        /// </summary>
        private async void Undo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_canUndo) return;
                // before undoing, snapshot current state to enable Redo
                _canRedo = true;
                if (File.Exists(_Song.FilePath))
                {
                    _redoHadFile = true;
                    await Task.Run(() => File.Copy(_Song.FilePath, _redoBackupPath, true));
                }
                else
                {
                    _redoHadFile = false;
                }

                StopSong(false);

                // If there was no file when the snapshot was taken, undoing means removing the
                // song file entirely.
                await Task.Run(() =>
                {
                    if (_undoHadFile && File.Exists(_undoBackupPath))
                    {
                        // Restore previous file
                        File.Copy(_undoBackupPath, _Song.FilePath, true);
                    }
                    else
                    {
                        // No previous file = recording never existed
                        if (File.Exists(_Song.FilePath))
                        {
                            File.Delete(_Song.FilePath);
                        }
                    }
                });

                _canUndo = false; // one-level Undo only

                // Reload waveform/player for the new state
                await ReloadWaveformAfterUndoRedo();

                // Update button visuals
                UpdateUndoRedoButtons();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirrors Undo: the current file becomes the undo snapshot and the redo backup is
        /// restored, so one undo and one redo can alternate indefinitely. Any exception is
        /// swallowed and leaves the flags as they were at that point.
        /// </summary>
        private async void Redo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_canRedo) return;
                // before redoing, snapshot current state to enable Undo
                _canUndo = true;
                if (File.Exists(_Song.FilePath))
                {
                    _undoHadFile = true;
                    await Task.Run(() => File.Copy(_Song.FilePath, _undoBackupPath, true));
                }
                else
                {
                    _undoHadFile = false;
                }

                StopSong(false);

                await Task.Run(() =>
                {
                    if (_redoHadFile && File.Exists(_redoBackupPath))
                    {
                        File.Copy(_redoBackupPath, _Song.FilePath, true);
                    }
                    else
                    {
                        if (File.Exists(_Song.FilePath))
                        {
                            File.Delete(_Song.FilePath);
                        }
                    }
                });

                _canRedo = false;

                await ReloadWaveformAfterUndoRedo();

                UpdateUndoRedoButtons();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Redraws the waveform from the restored file and opens a fresh player on it. Any error is
        /// swallowed, leaving the display as it was.
        /// </summary>
        private async Task ReloadWaveformAfterUndoRedo()
        {
            try
            {
                if (_musicPlayer != null)
                {
                    // Close current playback first
                    _musicPlayer.Stop();
                    _musicPlayer.CleanupPlayback();
                }

                // Reload waveform
                List<float> samples = GetWaveformSamples(_Song.FilePath);
                // The stored length is recomputed only when it is 1 second or less, rounding up;
                // for example, 12.2 s becomes 13.
                if (_Song.SongLengthInSec <= 1)
                {
                    _Song.SongLengthInSec = (int)Math.Ceiling(GetAudioLengthFromFile(_Song.FilePath).TotalSeconds);
                }

                DrawWaveform(samples, _Song.SongLengthInSec);

                // Recreate player
                if (_MMDevice != null)
                {
                    _musicPlayer = new MusicPlayer();
                    _musicPlayer.Open(_Song.FilePath, _MMDevice);
                    _musicPlayer.Volume = 100;

                    // Update total time display
                    TimeSpan tsTotal = TimeSpan.FromSeconds(_Song.SongLengthInSec);
                    // The display shows hours, minutes and then seconds padded to three digits;
                    // for example, 75 seconds shows as 00:01:075. It is updated only when an
                    // output device exists.
                    TxtTotalLength.Text = string.Format("{0:D2}:{1:D2}:{2:D3}",
                        tsTotal.Hours, tsTotal.Minutes, tsTotal.Seconds);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
