/*
 * Drives playback of the temporary recording in the song-recording window. It starts, resumes,
 * seeks and stops the player, keeps the slider, position text and waveform playhead in step, and
 * clears files and UI on a confirmed start-over. Handlers share fields such as _pausedTime,
 * IsPlaying, StartTimeInSec and the slider value, which decide where playback resumes. The
 * _SongPlayTimer handler runs off the UI thread: it reads the player position, arms or ends insert
 * and punch-in/out capture at marked times, and posts UI work through the Dispatcher. A separate
 * 20 ms DispatcherTimer moves the playhead and scrolls the waveform. Almost every handler swallows
 * exceptions, so a failure leaves the UI partly updated.
 */
using CSCore.CoreAudioAPI;
using CSCore.SoundOut;
using HtmlAgilityPack;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using MusicApp.Models;
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PlaybackState = CSCore.SoundOut.PlaybackState;


namespace MusicApp
{
    /// <summary>
    /// Interaction logic for AddNewSongWave.xaml
    /// </summary>
    public partial class AddNewSongWave : Window
    {
        private async void BtnStartOver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current flags are saved first so a cancelled dialog can put them back
                // exactly as they were.
                bool wasRecording = _IsRecording;
                bool wasListening = _IsLisning;

                // Check if actually recording or paused
                if (_IsRecording || _IsPaused)
                {
                    // Recording and listening are cleared before the dialog is awaited.
                    // _IsStartover stays true while the question is open, and the finally block
                    // clears it on every exit path.
                    _IsRecording = false;
                    _IsLisning = false;
                    _IsStartover = true;

                    // Show confirmation dialog
                    string message = "Are you sure you would like to delete current recording and start over?";
                    var result = await ShowDialogMessage(new YesNoMsgBox("Start Over", message, true, true, false, false, false, false));

                    // ShowDialogMessage turns any dialog exception into false, so a failed dialog
                    // behaves like "No".
                    if ((bool)result)
                    {
                        // stop everything
                        StopSong(false);
                        // Playback is stopped first, then capture and the recording timer, and
                        // only then are the temp files deleted and the UI reset. Files are
                        // therefore not removed while audio is still flowing into or out of them.
                        StopRecording();
                        StopTimer();
                        ClearAllAudioFiles();
                        ResetRecordingUI();
                    }
                    else
                    {
                        // when user cancel
                        _IsRecording = wasRecording;
                        _IsLisning = wasListening;
                        _IsStartover = false;
                        // Cancel restores the recording and listening flags to their earlier values.
                        // The early return skips the flag reset below, so insert and append state
                        // survive a cancelled start-over.
                        return;
                    }
                }
                else
                {
                    // Check if a recording exists (even if stopped)
                    bool existingRecordingInList = config._Songs.Any(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower());
                    bool recordingExists = false;
                    if (!string.IsNullOrEmpty(_Song.FilePath) && File.Exists(_Song.FilePath))
                    {
                        recordingExists = true;
                    }

                    if (existingRecordingInList || recordingExists)
                    {
                        _IsRecording = false;
                        _IsLisning = false;
                        _IsStartover = true;

                        // Show confirmation dialog
                        string message = "Are you sure you would like to delete current recording and start over?";
                        var result = await ShowDialogMessage(new YesNoMsgBox("Start Over", message, true, true, false, false, false, false));

                        if ((bool)result)
                        {
                            StopSong(false);
                            // The player is cleaned up and disposed, and there is a 100 ms pause,
                            // before the temp files are deleted. A delete that still fails is
                            // skipped quietly inside ClearAllAudioFiles.
                            _musicPlayer.CleanupPlayback();
                            _musicPlayer.Dispose();

                            await Task.Delay(100);
                            ClearAllAudioFiles();
                            ResetRecordingUI();
                        }
                        else
                        {
                            _IsRecording = wasRecording;
                            _IsLisning = wasListening;
                            _IsStartover = false;
                            return;
                        }
                    }
                }

                // Reset all flags
                _IsAppendAudio = false;
                _IsSplitAudio = false;
                _appendStartSeconds = -1;
                _IsDontSplitAudio = false;
                ResetStartEndPoints();
            }
            catch (Exception) { }
            finally
            {
                // Clears the flag even on the cancel path, because the return inside try still
                // runs finally.
                _IsStartover = false;
            }
        }

        /// <summary>
        /// Only markers that are currently visible are reset to -1. The playback timer treats -1 as
        /// "unset" through its &gt;= 0 checks, so punch-in/out stops triggering once a marker is
        /// cleared.
        /// </summary>
        void ResetStartEndPoints()
        {
            try
            {
                if (EndPositionMarker.Visibility == Visibility.Visible)
                {
                    _endMarkerPositionSeconds = -1;
                    UpdateEndMarkerPosition();
                }

                if (StartPositionMarker.Visibility == Visibility.Visible)
                {
                    _startMarkerPositionSeconds = -1;
                    UpdateStartMarkerPosition();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes a fixed list of temporary WAV names from the app-data temp folder. Each file has
        /// its own try, so one locked or undeletable file does not stop the rest. A missing folder
        /// or missing file is simply skipped.
        /// </summary>
        private void ClearAllAudioFiles()
        {
            try
            {
                string tempDirPath = AppInfo.AppDataTempDirPath;
                if (Directory.Exists(tempDirPath))
                {
                    string[] audioFiles = new[] {
                    "tmpRecording.wav", "tmpRecordingDuplicate.wav",
                    "tmpRecording_Part1.wav", "tmpRecording_Part2.wav",
                    "tmpRecording_AppendPart1.wav", "tmpRecording_Marge.wav",
                    "newtmpRecording.wav", "tmpRecording_Merged.wav",
                    "tmpRecording_Base.wav", "tmpRecording_trimmed.wav", "tmpRecording_deleted.wav"
                     };

                    foreach (string fileName in audioFiles)
                    {
                        string filePath = Path.Combine(tempDirPath, fileName);
                        if (File.Exists(filePath))
                        {
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception) { }                         
                        }
                    }
                }
            }
            catch (Exception delEx) { }
        }

        /// <summary>
        /// Returns every counter, label and button to the state before any recording. The time
        /// fields reset here (RecSecCounter, recCounter, _durationInSeconds, _pausedTime) are what
        /// later resume and length calculations read.
        /// </summary>
        private void ResetRecordingUI()
        {
            try
            {
                // Reset text displays
                TxtRecLength.Text = "00:00:00";
                TxtTotalLength.Text = "00:00:00";
                TxtRecFileSize.Text = "0 KB";
                TxtCurrentPosition.Text = "00:00:00";
                TxtRecordingTimer.Text = "00:00:00";

                // Reset wave display
                SliderSong.Value = 0;
                SliderSong.Maximum = 0;

                // Clearing the canvas also removes PlayheadLine. The line is moved back to 0 and
                // then re-added, otherwise later playhead updates would move a line that is no
                // longer shown.
                WaveformCanvas.Children.Clear();
                UpdatePlayheadPosition(0);
                WaveformCanvas.Children.Add(PlayheadLine);

                BtnRecord.Visibility = Visibility.Visible;
                BtnRecord.IsEnabled = true;
                BtnPause.Visibility = Visibility.Hidden;
                BtnPause.IsEnabled = false;
                BtnStop.IsEnabled = false;
                BtnStartOver.IsEnabled = false;
                AudioProgressBar.Value = 0;

                // An empty FilePath makes the File.Exists check in BtnStartOver_Click false, so a
                // later start-over only asks for confirmation when a song title still matches.
                _Song.FilePath = "";
                _Song.SongLengthInSec = 0;

                RecSecCounter = 0;
                recCounter = TimeSpan.Zero;
                _durationInSeconds = 0;
                _pausedTime = TimeSpan.Zero;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Pausing stops microphone capture and the recording timer but keeps what was recorded.
        /// _IsPaused lets Start Over treat the take as live. Play and seek buttons stay disabled
        /// while paused.
        /// </summary>
        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnPlay.IsEnabled = false;
                BtnBackward.IsEnabled = false;
                BtnForward.IsEnabled = false;

                _IsRecording = false;
                _IsPaused = true;

                // soundIn.Stop() is called without a null check; if it throws, the catch leaves
                // the remaining button swaps undone.
                soundIn.Stop();
                _RecordingTimer.Stop();           

                BtnPause.Visibility = Visibility.Hidden;
                BtnRecord.Visibility = Visibility.Visible;
                BtnRecord.IsEnabled = true;
            }
            catch (Exception t) { }
        }

        /// <summary>
        /// The shade grid covers this window while the tagging dialog is modal. ShowDialog blocks
        /// until the dialog closes, so the shade is hidden only after that.
        /// </summary>
        private void BtnTagUntagAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Song != null)
                {
                    GridShade.Visibility = Visibility.Visible;
                    TagAlbumsWin win = new TagAlbumsWin(_Song, true);
                    win.Owner = this;
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.ShowDialog();
                    GridShade.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception t) { }
        }

        /// <summary>
        /// Adds a DialogHost at runtime. Its identifier must match the one ShowDialogMessage passes
        /// to DialogHost.Show, or every confirmation dialog fails and reads as "No".
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost6";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception t) { }
        }

        /// <summary>
        /// Returns whatever the dialog closes with. Any exception, such as a missing host, becomes
        /// false.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            object result;
            try
            {
                result = await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost6");
            }
            catch (Exception e)
            {
                result = false;
            }
            return result;
        }


        #region SplSlider
        /// <summary>
        /// The player is paused while the thumb is dragged so audio does not run on during the
        /// seek.
        /// </summary>
        private void SliderSong_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            IsDragging = true;    
            _musicPlayer.Pause(); 
        }

        private void SliderSong_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Clears the drag flag before seeking so SliderSong_ValueChanged stops treating
            // changes as user drags.
            IsDragging = false;          
            UpdatePlaybackPosition();

            if (_musicPlayer != null && _musicPlayer.PlaybackState == PlaybackState.Playing)
            {
               _musicPlayer.Play();  
            }
        }

        /// <summary>
        /// Backs up DragCompleted for a mouse release that ends a drag. If DragCompleted already
        /// ran, IsDragging is false and this does nothing, so the seek happens once.
        /// </summary>
        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                IsDragging = false;             
                UpdatePlaybackPosition();

                if (_musicPlayer != null && _musicPlayer.PlaybackState == PlaybackState.Playing)
                {
                        _musicPlayer.Play(); 
                }
            }
        }

        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only user drags update the time text. Values set by the timer or by code leave
            // IsDragging false and are ignored here.
            if (IsDragging)
            {       
                TimeSpan currentTime = TimeSpan.FromSeconds(SliderSong.Value);
                TxtCurrentPosition.Text = $"{currentTime.Hours:D2}:{currentTime.Minutes:D2}:{currentTime.Seconds:D2}";


                // Calls the listen-pause handler on every value change during a drag.
                BtnListenPause_Click(sender, null);
            }
        }

        /// <summary>
        /// Maps the slider's fraction onto the player length rather than using the value as
        /// seconds. Example: Maximum 120 and Value 30 give 0.25; with a 120000 ms track the target
        /// is 30000 ms, i.e. 00:00:30.
        /// </summary>
        private void UpdatePlaybackPosition()
        {
            try
            {
                // The Maximum > 0 and length > 0 guards prevent dividing by zero and seeking an
                // empty or unopened track. An out-of-range fraction or target leaves the position
                // unchanged.
                if (_musicPlayer != null && SliderSong != null && SliderSong.Maximum > 0)
                {
                    if (_musicPlayer.Length.TotalMilliseconds > 0)
                    {
                        double percentage = SliderSong.Value / SliderSong.Maximum;

                        if (percentage >= 0.0 && percentage <= 1.0)
                        {
                            TimeSpan targetPosition = TimeSpan.FromMilliseconds(_musicPlayer.Length.TotalMilliseconds * percentage);

                            if (targetPosition >= TimeSpan.Zero && targetPosition <= _musicPlayer.Length)
                            {
                                _musicPlayer.Position = targetPosition;

                                StartTimeInSec = (int)targetPosition.TotalSeconds;
                                TxtCurrentPosition.Text = $"{targetPosition.Hours:D2}:{targetPosition.Minutes:D2}:{targetPosition.Seconds:D2}";
                                UpdatePlayheadPosition(targetPosition.TotalSeconds);

                                // When paused, the new spot is also stored in _pausedTime, which
                                // PlayRecord and GetStartPosition check first, so the next Play
                                // resumes from the dragged position.
                                if (_musicPlayer.PlaybackState == PlaybackState.Paused)
                                {
                                    _pausedTime = targetPosition;
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException argEx)
            {
               
            }
            catch (Exception e)
            {
               
            }
        }
        #endregion

        #region Paly/pause listen and preview

        /// <summary>
        /// Handles both resuming and a fresh start. Note that the IsPlaying branch does not return,
        /// so the file preparation and song setup below still run after a resume.
        /// </summary>
        private async void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsPlaying)
                {
                    _musicPlayer.Play();
                    Btnpushreocrding.Visibility = Visibility.Visible;
                    BtnPlay.Visibility = Visibility.Hidden;

                    // Ensure timer is running
                    _SongPlayTimer.Start();

                }

                string tempFolder = AppInfo.AppDataTempDirPath;
                string tmpFilePath = Path.Combine(tempFolder, "tmpRecording.wav");
                string tmpDuplicateFilePath = Path.Combine(tempFolder, "tmpRecordingDuplicate.wav");
                string newTmpFilePath = Path.Combine(tempFolder, "newtmpRecording.wav");
                string margeFilePath = Path.Combine(tempFolder, "tmpRecording_Marge.wav");

                // Skips preparing the temp files once the window is closing.
                if (!_IsClose)
                {
                    PrepareAudioFileForPlayback(tempFolder, tmpFilePath, tmpDuplicateFilePath, newTmpFilePath, margeFilePath);
                }

                // The song object points at the duplicate temp file. PlayRecord, however, opens
                // _Song.FilePath when the player is not yet open.
                MusicFileData song = new MusicFileData
                {
                    SongId = 0,
                    IsPlaying = 0,
                    FilePath = tmpDuplicateFilePath,
                    FileName = TxtSongTitle.Text
                };

                if (sender is Button button)
                {
                    button.DataContext = song;

                    if (!string.IsNullOrEmpty(song.FilePath))
                    {                       
                        _SelectedSong = song;
                        song.IsPlaying = 1;
                        config.Albumbplay = false;

                        // With no player or output device, the user is asked to pick a device and
                        // the saved speaker is loaded, then the method returns without playing.
                        // The user has to press Play again.
                        if (_musicPlayer == null || _MMDevice == null)
                        {
                            SelectOutputDevice();
                            LoadSoundOutDevice();
                            return;
                        }
                        // Only a press of BtnPlay itself marks the window as listening and starts
                        // the smooth playhead. Other buttons routed here skip both.
                        if (button == BtnPlay)
                        {
                            _IsLisning = true;
                            isPlayWithBtn = true;
                            StartSmoothPlayheadAnimation();
                        }
                        bool IsFilePlayed = PlayRecord(song);

                        // Re-applies _pausedTime after PlayRecord so the player, slider, text and
                        // playhead all agree on the resume point.
                        if (_pausedTime > TimeSpan.Zero && _musicPlayer != null)
                        {                           
                            _musicPlayer.Position = _pausedTime;
                            StartTimeInSec = (int)_pausedTime.TotalSeconds;
                            SliderSong.Value = _pausedTime.TotalSeconds;
                            TxtCurrentPosition.Text = _pausedTime.ToString(@"hh\:mm\:ss");
                            UpdatePlayheadPosition(_pausedTime.TotalSeconds);
                        }

                        if (!IsFilePlayed)
                        {
                            song.IsPlaying = 0;
                        }

                        IsPlaying = true;
                        BtnPlay.Visibility = Visibility.Hidden;
                        Btnpushreocrding.Visibility = Visibility.Visible;

                        // Remove selection rectangle while playing
                        if (selectionRectangle != null && WaveformCanvas.Children.Contains(selectionRectangle))
                        {
                            WaveformCanvas.Children.Remove(selectionRectangle);
                            selectionRectangle = null;
                        }
                    }
                    else
                    {
                        await ShowDialogMessage(new YesNoMsgBox("SongwritersdB", "No audio file!", false, false, false, false, false, false));
                        return;
                    }
                }
                else
                {                  
                    // When the sender is not a Button, nothing is played. Only the length and
                    // position displays are refreshed to the position GetStartPosition chooses.
                    TimeSpan startPosition = GetStartPosition();                    
                    UpdateUIForPlayback(startPosition);
                }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Scrolls only when the playhead comes within 40 px of either edge of the viewport, then
        /// centres it. Example: viewport 800, offset 0, playhead at 780 (past 760) gives 380,
        /// clamped between 0 and ExtentWidth minus the viewport width.
        /// </summary>
        private void AutoScrollToPlayhead(double playheadX)
        {
            if (WaveformScrollViewer == null) return;

            double viewportWidth = WaveformScrollViewer.ViewportWidth;
            double currentScrollX = WaveformScrollViewer.HorizontalOffset;
            double marginFromEdge = 40;

            if (playheadX < currentScrollX + marginFromEdge || playheadX > currentScrollX + viewportWidth - marginFromEdge)
            {
                double newScrollX = playheadX - (viewportWidth / 2);

                newScrollX = Math.Max(0, Math.Min(newScrollX, WaveformScrollViewer.ExtentWidth - viewportWidth));

                WaveformScrollViewer.ScrollToHorizontalOffset(newScrollX);
            }
        }

        /// <summary>
        /// The timer is created once and reused, so its Tick handler is attached only once. A 20 ms
        /// interval gives about 50 updates per second. DispatcherTimer ticks on the UI thread, so
        /// the handler can touch controls directly.
        /// </summary>
        private void StartSmoothPlayheadAnimation()
        {           
           if(_smoothPlayheadTimer == null)
            {
               
                _smoothPlayheadTimer = new System.Windows.Threading.DispatcherTimer();
                _smoothPlayheadTimer.Interval = TimeSpan.FromMilliseconds(20); 
                _smoothPlayheadTimer.Tick += SmoothPlayheadTimer_Tick;
            }
            _smoothPlayheadTimer.Start();
        }

        private void StopSmoothPlayheadAnimation()
        {
            // Stops the timer but keeps the instance so StartSmoothPlayheadAnimation can restart
            // it.
            _smoothPlayheadTimer?.Stop();           
        }

        /// <summary>
        /// Does nothing unless the player is playing, so a paused or stopped player leaves the
        /// playhead where it is.
        /// </summary>
        private void SmoothPlayheadTimer_Tick(object sender, EventArgs e)
        {
            if (_musicPlayer != null && _musicPlayer.PlaybackState == PlaybackState.Playing)
            {              
                double currentSeconds = _musicPlayer.Position.TotalSeconds;
                UpdatePlayheadPosition(currentSeconds);
                // X1 is read straight after UpdatePlayheadPosition, so auto-scroll follows the
                // line's new position.
                double playheadX = PlayheadLine.X1;
                AutoScrollToPlayhead(playheadX);
            }  
        }

        /// <summary>
        /// Uses _playheadTimer, a separate timer from the smooth one. It discards that timer,
        /// forgets the paused position and returns the playhead to the start.
        /// </summary>
        private void StopPlayheadAnimation()
        {
            _playheadTimer?.Stop();
            _playheadTimer = null;
            _pausedTime = TimeSpan.Zero;
            UpdatePlayheadPosition(0);
        }

        /// <summary>
        /// Looks up active output devices and selects the one whose friendly name matches the saved
        /// default speaker. If there are no devices, no saved name, or no match, _MMDevice keeps
        /// its previous value.
        /// </summary>
        public void LoadSoundOutDevice()
        {
            try
            {
                MMDeviceCollection deviceCollection = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active);

                if (!deviceCollection.Any())
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(config.DefaultSpeaker))
                {
                    var deviceSearch = deviceCollection.FirstOrDefault(i => i.FriendlyName == config.DefaultSpeaker);
                    if (deviceSearch != null)
                    {
                        LogWriter.Log("audio device", deviceSearch.FriendlyName);
                        _MMDevice = deviceSearch;
                    }
                }

            }
            catch (Exception ex) { }
        }

        private void SelectOutputDevice()
        {
            try
            {
                // Asks the main window to prompt for an output device only when none has been
                // chosen yet.
                if (_MMDevice == null)
                {
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioOutputDevice();
                }
            }
            catch (Exception ex) { }

        }

        private void SelectInputDevice()
        {
            try
            {
                // Index 0 of the microphone list is treated as "no device chosen".
                if (CmbMic.SelectedIndex == 0)
                { 
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioInputDevice();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resets the slider and start time, then stops the player only if it is not already
        /// stopped, and stops the play timer.
        /// </summary>
        public void StopSong(bool shouldDisposePlayer)
        {           
            try
            {
                string totaltimecheck = TxtTotalLength.Text;
                SliderSong.Value = 0;               
                StartTimeInSec = 0;

                BtnPlay.Visibility = Visibility.Visible;
                Btnpushreocrding.Visibility = Visibility.Hidden;

                if (_musicPlayer.PlaybackState != PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }
               
                _SongPlayTimer.Stop();
                IsPlaying = false;

                // After a Forward press the slider is left at the end instead of 0. The finally
                // block clears _isBtnForward, so only the StopSong call made by BtnForward_Click
                // does this.
                if (_isBtnForward)
                {
                    SliderSong.Value = SliderSong.Maximum;
                }
                else
                {
                    SliderSong.Value = 0;
                }

                // The playhead and _pausedTime always return to 0 here, even after Forward.
                // BtnForward_Click sets them again after calling this.
                UpdatePlayheadPosition(0);
                _pausedTime = TimeSpan.Zero;
                StopSmoothPlayheadAnimation();
            }
            catch (Exception) { }
            finally
            {
                _isBtnForward = false;
            }
        }

        private void _musicPlayer_PlaybackStopped(object sender, PlaybackStoppedEventArgs e)
        {
            try
            {
                // Treats the stop as end-of-track when there was an error or the position is
                // within 200 ms of the end. Example: a 60 s track stopped at 59.85 s is rewound to
                // 0 and the Play button returns. A stop earlier than that leaves the UI untouched.
                if (e.Exception != null || _musicPlayer.Position >= (_musicPlayer.Length - TimeSpan.FromMilliseconds(200)))
                {
                    _musicPlayer.Stop();
                    _musicPlayer.Position = TimeSpan.Zero;
                    StartTimeInSec = 0;
                    TxtCurrentPosition.Text = "00:00:00";
                    if (SliderSong != null)
                    {
                        SliderSong.Value = 0;
                    }
                    UpdatePlayheadPosition(0);
                    StopSmoothPlayheadAnimation();
                    BtnPlay.Visibility = Visibility.Visible;
                    Btnpushreocrding.Visibility = Visibility.Hidden;
                    IsPlaying = false;
                }                
            }
            catch (Exception t) { }
        }

        private void CmbSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected item's text is matched against the friendly names of active output
                // devices. The device is then opened by its ID through the same enumerator.
                string speakerSelected = CmbSpeaker.SelectedItem.ToString();
                string strDeviceId = "0";
                using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                {
                    var selectedDevice = enumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active)
                        .FirstOrDefault(device => device.FriendlyName == speakerSelected);

                    if (selectedDevice == null)
                    {
                        // An unknown name selects the first listed device instead, which raises
                        // this handler again for that device.
                        CmbSpeaker.SelectedItem = _OutputDevice[0];
                        return;
                    }

                    strDeviceId = selectedDevice.DeviceID;
                    _MMDevice = enumerator.GetDevice(strDeviceId);
                }
                // Saves the choice as the default speaker and tells the main player control to
                // reload it, so both players use the same output.
                config.DefaultSpeaker = _MMDevice.FriendlyName;
                config.SaveSettings();
                _MainWin.MusicPlayControl.LoadSoundOutDevice();
            }
            catch (Exception) { }
        }

        private void CmbMic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the microphone's display name is saved. It is not resolved to a device
                // here.
                string micSelected = CmbMic.SelectedItem.ToString();
                config.DefaultMic = micSelected;
                config.SaveSettings();
            }
            catch (Exception) { }
        }

        private void SplitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // Insert mode and punch-in/out cannot be on together: turning insert on unchecks
                // and disables the punch-in/out box.
                isInsertMode = true;
                if (PunchInOutCheckBox != null)
                {
                    if (PunchInOutCheckBox.IsChecked == true)
                    {
                        PunchInOutCheckBox.IsChecked = false;
                    }
                    PunchInOutCheckBox.IsEnabled = false;
                }              
            }
            catch (Exception) { }
        }

        private void SplitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every insert field goes back to its idle value. -1 fails the timer's >= 0 test,
                // so no insert capture can trigger after unchecking.
                isInsertMode = false;
                isInsertModeRecording = false;
                isWaitingForInsertStart = false;
                _insertStartPositionSeconds = -1;
                _savedInsertPositionSeconds = -1;

                if (PunchInOutCheckBox != null)
                {
                    PunchInOutCheckBox.IsEnabled = true;
                }

                UpdateInsertMarkerPosition();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Splits tmpRecording.wav at the current position. Nothing happens if that file is
        /// missing.
        /// </summary>
        private async Task SplitAudioAsync()
        {
            try
            {
                string tempFolder = AppInfo.AppDataTempDirPath;
                string tmpFilePath = Path.Combine(tempFolder, "tmpRecording.wav");

                if (!File.Exists(tmpFilePath)) return;
                int splitOffsetSeconds = 0;
                // The split point comes from the player position when a track is loaded, otherwise
                // from the slider, otherwise from the position text. It is truncated to whole
                // seconds, so 12.8 s splits at 12.
                if (_musicPlayer != null && _musicPlayer.Length.TotalSeconds > 0)
                {
                    // Use actual music player position
                    splitOffsetSeconds = (int)_musicPlayer.Position.TotalSeconds;
                }
                else if (SliderSong != null && SliderSong.Maximum > 0)
                {
                    // Use SliderSong value
                    splitOffsetSeconds = (int)SliderSong.Value;
                }
                else
                {
                    // Use text position
                    if (TryParseTime(TxtCurrentPosition.Text, out int s))
                    {
                        splitOffsetSeconds = s;
                    }
                }
                await SplitAudio(tmpFilePath, splitOffsetSeconds);
            }
            catch (Exception ex) { }
        }
      

        /// <summary>
        /// Handles the playback timer elapsed event, updating UI and controlling recording based on playback position.
        /// </summary>
        private void _SongPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // A local copy is used so the player instance cannot change between the checks and
                // the calls below, or inside the posted lambdas.
                MusicPlayer player = _musicPlayer;       
                if (_Song == null || player == null) return;
                // Dragging or a paused player stops all processing for this tick, including insert
                // and punch triggers.
                if (IsDragging || player.PlaybackState == PlaybackState.Paused) return;
                TimeSpan currentPosition = player.Position;
                double currentPositionSeconds = currentPosition.TotalSeconds;

                StartTimeInSec = (int)currentPositionSeconds;

                if (isInsertMode && _insertStartPositionSeconds >= 0)
                {
                    // Capture is armed 0.2 s early. Example: with an insert point at 30 s, the
                    // first tick at 29.8 s or later starts recording. The lambda then moves the
                    // player back to exactly 30 s.
                    double timingAdjustment = 0.2; // 200ms timing adjustment

                    if (isWaitingForInsertStart && currentPositionSeconds >= (_insertStartPositionSeconds - timingAdjustment))
                    {
                        // The flags flip before the Dispatcher call so later ticks do not arm
                        // capture a second time.
                        isWaitingForInsertStart = false;
                        isInsertModeRecording = true;

                        // The player is muted at once on this thread and again on the UI thread
                        // before recording starts.
                        try { player.Volume = 0; } catch { }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                if (player != null) player.Volume = 0;
                                if (_RecordingTimer != null) _RecordingTimer.Start();
                                if (soundIn != null) soundIn.Start();
                                if (player != null) player.Position = TimeSpan.FromSeconds(_insertStartPositionSeconds);
                            }
                            catch (Exception ex) { }
                        }));
                    }
                }
                if (isPunchInOutMode && _startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds >= 0)
                {
                    // Calculate actual start and end positions
                    double actualStart = Math.Min(_startMarkerPositionSeconds, _endMarkerPositionSeconds);
                    double actualEnd = Math.Max(_startMarkerPositionSeconds, _endMarkerPositionSeconds);

                    double timingAdjustment = 0.2; // 200ms timing adjustment

                    if (isWaitingForPunchInStart && currentPositionSeconds >= (actualStart - timingAdjustment))
                    {
                        isWaitingForPunchInStart = false;
                        isPunchInOutRecording = true;

                        try { player.Volume = 0; } catch { }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                if (player != null) player.Volume = 0;
                                if (_RecordingTimer != null) _RecordingTimer.Start();
                                if (soundIn != null) soundIn.Start();
                            }
                            catch (Exception ex) { }
                        }));
                    }
                    // When the end is reached, capture is stopped through BtnStop_Click on the UI
                    // thread if still recording. The return skips this tick's position update.
                    if (isPunchInOutRecording && currentPositionSeconds >= actualEnd)
                    {
                        isPunchInOutRecording = false;
                        try { if (player != null) player.Volume = 0; } catch { }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_IsRecording) BtnStop_Click(null, null);
                        }));
                        return; 
                    }
                }

                // All control updates are posted to the UI thread because this handler runs on a
                // timer thread.
                this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // At the end of the slider, an active insert or punch take is stopped.
                    // Otherwise playback is paused, rewound, its timer stopped and reset.
                    if (SliderSong.Value >= SliderSong.Maximum)
                    {                      
                        if ((isPunchInOutRecording || isInsertModeRecording) && _IsRecording)
                        {
                            BtnStop_Click(null, null);
                        }
                        else
                        {
                            BtnListenPause_Click(sender, null);
                            BtnBackward_Click(sender, null);
                            _SongPlayTimer.Stop();
                            ResetPlayback_Click(sender, null);
                        }
                    }

                    // The <= Maximum check skips the sync once the value has passed the end.
                    if (_Song != null && SliderSong.Value <= SliderSong.Maximum)
                    {
                        TxtCurrentPosition.Text = $"{currentPosition.Hours:D2}:{currentPosition.Minutes:D2}:{currentPosition.Seconds:D2}";
                        SliderSong.Value = currentPositionSeconds;
                        UpdatePlayheadPosition(currentPositionSeconds);
                    }
                }));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns true only after a fresh start. The resume branch and any exception both reach
        /// return false.
        /// </summary>
        public bool PlayRecord(MusicFileData song)
        {

            try
            {
                if (IsPlaying)
                {
                    _musicPlayer.Play();
                }
                else
                {
                    TimeSpan currentPos = _musicPlayer.Position;

                    // The file is opened lazily from _Song.FilePath on the first play. The stop
                    // handler is attached, and volume set to 100, at that point.
                    if (!_musicPlayer.IsOpen)
                    {
                        _musicPlayer.Open(_Song.FilePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                        _musicPlayer.Volume = 100;
                    }

                    TimeSpan newPosition = TimeSpan.Zero;

                    // Start position priority is a saved pause point, then a non-zero slider
                    // value, then _visualOffsetSeconds capped at the track length, then zero.
                    // GetStartPosition uses the same order.
                    if (_pausedTime > TimeSpan.Zero)
                    {
                        newPosition = _pausedTime;
                    }
                    else if (SliderSong != null && SliderSong.Value > 0)
                    {
                        newPosition = TimeSpan.FromSeconds(SliderSong.Value);
                    }
                    else if (_visualOffsetSeconds > 0)
                    {
                        newPosition = TimeSpan.FromSeconds(Math.Min(_visualOffsetSeconds, _musicPlayer.Length.TotalSeconds));
                    }
                    _musicPlayer.Position = newPosition;
                    // Stores the chosen start as the pause point so a later resume starts from the
                    // same place.
                    _pausedTime = newPosition;
                    BtnPlay.Visibility = Visibility.Hidden;
                    Btnpushreocrding.Visibility = Visibility.Visible;

                    _Song.IsPlaying = 1;
                    TimeSpan totalLength = _musicPlayer.Length;
                    // The lengths, slider maximum and _durationInSeconds all come from the opened
                    // player. BtnForward_Click later uses _durationInSeconds as the append point.
                    _Song.SongLengthInSec = (int)totalLength.TotalSeconds;

                    TxtTotalLength.Text = $"{totalLength.Hours:D2}:{totalLength.Minutes:D2}:{totalLength.Seconds:D2}";
                    TxtRecLength.Text = $"{totalLength.Hours:D2}:{totalLength.Minutes:D2}:{totalLength.Seconds:D2}";

                    SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                    SliderSong.Value = newPosition.TotalSeconds;
                    _durationInSeconds = _musicPlayer.Length.TotalSeconds;
                    TxtCurrentPosition.Text = $"{newPosition.Hours:D2}:{newPosition.Minutes:D2}:{newPosition.Seconds:D2}";
                    UpdatePlayheadPosition(newPosition.TotalSeconds);

                    // Plays first, then starts the position timer and the 20 ms playhead timer, so
                    // both read a player that is already running.
                    _musicPlayer.Play();
                    _SongPlayTimer.Start();
                    StartSmoothPlayheadAnimation();

                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Reads the length by opening the file with NAudio's AudioFileReader and disposes the
        /// reader straight away. An empty path, a missing file or an unreadable file gives
        /// TimeSpan.Zero.
        /// </summary>
        private TimeSpan GetAudioLengthFromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return TimeSpan.Zero;

            try
            {
                using (var reader = new NAudio.Wave.AudioFileReader(filePath))
                {
                    return reader.TotalTime;
                }
            }
            catch
            {
                return TimeSpan.Zero;
            }
        }


        /// <summary>
        /// Takes the length from the file on disk, not from the player. A missing file therefore
        /// sets the slider maximum and length labels to zero.
        /// </summary>
        private void UpdateUIForPlayback(TimeSpan startPosition)
        {        
            TimeSpan realAudioLength = GetAudioLengthFromFile(_Song.FilePath);         
            _Song.SongLengthInSec = (int)realAudioLength.TotalSeconds;

            TxtTotalLength.Text = $"{realAudioLength.Hours:D2}:{realAudioLength.Minutes:D2}:{realAudioLength.Seconds:D2}";
            TxtRecLength.Text = $"{realAudioLength.Hours:D2}:{realAudioLength.Minutes:D2}:{realAudioLength.Seconds:D2}";
            SliderSong.Maximum = realAudioLength.TotalSeconds;
            SliderSong.Value = startPosition.TotalSeconds;
            TxtCurrentPosition.Text = $"{startPosition.Hours:D2}:{startPosition.Minutes:D2}:{startPosition.Seconds:D2}";
            UpdatePlayheadPosition(startPosition.TotalSeconds);
        }

        /// <summary>
        /// Uses the same priority as PlayRecord. The offset case reads _musicPlayer.Length without
        /// a null check.
        /// </summary>
        private TimeSpan GetStartPosition()
        {
            if (_pausedTime > TimeSpan.Zero)
                return _pausedTime;

            if (SliderSong != null && SliderSong.Value > 0)
                return TimeSpan.FromSeconds(SliderSong.Value);

            if (_visualOffsetSeconds > 0)
                return TimeSpan.FromSeconds(Math.Min(_visualOffsetSeconds, _musicPlayer.Length.TotalSeconds));

            return TimeSpan.Zero;
        }
        #endregion

        #region backward/forward 

        /// <summary>
        /// Moves to the end of the recording and switches to append mode.
        /// </summary>
        private void BtnForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {              
                _IsAppendAudio = true;
                _isBtnForward = true;
                string TotaltimeTxt = TxtTotalLength.Text;
                TxtCurrentPosition.Text = TotaltimeTxt;
                Btnpushreocrding.Visibility = Visibility.Hidden;
                BtnPlay.Visibility = Visibility.Visible;
                // StopSong resets the playhead and _pausedTime to zero. These are set to the end
                // again only after the call, so the order here matters.
                StopSong(true);
                PlaybackBtnController(true, false, false);
                _IsLisning = false;
                UpdatePlayheadPosition(_durationInSeconds);
                _pausedTime = TimeSpan.FromSeconds(_durationInSeconds);
                // Records the current duration as the point where the next recording will be
                // appended.
                _appendStartSeconds = _durationInSeconds;
            }
            catch (Exception ex) { }
        }

        private void BtnBackward_Click(object sender, RoutedEventArgs e)
        {
            string Timer = "00:00:00";
            TxtCurrentPosition.Text = Timer;
            Btnpushreocrding.Visibility = Visibility.Hidden;
            BtnPlay.Visibility = Visibility.Visible;

            // Releases playback resources, then resets the slider, buttons and timers to the
            // start. The next Play reopens the file.
            _musicPlayer.CleanupPlayback();
            StopSong(false);
            _IsLisning = false;
            UpdatePlayheadPosition(0);
            _pausedTime = TimeSpan.Zero;
        }

        #endregion
        /// <summary>
        /// Releases microphone capture, the recording timer and the player in that order. They
        /// share one try, so an exception from an earlier call skips the later ones.
        /// </summary>
        private void methodispose()
        {
            try
            {
                soundIn.Dispose();
                _RecordingTimer.Dispose();

                _musicPlayer.CleanupPlayback();
            }
            catch (Exception e)
            { }

        }

    }
}
