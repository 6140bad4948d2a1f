using CSCore;
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using CSCore.SoundOut;
using Google.Apis.Drive.v3;
using MusicApp.Converters;
using MusicApp.Models;
using MusicApp.Models.MediaPlayer;
using MusicApp.Models.VersionModel;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using WaveFormat = NAudio.Wave.WaveFormat;
using PlaybackState = CSCore.SoundOut.PlaybackState;


namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWinSession.xaml
    /// </summary>
    public partial class EditSongDetailsWinSession : Window
    {
        /// <summary>
        /// Each disposal is wrapped separately so one failure does not skip the rest. Playback is
        /// cleaned up first, before the player and device it uses are disposed.
        /// </summary>
        private void DisposeResources()
        {
            SafeDispose(() => { _musicPlayer.CleanupPlayback(); }, "Error cleaning up playback");
            SafeDispose(() => { soundIn.Dispose(); }, "Error disposing soundIn");
            SafeDispose(() => { _RecordingTimer.Dispose(); }, "Error disposing _RecordingTimer");
            SafeDispose(() => { waveWriter.Dispose(); }, "Error disposing waveWriter");
            SafeDispose(() => { convertedSource.Dispose(); }, "Error disposing convertedSource");
            SafeDispose(() => { _musicPlayer.Dispose(); }, "Error disposing _musicPlayer");
            SafeDispose(() => { _MMDevice.Dispose(); }, "Error disposing _MMDevice");
            SafeDispose(() => { _SongPlayTimer.Dispose(); }, "Error disposing _SongPlayTimer");
        }

        /// <summary>
        /// Clears references after disposal so later null checks, such as the one in BtnPlay_Click,
        /// can see that the resources are gone.
        /// </summary>
        private void NullifyResources()
        {
            _musicPlayer.CleanupPlayback();
            soundIn = null;
            _RecordingTimer = null;
            waveWriter = null;
            convertedSource = null;
            _MMDevice = null;
            _SongPlayTimer = null;
        }

        private void SafeDispose(Action disposeAction, string errorMessage)
        {
            try
            {
                disposeAction();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Handles the DragStarted event of the SliderSong control.
        /// Sets the IsDragging flag to true when the user starts dragging the slider.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> instance containing the event data.</param>
        private void SliderSong_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Playback is paused for the drag so the timer and the audio do not move the slider
            // during it.
            IsDragging = true;    // Set the flag to true when the user starts dragging
            _musicPlayer.Pause();
        }

        /// <summary>
        /// Handles the DragCompleted event of the SliderSong control.
        /// Sets the IsDragging flag to false when the user stops dragging the slider.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> instance containing the event data.</param>
        private void SliderSong_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;    // Set the flag to false when the user stops dragging
            // The seek happens before playback resumes, so audio restarts from the dropped
            // position.
            UpdatePlaybackPosition();
            // Playback resumes only if it was running: the record button is showing or the session
            // was not paused.
            if (Btnpushreocrding.IsVisible || !_IsPaused)
            {
                Btnpushreocrding.Visibility = Visibility.Visible;
                _musicPlayer.Play();
            }
        }


        /// <summary>
        /// Handles the PreviewMouseLeftButtonUp event of the SliderSong control.
        /// Resets the dragging flag and updates the playback position if the slider was not being dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handles a plain click on the track, which does not raise DragCompleted, so the seek
            // runs here.
            if (!IsDragging)
            {
                IsDragging = false;     // Set the flag to false when the user stops dragging
                UpdatePlaybackPosition();
                if (Btnpushreocrding.IsVisible || !_IsPaused)
                {
                    Btnpushreocrding.Visibility = Visibility.Visible;
                    _musicPlayer.Play();
                }
            }
        }


        /// <summary>
        /// Handles the ValueChanged event of the SliderSong control.
        /// Updates the displayed current position text based on the slider's value if the user is dragging the slider.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedPropertyChangedEventArgs{Double}"/> instance containing the event data.</param>
        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only user drags update the text; while dragging, each change also runs the pause
            // handler, which cuts tmpRecording at the shown time if it exists.
            if (IsDragging)
            {
                TimeSpan newPosition = TimeSpan.FromSeconds(SliderSong.Value);
                TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                newPosition.Hours,
                                                newPosition.Minutes,
                                                newPosition.Seconds);
                BtnListenPause_Click(sender, null);
            }
        }
        /// <summary>
        /// Updates the playback position of the song based on the slider's value.
        /// </summary>
        private void UpdatePlaybackPosition()
        {
            try
            {
                //get new position by percentage  
                if (_musicPlayer != null && SliderSong != null && SliderSong.Maximum > 0)
                {
                    if (_musicPlayer.Length.TotalMilliseconds > 0.0d)
                    {
                        var Position = (SliderSong.Value / SliderSong.Maximum);
                        // Out-of-range ratios are ignored, so a stale Maximum cannot seek past the
                        // end.
                        if (Position >= 0 && Position <= 1)
                        {
                            TimeSpan newSongPosition = TimeSpan.FromMilliseconds(_musicPlayer.Length.TotalMilliseconds * Position);
                            if (newSongPosition >= TimeSpan.Zero && newSongPosition <= _musicPlayer.Length)
                            {
                                _musicPlayer.Position = newSongPosition;
                                StartTimeInSec = (int)newSongPosition.TotalSeconds;
                                TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                        newSongPosition.Hours,
                                                        newSongPosition.Minutes,
                                                        newSongPosition.Seconds);
                            }

                            // A seek that took effect marks the next take to be appended at this
                            // point.
                            if (newSongPosition == _musicPlayer.Position)
                            {
                                _IsAppendAudio = true;
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Plays the current session recording.
        /// </summary>
        private async void BtnPlay_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (sender is Button button)
                {
                    _IsLisning = true;
                    string wmaFolderPath = AppInfo.AppDataTempDirPath;

                    string tempPath = Path.Combine(wmaFolderPath, "tmpRecording.wav");
                    string tempPath1 = Path.Combine(wmaFolderPath, "tmpRecordingDuplicate.wav");
                    string pathnewtmpRecording = Path.Combine(wmaFolderPath, "newtmpRecording.wav");
                    string pathtmpRecordingMarge = Path.Combine(wmaFolderPath, "tmpRecording_Marge.wav");
                    // On closing, the files are left as they are and only playback setup runs.
                    if (!_IsClose)
                    {
                        // Replacing tmpRecording first keeps the newest merged result from being
                        // lost when the working files are deleted below.
                        if (File.Exists(pathnewtmpRecording))
                        {
                            if (File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }
                            File.Copy(pathnewtmpRecording, tempPath);
                        }
                        else if (File.Exists(pathtmpRecordingMarge))
                        {
                            if (File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }
                            File.Copy(pathtmpRecordingMarge, tempPath);
                        }
                        string Path1 = Path.Combine(wmaFolderPath, "tmpRecording_Marge.wav");
                        string Path2 = Path.Combine(wmaFolderPath, "tmpRecording_Part1.wav");
                        string Path3 = Path.Combine(wmaFolderPath, "tmpRecording_Part2.wav");
                        string Path4 = Path.Combine(wmaFolderPath, "tmpRecordingDuplicate.wav");
                        string Path5 = Path.Combine(wmaFolderPath, "newtmpRecording.wav");
                        string[] filePaths = { Path1, Path2, Path3, Path4, Path5 };

                        // Loop through the array and delete each file if it exists
                        foreach (string currentPath in filePaths)
                        {
                            if (File.Exists(currentPath))
                            {
                                File.Delete(currentPath);
                            }
                        }

                        // The duplicate was just deleted, so a copy without overwrite can succeed
                        // here.
                        if (File.Exists(tempPath))
                        {
                            File.Copy(tempPath, tempPath1);
                        }
                    }

                    MusicFileData song = new MusicFileData()
                    {
                        SongId = 0,
                        IsPlaying = 0,
                        FilePath = tempPath1,
                        FileName = TxtSongTitle.Text
                    };
                    button.DataContext = song;

                    if (button.DataContext is MusicFileData song1 && !string.IsNullOrEmpty(song1.FilePath))
                    {
                        _SelectedSong = song1;
                        song1.IsPlaying = 1;
                        config.Albumbplay = false;

                        // With no player or speaker, the user is asked to pick a device and
                        // nothing plays on this click.
                        if (_musicPlayer == null || _MMDevice == null)
                        {
                            SelectOutputDevice();
                            LoadSoundOutDevice();
                            return;
                        }
                        else
                        {
                            // A failed start resets the playing flag so the list does not show it
                            // as playing.
                            if (!PlayRecord(song1))
                                song1.IsPlaying = 0;
                        }

                        IsPlaying = true;
                        BtnPlay.Visibility = Visibility.Collapsed;
                        Btnpushreocrding.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        string msg = "No audio file!";

                        await ShowDialogMessage(new YesNoMsgBox("SongwritersdB", msg, false));
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }
        private void BtnVersionPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_mediaPlayerManager != null)
                {
                    _mediaPlayerManager.Stop();
                }
                if (sender is Button button)
                {
                    if (button.DataContext is VersionData song)
                    {
                        config.SelectedVersionSong = song;
                        if (config.IsOriginalPlay)
                        {
                            config.IsOriginalPlay = false;
                        }
                        if (File.Exists(song.FilePath))
                        {
                            _MainWin.BtnPopOut_Click(sender, e);
                            _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception e1)
            {

            }
        }

        private void BtnVersionStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.MusicPlayControl.BtnPause_Click(sender, e);
            }
            catch (Exception e1)
            {

            }
        }

        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            if (_SelectedVersionSong != null)
            {
                _SelectedVersionSong.IsPlaying = 0;
                _SelectedVersionSong = null;
            }
        }


        /// <summary>
        /// Restores the saved speaker by friendly name from active render devices. With no match or
        /// no devices, _MMDevice keeps its current value.
        /// </summary>
        public void LoadSoundOutDevice()
        {
            try
            {
                var _MMDeviceList = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active);
                if (!_MMDeviceList.Any())
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(config.DefaultSpeaker))
                {
                    var _SelectedMMDevice = _MMDeviceList.FirstOrDefault(i => i.FriendlyName == config.DefaultSpeaker);
                    if (_SelectedMMDevice != null)
                    {
                        LogWriter.Log("audio device", _SelectedMMDevice.FriendlyName);
                        _MMDevice = _SelectedMMDevice;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Select Output Device if no device selected yet.
        /// </summary>
        private void SelectOutputDevice()
        {
            try
            {
                if (_MMDevice == null)
                {
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioOutputDevice();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Select Input Device if the default device is selected.
        /// </summary>
        private void SelectInputDevice()
        {
            try
            {
                if (CmbMic.SelectedIndex == 0) //default Device
                {
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioInputDevice();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops the currently playing song and updates the UI and relevant properties accordingly.
        /// </summary>
        public void StopSong(bool shouldDisposePlayer)
        {
            try
            {

                string totalTimeText = TxtTotalLength.Text;
                SliderSong.Value = 0;
                StartTimeInSec = 0;

                BtnPlay.Visibility = Visibility.Visible;
                Btnpushreocrding.Visibility = Visibility.Collapsed;
                if (_musicPlayer.PlaybackState != PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }
                _SongPlayTimer.Stop();
                IsPlaying = false;
                if (_isBtnForward)
                {
                    SliderSong.Value = SliderSong.Maximum;
                }
                else
                {
                    SliderSong.Value = 0.0;
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The forward flag is cleared in finally so it applies to one stop only, even if
                // stopping throws.
                _isBtnForward = false;
            }
        }
        /// <summary>
        /// Only a stop caused by an error resets the UI here; normal ends are handled by the timer
        /// tick.
        /// </summary>
        private void _musicPlayer_PlaybackStopped(object sender, PlaybackStoppedEventArgs e)
        {
            try
            {
                if (e.Exception != null)
                {
                    StopSong(false);
                }
            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Saves the speaker by friendly name, the same key LoadSoundOutDevice matches on, and has
        /// the main player reload it. A name no longer among active devices reverts the choice to
        /// the first entry.
        /// </summary>
        private void CmbSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selectedSpeakerName = CmbSpeaker.SelectedItem.ToString();

                string newDeviceId = "0";

                using (var enumerator = new MMDeviceEnumerator())
                {
                    var audioEndpoints = enumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active);
                    MMDevice selectedDevice = audioEndpoints.FirstOrDefault(device => device.FriendlyName == selectedSpeakerName);
                    if (selectedDevice == null)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[0];
                        return;
                    }
                    newDeviceId = selectedDevice.DeviceID;
                    // Create a new playback device object using the new device ID
                    _MMDevice = enumerator.GetDevice(newDeviceId);
                }

                config.DefaultSpeaker = _MMDevice.FriendlyName;
                config.SaveSettings();

                _MainWin.MusicPlayControl.LoadSoundOutDevice();
            }
            catch (Exception ex)
            {
            }
        }

        private void CmbMic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selectedSpeaker = CmbMic.SelectedItem.ToString();
                config.DefaultMic = selectedSpeaker;
                config.SaveSettings();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every second while playing. It advances the position
        /// counter and sends all control updates to the UI thread through the Dispatcher.
        /// </summary>
        private void _SongPlayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (_Song == null && _SelectedVersionSong == null)
                {
                    return;
                }
                // No ticks are counted while dragging or paused, so the counter does not run ahead
                // of the audio.
                if (IsDragging || _musicPlayer.PlaybackState == PlaybackState.Paused)
                {
                    return;
                }
                StartTimeInSec++;

                Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // At the end the track is paused, rewound, the timer stopped and the session
                    // reset, in that order.
                    if (SliderSong.Value >= SliderSong.Maximum)
                    {
                        BtnListenPause_Click(sender, null);
                        BtnBackward_Click(sender, null);
                        _SongPlayTimer.Stop();
                        PlayThenPauseWithoutSplit(sender, null);
                    }
                    if (_Song != null)
                    {
                        if (SliderSong.Value <= SliderSong.Maximum)
                        {
                            TimeSpan currentTime = TimeSpan.FromSeconds(StartTimeInSec);
                            TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                    currentTime.Hours,
                                                    currentTime.Minutes,
                                                    currentTime.Seconds);
                            SliderSong.Value = StartTimeInSec;
                        }
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        if (SliderSong.Value <= SliderSong.Maximum)
                        {
                            TimeSpan currentTime = TimeSpan.FromSeconds(StartTimeInSec);
                            TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                            currentTime.Hours,
                                                            currentTime.Minutes,
                                                            currentTime.Seconds);
                            SliderSong.Value = StartTimeInSec;
                        }
                    }

                }));

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resumes if a loaded track is already playing. Otherwise it opens _Song or, failing that,
        /// _SelectedVersionSong, and resets the slider and time text to the track length. Returns
        /// false when nothing was opened or an error occurred.
        /// </summary>
        public bool PlayRecord(MusicFileData song, bool IsVersionPlay = false)
        {
            try
            {
                if (IsPlaying && _musicPlayer.Length.TotalMilliseconds > 0.0d)
                {
                    _musicPlayer.Play();
                }
                else
                {
                    _IsVersionSave = false;
                    if (_Song != null)
                    {
                        _musicPlayer.Open(_Song.FilePath, _MMDevice);
                        // The stop handler is added on every open, so repeated opens on one player
                        // add it more than once.
                        _musicPlayer.PlaybackStopped += new EventHandler<PlaybackStoppedEventArgs>(_musicPlayer_PlaybackStopped);

                        _musicPlayer.Volume = 100;
                        if (!IsVersionPlay)
                        {
                            BtnPlay.Visibility = Visibility.Collapsed;
                            Btnpushreocrding.Visibility = Visibility.Visible;
                        }

                        _Song.IsPlaying = 1;
                        TxtCurrentPosition.Text = "00:00:00";
                        var TrackTotalLength = _musicPlayer.Length;
                        _Song.SongLengthInSec = (int)TrackTotalLength.TotalSeconds;
                        TxtTotalLength.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                            TrackTotalLength.Hours,
                                            TrackTotalLength.Minutes,
                                            TrackTotalLength.Seconds);
                        SliderSong.Value = 0.0;
                        // Slider units are seconds, matching StartTimeInSec, which the timer
                        // advances by one per tick.
                        SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                        _musicPlayer.Play();
                        // The timer is created once with a 1 s auto-repeating interval and reused
                        // on later plays.
                        if (_SongPlayTimer == null)
                        {
                            _SongPlayTimer = new System.Timers.Timer();
                            _SongPlayTimer.Elapsed += new System.Timers.ElapsedEventHandler(_SongPlayTimer_Elapsed);
                            _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                            _SongPlayTimer.AutoReset = true;
                        }

                        _SongPlayTimer.Start();
                        return true;
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        _musicPlayer.Open(_SelectedVersionSong.FilePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += new EventHandler<PlaybackStoppedEventArgs>(_musicPlayer_PlaybackStopped);

                        _musicPlayer.Volume = 100;
                        if (!IsVersionPlay)
                        {
                            BtnPlay.Visibility = Visibility.Collapsed;
                            Btnpushreocrding.Visibility = Visibility.Visible;
                        }
                        _SelectedVersionSong.IsPlaying = 1;

                        TxtCurrentPosition.Text = "00:00:00";
                        var TrackTotalLength = _musicPlayer.Length;
                        _SelectedVersionSong.SongLengthInSec = (int)TrackTotalLength.TotalSeconds;
                        TxtTotalLength.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                            TrackTotalLength.Hours,
                                            TrackTotalLength.Minutes,
                                            TrackTotalLength.Seconds);
                        SliderSong.Value = 0.0;
                        SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                        _musicPlayer.Play();
                        // The timer is created here too if no earlier play has made it.
                        if (_SongPlayTimer == null)
                        {
                            _SongPlayTimer = new System.Timers.Timer();
                            _SongPlayTimer.Elapsed += new System.Timers.ElapsedEventHandler(_SongPlayTimer_Elapsed);
                            _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                            _SongPlayTimer.AutoReset = true;
                        }
                        _SongPlayTimer.Start();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {

            }

            return false;

        }

        /// <summary>
        /// Method to move forward in the current running music.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnForward_Click(object sender, RoutedEventArgs e)
        {
            _IsAppendAudio = true;
            _isBtnForward = true;
            TxtCurrentPosition.Text = TxtTotalLength.Text;

            Btnpushreocrding.Visibility = Visibility.Collapsed;
            BtnPlay.Visibility = Visibility.Visible;

            StopSong(false);
            PlaybackBtnController(true, false, false);
            UpdatePlaybackPosition();
            _IsLisning = false;

        }
        /// <summary>
        /// Method to move backward in the current running music.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBackward_Click(object sender, RoutedEventArgs e)
        {
            string zerotimeTxt = "00:00:00";
            TxtCurrentPosition.Text = zerotimeTxt;

            Btnpushreocrding.Visibility = Visibility.Collapsed;
            BtnPlay.Visibility = Visibility.Visible;

            // Playback is released before StopSong resets the slider to zero.
            _musicPlayer.CleanupPlayback();

            StopSong(false);
            _IsLisning = false;
        }

        /// <summary>
        /// Pauses playback at the shown time and readies capture. Unless _IsDontSplitAudio is set,
        /// it cuts tmpRecording at that time and then deletes it, so the cut parts replace the raw
        /// take.
        /// </summary>
        private async void BtnListenPause_Click(object sender, RoutedEventArgs e)
        {
            _IsLisning = false;
            string wmaFolderPath = AppInfo.AppDataTempDirPath;

            string filePath = Path.Combine(wmaFolderPath, "tmpRecording.wav");
            string timeText = TxtCurrentPosition.Text;
            int splitTimeSeconds;
            // An unreadable time text leaves playback and files untouched.
            if (!TryParseTime(timeText, out splitTimeSeconds))
            {
                return;
            }
            try
            {
                if (File.Exists(filePath))
                {
                    soundIn = new WasapiCapture();
                    soundIn.Stop();
                    // Initialize audio input
                    soundIn.Initialize();
                    _musicPlayer.Pause();
                    CurrentPosition = TxtCurrentPosition.Text;
                    Btnpushreocrding.Visibility = Visibility.Collapsed;
                    BtnPlay.Visibility = Visibility.Visible;
                    if (!_IsDontSplitAudio)
                    {
                        if (TimeSpan.TryParse(TxtTotalLength.Text, out TimeSpan timeSpan) && TimeSpan.TryParse(TxtCurrentPosition.Text, out TimeSpan timeSpan1))
                        {
                            // One second is taken off the current position so that a position
                            // shown at the very end compares unequal to the total length.
                            timeSpan1 = timeSpan1.Add(TimeSpan.FromSeconds(-1));
                            if (timeSpan != timeSpan1 || timeSpan > timeSpan1)
                            {
                                // The loader is shown around the split because it reads and writes
                                // whole files.
                                await loadder(true);

                                await SplitAudio(filePath, splitTimeSeconds);
                                await loadder(false);
                            }
                        }

                        // tmpRecording is deleted after the split, leaving only _Part1 and _Part2
                        // for later merging.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                else
                {
                    soundIn = new WasapiCapture();
                    soundIn.Stop();
                    // Initialize audio input
                    soundIn.Initialize();
                    _musicPlayer.Pause();
                    CurrentPosition = TxtCurrentPosition.Text;
                    Btnpushreocrding.Visibility = Visibility.Collapsed;
                    BtnPlay.Visibility = Visibility.Visible;
                    if (!_IsDontSplitAudio)
                    {
                        if (TimeSpan.TryParse(TxtTotalLength.Text, out TimeSpan timeSpan) && TimeSpan.TryParse(TxtCurrentPosition.Text, out TimeSpan timeSpan1))
                        {
                            timeSpan1 = timeSpan1.Add(TimeSpan.FromSeconds(-1));
                            if (timeSpan != timeSpan1 || timeSpan > timeSpan1)
                            {
                                await loadder(true);

                                await loadder(false);
                            }
                        }
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// Parses text such as "00:01:05" into whole seconds (65). Fractions are dropped, and a
        /// FormatException gives false with totalSeconds 0.
        /// </summary>
        private bool TryParseTime(string timeText, out int totalSeconds)
        {
            totalSeconds = 0;
            try
            {
                TimeSpan time = TimeSpan.Parse(timeText);
                totalSeconds = (int)time.TotalSeconds;

                return true;
            }
            catch (FormatException ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits tmpRecording at splitTimeSeconds into _Part1 (start up to the split) and _Part2
        /// (split to the end) beside the source file. The split point is a whole second; _Part2 runs
        /// to the end of the file, so a 95.7 s take split at 30 writes 30 s and 65.7 s.
        /// </summary>
        private async Task SplitAudio(string filePath, int splitTimeSeconds)
        {
            using (var reader = new AudioFileReader(filePath))
            {
                var totalSeconds = (int)reader.TotalTime.TotalSeconds;
                // A split at or past the end has nothing to cut, so the take is appended instead,
                // with _IsSplitAudio set so AppendAudio takes its copy-only branch.
                if (splitTimeSeconds >= totalSeconds)
                {
                    _IsSplitAudio = true;
                    await AppendAudio();
                    return;
                }
                // Determine the directory and filename of the original file
                string directory = Path.GetDirectoryName(filePath);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string extension = Path.GetExtension(filePath);

                // Construct the new file paths
                string part1Path = Path.Combine(directory, $"{fileNameWithoutExtension}" + "_Part1" + extension);
                string part2Path = Path.Combine(directory, $"{fileNameWithoutExtension}" + "_Part2" + extension);
                // Both parts read from the same reader in turn; WritePartToFile seeks before each
                // read, so the order of these two calls does not change their content.
                await WritePartToFile(reader, part1Path, 0, splitTimeSeconds);
                await WritePartToFile(reader, part2Path, splitTimeSeconds, (int)Math.Ceiling(reader.TotalTime.TotalSeconds) - splitTimeSeconds);

            }

        }

        /// <summary>
        /// Copies durationSeconds of audio starting at startTimeSeconds into a new WAV with the
        /// reader's own format, one second of bytes per read.
        /// </summary>
        private async Task WritePartToFile(AudioFileReader reader, string outputPath, int startTimeSeconds, int durationSeconds)
        {
            // Seeking by time lets the reader align the byte position to its sample blocks.
            reader.CurrentTime = TimeSpan.FromSeconds(startTimeSeconds);
            // Use the wave format of the AudioFileReader
            var waveFormat = reader.WaveFormat;
            using (var writer = new WaveFileWriter(outputPath, waveFormat))
            {
                // AverageBytesPerSecond is bytes per second of audio. For example, 44100 Hz stereo
                // 32-bit float gives 44100*2*4 = 352800 bytes/s, so 10 s means 3,528,000 bytes.
                var numBytes = waveFormat.AverageBytesPerSecond;
                var numBytesToWrite = durationSeconds * numBytes;
                var buffer = new byte[numBytes];

                while (numBytesToWrite > 0)
                {
                    // The last read is clipped to the bytes still owed; a zero read means end of
                    // stream, so a file shorter than the request gives a shorter part instead of
                    // looping.
                    var bytesRead = reader.Read(buffer, 0, (int)Math.Min(numBytesToWrite, buffer.Length));
                    if (bytesRead == 0)
                        break;

                    writer.Write(buffer, 0, bytesRead);
                    numBytesToWrite -= bytesRead;
                }
            }
        }



        private async Task MergeButton_Click(object sender, RoutedEventArgs e)
        {
            var originalFile = Path.Combine(AppInfo.AppDataTempDirPath, "newtmpRecording.wav");
            try
            {
                await MergeAudio(originalFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Merges two audio files 
        /// </summary>        
        public async Task MergeAudio(string outputPath)
        {
            string wmaFilePath = AppInfo.AppDataTempDirPath;
            string tmppath = Path.Combine(wmaFilePath, "tmpRecording.wav");
            string path11 = Path.Combine(wmaFilePath, "tmpRecording_Part1.wav");
            string path22 = Path.Combine(wmaFilePath, "tmpRecording_Marge.wav");
            string path33 = Path.Combine(wmaFilePath, "tmpRecording_Part2.wav");
            if (File.Exists(tmppath))
            {
                // The take is copied over tmpRecording_Marge with overwrite, so a leftover merge
                // file is replaced.
                File.Copy(tmppath, path22, true);
            }
            // Create a new writer for the output file                
            WaveFormat part1Format;
            using (var formatReader = new WaveFileReader(path11))
            {
                part1Format = formatReader.WaveFormat;
            }
            using (var writer = new WaveFileWriter(outputPath, part1Format))
            {
                // Read the contents of the first file
                await AppendFile(writer, path11);
                // Read the contents of the second file
                await AppendFile(writer, path22);
            }

        }

        /// <summary>
        /// Appends the new recording to the existing recording.
        /// </summary>        
        public async Task AppendAudio()
        {
            try
            {
                string wmaFilePath = AppInfo.AppDataTempDirPath;
                var outputPath = Path.Combine(wmaFilePath, "newtmpRecording.wav");
                var originalFile = Path.Combine(wmaFilePath, "tmpRecording.wav");
                var part1Path = Path.Combine(wmaFilePath, "tmpRecordingDuplicate.wav");
                var newrecordPath = Path.Combine(wmaFilePath, "tmpRecording_Marge.wav");
                // Nothing is moved or deleted unless the new take opens as a WAV.
                if (!IsValidWaveFile(originalFile))
                {
                    throw new Exception("InValid WAVE File");
                }
                // Earlier recording present: it comes first, then the new take.
                if (File.Exists(part1Path) && !_IsSplitAudio)
                {
                    if (File.Exists(originalFile))
                    {
                        File.Copy(originalFile, newrecordPath, true);
                    }

                    // tmpRecording is removed once copied, so the next play starts from the merged
                    // output.
                    Utility.RemoveFileIfExists(originalFile);

                    if (!IsValidWaveFile(newrecordPath))
                    {
                        throw new Exception("InValid WAVE File");
                    }
                    // Target is 16-bit stereo PCM at 44100 Hz: AverageBytesPerSecond =
                    // 44100*2*16/8 = 176400, BlockAlign = 2*16/8 = 4.
                    int sampleRate = 44100;
                    int numChannels = 2;
                    int bitsPerSample = 16;
                    var targetWaveFormat = WaveFormat.CreateCustomFormat(
                        WaveFormatEncoding.Pcm, sampleRate, numChannels,
                        sampleRate * numChannels * bitsPerSample / 8, // AverageBytesPerSecond
                        numChannels * bitsPerSample / 8,    // BlockAlign
                        bitsPerSample                       // BitsPerSample
                    );
                    using (var writer = new WaveFileWriter(outputPath, targetWaveFormat))
                    {
                        // Order fixes the timeline: earlier material first, new take after it.
                        await ConvertAndAppend(part1Path, writer, targetWaveFormat); // First recording
                        await ConvertAndAppend(newrecordPath, writer, targetWaveFormat);
                    }
                }
                else if (File.Exists(originalFile) && !_IsSplitAudio)
                {
                    if (File.Exists(originalFile))
                    {
                        File.Copy(originalFile, newrecordPath, true);
                    }
                    if (File.Exists(originalFile))
                    {

                        await ConvertMp3AndCopyFile(_OriginalSongPath, part1Path);
                    }

                    Utility.RemoveFileIfExists(originalFile);

                    if (!IsValidWaveFile(newrecordPath))
                    {
                        throw new Exception("InValid WAVE File");
                    }

                    int sampleRate = 44100;
                    int numChannels = 2;
                    int bitsPerSample = 16;
                    var targetWaveFormat = WaveFormat.CreateCustomFormat(
                        WaveFormatEncoding.Pcm, sampleRate, numChannels,
                        sampleRate * numChannels * bitsPerSample / 8, // AverageBytesPerSecond
                        numChannels * bitsPerSample / 8,    // BlockAlign
                        bitsPerSample                       // BitsPerSample
                    );
                    using (var writer = new WaveFileWriter(outputPath, targetWaveFormat))
                    {
                        await ConvertAndAppend(part1Path, writer, targetWaveFormat); // First recording
                        await ConvertAndAppend(newrecordPath, writer, targetWaveFormat);
                    }
                }
                else if (File.Exists(originalFile))
                {
                    Utility.RemoveFileIfExists(part1Path);
                    File.Copy(originalFile, part1Path, true);
                    _IsSplitAudio = false;
                }
            }
            catch (Exception ex)
            {
                await ShowDialogMessage(new YesNoMsgBox("Recording Error", "The new recording could not be added to the song:\n" + ex.Message, false, false, false, false, false, false));
            }

        }

        /// <summary>
        /// Decodes any readable input and resamples it to targetFormat before writing, so a take
        /// and the converted song can be joined in one PCM file.
        /// </summary>
        private async Task ConvertAndAppend(string inputPath, WaveFileWriter writer, WaveFormat targetFormat)
        {
            using (var reader = new AudioFileReader(inputPath))
            {
                using (var resampler = new MediaFoundationResampler(reader, targetFormat))
                {
                    // Quality 60 is the top of the 1 to 60 range this resampler accepts.
                    resampler.ResamplerQuality = 60; // (1 - 60) 
                    var buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = resampler.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                        // Yielding after each 8 KB chunk returns control to the caller's context
                        // between writes, so the window keeps responding during a long conversion.
                        await Task.Yield();
                    }
                }
            }
        }

        /// <summary>
        /// A file counts as valid only if WaveFileReader can open it and parse its header; any
        /// exception means invalid.
        /// </summary>
        private bool IsValidWaveFile(string filePath)
        {
            try
            {
                using (var reader = new NAudio.Wave.WaveFileReader(filePath))
                {
                    return reader != null;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Makes the latest take the only recording: the earlier recording and both merge results
        /// are cleared, then tmpRecording becomes the new Duplicate. Nothing changes when no take
        /// exists.
        /// </summary>
        public async Task ReplaceAudio()
        {
            string wmaFilePath = AppInfo.AppDataTempDirPath;
            var path = Path.Combine(wmaFilePath, "newtmpRecording.wav");
            var originalFile = Path.Combine(wmaFilePath, "tmpRecording.wav");
            var part1Path = Path.Combine(wmaFilePath, "tmpRecordingDuplicate.wav");
            var newrecordPath = Path.Combine(wmaFilePath, "tmpRecording_Marge.wav");

            if (File.Exists(originalFile))
            {
                Utility.RemoveFileIfExists(part1Path);
                Utility.RemoveFileIfExists(path);
                Utility.RemoveFileIfExists(newrecordPath);
                File.Copy(originalFile, part1Path, true);
                _IsSplitAudio = false;
            }
        }

        // Method to append a file to the writer
        private async Task AppendFile1(WaveFileWriter writer, string filePath)
        {
            try
            {
                using (var reader = new WaveFileReader(filePath))
                {
                    var buffer = new byte[reader.WaveFormat.AverageBytesPerSecond];
                    int bytesRead;

                    while ((bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Copies every sample block of inputPath to the writer in 1 KB reads until the reader
        /// returns zero.
        /// </summary>
        private async Task AppendFile(WaveFileWriter writer, string inputPath)
        {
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
    }
}
