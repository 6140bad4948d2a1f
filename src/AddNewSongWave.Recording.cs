/*
 * Records microphone audio to a WAV file and then rebuilds the working recording by splicing the
 * new take into a base recording. StartRecording or PrepareInsertModeRecording route a WASAPI
 * capture device through a 44.1 kHz, 16-bit stereo conversion chain into OnDataAvailable. That
 * handler creates the WaveWriter on the first buffer that is not silent and picks its branch from
 * the punch in/out and insert mode flags held in fields. A one-second timer counts recorded
 * seconds, and the meter's level events drive a progress bar and a live waveform. BtnStop_Click
 * tears capture down through StopRecording, then ProcessAudioFilesAsync cuts the duplicate base
 * file at the markers, the split point or the append point and joins the pieces into
 * tmpRecording.wav before the temporary files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CSCore;
using CSCore.CoreAudioAPI;
using CSCore.Codecs.WAV;
using CSCore.Codecs;
using CSCore.SoundIn;
using CSCore.SoundOut;
using CSCore.Streams;
using System.Management;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using MaterialDesignThemes.Wpf;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v3;
using Google.Apis.Download;
using Google.Apis.Services;
using System.Linq.Expressions;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for AddNewSong.xaml
    /// </summary>
    public partial class AddNewSongWave : System.Windows.Window
    {
        #region Private Methods



        /// <summary>
        /// Prepare recording for Insert Mode (separate from normal recording flow)
        /// </summary>
        private void PrepareInsertModeRecording(string outputFilePath)
        {
            // Builds the capture chain for insert mode but does not start the device, so capture
            // can begin later in step with playback of the base recording; any exception thrown
            // here is caught and ignored.
            try
            {
                // The path goes into a field because OnDataAvailable, not this method, creates the
                // WaveWriter for it when the first usable buffer arrives.
                currentOutputFilePath = outputFilePath;

                // Clean up any existing resources
                if (soundIn != null)
                {
                    // Stop sits in its own try so that a device that throws while stopping is
                    // still disposed and cleared on the next lines.
                    try
                    {
                        soundIn.Stop();
                    }
                    catch { }
                    soundIn.Dispose();
                    soundIn = null;
                }
                if (soundInSource != null)
                {
                    // The handler is detached before the source is disposed, so the old chain
                    // cannot deliver buffers into OnDataAvailable while a new chain is built.
                    soundInSource.DataAvailable -= OnDataAvailable;
                    soundInSource.Dispose();
                    soundInSource = null;
                }
                if (convertedSource != null)
                {
                    convertedSource.Dispose();
                    convertedSource = null;
                }
                if (waveWriter != null)
                {
                    waveWriter.Dispose();
                    waveWriter = null;
                }

                // Setup microphone
                MMDevice endpoint = InputDevices[this.CmbMic.SelectedIndex - 1];
                // The meter watches the same endpoint as the capture, so the level shown on screen
                // matches the device being recorded.
                meter.Endpoint = endpoint;
                meter.StartTimer();
                // Removing the handler before adding it keeps a single MicrophonePitch
                // subscription when this method runs more than once, because delegates made from
                // the same instance method compare equal and the removal matches the earlier add.
                meter.pitchHandler -= new EventHandler<double>(this.MicrophonePitch);
                meter.pitchHandler += new EventHandler<double>(this.MicrophonePitch);

                // Initialize must run before SoundInSource wraps the capture, because the source
                // and the conversion chain read the device's wave format.
                soundIn = new WasapiCapture();
                soundIn.Device = endpoint;
                soundIn.Initialize();

                // With FillWithZeros off, Read returns only captured bytes, so the read loop in
                // OnDataAvailable ends once the captured data is drained instead of receiving
                // padding.
                soundInSource = new SoundInSource(soundIn) { FillWithZeros = false };
                // Every buffer that reaches the writer is 44100 Hz, 16-bit, two channels, which is
                // 44100 × 2 bytes × 2 channels = 176400 bytes per second, the layout
                // IsBufferSilent expects.
                convertedSource = soundInSource.ChangeSampleRate(44100)
                    .ToSampleSource()
                    .ToWaveSource(16)
                    .ToStereo();

                // Start WITHOUT initializing waveWriter - we'll create it after first valid buffer
                waveWriter = null;
                // Initialize buffer list for catch-up
                if (initialBuffers == null)
                    initialBuffers = new List<byte[]>();
                else
                    initialBuffers.Clear();
                
                // Ensure leading silence skip is ON for insert mode
                _skipLeadingSilence = true;
                
                // The handler is live from here on, but in insert mode it writes nothing until
                // isInsertModeRecording is set to true.
                soundInSource.DataAvailable += OnDataAvailable;
                // 🔥 Do NOT call soundIn.Start() here; recording starts when user presses Play
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Start recording for Insert Mode
        /// </summary>
        private async System.Threading.Tasks.Task StartInsertModeRecordingAsync(string baseRecordingPath)
        {
            // Sets up an insert take: copies the base recording to a duplicate, resets counters
            // and displays, replaces the one-second timer, prepares capture, replaces the music
            // player and starts playback of the duplicate from a short pre-roll before the insert
            // point.
            try
            {
                string tempFolder = MusicApp.Models.AppInfo.AppDataTempDirPath;
                // Playback and ProcessAudioFilesAsync both read the duplicate, which leaves
                // tmpRecording.wav free to receive the new take.
                string insertTmpDuplicate = System.IO.Path.Combine(tempFolder, "tmpRecordingDuplicate.wav");
                string recordingPath = System.IO.Path.Combine(tempFolder, "tmpRecording.wav");

                // Prepare duplicate base for merge step later
                try
                {
                    if (System.IO.File.Exists(baseRecordingPath))
                        System.IO.File.Copy(baseRecordingPath, insertTmpDuplicate, true);
                    // Deleting the previous take means that if no audible buffer arrives,
                    // tmpRecording.wav stays absent and ProcessAudioFilesAsync calls ReplaceAudio
                    // instead of merging.
                    if (System.IO.File.Exists(recordingPath))
                        System.IO.File.Delete(recordingPath);
                }
                catch { }

                // Set Insert Mode flags (but don't start recording yet)
                isInsertMode = true;
                // With isInsertModeRecording false, OnDataAvailable drops every buffer in the
                // insert branch until that flag is turned on.
                isInsertModeRecording = false;
                isWaitingForInsertStart = true;
                // OnDataAvailable decrements this counter and discards one whole buffer per step
                // once insert recording begins, before any silence check is made.
                _insertBuffersToSkip = 4; // ignore ~1s post-seek residue
                _recordedAudioDurationSeconds = 0;
                _IsAppendAudio = true; // merge at end; required for Stop code-path to build final output
                // Both counters restart at zero because the timer adds one second to each per tick
                // and BtnStop_Click reports RecSecCounter as the take length.
                RecSecCounter = 0;
                recCounter = TimeSpan.Zero;
                // Reset displayed timers before starting
                string zero = "00:00:00";
                // All four displays restart so the new take does not show the values of a previous
                // recording.
                TxtRecordingTimer.Text = zero;
                TxtRecLength.Text = zero;
                TxtRecFileSize.Text = "0 KB";
                TxtTotalLength.Text = zero;

                // Update UI buttons
                BtnPause.Visibility = System.Windows.Visibility.Visible;
                BtnPause.IsEnabled = true;
                BtnRecord.Visibility = System.Windows.Visibility.Collapsed;
                BtnRecord.IsEnabled = false;
                BtnStop.IsEnabled = true;

                // Create / recreate recording timer used by indicators
                if (_RecordingTimer != null)
                {
                    // The old timer is stopped, unhooked and disposed before it is replaced, so
                    // two timers cannot both advance recCounter and RecSecCounter.
                    _RecordingTimer.Stop();
                    _RecordingTimer.Elapsed -= _RecordingTimer_Elapsed;
                    _RecordingTimer.Dispose();
                }
                // An interval of 1000 ms with AutoReset raises Elapsed once per second, the unit
                // both counters use; this method creates the timer but does not start it.
                _RecordingTimer = new System.Timers.Timer(1000);
                _RecordingTimer.AutoReset = true;
                _RecordingTimer.Elapsed += _RecordingTimer_Elapsed;

                // Prepare recording infrastructure  
                PrepareInsertModeRecording(recordingPath);

                // Create/replace the MusicPlayer instance
                try
                {
                    // The previous player is stopped, cleaned up and disposed before a new one is
                    // created, so only one instance plays the base recording.
                    if (_musicPlayer != null)
                    {
                        try { _musicPlayer.Stop(); } catch { }
                        _musicPlayer.CleanupPlayback();
                        _musicPlayer.Dispose();
                    }
                }
                catch { }

                _musicPlayer = new MusicApp.Models.MusicPlayer();
                _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;

                // Prepare song object for playback
                _Song.FilePath = System.IO.File.Exists(insertTmpDuplicate) ? insertTmpDuplicate : baseRecordingPath;

                // Position at exact insert point (short pre-roll)
                double resumeFrom = 0;
                // The resume point comes from the playhead line's X coordinate converted to
                // seconds, or from the slider when there is no playhead line.
                if (this.PlayheadLine != null)
                    resumeFrom = SecondsFromCanvasX(this.PlayheadLine.X1);
                else if (this.SliderSong != null)
                    resumeFrom = this.SliderSong.Value;
                
                double startSec = resumeFrom;
                // Pre-roll applies only when an insert point is set and the playhead is at or past
                // it: insert point 10 s with playhead 12 s gives startSec 10 − 3 = 7 s, and insert
                // point 2 s gives Math.Max(0, −1) = 0 s; otherwise playback starts at the playhead
                // itself.
                if (_insertStartPositionSeconds >= 0 && resumeFrom >= _insertStartPositionSeconds)
                {
                    double preRoll = 3.0;
                    startSec = Math.Max(0.0, _insertStartPositionSeconds - preRoll);
                }
                
                // StartTimeInSec keeps only whole seconds, so a start of 7.8 s is stored there as
                // 7 while _pausedTime keeps the exact value.
                _pausedTime = TimeSpan.FromSeconds(startSec);
                StartTimeInSec = (int)startSec;
                if (this.SliderSong != null) this.SliderSong.Value = startSec;
                UpdatePlayheadPosition(startSec);

                // Start playback
                IsPlaying = false;
                PlaybackBtnController(false, false, false);
                
                // Small delay to ensure UI is updated
                await System.Threading.Tasks.Task.Delay(100);
                
                // PlayRecord starts playback of the base; this method never calls soundIn.Start,
                // so capture must be started by other code.
                PlayRecord(_Song);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts recording
        /// </summary>
        /// <param name="outputFilePath">Specifies the recording file</param>
        private void StartRecording(string outputFilePath)
        {
            // Starts a normal take: binds the meter and the capture to the selected device, builds
            // the conversion chain, resets the writer and starts capture at once; on failure it
            // reports the error and posts a stop.
            try
            {
                currentOutputFilePath = outputFilePath;

                // The combo index is one ahead of InputDevices, so SelectedIndex 2 selects
                // InputDevices[1] and the combo's first entry matches no device.
                MMDevice endpoint = InputDevices[this.CmbMic.SelectedIndex - 1];
                meter.Endpoint = endpoint;
                meter.StartTimer();
                meter.pitchHandler -= new EventHandler<double>(this.MicrophonePitch);
                meter.pitchHandler += new EventHandler<double>(this.MicrophonePitch);

                soundIn = new WasapiCapture();
                soundIn.Device = endpoint;
                soundIn.Initialize();

                soundInSource = new SoundInSource(soundIn) { FillWithZeros = false };
                convertedSource = soundInSource.ChangeSampleRate(44100) // sample rate
                    .ToSampleSource()
                    .ToWaveSource(16) //bits per sample
                    .ToStereo();

                // Explicitly reset waveWriter to null so it's created on the write thread (fresh start)
                waveWriter = null;
                // Initialize buffer list for catch-up
                if (initialBuffers == null)
                    initialBuffers = new List<byte[]>();
                else
                    initialBuffers.Clear();

                // The normal branch of OnDataAvailable drops silent buffers before its first write
                // whatever this flag says; the flag is read only in the insert branch.
                _skipLeadingSilence = _IsAppendAudio || _IsSplitAudio;
                
                soundInSource.DataAvailable += OnDataAvailable;
                
                // Capture begins here, so buffers start reaching OnDataAvailable on the capture
                // thread right away.
                soundIn.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Recording could not be started: " + ex.Message);
                // The stop is posted through the Dispatcher, so it runs after this method returns
                // and only if recording is still flagged active by then.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_IsRecording)
                    {
                        BtnStop_Click(null, null);
                    }
                }), null);
            }
        }

        /// <summary>
        /// Saves the recording and writes the riff wave header when we have enough waveform data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataAvailable(object sender, EventArgs e)
        {
            // Runs on the capture thread each time data arrives and drains the conversion chain in
            // chunks of up to half a second, then chooses the punch in/out, insert or normal
            // branch from the mode flags.
            try
            {
                int read;
                // The chunk is half a second of output: 176400 / 2 = 88200 bytes, so a full read
                // gives bufferDuration 88200 / 176400 = 0.5 s and a read of 44100 bytes gives 0.25
                // s.
                byte[] buffer = new byte[convertedSource.WaveFormat.BytesPerSecond / 2];

                while ((read = convertedSource.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Calculate duration of this buffer
                    double bufferDuration = (double)read / convertedSource.WaveFormat.BytesPerSecond;

                    // Make a copy of the buffer to prevent threading issues
                    byte[] bufferCopy = new byte[read];
                    // Each chunk is copied into an array of exactly the bytes read, so the writer
                    // and the silence check see only valid data from this read.
                    Array.Copy(buffer, bufferCopy, read);

                    // Check if Punch In/Out mode is active
                    if (isPunchInOutMode && _startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds >= 0)
                    {
                        // The absolute difference gives the same length whichever marker is
                        // larger: start 12 s and end 8 s give 4 s.
                        double punchDurationSeconds = Math.Abs(_endMarkerPositionSeconds - _startMarkerPositionSeconds);
                        
                        // If we reached the punch duration, stop recording
                        if (_recordedAudioDurationSeconds >= punchDurationSeconds)
                        {
                            // Stop recording on UI thread
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // BtnStop_Click touches UI controls, so it is posted to the
                                // Dispatcher and runs only if recording is still active when it is
                                // reached.
                                if (_IsRecording)
                                {
                                    BtnStop_Click(null, null);
                                }
                            }), null);
                            // The length check runs before each write, so the take can pass the
                            // punch length by up to one buffer: with a 4.0 s limit and 3.9 s
                            // written, one more 0.5 s buffer is written, reaching 4.4 s.
                            break; // Exit the loop
                        }
                        
                        // Write buffer and track duration
                        if (waveWriter != null || !IsBufferSilent(bufferCopy, read))
                        {
                            // Before the writer exists, silent buffers are dropped using the
                            // default 0.01 threshold; once it exists, every buffer is written,
                            // silent or not.
                            if (waveWriter == null)
                            {
                                // Create writer on first valid buffer
                                waveWriter = new WaveWriter(currentOutputFilePath, convertedSource.WaveFormat);
                            }
                            // Only written buffers add to the duration, so dropped leading silence
                            // does not use up any of the punch length.
                            waveWriter.Write(bufferCopy, 0, read);
                            _recordedAudioDurationSeconds += bufferDuration;
                        }
                    }
                    else if (isInsertMode && isInsertModeRecording)
                    {
                        // Skip the first couple buffers after start to avoid residual audio
                        if (_insertBuffersToSkip > 0)
                        {
                            // A skipped buffer is neither written nor counted toward the recorded
                            // duration.
                            _insertBuffersToSkip--;
                            continue;
                        }

                        // Insert Mode is active and recording - write to new temp file
                        if (waveWriter == null)
                        {
                            // Leading silence in insert mode is judged with InsertSilenceThreshold
                            // instead of the fixed 0.01 used by the normal branch.
                            if (IsBufferSilent(bufferCopy, read, InsertSilenceThreshold))
                            {
                                continue; // Skip silent buffers
                            }
                            else
                            {
                                // Found audio! Stop skipping leading silence.
                                // Create writer
                                waveWriter = new WaveWriter(currentOutputFilePath, convertedSource.WaveFormat);

                                // Turning the flag off means the writer-exists branch below writes
                                // every later buffer, so silent gaps after the first sound are
                                // kept.
                                _skipLeadingSilence = false;
                            }
                        }
                        else
                        {
                            // Writer exists, but check flag
                            if (_skipLeadingSilence)
                            {
                                // This check applies only when a writer already exists while the
                                // flag is still set; in that case silent buffers keep being
                                // dropped.
                                if (IsBufferSilent(bufferCopy, read, InsertSilenceThreshold))
                                    continue;
                                // else write this buffer
                            }
                        }
                        
                        // Both paths above reach this write with a writer in place, and the
                        // duration grows only for buffers written here.
                        waveWriter.Write(bufferCopy, 0, read);
                        _recordedAudioDurationSeconds += bufferDuration;
                    }
                    else if (!isPunchInOutMode)
                    {
                        // Normal recording - skip leading silence ONLY if we haven't started yet
                        if (waveWriter == null)
                        {
                            // A threshold of 0.01 corresponds to a sample magnitude of about 327
                            // out of 32768, so only near-silent buffers are dropped before the
                            // first write.
                            if (IsBufferSilent(bufferCopy, read, 0.01f)) // Very low threshold for leading silence
                            {
                                continue; // Skip leading silence
                            }

                            // Not silence - initialize writer and start
                            waveWriter = new WaveWriter(currentOutputFilePath, convertedSource.WaveFormat);
                            // Creating the writer only on the first audible buffer means the file
                            // starts at the first sound rather than at the moment capture began.
                            _skipLeadingSilence = false;
                        }

                        waveWriter.Write(bufferCopy, 0, read);
                        _recordedAudioDurationSeconds += bufferDuration;
                    }
                    else
                    {
                        // Punch In waiting state (shouldn't happen normally, but handle gracefully)
                        waveWriter.Write(bufferCopy, 0, read);
                        // This branch is reached when punch mode is on but either marker is still
                        // negative, and it counts duration in the same way as the other branches.
                        _recordedAudioDurationSeconds += bufferDuration;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Check if buffer contains only silence (below threshold)
        /// </summary>
        private bool IsBufferSilent(byte[] buffer, int bytesRead, float threshold = 0.01f)
        {
            // 16-bit audio format - check if amplitude is below threshold
            // Assuming 16-bit PCM audio
            for (int i = 0; i < bytesRead; i += 2)
            {
                // Samples are 16-bit little-endian, low byte first: bytes 0x00 and 0x40 give
                // 16384, which normalizes to 0.5; stepping by two bytes visits every sample of
                // both channels.
                short sample = (short)((buffer[i + 1] << 8) | buffer[i]);
                // Dividing by 32768 maps −32768 to exactly 1.0 in magnitude, so every normalized
                // value lies between 0 and 1.
                float normalized = Math.Abs(sample / 32768.0f);
                if (normalized > threshold)
                {
                    return false; // Found audio above threshold
                }
            }
            // A buffer with zero bytes read has no samples to test and so counts as silent.
            return true; // All samples below threshold = silence
        }

        /// <summary>
        /// Handles level events from the meter: the value is clamped to the progress bar's 0 to 100
        /// range, so 130 becomes 100 and −5 becomes 0, and the UI work is posted to the Dispatcher
        /// because the event comes from the meter.
        /// </summary>
        private void MicrophonePitch(object sender, double value)
        {
            double pitchValue = value;

            if (pitchValue > 100)
            {
                pitchValue = 100;
            }
            else if (pitchValue < 0)
            {
                pitchValue = 0;
            }

            //Microphone volume for visual indicator

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // While paused the bar drops to zero and no waveform lines are added.
                if (_IsPaused)
                {
                    AudioProgressBar.Value = 0;
                    return;
                }

                AudioProgressBar.Value = pitchValue;

                // Update real-time waveform visualization during recording
                if (_IsRecording && !_IsPaused)
                {
                    UpdateRealTimeWaveform(pitchValue);
                }
            }));
        }

        /// <summary>
        /// Updates the real-time waveform visualization based on current audio level
        /// </summary>
        /// <param name="amplitude">Current audio amplitude (0-100)</param>
        private void UpdateRealTimeWaveform(double amplitude)
        {
            // Maps elapsed recording time onto the canvas: on a 300-pixel-wide canvas, 120 s gives
            // xPos 120 / 600 × 300 = 60, and a level of 50 on a 100-pixel-high canvas gives a
            // 40-pixel line running from 30 to 70.
            try
            {
                // centerY holds the full canvas height, and each line is centred at half of it.
                double centerY = WaveformCanvas.ActualHeight;
                double currentX = recCounter.TotalSeconds;
                // The full canvas width stands for 600 seconds, the same length at which
                // _RecordingTimer_Elapsed stops the recording.
                double totalWidth = 600;
                // If the canvas has not been laid out yet and its width is 0, a width of 300 is
                // used so the position math still yields a value.
                double containerWidth = WaveformCanvas.ActualWidth > 0 ? WaveformCanvas.ActualWidth : 300;

                // Calculate the X position on the canvas
                double xPos = (currentX / totalWidth) * containerWidth;
                
                // Calculate amplitude for vertical line
                double amp = (amplitude / 100.0) * centerY * 0.8;

                // Draw vertical lines up to the current position
                for (double i = _lastWaveformX + 1; i <= xPos; i++)
                {
                    // One line is drawn per one-pixel step between the last drawn x and the new x,
                    // so gaps between level events are filled with the current level.
                    var line = new System.Windows.Shapes.Line()
                    {
                        X1 = i,
                        Y1 = centerY / 2 - amp / 2,
                        X2 = i,
                        Y2 = centerY / 2 + amp / 2,
                        Stroke = new SolidColorBrush(Colors.LightBlue),
                        StrokeThickness = 1.5
                    };
                    
                    // Insert BEFORE PlayheadLine to ensure it stays on top
                    int playheadIndex = WaveformCanvas.Children.IndexOf(PlayheadLine);
                    if (playheadIndex >= 0)
                        WaveformCanvas.Children.Insert(playheadIndex, line);
                    else
                        WaveformCanvas.Children.Add(line);
                }
                
                // The fractional x is kept: after 59.5 and a new xPos of 60, the loop would start
                // at 60.5 and draw nothing, so lines appear only once time has advanced a whole
                // pixel past the last drawn one.
                _lastWaveformX = xPos;

                // Limit the number of waveform bars to prevent memory issues
                if (WaveformCanvas.Children.Count > 1000)
                {
                    // At most one child is removed per call, always the first in the collection,
                    // so the count shrinks by one per call while it is above 1000.
                    WaveformCanvas.Children.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true when the title cannot be used, after showing a message: an empty title, or
        /// one matching an existing music table entry's file name regardless of case, so "My Song"
        /// against "my song" returns true; an exception returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckForInvalidSongTitle()
        {
            bool res = false;
            try
            {
                if (string.IsNullOrEmpty(this.TxtSongTitle.Text))
                {
                    var message = "Please enter valid Song Title to save recording.";

                    await ShowDialogMessage(new YesNoMsgBox("Invalid Song Title", message, false, false, false, false, false, false));

                    res = true;
                    return res;
                }
                // Both sides are lowered before comparison, and every row from the music table is
                // loaded to search for the first match.
                var musicitem = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(i => i.FileName.ToLower() == this.TxtSongTitle.Text.ToLower());
                if (musicitem != null)
                {
                    var message = "This song is already listed in app. Please enter different Song Title.";

                    await ShowDialogMessage(new YesNoMsgBox("Existing Song", message, false, false, false, false, false, false));

                    res = true;
                }
            }
            catch (Exception ex)
            {
            }

            return res;
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the counters are updated there while the
        /// text change is posted to the Dispatcher.
        /// </summary>
        private void _RecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_IsRecording)
                    return;

                // recCounter and RecSecCounter advance together, one second per tick, and only
                // while _IsRecording is true.
                recCounter = recCounter.Add(TimeSpan.FromSeconds(1));
                RecSecCounter++;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TxtRecordingTimer.Text = recCounter.ToString(@"hh\:mm\:ss");
                }));

                // 600 seconds is ten minutes; because the counter moves in whole seconds, the
                // equality matches on exactly one tick and the stop is posted once.
                if (recCounter.TotalSeconds == 600)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BtnStop_Click(null, null); // Handle 10 minute recording end
                    }));
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops recording
        /// </summary>
        private void StopRecording()
        {
            // Ensure no leftover insert-mode skipping state
            _insertBuffersToSkip = 0;
            // The device is stopped and the handler detached before the writer is disposed, so no
            // buffer is written into a closed writer, and the chain is then disposed from the
            // converter down to the device.
            if (soundIn != null)
            {
                soundIn.Stop();
            }

            if (soundInSource != null)
            {
                soundInSource.DataAvailable -= OnDataAvailable;
            }

            // Disposing the writer closes the output file, which the trailing-silence trim below
            // reopens for reading in append mode.
            if (waveWriter != null)
            {
                waveWriter.Dispose();
                waveWriter = null;
            }

            if (convertedSource != null)
            {
                convertedSource.Dispose();
                convertedSource = null;
            }

            if (soundInSource != null)
            {
                soundInSource.Dispose();
                soundInSource = null;
            }

            if (soundIn != null)
            {
                soundIn.Dispose();
                soundIn = null;
            }

            // Post-production for Add Audio: Trim trailing silence
            if (_IsAppendAudio && !string.IsNullOrEmpty(currentOutputFilePath) && System.IO.File.Exists(currentOutputFilePath))
            {
                // Since we dispose streams just above, the file should be accessible.
                TrimTrailingSilence(currentOutputFilePath);
            }
        }

        /// <summary>
        /// After this runs, _RecordingTimer_Elapsed receives no new ticks; the field keeps its
        /// reference, and StartInsertModeRecordingAsync disposes it again before creating a new
        /// timer.
        /// </summary>
        private void StopTimer()
        {
            try
            {
                // Stop timers
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Stop();
                    _RecordingTimer.Elapsed -= _RecordingTimer_Elapsed;
                    _RecordingTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Post-production: Removes silence at the end of the recorded file
        /// </summary>
        private async System.Threading.Tasks.Task TrimTrailingSilence(string filePath)
        {
            // Makes two passes: first it scans the file in 100 ms chunks to find the end of the
            // last audible chunk, then it copies up to that point plus two seconds into a temp
            // file and copies the temp file over the original; the method contains no await, so
            // callers get it run to completion synchronously.
            try
            {
                if (!System.IO.File.Exists(filePath)) return;

                // We will create a temp file, find non-silence, and copy until that point + small buffer.

                // 1. Read Source
                // Using CSCore for reading raw
                string dir = Path.GetDirectoryName(filePath);
                // The temp file lives in the same folder as the source, and any leftover from an
                // earlier run is deleted first so the writer starts fresh.
                string temp = Path.Combine(dir, "tmpRecording_Temp.wav");
                
                // Ensure clean temp
                if (File.Exists(temp)) try { File.Delete(temp); } catch { }

                using (var source = CSCore.Codecs.CodecFactory.Instance.GetCodec(filePath))
                {
                    var size = source.WaveFormat.BytesPerSecond;
                    // For the 44.1 kHz, 16-bit stereo recordings written above, 176400 / 10 =
                    // 17640 bytes per chunk.
                    byte[] buffer = new byte[size / 10]; // 100ms chunks
                    int read;
                    long lastAudibleByte = -1;
                    long currentByte = 0;
                    
                    // Scan for non-silence
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Check if silent
                        if (!IsBufferSilent(buffer, read, 0.005f)) 
                        {
                            // The end of the whole chunk is recorded, so the audible end point is
                            // only known to within 100 ms.
                            lastAudibleByte = currentByte + read;
                        }
                        currentByte += read;
                    }

                    // If no chunk passes the 0.005 threshold, the file is left unchanged.
                    if (lastAudibleByte == -1)
                    {
                        // Entire file is silent? Don't trim or tiny trim.
                        return; 
                    }

                    // Add 2 seconds buffer after last sound
                    long bufferBytes = (long)(source.WaveFormat.BytesPerSecond * 2.0);
                    // Two seconds after the last sound are kept: for 176400 bytes per second, an
                    // audible end at byte 1,000,000 gives a cut point of 1,352,800.
                    long cutPoint = lastAudibleByte + bufferBytes;
                    
                    // Align to block align
                    int align = source.WaveFormat.BlockAlign;
                    // Rounding down to BlockAlign keeps the cut on a whole frame: with a block of
                    // 4, 1,352,801 becomes 1,352,800.
                    cutPoint = (cutPoint / align) * align;

                    // If the cut point reaches the end of the data, less than two seconds follow
                    // the last sound and the file is kept as it is.
                    if (cutPoint >= currentByte) return; // No trailing silence worth removing

                    // Write trimmed file
                    source.Position = 0;
                    using (var writer = new WaveWriter(temp, source.WaveFormat))
                    {
                         long bytesWritten = 0;
                         // Each read is limited to the bytes left before the cut point, so the
                         // copy stops exactly there; a read of zero ends the copy early.
                         while (bytesWritten < cutPoint)
                         {
                             int toRead = (int)Math.Min(buffer.Length, cutPoint - bytesWritten);
                             read = source.Read(buffer, 0, toRead);
                             if (read == 0) break;
                             writer.Write(buffer, 0, read);
                             bytesWritten += read;
                         }
                    }
                }

                // Swap
                File.Copy(temp, filePath, true);
                // The temp file is removed after the copy, and a failed delete is ignored.
                try { File.Delete(temp); } catch { }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Post-production: Removes leading silence at the start of the recorded file and returns the new path.
        /// </summary>
        private async System.Threading.Tasks.Task<string> TrimLeadingSilenceToFileAsync(string filePath, float silenceThreshold = 0.008f, double maxScanSeconds = 3.0)
        {
            // Scans the first maxScanSeconds for the first sample above the threshold and copies
            // everything from that point into tmpRecording_Clean.wav, returning that path; it
            // returns an empty string when the file does not exist or any step throws, and when
            // nothing audible is found the whole file is copied.
            try
            {
                if (!System.IO.File.Exists(filePath)) return string.Empty;

                string dir = System.IO.Path.GetDirectoryName(filePath);
                string cleanPath = System.IO.Path.Combine(dir, "tmpRecording_Clean.wav");

                using (var reader = new NAudio.Wave.AudioFileReader(filePath))
                {
                    var format = reader.WaveFormat;
                    int channels = format.Channels;

                    // Scan window: first maxScanSeconds
                    int maxSamples = (int)(format.SampleRate * maxScanSeconds) * channels;
                    var buffer = new float[4096];
                    int scanned = 0;
                    long firstNonSilent = -1;

                    do
                    {
                        // The scan reads 4096 samples at a time, so it can pass maxSamples by up
                        // to one block before the loop condition ends it.
                        int samplesRead = reader.Read(buffer, 0, buffer.Length);
                        if (samplesRead <= 0) break;
                        for (int i = 0; i < samplesRead; i++)
                        {
                            if (Math.Abs(buffer[i]) > silenceThreshold)
                            {
                                // The index counts interleaved samples from the start of the file,
                                // so it covers both channels and not frames.
                                firstNonSilent = scanned + i;
                                break;
                            }
                        }
                        scanned += samplesRead;
                    } while (firstNonSilent < 0 && scanned < maxSamples);

                    // Reset read position
                    reader.Position = 0;

                    long skipBytes;
                    if (firstNonSilent >= 0)
                    {
                        // The sample index becomes seconds and then bytes in the reader's format:
                        // index 88200 at 44100 Hz in stereo is 1.0 s, which becomes 1.0 ×
                        // AverageBytesPerSecond bytes.
                        skipBytes = (long)Math.Round(((double)firstNonSilent / (format.SampleRate * channels)) * format.AverageBytesPerSecond);
                    }
                    else
                    {
                        skipBytes = 0; // nothing to skip
                    }

                    // Round to block align
                    int block = format.BlockAlign;
                    // Rounding down to BlockAlign makes sure the copy starts on a whole frame.
                    skipBytes = (skipBytes / block) * block;

                    // Read from skip offset
                    reader.Position = skipBytes;

                    // The output keeps the reader's format, and the bytes are copied unchanged
                    // from the skip offset to the end of the file.
                    using (var writer = new NAudio.Wave.WaveFileWriter(cleanPath, format))
                    {
                        var raw = new byte[8192];
                        int read;
                        while ((read = reader.Read(raw, 0, raw.Length)) > 0)
                        {
                            writer.Write(raw, 0, read);
                            // Yield to keep UI responsive
                            await System.Threading.Tasks.Task.Yield();
                        }
                    }
                }

                return cleanPath;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        // METHODS WITH AWAIT 
        private async System.Threading.Tasks.Task<bool> loadder(bool enable)
        {
            // Shows or hides the loading overlay and returns its argument unchanged, so await
            // loadder(true) is always true; the one-millisecond delays give WPF a chance to render
            // the change.
            try
            {
                if (enable)
                {
                    // Show loader only if it is hidden
                    if (LoadingBorder.Visibility == Visibility.Collapsed)
                    {
                        LoadingBorder.Visibility = Visibility.Visible;
                        await System.Threading.Tasks.Task.Delay(1);
                        // This line only runs when enable is true, so it always sets the text to
                        // "Loading song...".
                        LoadingText.Text = enable ? "Loading song..." : "Loading Complete";
                    }
                }
                else
                {
                    // The overlay's height is set to the window height as it is hidden.
                    LoadingBorder.Height = Height;
                    LoadingBorder.Visibility = Visibility.Collapsed;
                }
                await System.Threading.Tasks.Task.Delay(1);
            }
            catch (Exception ex)
            {
            }
            return enable;
        }
        private async void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            // Runs the stop sequence: stop playback, clear the waiting flags, re-enable controls,
            // stop capture and the timer, fade a normal take, release the meter, show the take
            // length, merge through ProcessAudioFilesAsync, replay the result and redraw the
            // waveform; the finally block always resets the split flag and hides the loader.
            try
            {
                // The mode flags are saved first because the resets at the end must know which
                // mode was active when the stop began.
                bool wasPunchInOut = isPunchInOutMode;
                bool wasInsertMode = isInsertMode;
                if (wasPunchInOut || wasInsertMode)
                {
                    StopSong(false);
                    if (_SongPlayTimer != null)
                    {
                        _SongPlayTimer.Stop();
                    }
                    if (wasPunchInOut)
                    {
                        isPunchInOutRecording = false;
                        isWaitingForPunchInStart = false;
                    }
                    if (wasInsertMode)
                    {
                        isInsertModeRecording = false;
                        isWaitingForInsertStart = false;
                    }
                }
                else
                {
                    StopSong(false);
                }

                TxtCurrentPosition.IsEnabled = true;
                SliderSong.IsEnabled = true;
                TxtTotalLength.IsEnabled = true;

                BtnPlay.IsEnabled = true;
                BtnBackward.IsEnabled = true;
                BtnForward.IsEnabled = true;

                // Clearing _IsRecording before StopRecording makes _RecordingTimer_Elapsed return
                // early and stops MicrophonePitch from drawing further waveform lines.
                _IsRecording = false;
                _IsPaused = false;

                StopRecording();
                StopTimer();

                string songMainPath = System.IO.Path.Combine(MusicApp.Models.AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                // The fade-in is applied to tmpRecording.wav only for a normal take, never when
                // punch in/out or insert mode is set.
                if (System.IO.File.Exists(songMainPath) && !isPunchInOutMode && !isInsertMode)
                {
                    // Only apply fade for normal recording, NOT for Punch In/Out mode
                    Helper.AudioUtility.ApplyFadeIn(songMainPath, 15);
                }

                BtnRecord.IsEnabled = true;
                BtnPause.IsEnabled = false;
                BtnStop.IsEnabled = false;
                CmbRecordStatus.IsEnabled = true;
                BtnStartOver.IsEnabled = true;
                AudioProgressBar.Value = 0;

                BtnPause.Visibility = Visibility.Collapsed;
                BtnRecord.Visibility = Visibility.Visible;

                //Stop microphone input;
                if (meter != null)
                {
                    // The pitch handler is removed before the meter is disposed, so no more level
                    // updates reach this window.
                    meter.pitchHandler -= new EventHandler<double>(this.MicrophonePitch);
                    meter.Dispose();
                }

                // With no file at _Song.FilePath, the method returns here without merging; the
                // finally block still runs and hides the loader.
                if (!System.IO.File.Exists(_Song.FilePath))
                {
                    return;
                }

                FileInfo file = new FileInfo(_Song.FilePath);
                // The take length comes from the whole-second counter: 75 seconds shows as
                // 00:01:15, and the same text is used for the total length.
                var timeSpan = TimeSpan.FromSeconds(this.RecSecCounter);
                TxtRecordingTimer.Text = "00:00:00";
                TxtRecLength.Text = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
                TxtRecFileSize.Text = MusicApp.Models.Utility.ToFileSizeString(file.Length);


                // Set total length based on recording duration
                TxtTotalLength.Text = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
                // loadder returns its argument, so this block runs on every stop that reaches this
                // point.
                if (await loadder(true))
                {
                    // When the window is closing, merging and replay are skipped; the finally
                    // block still runs.
                    if (_IsClose)
                    {
                        return;
                    }

                    // Merge the new recording with the original audio
                    await ProcessAudioFilesAsync(sender, e);

                    // Reset flags
                    if (wasPunchInOut)
                    {
                        // The mode flags are cleared only after the merge has finished.
                        isPunchInOutMode = false;
                        isPunchInOutRecording = false;
                        isWaitingForPunchInStart = false;
                    }
                    if (wasInsertMode)
                    {
                        isInsertModeRecording = false;
                        isWaitingForInsertStart = false;
                    }
                    await System.Threading.Tasks.Task.Delay(500); // Small delay to ensure file movement seems settled
                    // Ensure we suppress split preference if we came from Punch In/Out or Insert so marker-based packaging applies
                    _IsDontSplitAudio = true;

                    // Play the recorded audio to apply fade filters and ensure proper playback
                    BtnPlay_Click(null, null);

                    // Ensure normal playback controller state
                    PlaybackBtnController(true, false, false);

                    // Force waveform redraw with proper dimensions after stop
                    if (System.IO.File.Exists(_Song.FilePath))
                    {
                        // The duration is read from the merged file so the waveform is redrawn at
                        // the right scale, and the insert marker is restored afterwards.
                        try
                        {
                            using (var reader = new NAudio.Wave.AudioFileReader(_Song.FilePath))
                        {
                            _durationInSeconds = reader.TotalTime.TotalSeconds;
                            var samples = GetWaveformSamples(_Song.FilePath);
                            DrawWaveform(samples, _durationInSeconds);
                            
                            // Restore insert marker position if it was reset during recording/file change
                            RestoreInsertMarkerPosition();
                        }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            } 
            catch (Exception ex)
            {
            }
            finally
            {
                // This runs on every exit, including the early returns, and keeps the loader
                // visible for at least one second before hiding it.
                _IsDontSplitAudio = false; // Ensure reset happens even on early return or exception
                // Hide loader
                await System.Threading.Tasks.Task.Delay(1000);
                await loadder(false);
            }
        }

        #endregion

        #region Method to process audio, before stop recording
        /// <summary>
        /// Processing of Audio files before we stop recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async System.Threading.Tasks.Task ProcessAudioFilesAsync(object sender, RoutedEventArgs e)
        {
            //Define the file paths
            string outputFolder = MusicApp.Models.AppInfo.AppDataTempDirPath;
            // Follows one of four paths: with both markers set, the marked span of the base is
            // replaced by the new take; with split checked and an insert point set, the take is
            // placed at that point without removing anything from the base; in append mode the
            // base up to the append point is followed by the take; otherwise ReplaceAudio runs.
            string part1Path = Path.Combine(outputFolder, "tmpRecording_Part1.wav");
            string newRecordPath = Path.Combine(outputFolder, "tmpRecording.wav");
            string part2Path = Path.Combine(outputFolder, "tmpRecording_Part2.wav");
            string insertTmpDuplicate = Path.Combine(outputFolder, "tmpRecordingDuplicate.wav");

            // A start-over returns before any file is touched, temporary files included.
            if (_IsStartover)
            {
                return;
            }
            // Check if Punch In/Out or Insert Mode with stored marker positions
            if (_startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds >= 0 && System.IO.File.Exists(insertTmpDuplicate))
            {
                try
                {
                    using (var reader = new NAudio.Wave.AudioFileReader(insertTmpDuplicate))
                    {
                        double totalSeconds = reader.TotalTime.TotalSeconds;
                        // Original file must be present (tmpRecordingDuplicate.wav holds original base)

                        double startSec = Math.Max(0, Math.Min(totalSeconds, _startMarkerPositionSeconds));
                        // Both markers are clamped to the base length and swapped if reversed:
                        // with a 60 s base, start 70 and end 20 become 60 and 20, then 20 and 60,
                        // and no part 2 is written because nothing lies after 60 s.
                        double endSec = Math.Max(0, Math.Min(totalSeconds, _endMarkerPositionSeconds));
                        if (startSec > endSec)
                        {
                            var t = startSec;
                            startSec = endSec;
                            endSec = t;
                        }

                        // A start at 0 writes no part 1, so the output begins with the new take.
                        if (startSec > 0)
                        {
                            await WritePartToFilePrecise(reader, part1Path, 0, startSec);
                            // Trim silence at the end of Part 1
                            try { TrimTrailingSilence(part1Path); } catch { }
                        }
                        // Part 2 is written only when the base extends past the end marker; part 1
                        // has already had any silence beyond two seconds trimmed by the
                        // synchronous TrimTrailingSilence call.
                        if (totalSeconds > endSec)
                        {
                            await WritePartToFilePrecise(reader, part2Path, endSec, totalSeconds);
                        }
                    }

                    // Merge Part1 + New + Part2
                    if (System.IO.File.Exists(newRecordPath))
                    {
                        string newForMerge = newRecordPath;

                        // The merged file takes its WaveFormat from part 1 when it exists and
                        // otherwise from the new take, and each part is then appended into this
                        // one writer.
                        string finalMergedPath = Path.Combine(outputFolder, "tmpRecording_Final.wav");

                        // Source the format from existing parts when available (base or original)
                        using (var baseReader = new NAudio.Wave.WaveFileReader(System.IO.File.Exists(part1Path) ? part1Path : newRecordPath))
                        using (var writer = new NAudio.Wave.WaveFileWriter(finalMergedPath, baseReader.WaveFormat))
                        {
                            // Append original base first (if exists)
                            if (System.IO.File.Exists(part1Path))
                                await AppendFile(writer, part1Path);
                            // Then append the new recorded/mixed audio
                            await AppendFile(writer, newForMerge);
                            // Writing part 1, then the take, then part 2 puts the new take in
                            // place of the span between the markers.
                            if (System.IO.File.Exists(part2Path))
                                await AppendFile(writer, part2Path);
                        }

                        // Replace existing new-record with final
                        var newRecordFinal = Path.Combine(outputFolder, "tmpRecording.wav");
                        // The merged result is copied over tmpRecording.wav and the song is
                        // pointed at it; the final file is then deleted by the cleanup in finally.
                        MusicApp.Models.Utility.RemoveFileIfExists(newRecordFinal);
                        System.IO.File.Copy(finalMergedPath, newRecordFinal, true);
                        _Song.FilePath = newRecordFinal;
                    }
                    else
                    {
                        // If no new record, just replace audio with parts
                        await ReplaceAudio();
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Final safety cleanup of temporary artifacts
                    CleanupTempArtifacts(outputFolder);
                }
                // This return follows the cleanup in finally, so none of the later paths run for a
                // marker-based merge.
                return;
            }
            else if (SplitCheckBox != null && SplitCheckBox.IsChecked == true && _insertStartPositionSeconds >= 0)
            {
                try
                {
                    // Split uses insertion point as the cut
                    if (System.IO.File.Exists(insertTmpDuplicate))
                    {
                        // The split point cuts the base without removing any of it: a 90 s base
                        // with an insert point at 30 s gives part 1 from 0 to 30 s and part 2 from
                        // 30 to 90 s, and the output is 30 s, then the take, then 60 s.
                        double splitSec = Math.Max(0, _insertStartPositionSeconds);
                        using (var reader = new NAudio.Wave.AudioFileReader(insertTmpDuplicate))
                        {
                            double totalSeconds = reader.TotalTime.TotalSeconds;
                            splitSec = Math.Max(0, Math.Min(totalSeconds, splitSec));
                            if (splitSec > 0)
                            {
                                await WritePartToFilePrecise(reader, part1Path, 0, splitSec);
                                try { TrimTrailingSilence(part1Path); } catch { }
                            }
                            if (totalSeconds > splitSec)
                            {
                                await WritePartToFilePrecise(reader, part2Path, splitSec, totalSeconds);
                            }
                        }
                    }

                    // Without a new take, ReplaceAudio runs and the split parts are not used for
                    // the result.
                    if (System.IO.File.Exists(newRecordPath))
                    {
                        // Merge base-part1 (if exists), new, base-part2(if exists)
                        string newForMerge = newRecordPath;
                        string finalMergedPath = Path.Combine(outputFolder, "tmpRecording_Final.wav");
                        // Take the format from part 1 when it exists, otherwise from the new recording
                        string preferred = System.IO.File.Exists(part1Path) ? part1Path : newRecordPath;
                        using (var baseReader = new NAudio.Wave.WaveFileReader(preferred))
                        using (var writer = new NAudio.Wave.WaveFileWriter(finalMergedPath, baseReader.WaveFormat))
                        {
                            if (System.IO.File.Exists(part1Path)) await AppendFile(writer, part1Path);
                            await AppendFile(writer, newRecordPath);
                            if (System.IO.File.Exists(part2Path)) await AppendFile(writer, part2Path);
                        }
                        var newRecordFinal = Path.Combine(outputFolder, "tmpRecording.wav");
                        MusicApp.Models.Utility.RemoveFileIfExists(newRecordFinal);
                        System.IO.File.Copy(finalMergedPath, newRecordFinal, true);
                        _Song.FilePath = newRecordFinal;
                    }
                    else
                    {
                        // The split parts written above are left for CleanupTempArtifacts to
                        // delete.
                        await ReplaceAudio();
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    CleanupTempArtifacts(outputFolder);
                }
                return;
            }
            if (_IsAppendAudio)
            {
                try
                {
                    // Prefer robust WAV-level merge when the base original exists
                    try
                    {
                        // The merge runs only when both the duplicate base and the new take exist;
                        // otherwise no files change here and only cleanup runs, and any exception
                        // inside the merge sends control to AppendAudio instead.
                        if (System.IO.File.Exists(insertTmpDuplicate) && System.IO.File.Exists(newRecordPath))
                        {
                            // APPEND MODE: Split original into Prefix (0 to Start) and Prepend to New Recording
                            using (var reader = new NAudio.Wave.AudioFileReader(insertTmpDuplicate))
                            {
                                double total = reader.TotalTime.TotalSeconds;
                                // The cut is clamped to the base length: with a 45 s base, an
                                // append point of 50 s keeps the whole base as the prefix, and an
                                // append point of 0 writes no prefix so the output is just the new
                                // take.
                                double cut = Math.Max(0, Math.Min(total, _appendStartSeconds));
                                
                                // Export prefix
                                string prefixPath = Path.Combine(outputFolder, "tmpRecording_AppendPart1.wav");
                                if (cut > 0)
                                {
                                    await WritePartToFilePrecise(reader, prefixPath, 0, cut);
                                }
                                
                                // Create Merged: Prefix + New
                                string finalMergedPath = Path.Combine(outputFolder, "tmpRecording_Final.wav");
                                // The merged file uses the duplicate reader's format, and anything
                                // in the base after the append point is left out.
                                using (var writer = new NAudio.Wave.WaveFileWriter(finalMergedPath, reader.WaveFormat))
                                {
                                    // 1. Append Prefix (Original)
                                    if (System.IO.File.Exists(prefixPath))
                                        await AppendFile(writer, prefixPath);
                                    
                                    // 2.new record
                                    await AppendFile(writer, newRecordPath);
                                }
                                
                                // Replace 'new' with 'merged' so final export uses it
                                MusicApp.Models.Utility.RemoveFileIfExists(newRecordPath);
                                // The merged result replaces tmpRecording.wav so later steps read
                                // the prefix and the take as one file.
                                System.IO.File.Copy(finalMergedPath, newRecordPath, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fall back to legacy partial-overlay if WAV merge fails
                        await AppendAudio();
                    }
                }
                finally
                {
                    // No temp merged axillary files anymore
                    CleanupTempArtifacts(outputFolder);
                }
            }
            else
            {
                // Cleanup also runs here, so the duplicate base and other temporary files are
                // removed on this path too.
                await ReplaceAudio();
                CleanupTempArtifacts(outputFolder);
            }
        }
        
        /// <summary>
        /// Deletes each listed file that exists, including the duplicate base, so the marker and
        /// split paths cannot find a leftover base until a new copy is made; tmpRecording.wav is
        /// not on the list, so the result remains.
        /// </summary>
        private void CleanupTempArtifacts(string folder)
        {
            try
            {
                var list = new List<string>
                {
                    Path.Combine(folder, "tmpRecording_Part1.wav"),
                    Path.Combine(folder, "tmpRecording_Part2.wav"),
                    Path.Combine(folder, "tmpRecording_AppendPart1.wav"),
                    Path.Combine(folder, "tmpRecording_Marge.wav"),
                    Path.Combine(folder, "newtmpRecording.wav"),
                    Path.Combine(folder, "tmpRecording_Merged.wav"),
                    Path.Combine(folder, "tmpRecording_Clean.wav"),
                    Path.Combine(folder, "tmpRecording_Final.wav"),
                    Path.Combine(folder, "tmpRecordingDuplicate.wav"),
                    Path.Combine(folder, "tmpRecording_Base.wav")
                };
                foreach (var p in list)
                {
                    if (System.IO.File.Exists(p))
                    {
                        // A file that cannot be deleted is skipped so the remaining files are
                        // still deleted.
                        try { System.IO.File.Delete(p); } catch { }
                    }
                }
            }
            catch { }

        }
        #endregion
    }
}
