/*
 * Edits the take recorded into the app's temp folder and drives the waveform view around it.
 * Pausing playback splits tmpRecording.wav at the shown position into _Part1/_Part2 files. The
 * append, merge and replace helpers pass the take between fixed-name temp files
 * (tmpRecordingDuplicate, tmpRecording_Marge, newtmpRecording) and write combined WAVs with
 * NAudio. Mouse handlers on the waveform canvas turn a pixel x into seconds as a share of the
 * canvas width, then move the playhead or the punch and insert markers. They leave the seek point
 * in shared fields (_pausedTime, _appendStartSeconds, _IsAppendAudio) for the next recording.
 * Lyric formatting, the rhyme window and waveform zoom handlers live here too.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using CSCore.SoundOut;
using MusicApp.Models;
using MusicApp.Views.RhymeView;
using NAudio.Lame;
using NAudio.MediaFoundation;
using NAudio.Wave;
using Path = System.IO.Path;
using PlaybackState = CSCore.SoundOut.PlaybackState;
namespace MusicApp
{
    /// <summary>
    /// Interaction logic for AddNewSongWave.xaml
    /// </summary>
    public partial class AddNewSongWave
    {
        /// <summary>
        /// Pauses playback and, unless _IsDontSplitAudio is set, splits tmpRecording.wav at the
        /// shown position into part files and then deletes the take. If the position text does not
        /// parse, or the take is missing, it returns before pausing.
        /// </summary>
        private async void BtnListenPause_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before the early returns, so the flag drops even when nothing else happens.
            _IsLisning = false;
            string strFilePath = AppInfo.AppDataTempDirPath;
            string filePath = Path.Combine(strFilePath, "tmpRecording.wav");
            string timeText = TxtCurrentPosition.Text;
            // The split point comes from the displayed text, truncated to whole seconds; for
            // example "00:01:05" gives 65.
            if (!TryParseTime(timeText, out int splitTimeSeconds))
            {
                return;
            }
            if (!File.Exists(filePath))
            {
                return;
            }
            try
            {
                _musicPlayer.Pause();
                // CurrentPosition keeps the text exactly as it read at the moment of pausing.
                CurrentPosition = TxtCurrentPosition.Text;
                Btnpushreocrding.Visibility = Visibility.Hidden;
                BtnPlay.Visibility = Visibility.Visible;

                // Stop smooth playhead animation completely
                PausePlayheadAnimation();

                // For Punch In/Out mode, we keep the original recording so that
                // the player and waveform remain aligned. Only split when we're
                // NOT in that mode.
                if (!_IsDontSplitAudio)
                {
                    TimeSpan totalTime;
                    TimeSpan currentTime;

                    // Both texts must parse as TimeSpan; if either fails, no split is made, but
                    // the take is still deleted below.
                    if (TimeSpan.TryParse(TxtTotalLength.Text, out totalTime) && TimeSpan.TryParse(TxtCurrentPosition.Text, out currentTime))
                    {
                        // If the current play position is not at the end, split.
                        if (totalTime != currentTime || totalTime > currentTime)
                        {
                            // An exception from SplitAudio lands in the empty catch below, which
                            // skips loadder(false) and the delete.
                            await loadder(true);
                            await SplitAudio(filePath, splitTimeSeconds);
                            await loadder(false);
                        }
                    }

                    // If SplitAudio chose to append, AppendAudio has already copied the take to
                    // tmpRecordingDuplicate.wav, so the audio survives this delete.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the smooth playhead timer and stores the pause point in _pausedTime. It prefers
        /// the player's live position over the displayed text.
        /// </summary>
        private void PausePlayheadAnimation()
        {
            // Stop any running animation on the playhead
            _smoothPlayheadTimer?.Stop();

            // Preserve current position when pausing
            if (_musicPlayer != null)
            {
                // Store current position in case we need to preserve it
                _pausedTime = _musicPlayer.Position;
            }
            else
            {
                // Parse from UI if no music player
                if (TimeSpan.TryParse(TxtCurrentPosition.Text, out var position))
                {
                    // If the text does not parse either, _pausedTime keeps whatever value it held
                    // before.
                    _pausedTime = position;
                }
            }
        }

        /// <summary>
        /// Parses the text with TimeSpan.Parse and truncates to whole seconds; "00:02:30.9" gives
        /// 150. Only a FormatException yields false. Other exceptions from TimeSpan.Parse, such as
        /// those for null or out-of-range text, reach the caller.
        /// </summary>
        private bool TryParseTime(string timeText, out int totalSeconds)
        {
            totalSeconds = 0;
            try
            {
                TimeSpan parsedTime = TimeSpan.Parse(timeText);
                totalSeconds = (int)parsedTime.TotalSeconds;
                return true;
            }
            catch (FormatException)
            {
                // Handle invalid time format
                return false;
            }
        }

        /// <summary>
        /// Splits the take at the playhead into _Part1 (from 0 to the split) and _Part2 (from the
        /// split to the end), next to the source file. The split point is a whole second, because
        /// the caller passes truncated seconds.
        /// </summary>
        private async Task SplitAudio(string filePath, int splitTimeSeconds)
        {
            // One reader serves both part writes. WritePartToFilePrecise resets Position to 0
            // before each write, so the two calls do not depend on each other's end position.
            using (var reader = new AudioFileReader(filePath))
            {
                // Truncated like the split point, so both compare in whole seconds: for a 10.7 s
                // take, a split at 10 counts as at the end and goes to AppendAudio instead of
                // splitting.
                int totalSeconds = (int)reader.TotalTime.TotalSeconds;

                // If the splitTimeSeconds is at or beyond the total length, append instead
                if (splitTimeSeconds >= totalSeconds)
                {
                    // With this flag set, AppendAudio takes its snapshot branch (copy the take to
                    // the Duplicate) rather than its merge branch.
                    _IsSplitAudio = true;
                    await AppendAudio();
                    return;
                }

                // Otherwise, perform the actual split
                string directory = Path.GetDirectoryName(filePath);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string extension = Path.GetExtension(filePath);

                // For a source such as temp/tmpRecording.wav this yields tmpRecording_Part1.wav
                // and tmpRecording_Part2.wav in the same folder. These are the names that
                // MergeAudio and SplitAudioForInsert use.
                string part1Path = Path.Combine(directory, $"{fileNameWithoutExtension}_Part1{extension}");
                string part2Path = Path.Combine(directory, $"{fileNameWithoutExtension}_Part2{extension}");

                // Split into two parts with the precise method.
                await WritePartToFilePrecise(reader, part1Path, 0, splitTimeSeconds);
                // The end is the untruncated total, so the fractional tail after the last whole
                // second also lands in Part2.
                await WritePartToFilePrecise(reader, part2Path, splitTimeSeconds, reader.TotalTime.TotalSeconds);

            }
        }

        /// <summary>
        /// Works like SplitAudio, but always writes into the temp folder under fixed names and
        /// first snapshots the source as tmpRecording_Base.wav. When the split point reaches the
        /// end, it only sets _IsAppendAudio and writes no parts, so part files from an earlier
        /// split stay in place.
        /// </summary>
        private async Task SplitAudioForInsert(string filePath, int splitTimeSeconds)
        {
            string directory = AppInfo.AppDataTempDirPath;

            string part1Path = Path.Combine(directory, "tmpRecording_Part1.wav");
            string part2Path = Path.Combine(directory, "tmpRecording_Part2.wav");
            string baseFilePath = Path.Combine(directory, "tmpRecording_Base.wav");


            using (var reader = new AudioFileReader(filePath))
            {
                int totalSeconds = (int)reader.TotalTime.TotalSeconds;

                // The Base copy is made before the end check, so it exists, overwritten, in both
                // the split and the append case.
                File.Copy(filePath, baseFilePath, true);


                // Whole-second comparison, as in SplitAudio; a 10.7 s take with a split at 10 is
                // treated as an append.
                if (splitTimeSeconds >= totalSeconds)
                {
                    _IsAppendAudio = true;
                    return;
                }

                // Split into two parts with the precise method.
                await WritePartToFilePrecise(reader, part1Path, 0, splitTimeSeconds);
                // The end here is the truncated total: for a 10.7 s take split at 4, Part2 covers
                // 4 s to 10 s.
                await WritePartToFilePrecise(reader, part2Path, splitTimeSeconds, totalSeconds);
            }
        }

        /// <summary>
        /// Seeks to the start and copies durationSeconds worth of bytes in one-second chunks,
        /// stopping early at end of stream. AudioFileReader yields 32-bit float, so 44.1 kHz stereo
        /// is 352800 bytes per second and 2 s copies 705600 bytes.
        /// </summary>
        private async Task WritePartToFile(AudioFileReader reader, string outputPath, int startTimeSeconds, int durationSeconds)
        {
            reader.CurrentTime = TimeSpan.FromSeconds(startTimeSeconds);

            var waveFormat = reader.WaveFormat;
            using (var writer = new WaveFileWriter(outputPath, waveFormat))
            {
                int bytesPerSecond = waveFormat.AverageBytesPerSecond;
                // Byte count grows linearly with duration at the reader's output byte rate.
                int bytesToCopy = durationSeconds * bytesPerSecond;
                byte[] buffer = new byte[bytesPerSecond];

                while (bytesToCopy > 0)
                {
                    int bytesToRead = Math.Min(bytesToCopy, buffer.Length);
                    int bytesRead = reader.Read(buffer, 0, bytesToRead);
                    // A zero read means the stream ended before the requested duration; the file
                    // then holds whatever was read.
                    if (bytesRead == 0)
                        break;

                    writer.Write(buffer, 0, bytesRead);
                    bytesToCopy -= bytesRead;
                }
            }
        }

        /// <summary>
        /// Turns seconds into byte offsets using AverageBytesPerSecond, rounds both down to a
        /// BlockAlign multiple so no sample frame is cut, then copies from startByte until the
        /// writer holds endByte minus startByte bytes. For example, with float stereo at 44.1 kHz
        /// (352800 B/s, block 8), 3 s to 5 s covers bytes 1058400 to 1764000.
        /// </summary>
        private async Task WritePartToFilePrecise(AudioFileReader reader, string outputPath, double startSeconds, double endSeconds)
        {
            // Position is a byte offset in the reader's output format, the same unit as startByte
            // and endByte below.
            reader.Position = 0; // Reset position to start

            int bytesPerSecond = reader.WaveFormat.AverageBytesPerSecond;
            long startByte = (long)(startSeconds * bytesPerSecond);
            long endByte = (long)(endSeconds * bytesPerSecond);

            // Ensure block alignment
            int blockAlign = reader.WaveFormat.BlockAlign;
            // Subtracting the remainder rounds down; an offset of 1058405 with block 8 becomes
            // 1058400.
            startByte -= (startByte % blockAlign);
            endByte -= (endByte % blockAlign);

            long bytesToWrite = endByte - startByte;
            // An empty or reversed range returns before the writer is created, so no output file
            // is written at all.
            if (bytesToWrite <= 0) return;

            // Seek to start position
            reader.Position = startByte;

            // Buffer for writing
            byte[] buffer = new byte[1024 * blockAlign];

            using (var writer = new WaveFileWriter(outputPath, reader.WaveFormat))
            {
                int bytesRead;
                // Reading stops at end of stream even if fewer bytes than requested were
                // available.
                while ((bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    // Check if we've written enough
                    long remainingBytes = bytesToWrite - writer.Length;
                    if (remainingBytes <= 0) break;

                    // Only write up to what we need
                    int bytesToWriteNow = (int)Math.Min(bytesRead, remainingBytes);
                    await writer.WriteAsync(buffer, 0, bytesToWriteNow);
                }
            }
        }

        /// <summary>
        /// Merges the parts into newtmpRecording.wav in the temp folder. MergeAudio catches its own
        /// exceptions, so failures inside it do not reach this message box.
        /// </summary>
        private async Task MergeButton_Click(object sender, RoutedEventArgs e)
        {
            string strFilePath = AppInfo.AppDataTempDirPath;
            string outputPath = Path.Combine(strFilePath, "newtmpRecording.wav");
            try
            {

                await MergeAudio(outputPath);


            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }



        }





        /// <summary>
        /// Writes Part1 followed by the current take into outputPath. The take is first copied to
        /// tmpRecording_Marge.wav, and that copy is what gets appended.
        /// </summary>
        public async Task MergeAudio(string outputPath)
        {

            try
            {
                string strFilePath = AppInfo.AppDataTempDirPath;
                string filePath = Path.Combine(strFilePath, "tmpRecording.wav");

                string part1Path = Path.Combine(strFilePath, "tmpRecording_Part1.wav");
                string newRecordPath = Path.Combine(strFilePath, "tmpRecording_Marge.wav");
                string part2Path = Path.Combine(strFilePath, "tmpRecording_Part2.wav");

                // If the take is missing, any Marge file from an earlier call is appended instead;
                // if there is none, opening it throws into the empty catch.
                if (File.Exists(filePath))
                {
                    File.Copy(filePath, newRecordPath, true);
                }


                // This reader only supplies the output format. AppendFile opens its own readers
                // for the actual samples.
                using (var reader = new WaveFileReader(part1Path))
                {
                    // Output takes Part1's format, and both inputs are written as samples
                    // converted to it.
                    using (var writer = new WaveFileWriter(outputPath, reader.WaveFormat))
                    {
                        // Order sets the layout: Part1 audio first, then the take.
                        await AppendFile(writer, part1Path);
                        await AppendFile(writer, newRecordPath);
                    }
                }
            }
            catch (Exception)
            {


            }
        }




        /// <summary>
        /// Works in two modes, keyed on tmpRecordingDuplicate.wav and _IsSplitAudio. When a
        /// Duplicate exists and the flag is false, the take moves to the Marge copy and
        /// newtmpRecording.wav is built as the trimmed Duplicate followed by that take. Otherwise
        /// the take is only snapshotted as the Duplicate and the flag is cleared, ready for the
        /// next call.
        /// </summary>
        public async Task AppendAudio()
        {



            string strFilePath = AppInfo.AppDataTempDirPath;


            string outputPath = Path.Combine(strFilePath, "newtmpRecording.wav");

            string filePath = Path.Combine(strFilePath, "tmpRecording.wav");

            string pasteFilePath = Path.Combine(strFilePath, "tmpRecordingDuplicate.wav");

            string newRecordPath = Path.Combine(strFilePath, "tmpRecording_Marge.wav");


            if (File.Exists(pasteFilePath) && _IsSplitAudio == false)
            {
                if (File.Exists(filePath))
                {
                    File.Copy(filePath, newRecordPath, true);
                }

                // After the copy the take exists only as tmpRecording_Marge.wav.
                Utility.RemoveFileIfExists(filePath);



                int sampleRate = 44100;
                int channels = 2;
                int bitsPerSample = 16;
                // Fixed 44.1 kHz 16-bit stereo PCM, so both inputs share one format whatever they
                // were recorded in: 44100 × 2 × 16 / 8 = 176400 bytes per second and a 4-byte
                // block.
                var targetWaveFormat = WaveFormat.CreateCustomFormat(
                    WaveFormatEncoding.Pcm,
                    sampleRate,
                    channels,
                    sampleRate * channels * bitsPerSample / 8,
                    channels * bitsPerSample / 8,
                    bitsPerSample
                    );
                using (var writer = new WaveFileWriter(outputPath, targetWaveFormat))
                {
                    try
                    {
                        // A trim failure is ignored and the untrimmed Duplicate is appended.
                        TrimTrailingSilence(pasteFilePath);
                    }
                    catch
                    {
                    }
                    // The earlier snapshot comes first, then the newest take.
                    await ConvertAndAppend(pasteFilePath, writer, targetWaveFormat);

                    await ConvertAndAppend(newRecordPath, writer, targetWaveFormat);
                }
            }
            else
            {
                // With no take on disk nothing changes, and _IsSplitAudio stays as it was,
                // including true when SplitAudio set it.
                if (File.Exists(filePath))
                {
                    Utility.RemoveFileIfExists(pasteFilePath);
                    File.Copy(filePath, pasteFilePath, true);
                    _IsSplitAudio = false;
                }

            }
        }

        /// <summary>
        /// Opens any file AudioFileReader can read, resamples it through Media Foundation to
        /// targetFormat, and streams 8 KB chunks into the shared writer. Calls in sequence on the
        /// same writer concatenate their audio.
        /// </summary>
        private async Task ConvertAndAppend(string inputPath, WaveFileWriter writer, WaveFormat targetFormat)
        {
            using (var reader = new AudioFileReader(inputPath))
            using (var resampler = new MediaFoundationResampler(reader, targetFormat))
            {
                // Highest resampler quality setting, chosen over speed.
                resampler.ResamplerQuality = 60;
                byte[] buffer = new byte[8192];
                int bytesRead;

                while ((bytesRead = resampler.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writer.Write(buffer, 0, bytesRead);
                    // Yields after each chunk so other queued work can run during long
                    // conversions.
                    await Task.Yield();
                }
            }
        }


        /// <summary>
        /// Starts a fresh cycle. It deletes the Duplicate, the merged output and the Marge copy,
        /// then snapshots the take as the new Duplicate and clears _IsSplitAudio. The next
        /// AppendAudio call then merges onto this take. Nothing happens if the take is missing.
        /// </summary>
        public async Task ReplaceAudio()
        {
            string strFilePath = AppInfo.AppDataTempDirPath;
            string outputPath = Path.Combine(strFilePath, "newtmpRecording.wav");

            string filePath = Path.Combine(strFilePath, "tmpRecording.wav");

            string pasteFilePath = Path.Combine(strFilePath, "tmpRecordingDuplicate.wav");
            string newRecordPath = Path.Combine(strFilePath, "tmpRecording_Marge.wav");

            if (File.Exists(filePath))
            {
                Utility.RemoveFileIfExists(pasteFilePath);
                Utility.RemoveFileIfExists(outputPath);
                Utility.RemoveFileIfExists(newRecordPath);

                File.Copy(filePath, pasteFilePath, true);
                _IsSplitAudio = false;
            }
        }

        /// <summary>
        /// Copies the samples, converted to the writer's format.
        /// </summary>
        private async Task AppendFile(WaveFileWriter writer, string inputPath)
        {
            // Reads float samples and lets WriteSamples convert them to the writer's format, 1024
            // samples at a time until the file ends.
            using (var reader = new AudioFileReader(inputPath))
            {
                float[] buffer = new float[1024];
                int samplesRead;

                while ((samplesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writer.WriteSamples(buffer, 0, samplesRead);
                }
            }
        }

        /// <summary>
        /// Closes the first open window hosting a RhymeViewMaster, then opens a new one at a fixed
        /// screen position, seeded with the trimmed lyric selection. Any error is swallowed.
        /// </summary>
        private void btnRhyme_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Window wnd in Application.Current.Windows)
                {
                    if (wnd != null && wnd.Content is RhymeViewMaster)
                    {
                        wnd.Close();
                        // Only the first match is closed before the loop stops.
                        break;
                    }
                }

                var selectedText = string.Empty;
                // An empty selection gives an empty string, so the view still opens with no seed
                // text.
                if (TxtLyrics.Selection != null)
                {
                    TextRange selectedTextRange = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    selectedText = selectedTextRange.Text.Trim();
                }

                Window window = new Window
                {
                    Title = "Rhyme View",
                    Content = new RhymeViewMaster(selectedText),
                    Width = 350,
                    Height = 640,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = 80,
                    Top = 170,
                    Icon = new BitmapImage(new Uri("pack://application:,,,/Images/AppIco.png"))
                };
                window.Show();
            }
            catch (Exception)
            {
            }
        }

        private void BtnSaveLyricsOnly_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Uses the built-in WPF toggle command on the rich text box; the catch rethrows unchanged.
        /// </summary>
        private void btnBoldText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleBold.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as bold, using the italic toggle command.
        /// </summary>
        private void btnItalicText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleItalic.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as bold, using the underline toggle command.
        /// </summary>
        private void btnUnderlineText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleUnderline.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Strikethrough has no built-in toggle here, so it is toggled by reading and writing
        /// TextDecorations on the selected range. An empty selection is skipped.
        /// </summary>
        private void btnStrikethroughText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null && TxtLyrics.Selection.Text.Length > 0)
                {
                    TextRange selectedText = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    // If the range reads as strikethrough, the decoration is cleared. Any other
                    // value, including the unset value returned for mixed formatting, leads to
                    // applying strikethrough.
                    if (selectedText.GetPropertyValue(Inline.TextDecorationsProperty) != null && selectedText.GetPropertyValue(Inline.TextDecorationsProperty).Equals(TextDecorations.Strikethrough))
                    {
                        selectedText.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    else
                    {
                        selectedText.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }
        /// <summary>
        /// Shows RhypeBtn only on the "Lyrics" tab when config.IsRegistered is true; on any other
        /// tab, or when not registered, it is hidden.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is TabControl tabControl && e.AddedItems.Count > 0)
                {
                    // The TabItem check drops selection events that bubble up from inner
                    // selectors, whose added items are not tabs.
                    if (e.AddedItems[0] is TabItem selectedTab)
                    {
                        // Headers that are not plain strings give null and leave the button
                        // unchanged.
                        string headerText = selectedTab.Header as string;

                        // Set the RhypeBtn visibility based on the selected tab
                        if (headerText != null && RhypeBtn != null)
                        {
                            if (config.IsRegistered == true)
                            {
                                if (headerText == "Lyrics")
                                {
                                    RhypeBtn.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    RhypeBtn.Visibility = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                RhypeBtn.Visibility = Visibility.Hidden;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Left-click handling depends on check order. Ctrl-click in insert mode with the split box
        /// checked places the insert marker. Otherwise Ctrl or Alt in punch mode places the start
        /// or end marker. Otherwise a drag begins on a nearby marker or on the playhead.
        /// </summary>
        private void WaveformCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_durationInSeconds > 0)
            {
                // If insert mode is active and Ctrl is pressed, set insert marker instead
                if (isInsertMode && SplitCheckBox != null)
                {
                    if (SplitCheckBox.IsChecked == true && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        var point = e.GetPosition(WaveformCanvas);
                        // Pixel to seconds: x = 300 on a 1200 px canvas with 80 s gives 0.25 × 80
                        // = 20 s. The floors stop a zero width or duration from breaking the
                        // division.
                        double effective = Math.Max(0.001, GetEffectiveDurationSeconds());
                        double ratio = point.X / Math.Max(1, WaveformCanvas.ActualWidth);
                        ratio = Math.Max(0.0, Math.Min(1.0, ratio));
                        double secs = effective * ratio;
                        BtnBackward_Click(null, null);
                        // Set the insert marker (this will also prevent playback beyond marker)
                        SetInsertMarker(secs);
                        // suppress subsequent capture handling similar to other markers
                        _suppressNextMouseLeftButtonUp = true;
                        isMouseDown = false;
                        try { WaveformCanvas.ReleaseMouseCapture(); } catch { }
                        return;
                    }
                }

                // Set Punch In/Out markers with Ctrl (start) or Alt (end) based on mode
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control || (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                {
                    if (PunchInOutCheckBox.IsChecked == true)
                    {
                        var point = e.GetPosition(WaveformCanvas);
                        double effective = Math.Max(0.001, GetEffectiveDurationSeconds());
                        double ratio = point.X / Math.Max(1, WaveformCanvas.ActualWidth);
                        ratio = Math.Max(0.0, Math.Min(1.0, ratio));
                        double secs = effective * ratio;
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        {
                            BtnBackward_Click(null, null);
                            SetStartMarker(secs);
                        }
                        else if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                        {
                            BtnBackward_Click(null, null);
                            SetEndMarker(secs);
                        }
                        // Suppress subsequent mouse-up handling so marker position isn't overridden
                        _suppressNextMouseLeftButtonUp = true;
                        isMouseDown = false;
                        try { WaveformCanvas.ReleaseMouseCapture(); } catch { }
                        return;
                    }
                }

                // isSelecting false separates this left-drag from a right-drag selection in the
                // move handler.
                isMouseDown = true;
                isSelecting = false;
                mouseDownPosition = e.GetPosition(WaveformCanvas);
                
                // Check if clicking on start marker
                if (IsNearMarker(mouseDownPosition, StartPositionMarker))
                {
                    _isDraggingStartMarker = true;
                    _isDraggingEndMarker = false;
                    WaveformCanvas.CaptureMouse();
                    return;
                }
                
                // Check if clicking on end marker
                if (IsNearMarker(mouseDownPosition, EndPositionMarker))
                {
                    _isDraggingEndMarker = true;
                    _isDraggingStartMarker = false;
                    WaveformCanvas.CaptureMouse();
                    return;
                }
                
                // Check if clicking on insert marker
                if (InsertPositionMarker != null && InsertPositionMarker.Visibility == Visibility.Visible && IsNearMarker(mouseDownPosition, InsertPositionMarker))
                {
                    _isDraggingInsertMarker = true;
                    _isDraggingStartMarker = false;
                    _isDraggingEndMarker = false;
                    WaveformCanvas.CaptureMouse();
                    return;
                }
                
                // Clears stale flags so the drag moves the playhead and not a marker from an
                // earlier press.
                _isDraggingStartMarker = false;
                _isDraggingEndMarker = false;
                _isDraggingInsertMarker = false;
                
                // start dragging the playhead
                WaveformCanvas.CaptureMouse();
            }
        }

        /// <summary>
        /// On release, a marker drag simply ends. Otherwise the release x becomes a seek target.
        /// With a player, SetPlaybackPositionFromSeconds clamps it to the track and any markers;
        /// without one, the preview display and saved positions are set directly.
        /// </summary>
        private void WaveformCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isMouseDown == true)
            {
                isMouseDown = false;
                WaveformCanvas.ReleaseMouseCapture();

                if (_isDraggingStartMarker || _isDraggingEndMarker || _isDraggingInsertMarker)
                {
                    _isDraggingStartMarker = false;
                    _isDraggingEndMarker = false;
                    _isDraggingInsertMarker = false;
                    return;
                }

                double mouseUpX = e.GetPosition(WaveformCanvas).X;
                // Uses _durationInSeconds and the raw width ratio, unlike the move handler's
                // clamped effective duration.
                double newPositionRatio = mouseUpX / WaveformCanvas.ActualWidth;
                double newTime = _durationInSeconds * newPositionRatio;

                if (_musicPlayer != null && _durationInSeconds > 0)
                {
                    SetPlaybackPositionFromSeconds(newTime);

                    // Track seek position so a recording started by clicking
                    // the waveform inserts at the intended position.
                    _appendStartSeconds = newTime;
                    _IsAppendAudio = true;

                    double playerLength = _musicPlayer?.Length.TotalSeconds > 0
                        ? _musicPlayer.Length.TotalSeconds
                        : _durationInSeconds;

                    if (_musicPlayer != null && _musicPlayer.PlaybackState == PlaybackState.Playing)
                        _musicPlayer.Play();

                    // A left click removes any right-drag selection rectangle.
                    if (selectionRectangle != null && WaveformCanvas.Children.Contains(selectionRectangle))
                    {
                        WaveformCanvas.Children.Remove(selectionRectangle);
                        selectionRectangle = null;
                    }
                }
                else
                {
                    // No active player — update preview time display and save position for next recording
                    double effectiveDuration = Math.Max(0.001, GetEffectiveDurationSeconds());
                    if (SliderSong != null)
                    {
                        SliderSong.Maximum = effectiveDuration;
                        SliderSong.Value = newTime;
                    }
                    // Shown as hh:mm:ss; 65.4 s displays as "00:01:05".
                    TxtCurrentPosition.Text = TimeSpan.FromSeconds(newTime).ToString(@"hh\:mm\:ss");
                    UpdatePlayheadPosition(newTime);

                    // Track seek position for new recording insertion
                    _pausedTime = TimeSpan.FromSeconds(newTime);
                    _appendStartSeconds = newTime;
                }
            }
        }

        /// <summary>
        /// A right-drag selects a time range; its start is the press x as a share of the canvas
        /// width times _durationInSeconds.
        /// </summary>
        private void WaveformCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_durationInSeconds > 0)
            {
                isMouseDown = true;
                isSelecting = true;
                mouseDownPosition = e.GetPosition(WaveformCanvas);
                selectionStartTime = (mouseDownPosition.X / WaveformCanvas.ActualWidth) * _durationInSeconds;
                // A press with no movement is a zero-length selection.
                selectionEndTime = selectionStartTime; // Initialize selectionEndTime to the same value
                WaveformCanvas.CaptureMouse();
            }
        }

        private void WaveformCanvas_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isMouseDown == true)
            {
                isMouseDown = false;
                WaveformCanvas.ReleaseMouseCapture();

                if (isSelecting)
                {
                    isSelecting = false;
                    // Drawn again on release so the final rectangle matches the last end time.
                    DrawSelectionRectangle();
                }
            }
        }

        /// <summary>
        /// While the button is held, moves whatever the press chose: start marker, end marker,
        /// insert marker, selection end, or playhead. A negative marker value counts as unset, so
        /// clamping against it is skipped.
        /// </summary>
        private void WaveformCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown == true && _durationInSeconds > 0)
            {
                Point _movePoint = e.GetPosition(WaveformCanvas);
                if (_isDraggingStartMarker)
                {
                    // Update start marker position
                    double effectiveDuration = Math.Max(0.001, GetEffectiveDurationSeconds());
                    double ratioX = _movePoint.X / Math.Max(1, WaveformCanvas.ActualWidth);
                    ratioX = Math.Max(0.0, Math.Min(1.0, ratioX));
                    _startMarkerPositionSeconds = effectiveDuration * ratioX;
                    // Clamp so start marker doesn't go beyond end marker
                    if (_endMarkerPositionSeconds >= 0 && _startMarkerPositionSeconds > _endMarkerPositionSeconds)
                    {
                        _startMarkerPositionSeconds = _endMarkerPositionSeconds;
                    }
                    UpdateStartMarkerPosition();
                    return;
                }
                else if (_isDraggingEndMarker)
                {
                    // Update end marker position
                    double effectiveDuration = Math.Max(0.001, GetEffectiveDurationSeconds());
                    double ratioX = _movePoint.X / Math.Max(1, WaveformCanvas.ActualWidth);
                    ratioX = Math.Max(0.0, Math.Min(1.0, ratioX));
                    _endMarkerPositionSeconds = effectiveDuration * ratioX;
                    // Clamp so end marker doesn't go before start marker
                    if (_startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds < _startMarkerPositionSeconds)
                    {
                        _endMarkerPositionSeconds = _startMarkerPositionSeconds;
                    }
                    UpdateEndMarkerPosition();
                    return;
                }
                else if (_isDraggingInsertMarker)
                {
                    // Update insert marker position
                    double effectiveDuration = Math.Max(0.001, GetEffectiveDurationSeconds());
                    double ratioX = _movePoint.X / Math.Max(1, WaveformCanvas.ActualWidth);
                    ratioX = Math.Max(0.0, Math.Min(1.0, ratioX));
                    _insertStartPositionSeconds = effectiveDuration * ratioX;
                    // Update saved insert position
                    _savedInsertPositionSeconds = _insertStartPositionSeconds;
                    UpdateInsertMarkerPosition();
                    return;
                }
                else if (isSelecting)
                {
                    selectionEndTime = (_movePoint.X / WaveformCanvas.ActualWidth) * _durationInSeconds;
                    DrawSelectionRectangle();
                }
                else
                {
                    // Update playhead position
                    double effectiveDuration = Math.Max(0.001, GetEffectiveDurationSeconds());
                    double ratioX = _movePoint.X / Math.Max(1, WaveformCanvas.ActualWidth);
                    ratioX = Math.Max(0.0, Math.Min(1.0, ratioX));
                    double newTime = effectiveDuration * ratioX;

                    // Apply clamping for insert mode
                    if (isInsertMode && SplitCheckBox != null)
                    {
                        // In insert mode the playhead cannot be dragged past the insert marker:
                        // with the marker at 12 s, a drag to 20 s stops at 12 s.
                        if (SplitCheckBox.IsChecked == true && _insertStartPositionSeconds >= 0 && newTime > _insertStartPositionSeconds)
                        {
                            newTime = _insertStartPositionSeconds;
                        }
                    }

                    // A player with a positive length is seeked through the shared helper.
                    // Otherwise only the preview display and saved positions change.
                    if (_musicPlayer != null && _musicPlayer.Length.TotalSeconds > 0)
                    {
                        SetPlaybackPositionFromSeconds(newTime);
                        
                        // Track seek position for new recording insertion
                        _IsAppendAudio = true;
                    }
                    else
                    {
                        if (SliderSong != null)
                        {
                            SliderSong.Maximum = effectiveDuration;
                            SliderSong.Value = newTime;
                        }
                        TxtCurrentPosition.Text = TimeSpan.FromSeconds(newTime).ToString(@"hh\:mm\:ss");
                        UpdatePlayheadPosition(newTime);

                        // Track seek position for new recording insertion
                        _pausedTime = TimeSpan.FromSeconds(newTime);
                        _appendStartSeconds = newTime;
                        _IsAppendAudio = true;
                    }
                }
            }

            try
            {
                // IsDragging drives a second seek path that does not depend on isMouseDown.
                if (IsDragging && _musicPlayer != null && _durationInSeconds > 0)
                {
                    var thumbPosition = e.GetPosition(WaveformCanvas);
                    double thumbRatio = thumbPosition.X / WaveformCanvas.ActualWidth;
                    thumbRatio = Math.Max(0.0, Math.Min(1.0, thumbRatio));
                    double posSeconds = _durationInSeconds * thumbRatio;

                    // Use the unified helper so clamping and visuals are consistent
                    SetPlaybackPositionFromSeconds(posSeconds);

                    // Track seek position for new recording insertion
                    _appendStartSeconds = posSeconds;

                    double playerLength = _musicPlayer?.Length.TotalSeconds > 0
                        ? _musicPlayer.Length.TotalSeconds
                        : _durationInSeconds;
                }
            }
            catch (Exception ex)
            {
               
            }

        }

        /// <summary>
        /// Central seek. It clamps the target to the insert marker in insert mode, then to the
        /// range 0 to total, then in punch mode to the earlier of the two punch markers. It then
        /// moves the player and syncs StartTimeInSec, the time text, the slider, the playhead and
        /// _pausedTime. For example, with total 120 s, target 150 s and markers at 30 s and 45 s,
        /// the target becomes 120 s and then 30 s.
        /// </summary>
        private void SetPlaybackPositionFromSeconds(double targetSeconds)
        {
            try
            {
                if (_musicPlayer == null) return;

                double total = _musicPlayer.Length.TotalSeconds;
                // With no player or a zero length nothing moves, not even the display.
                if (total <= 0) return;

                // Apply clamping for insert mode
                if (isInsertMode && SplitCheckBox != null)
                {
                    if (SplitCheckBox.IsChecked == true && _insertStartPositionSeconds >= 0 && targetSeconds > _insertStartPositionSeconds)
                    {
                        targetSeconds = _insertStartPositionSeconds;
                    }
                }

                double clamped = Math.Max(0, Math.Min(total, targetSeconds));

                // Clamp to punch marker if PunchInOutMode and the target exceeds the marker start
                if (isPunchInOutMode)
                {
                    double punchClamp = Math.Min(_startMarkerPositionSeconds, _endMarkerPositionSeconds);
                    if (clamped > punchClamp)
                    {
                        clamped = punchClamp;
                    }
                }

                var span = TimeSpan.FromSeconds(clamped);
                _musicPlayer.Position = span;
                // Whole seconds only, truncated; 12.9 s stores 12.
                StartTimeInSec = (int)span.TotalSeconds;

                TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
                if (SliderSong != null)
                {
                    SliderSong.Value = clamped;
                    // The slider maximum follows the player length, which UpdatePlayheadPosition
                    // then prefers for scaling.
                    SliderSong.Maximum = total;
                }
                UpdatePlayheadPosition(clamped);
                _pausedTime = span;
                // Any seek marks the next recording for insertion at this point.
                _IsAppendAudio = true;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Maps seconds to an x position: pixels per second is canvas width divided by the visual
        /// maximum. With 1000 px and a 200 s maximum that is 5 px/s, so 30 s sits at x = 150,
        /// clamped to the canvas. The maximum comes from the slider, then the player length, then
        /// _durationInSeconds.
        /// </summary>
        private void UpdatePlayheadPosition(double timeInSeconds)
        {
            try
            {
                // Prefer visual maximum when available, otherwise use actual player length, then declared duration
                double visualMax = 0;
                if (SliderSong != null && SliderSong.Maximum > 0) visualMax = SliderSong.Maximum;
                else if (_musicPlayer != null && _musicPlayer.Length.TotalSeconds > 0) visualMax = _musicPlayer.Length.TotalSeconds;
                else visualMax = _durationInSeconds;

                // With no positive maximum or no laid-out width, the playhead stays where it is.
                if (visualMax > 0)
                {
                    var waveformWidth = WaveformCanvas.ActualWidth;
                    if (waveformWidth > 0)
                    {
                        var pixelsPerSecond = waveformWidth / visualMax;
                        var playheadX = timeInSeconds * pixelsPerSecond;
                        playheadX = Math.Max(0, Math.Min(waveformWidth, playheadX));
                        PlayheadLine.X1 = playheadX;
                        PlayheadLine.X2 = playheadX;

                        // Auto scroll to keep playhead visible (disabled in punch in/out mode)
                        if (PunchInOutCheckBox.IsChecked == false)
                        {
                            AutoScrollToPlayhead(playheadX);
                        }

                        // Update markers along with playhead
                        UpdateStartMarkerPosition();
                        UpdateEndMarkerPosition();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Each wheel notch changes the vertical waveform scale by 0.1 in the wheel's direction,
        /// whatever the delta size, kept between 0.5 and 3.0. Marking it handled stops the scroll
        /// viewer from scrolling.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Adjust zoom level
            double newScale = WaveformScaleTransform.ScaleY + (e.Delta > 0 ? 0.1 : -0.1);
            newScale = Math.Max(0.5, Math.Min(3.0, newScale));
            WaveformScaleTransform.ScaleY = newScale;

            e.Handled = true; // Prevent further processing
        }
        /// <summary>
        /// Same scaling rule as the other wheel handler, for the waveform scroll viewer.
        /// </summary>
        private void WaveformScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Adjust zoom level
            double newScale = WaveformScaleTransform.ScaleY + (e.Delta > 0 ? 0.1 : -0.1);
            newScale = Math.Max(0.5, Math.Min(3.0, newScale));
            WaveformScaleTransform.ScaleY = newScale;

            e.Handled = true; // Prevent further processing
        }

        /// <summary>
        /// Markers are placed in canvas coordinates, so a horizontal scroll refreshes all three;
        /// vertical-only changes are ignored.
        /// </summary>
        private void WaveformScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Update marker positions when scrolling horizontally
            if (e.HorizontalChange != 0)
            {
                UpdateStartMarkerPosition();
                UpdateEndMarkerPosition();
                UpdateInsertMarkerPosition();
            }
        }


        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Change the cursor to an I-beam
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Reset cursor to default
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Uses the same 0.1 step and 0.5 to 3.0 limits as the mouse wheel.
        /// </summary>
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            double zoom = WaveformScaleTransform.ScaleY;
            zoom += 0.1;
            zoom = Math.Max(0.5, Math.Min(3.0, zoom));
            WaveformScaleTransform.ScaleY = zoom;
        }

        /// <summary>
        /// Mirror of ZoomIn_Click with the same limits; at 0.5 the scale stays unchanged.
        /// </summary>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            double zoom = WaveformScaleTransform.ScaleY;
            zoom -= 0.1;
            zoom = Math.Max(0.5, Math.Min(3.0, zoom));
            WaveformScaleTransform.ScaleY = zoom;
        }

        /// <summary>
        /// Gets the effective audio duration, using multiple sources and fallbacks.
        /// </summary>
        /// <returns>The effective duration in seconds, or 0 if no valid duration is available.</returns>
        private double GetEffectiveDurationSeconds()
        {
            // Tries the declared duration, then the player length, then the slider maximum,
            // keeping the first positive value. If none is positive, the original
            // _durationInSeconds value is returned, which callers raise to at least 0.001.
            double effectiveDuration = _durationInSeconds;
            if (effectiveDuration <= 0 && _musicPlayer != null)
            {
                if (_musicPlayer.Length.TotalSeconds > 0)
                {
                    effectiveDuration = _musicPlayer.Length.TotalSeconds;
                }
            }
            if (effectiveDuration <= 0 && SliderSong != null && SliderSong.Maximum > 0)
            {
                effectiveDuration = SliderSong.Maximum;
            }
            return effectiveDuration;
        }
    }
}
