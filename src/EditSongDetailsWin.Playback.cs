using HtmlAgilityPack;
using Ionic.Zip;
using MusicApp.Models;
using MusicApp.Models.VersionModel;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.IO.Compression;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Formatting = System.Xml.Formatting;
using CSCore.SoundOut;
using CSCore;
using CSCore.CoreAudioAPI;
using System.Windows.Interop;
using CSCore.Streams;
using CSCore.Codecs;
using static MusicApp.Models.Utility;
using System.Windows.Media.Media3D;
using NAudio.Lame;
using CSCore.SoundIn;
using System.Reactive.Disposables;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using Path = System.IO.Path;
using WaveFormat = NAudio.Wave.WaveFormat;
using PlaybackState = CSCore.SoundOut.PlaybackState;
using NAudio.MediaFoundation;
using NAudio;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWin.xaml
    /// </summary>
    public partial class EditSongDetailsWin : Window, IComponentConnector, IStyleConnector
    {
        #region Player 

        #region First
        /// <summary>
        /// Seeks the player to the slider's position by scaling the track length by Value/Maximum.
        /// With Maximum 200 and Value 50 the fraction is 0.25, so a 200-second track seeks to 50 s
        /// and the label reads 00:00:50. StartTimeInSec is synced so the one-second timer keeps
        /// counting from the new point. Any exception, including an out-of-range seek, is
        /// swallowed, and position and labels stay as they were.
        /// </summary>
        private void UpdatePlaybackPosition()
        {
            try
            {
                // Check if the music player and SliderSong are initialized
                if (_musicPlayer != null && SliderSong != null)
                {
                    // A zero Maximum would turn the fraction into a division by zero (NaN or
                    // infinity), so nothing happens until a track has set the slider range.
                    if (SliderSong.Maximum > 0)
                    {
                        // No seek is attempted for a zero-length track.
                        if (_musicPlayer.Length.TotalMilliseconds > 0)
                        {
                            // Calculate the percentage of the song that has elapsed
                            double percentage = SliderSong.Value / SliderSong.Maximum;
                            // Rejects a slider value outside its own range before it reaches the
                            // player.
                            if (percentage >= 0 && percentage <= 1)
                            {
                                // Calculate the new playback position based on the percentage
                                TimeSpan newPosition = TimeSpan.FromMilliseconds(_musicPlayer.Length.TotalMilliseconds * percentage);
                                if (newPosition >= TimeSpan.Zero && newPosition <= _musicPlayer.Length)
                                {
                                    _musicPlayer.Position = newPosition;
                                    // Update UI elements (optional)
                                    StartTimeInSec = (int)newPosition.TotalSeconds;
                                    TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", newPosition.Hours, newPosition.Minutes, newPosition.Seconds);
                                }
                                // Position is read back after the seek. _IsAppendAudio is set only
                                // when the player reports exactly the requested time, as after
                                // BtnForward_Click moves the slider to its end.
                                if (newPosition == _musicPlayer.Position)
                                {
                                    _IsAppendAudio = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (Exception ex)
            {
                // Handle other exceptions
            }
        }

        /// <summary>
        /// Prepares the working files and starts playback of the edited recording. Only a Button
        /// sender goes on, which is why Reset_Click passes a freshly made Button.
        /// </summary>
        private async void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn)
                {
                    // _IsLisning marks a listen session. BtnListenPause_Click, BtnForward_Click
                    // and BtnBackward_Click clear it.
                    _IsLisning = true;
                    string tmppath = AppInfo.AppDataTempDirPath;
                    string _tmpfilePath = System.IO.Path.Combine(tmppath, "tmpRecording.wav");
                    string _tmpfilePath2 = System.IO.Path.Combine(tmppath, "tmpRecordingDuplicate.wav");
                    string part2Path = System.IO.Path.Combine(tmppath, "newtmpRecording.wav");
                    string margeRecording = System.IO.Path.Combine(tmppath, "tmpRecording_Marge.wav");
                    // While the window is not closing, the newest spliced result becomes the
                    // working take. newtmpRecording.wav wins over tmpRecording_Marge.wav, and
                    // whichever exists is copied over tmpRecording.wav.
                    if (_IsClose != true)
                    {
                        if (File.Exists(part2Path))
                        {
                            if (File.Exists(_tmpfilePath))
                            {
                                // File.Copy without overwrite throws if the target exists, so the
                                // old take is removed first.
                                File.Delete(_tmpfilePath);
                            }
                            File.Copy(part2Path, _tmpfilePath);
                        }
                        else if (File.Exists(margeRecording))
                        {
                            if (File.Exists(_tmpfilePath))
                            {
                                File.Delete(_tmpfilePath);
                            }
                            File.Copy(margeRecording, _tmpfilePath);
                        }
                        // Clears the intermediates of the last split or append, including the
                        // duplicate and the result just promoted, so the next pause starts from a
                        // fresh set.
                        string[] pathsToDelete = {
                                System.IO.Path.Combine(tmppath, "tmpRecording_Marge.wav"),
                                System.IO.Path.Combine(tmppath, "tmpRecording_Part1.wav"),
                                System.IO.Path.Combine(tmppath, "tmpRecording_Part2.wav"),
                                System.IO.Path.Combine(tmppath, "tmpRecordingDuplicate.wav")
                                , System.IO.Path.Combine(tmppath, "newtmpRecording.wav")
                            };

                        // Loop through the array of file paths and delete each file if it exists
                        foreach (string filePath in pathsToDelete)
                        {
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                        if(File.Exists(_tmpfilePath))
                        {
                            // The duplicate was deleted in the loop above, so this non-overwriting
                            // copy cannot collide. It leaves tmpRecording.wav plus an identical
                            // tmpRecordingDuplicate.wav, which AppendAudio uses as the base to
                            // join new audio onto.
                            File.Copy(_tmpfilePath, _tmpfilePath2);
                        }
                    }
                    // SongId 0 and IsPlaying 0 mark a play request that is not tied to a stored
                    // song; the title box supplies the name.
                    MusicFileData _SongPlayData = new MusicFileData()
                    {
                        SongId = 0,
                        IsPlaying = 0,
                        FilePath = _tmpfilePath2,
                        FileName = TxtSongTitle.Text,
                    };
                    // The request is stored on the button and read straight back, so song is this
                    // new object and is not null here.
                    btn.DataContext = _SongPlayData;
                    var song = btn.DataContext as MusicFileData;
                    if (song != null && !string.IsNullOrEmpty(song.FilePath))
                    {
                        _SelectedSong = song;
                        song.IsPlaying = 1;
                        config.Albumbplay = false;

                        // Without a player or an output device nothing plays on this click. The
                        // user is prompted to pick an output and the saved default speaker is
                        // loaded, so a later click can play.
                        if (_musicPlayer == null || _MMDevice == null)
                        {
                            SelectOutputDevice();
                            LoadSoundOutDevice();
                            return;
                        }
                        else
                        {
                            // PlayRecord decides which file to open from _Song or
                            // _SelectedVersionSong. A false result only resets the request's
                            // IsPlaying flag.
                            if (!PlayRecord(song, false))
                            {
                                song.IsPlaying = 0;
                            }
                        }
                        // Once IsPlaying is true, the next PlayRecord call resumes the open track
                        // instead of reopening it.
                        IsPlaying = true;
                        BtnPlay.Visibility = Visibility.Collapsed;
                        Btnpushreocrding.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        string message = "No audio file!";
                        await ShowDialogMessage(new YesNoMsgBox("SongwritersdB", message, false, false, false, false, false, false));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plays a saved version through the main window's player, not this window's player. The
        /// local media player manager is stopped first, and the version bound to the clicked button
        /// is stored in config.SelectedVersionSong before the main window's list-play handler runs.
        /// </summary>
        private void BtnVersionPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_mediaPlayerManager != null)
                {
                    _mediaPlayerManager.Stop();
                }

                if (sender is Button btn)
                {
                    var song = btn.DataContext as VersionData;
                    if (song != null)
                    {
                        config.SelectedVersionSong = song;


                        // Clears the flag that BtnPlayLyrics_Click sets for the original version,
                        // so both modes are not set at once.
                        if (config.IsOriginalPlay == true)
                        {
                            config.IsOriginalPlay = false;
                        }
                        // A version whose file no longer exists is silently ignored.
                        if (File.Exists(song.FilePath))
                        {
                            _MainWin.BtnPopOut_Click(sender, e);
                            _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Pausing goes to the main window's player, the one BtnVersionPlay_Click started.
        /// </summary>
        private void BtnVersionStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.MusicPlayControl.BtnPause_Click(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the version's playing flag and drops the reference, so PlayRecord and the tick
        /// handler no longer treat it as the current version.
        /// </summary>
        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            if (_SelectedVersionSong != null)
            {
                _SelectedVersionSong.IsPlaying = 0;
                _SelectedVersionSong = null;
            }
        }

        /// <summary>
        /// Picks the active render endpoint whose friendly name matches the saved default speaker.
        /// With no active devices, no saved name or no match, _MMDevice keeps its previous value,
        /// possibly null, and BtnPlay_Click then keeps prompting.
        /// </summary>
        public void LoadSoundOutDevice()
        {
            try
            {
                var SoundoutDevices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active);
                if (!SoundoutDevices.Any())
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(config.DefaultSpeaker))
                {
                    var selectedSpeaker = SoundoutDevices.FirstOrDefault(i => i.FriendlyName == config.DefaultSpeaker);
                    if (selectedSpeaker != null)
                    {
                        LogWriter.Log("audio device", selectedSpeaker.FriendlyName);
                        _MMDevice = selectedSpeaker;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the main window to prompt for an output device, but only while none is chosen.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Index 0 of the microphone list counts as no choice, and only then is the user prompted.
        /// </summary>
        private void SelectInputDevice()
        {
            try
            {
                if (CmbMic.SelectedIndex == 0)
                {
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioInputDevice();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the player and the tick timer and returns the slider and buttons to the idle
        /// state. The slider ends at 0 unless a forward jump is in progress; then it is pinned to
        /// Maximum so UpdatePlaybackPosition can seek to the end afterwards. Errors are swallowed,
        /// and the finally block still clears _isBtnForward, so that flag affects only one stop.
        /// </summary>
        public void StopSong(bool shouldDisposePlayer)
        {
            try
            {
                string totalLength = TxtTotalLength.Text;
                // StartTimeInSec is the timer's second counter; zeroing it keeps the next ticks
                // from continuing the old count.
                SliderSong.Value = 0;
                StartTimeInSec = 0;
                BtnPlay.Visibility = Visibility.Visible;
                Btnpushreocrding.Visibility = Visibility.Collapsed;
                // Stop is called only when the player is not already stopped.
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
                    SliderSong.Value = 0;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _isBtnForward = false;
            }
        }

        /// <summary>
        /// Only a stop that carries an exception resets the UI here. A normal end of track is
        /// handled by the tick handler when the slider reaches Maximum.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the chosen speaker name into a device. Active render endpoints are searched by
        /// friendly name, and the match is fetched again by its device ID. The name is saved as the
        /// default speaker, then the main window's player reloads its own output device.
        /// </summary>
        private void CmbSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selectedSpeakerName = CmbSpeaker.SelectedItem.ToString();
                string selectedSpeakerId = "0";
                using (var enumerator = new MMDeviceEnumerator())
                {
                    var selectedSpeaker = enumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active)
                        .FirstOrDefault(device => device.FriendlyName == selectedSpeakerName);

                    // An unknown name resets the combo to the first entry of _OutputDevice, which
                    // raises this handler again with that entry.
                    if (selectedSpeaker == null)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[0];
                        return;
                    }

                    selectedSpeakerId = selectedSpeaker.DeviceID;
                    _MMDevice = enumerator.GetDevice(selectedSpeakerId);
                }
                config.DefaultSpeaker = _MMDevice.FriendlyName;
                config.SaveSettings();
                _MainWin.MusicPlayControl.LoadSoundOutDevice();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Saves the selected item's ToString as the default microphone. A null selection throws,
        /// is swallowed, and leaves the setting unchanged.
        /// </summary>
        private void CmbMic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string SeletectedDeviceValue = CmbMic.SelectedItem.ToString();
                config.DefaultMic = SeletectedDeviceValue;
                config.SaveSettings();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once a second on a thread-pool thread (System.Timers.Timer), so the counter is
        /// bumped here but controls are touched only inside Dispatcher.BeginInvoke. Ticks are
        /// skipped while the user drags the slider or playback is paused, which keeps the count in
        /// step with what is heard.
        /// </summary>
        private void _SongPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Nothing is loaded, so there is nothing to track.
                if (_Song == null && _SelectedVersionSong == null)
                {
                    return;
                }
                if (IsDragging || _musicPlayer.PlaybackState == PlaybackState.Paused)
                {
                    return;
                }
                // The slider counts in seconds, because PlayRecord sets Maximum to the length in
                // seconds, so this counter is also the slider value.
                StartTimeInSec++;
                Dispatcher.BeginInvoke((Action)(() =>
                {

                    // At the end of the track, the listen is paused, the position rewound and the
                    // timer stopped. Reset_Click then replays and pauses to refresh the working
                    // files without splitting.
                    if (SliderSong.Value >= SliderSong.Maximum)
                    {
                        BtnListenPause_Click(sender, null);
                        BtnBackward_Click(sender, null);
                        _SongPlayTimer.Stop();
                        Reset_Click(sender, null);
                    }
                    // Both branches format the same counter, so 125 s shows as 00:02:05. The
                    // slider moves only while its value has not passed Maximum.
                    if (_Song != null && SliderSong.Value <= SliderSong.Maximum)
                    {
                        TimeSpan elapsedTime = TimeSpan.FromSeconds(StartTimeInSec);
                        TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
                        SliderSong.Value = StartTimeInSec;
                    }
                    else if (_SelectedVersionSong != null && SliderSong.Value <= SliderSong.Maximum)
                    {
                        TimeSpan elapsedTime = TimeSpan.FromSeconds(StartTimeInSec);
                        TxtCurrentPosition.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
                        SliderSong.Value = StartTimeInSec;
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replays and at once pauses with _IsDontSplitAudio set. BtnPlay_Click refreshes the
        /// working files, while BtnListenPause_Click skips both the split and the deletion of
        /// tmpRecording.wav.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _IsDontSplitAudio = true;
                Button button = new Button();
                button.Content = "BtnPlay";
                BtnPlay_Click(button, e);
                BtnListenPause_Click(button, e);
                // The flag can be cleared at once: on this path neither async handler reaches an
                // await, so both have finished by now.
                _IsDontSplitAudio = false;
            } 
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when playback started on a newly opened file. It returns false when it
        /// only resumed, when neither _Song nor _SelectedVersionSong is set, or on any exception.
        /// If a track is already marked playing and has a length, it resumes without reopening.
        /// </summary>
        public bool PlayRecord(MusicFileData song, bool IsVersionPlay)
        {
            try
            {
                if (IsPlaying && _musicPlayer.Length.TotalMilliseconds > 0)
                {
                    _musicPlayer.Play();
                }
                else
                {
                    _IsVersionSave = false;
                    // _Song takes priority over a selected version when both are set.
                    if (_Song != null)
                    {
                        _musicPlayer.Open(_Song.FilePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                        _musicPlayer.Volume = 100;
                        if (IsVersionPlay == false)
                        {
                            BtnPlay.Visibility = Visibility.Collapsed;
                            Btnpushreocrding.Visibility = Visibility.Visible;
                        }
                        _Song.IsPlaying = 1;
                        TxtCurrentPosition.Text = "00:00:00";
                        // Length drives the labels and the slider. A 205.4-second file shows
                        // 00:03:25, stores 205 in SongLengthInSec (the cast truncates) and sets
                        // Maximum to 205.4.
                        TimeSpan totalLength = _musicPlayer.Length;
                        _Song.SongLengthInSec = (int)totalLength.TotalSeconds;
                        TxtTotalLength.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", totalLength.Hours,
                            totalLength.Minutes, totalLength.Seconds);
                        SliderSong.Value = 0;
                        SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                        _musicPlayer.Play();

                        // The tick timer is created once, on the first _Song playback, and reused
                        // by later plays. AutoReset makes it fire every 1000 ms until stopped.
                        if (_SongPlayTimer == null)
                        {
                            _SongPlayTimer = new System.Timers.Timer();
                            _SongPlayTimer.Elapsed += _SongPlayTimer_Elapsed;
                            _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                            _SongPlayTimer.AutoReset = true;
                        }
                        _SongPlayTimer.Start();
                        return true; ;
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        // Same steps as above for a saved version, except that this branch starts
                        // the existing timer and does not create one.
                        _musicPlayer.Open(_SelectedVersionSong.FilePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                        _musicPlayer.Volume = 100;
                        if (IsVersionPlay == false)
                        {
                            BtnPlay.Visibility = Visibility.Collapsed;
                            Btnpushreocrding.Visibility = Visibility.Visible;
                        }
                        _SelectedVersionSong.IsPlaying = 1;
                        TxtCurrentPosition.Text = "00:00:00";
                        TimeSpan totalLength = _musicPlayer.Length;
                        _SelectedVersionSong.SongLengthInSec = (int)totalLength.TotalSeconds;
                        TxtTotalLength.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", totalLength.Hours,
                        totalLength.Minutes, totalLength.Seconds);
                        SliderSong.Value = 0;
                        SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                        _musicPlayer.Play();
                        _SongPlayTimer.Start();
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Jumps to the end. With _isBtnForward set, StopSong leaves the slider at Maximum, so
        /// UpdatePlaybackPosition gets a fraction of 1, seeks to the full length and sets
        /// _IsAppendAudio. Before the stop, the position label is set to the total length.
        /// </summary>
        private void BtnForward_Click(object sender, RoutedEventArgs e)
        {
            _IsAppendAudio = true;

            _isBtnForward = true;
            string totalLength = TxtTotalLength.Text;
            TxtCurrentPosition.Text = totalLength;
            Btnpushreocrding.Visibility = Visibility.Collapsed;
            BtnPlay.Visibility = Visibility.Visible;
            StopSong(false);
            PlaybackBtnController(true, false, false);
            UpdatePlaybackPosition();
            _IsLisning = false;
        }
        /// <summary>
        /// Rewinds to the start. The player's playback is cleaned up before StopSong, which leaves
        /// the slider at 0 because _isBtnForward is false.
        /// </summary>
        private void BtnBackward_Click(object sender, RoutedEventArgs e)
        {
            string totalLength = "00:00:00";
            TxtCurrentPosition.Text = totalLength;
            Btnpushreocrding.Visibility = Visibility.Collapsed;
            BtnPlay.Visibility = Visibility.Visible;
            _musicPlayer.CleanupPlayback();

            StopSong(false);
            _IsLisning = false;
        }

        /// <summary>
        /// Ends a listen: pauses the player and, unless _IsDontSplitAudio is set, splits
        /// tmpRecording.wav at the shown second and then deletes it. splitTimeSeconds comes from
        /// the label before the one-second adjustment below, so 00:01:30 gives 90.
        /// </summary>
        private async void BtnListenPause_Click(object sender, RoutedEventArgs e)
        {
            _IsLisning = false;
            string targetDir = AppInfo.AppDataTempDirPath;
            string filePath = System.IO.Path.Combine(targetDir, "tmpRecording.wav");
            string totalLength = TxtCurrentPosition.Text;
            int splitTimeSeconds;
            // Convert time from string to total seconds
            if (!TryParseTime(totalLength, out splitTimeSeconds))
            {
                // Handle invalid time format
                return;
            }
            try
            {
                if (File.Exists(filePath))
                {
                    // In either branch, soundIn is replaced by a new WasapiCapture before the
                    // player pauses.
                    soundIn = new WasapiCapture();
                    soundIn.Stop();
                    soundIn.Initialize();
                    _musicPlayer.Pause();
                    // The paused position is kept in CurrentPosition as the display string.
                    this.CurrentPosition = TxtCurrentPosition.Text;
                    Btnpushreocrding.Visibility = Visibility.Collapsed;
                    BtnPlay.Visibility = Visibility.Visible;
                    if (_IsDontSplitAudio != true)
                    {
                        // Both labels must parse as TimeSpan. With total 00:03:00 and position
                        // 00:03:00, the position becomes 00:02:59, differs from the total, and the
                        // split runs. The condition is false only when the position is exactly one
                        // second past the total.
                        if (TimeSpan.TryParse(TxtTotalLength.Text.ToString(), out TimeSpan totalTime) && TimeSpan.TryParse(TxtCurrentPosition.Text.ToString(), out TimeSpan currentTime))
                        {
                            // deduct 1 second from the current time
                            currentTime = currentTime.Add(TimeSpan.FromSeconds(-1));

                            // Check if the current time is not equal to the total time
                            if (totalTime != currentTime || totalTime > currentTime)
                            {
                                await ShowLoadingOverlay(true);
                                // SplitAudio itself chooses between cutting into parts and
                                // appending, the latter when the split second reaches the file's
                                // whole-second length.
                                await SplitAudio(filePath, splitTimeSeconds);
                                await ShowLoadingOverlay(false);
                            }
                        }
                        // The take is removed after splitting; by then its audio is in the part
                        // files or, after an append, in the base duplicate.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                else
                {
                    // Without a take there is nothing to split: the same pause steps run, and the
                    // overlay is only shown and hidden.
                    soundIn = new WasapiCapture();
                    soundIn.Stop();
                    soundIn.Initialize();
                    _musicPlayer.Pause();
                    this.CurrentPosition = TxtCurrentPosition.Text;
                    Btnpushreocrding.Visibility = Visibility.Collapsed;
                    BtnPlay.Visibility = Visibility.Visible;
                    if (_IsDontSplitAudio != true)
                    {
                        if (TimeSpan.TryParse(TxtTotalLength.Text.ToString(), out TimeSpan totalTime) && TimeSpan.TryParse(TxtCurrentPosition.Text.ToString(), out TimeSpan currentTime))
                        {
                            // deduct 1 second from the current time
                            currentTime = currentTime.Add(TimeSpan.FromSeconds(-1));

                            // Check if the current time is not equal to the total time
                            if (totalTime != currentTime || totalTime > currentTime)
                            {
                                await ShowLoadingOverlay(true);
                                await ShowLoadingOverlay(false);

                            }
                        }


                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Converts an hh:mm:ss label to whole seconds with TimeSpan.Parse, dropping any fraction,
        /// so 00:01:30 gives 90. Only FormatException becomes false, with totalSeconds 0. Other
        /// exceptions from Parse, such as for null text or an out-of-range component, reach the
        /// caller.
        /// </summary>
        private bool TryParseTime(string timeText, out int totalSeconds)
        {
            totalSeconds = 0;
            try
            {
                // Parse the time from string format (hh:mm:ss)
                TimeSpan parsedTime = TimeSpan.Parse(timeText);
                totalSeconds = (int)parsedTime.TotalSeconds;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// Cuts the file into _Part1 (0 to the split point) and _Part2 (the split point to the
        /// end); the split point is a whole second.
        /// </summary>
        private async Task SplitAudio(string filePath, int splitTimeSeconds)
        {
            using (var reader = new AudioFileReader(filePath))
            {
                var totalTimeSeconds = reader.TotalTime.TotalSeconds;
                // The cast to int drops the fraction, so a 90.7-second file gives 90 for the
                // end-of-file check below.
                int totalSeconds = (int)totalTimeSeconds;

                if (splitTimeSeconds >= totalSeconds)
                {
                    // If the current time is the same as the entire length, do not split, just append
                    _IsSplitAudio = true;
                    // Setting _IsSplitAudio sends AppendAudio down its last branch, which copies
                    // the take over the base duplicate and clears the flag.
                    await AppendAudio();
                    return;
                }

                string directoryPath = Path.GetDirectoryName(filePath);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string fileExtension = Path.GetExtension(filePath);
                // The part names come from the input, so tmpRecording.wav yields
                // tmpRecording_Part1.wav and tmpRecording_Part2.wav, the names that MergeAudio and
                // BtnPlay_Click use. Both parts come from one reader whose position
                // WritePartToFile sets each time. Splitting a 90.7-second take at 45 gives Part1
                // of 45 s and Part2 of ceil(90.7) − 45 = 46 s, which the end of the stream cuts
                // short.
                string part1Path = Path.Combine(directoryPath, $"{fileNameWithoutExtension}_Part1{fileExtension}");
                string part2Path = Path.Combine(directoryPath, $"{fileNameWithoutExtension}_Part2{fileExtension}");

                // Write the first part
                await WritePartToFile(reader, part1Path, 0, splitTimeSeconds);

                // Write the second part
                await WritePartToFile(reader, part2Path, splitTimeSeconds, (int)Math.Ceiling(totalTimeSeconds) - splitTimeSeconds);
            }
        }
        /// <summary>
        /// Copies durationSeconds of audio, starting at startTimeSeconds, into a new WAV in the
        /// reader's own format, one second of bytes per read. AudioFileReader supplies 32-bit float
        /// samples, so for 44.1 kHz stereo one second is 44100 × 2 × 4 = 352800 bytes and a
        /// 10-second part is 3528000 bytes. The loop stops early when the reader runs out, which
        /// absorbs a duration longer than the audio left.
        /// </summary>
        private async Task WritePartToFile(AudioFileReader reader, string outputPath, int startTimeSeconds, int durationSeconds)
        {
            reader.CurrentTime = TimeSpan.FromSeconds(startTimeSeconds);
            var targetFormat = reader.WaveFormat;
            using (var writer = new WaveFileWriter(outputPath, targetFormat))
            {
                int bytesPerSecond = targetFormat.AverageBytesPerSecond;
                int bytesToWrite = durationSeconds * bytesPerSecond;
                var buffer = new byte[bytesPerSecond];

                while (bytesToWrite > 0)
                {
                    // The last read is capped at what remains, so the part is no longer than
                    // requested.
                    var bytesToRead = Math.Min(bytesToWrite, buffer.Length);
                    var bytesRead = reader.Read(buffer, 0, bytesToRead);

                    if (bytesRead == 0)
                        break; // End of stream

                    writer.Write(buffer, 0, bytesRead);
                    bytesToWrite -= bytesRead;
                }
            }
        }
        /// <summary>
        /// Builds newtmpRecording.wav from Part1 followed by the take, and shows any error in a
        /// message box instead of letting it escape.
        /// </summary>
        private async Task MergeButton_Click(object sender, RoutedEventArgs e)
        {
            // Determine output file path
            string outputPath = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "newtmpRecording.wav");
            try
            {
                // Merge the audio files into the output file
                await MergeAudio(outputPath);
            }
            catch (Exception ex)
            {
                // Handle any errors
                MessageBox.Show($"An error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Copies tmpRecording.wav to tmpRecording_Marge.wav, overwriting it, then writes Part1
        /// followed by that copy into outputPath in Part1's format. Part1 must exist, since its
        /// header sets the output format and opening it throws otherwise. If tmpRecording.wav is
        /// missing, any older Marge file is used as it is.
        /// </summary>
        public async Task MergeAudio(string outputPath)
        {

            string targetDir = AppInfo.AppDataTempDirPath;

            // Specify the paths to your audio files
            string inputFilePath1 = System.IO.Path.Combine(targetDir, "tmpRecording.wav");
            string inputFilePath2 = System.IO.Path.Combine(targetDir, "tmpRecording_Part1.wav");
            string newRecordPath = System.IO.Path.Combine(targetDir, "tmpRecording_Marge.wav");
            string part2Path = System.IO.Path.Combine(targetDir, "tmpRecording_Part2.wav");
            if(File.Exists(inputFilePath1))
            {
                File.Copy(inputFilePath1, newRecordPath, true);
            }

            // Create a WaveFileWriter for the output file
            using (WaveFileReader formatReader = new WaveFileReader(inputFilePath2))
            using (WaveFileWriter writer = new WaveFileWriter(outputPath, formatReader.WaveFormat))
            {
                // Append the contents of the first file
                await AppendFile(writer,inputFilePath2);

                // Append the contents of the second file
                await AppendFile(writer, newRecordPath);
            } 
        }
        /// <summary>
        /// Joins the base audio in tmpRecordingDuplicate.wav with the new take. The take is first
        /// copied to tmpRecording_Marge.wav and the original is removed, then both files are
        /// resampled to one PCM format and written to newtmpRecording.wav. A failure is shown to
        /// the user.
        /// </summary>
        public async Task AppendAudio()
        {
            try
            {
                var targetDir = AppInfo.AppDataTempDirPath;

                string outputPath = Path.Combine(targetDir, "newtmpRecording.wav");
                string originalFile = Path.Combine(targetDir, "tmpRecording.wav");
                string part1Path = Path.Combine(targetDir, "tmpRecordingDuplicate.wav");
                string newRecordPath = Path.Combine(targetDir, "tmpRecording_Marge.wav");

                // Call the IsValidWaveFile function with the path of the file to check
                if (!IsValidWaveFile(originalFile))
                {
                    throw new Exception("InValid WAVE File");
                }

                // Three cases follow. With a base duplicate and no split flag, the take is joined
                // onto that base. Without a base, one is first built from _OriginalSongPath by
                // ConvertMp3AndCopyFile. With _IsSplitAudio set, as SplitAudio does at the end of
                // a file, nothing is joined: the take replaces the base and the flag is cleared.
                if (File.Exists(part1Path) && _IsSplitAudio != true)
                {
                    if (File.Exists(originalFile) && _IsSplitAudio != true)
                    {
                        if (File.Exists(originalFile))
                        {
                            File.Copy(originalFile, newRecordPath, true);
                        }
                        // The take is removed once copied, so the join below reads
                        // tmpRecording_Marge.wav.
                        MusicApp.Models.Utility.RemoveFileIfExists(originalFile);
                        if (!IsValidWaveFile(newRecordPath))
                        {
                            throw new Exception("InValid WAVE File");
                        }

                        // Target format of 44100 Hz, 2 channels and 16 bits gives a block align of
                        // 2 × 16 / 8 = 4 bytes and a byte rate of 44100 × 4 = 176400 per second.
                        // Both inputs are resampled to it so they can share one file.
                        int sampleRate = 44100; // CD quality sample rate
                        int channels = 2;      // Stereo
                        int bitsPerSample = 16;

                        // Create a custom WaveFormat
                        WaveFormat targetWaveFormat = WaveFormat.CreateCustomFormat(
                            WaveFormatEncoding.Pcm,
                            sampleRate,
                            channels,
                            sampleRate * channels * bitsPerSample / 8,
                            channels * bitsPerSample / 8,
                            bitsPerSample);

                        // The base is written first and the take second, so the new audio follows
                        // the existing audio.
                        using (WaveFileWriter writer = new WaveFileWriter(outputPath, targetWaveFormat))
                        {
                            await ConvertAndAppend(part1Path, writer, targetWaveFormat);
                            await ConvertAndAppend(newRecordPath, writer, targetWaveFormat);
                        }
                    }
                }
                else
                {
                    if (File.Exists(originalFile) && _IsSplitAudio != true)
                    {
                        if (File.Exists(originalFile))
                        {
                            File.Copy(originalFile, newRecordPath, true);
                        }
                        if (File.Exists(originalFile))
                        {
                            // The base is built from _OriginalSongPath into
                            // tmpRecordingDuplicate.wav before the join.
                            await ConvertMp3AndCopyFile(_OriginalSongPath, part1Path);
                        }
                        MusicApp.Models.Utility.RemoveFileIfExists(originalFile);
                        if (!IsValidWaveFile(newRecordPath))
                        {
                            throw new Exception("InValid WAVE File");
                        }

                        int sampleRate = 44100; // CD quality sample rate
                        int channels = 2;      // Stereo
                        int bitsPerSample = 16;

                        // Create a custom WaveFormat
                        WaveFormat targetWaveFormat = WaveFormat.CreateCustomFormat(
                            WaveFormatEncoding.Pcm,
                            sampleRate,
                            channels,
                            sampleRate * channels * bitsPerSample / 8,
                            channels * bitsPerSample / 8,
                            bitsPerSample);

                        using (WaveFileWriter writer = new WaveFileWriter(outputPath, targetWaveFormat))
                        {
                            await ConvertAndAppend(part1Path, writer, targetWaveFormat);
                            await ConvertAndAppend(newRecordPath, writer, targetWaveFormat);
                        }
                    }
                    else if (File.Exists(originalFile))
                    {
                        // Flag case: the take becomes the new base, and the flag is reset so the
                        // next append joins again.
                        MusicApp.Models.Utility.RemoveFileIfExists(part1Path);
                        File.Copy(originalFile, part1Path, true);
                        _IsSplitAudio = false;
                    }
                }

            }
            catch (Exception ex)
            {
                await ShowDialogMessage(new YesNoMsgBox("Recording Error", "The new recording could not be added to the song:\n" + ex.Message, false, false, false, false, false, false));
            }
        }

        /// <summary>
        /// Streams a file through MediaFoundationResampler into the shared writer, so inputs with
        /// other rates or channel counts come out in targetFormat. A quality of 60 is the top of
        /// the range. The 8192-byte buffer holds 2048 stereo 16-bit frames of converted output.
        /// Task.Yield after each chunk returns control to the caller's context, so on the UI thread
        /// the window keeps responding during long files.
        /// </summary>
        private async Task ConvertAndAppend(string inputPath, WaveFileWriter writer, WaveFormat targetFormat)
        {
            using (var reader = new AudioFileReader(inputPath))
            {
                using (var resampler = new MediaFoundationResampler(reader, targetFormat))
                {
                    // Set resampling quality (0-60)
                    resampler.ResamplerQuality = 60;

                    byte[] buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = resampler.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                        await Task.Yield(); // Allow other tasks to run asynchronously
                    }
                }
            }
        }
        /// <summary>
        /// The result depends only on whether WaveFileReader can open and parse the file. A
        /// constructed reader is never null, so success returns true, and any exception, including
        /// a missing file, returns false.
        /// </summary>
        private bool IsValidWaveFile(string filePath)
        {
            try
            {
                // Attempt to create a WaveFileReader instance
                using (var reader = new WaveFileReader(filePath))
                {
                    // If successful, the file is a valid WAVE file
                    return reader != null;
                }
            }
            catch (Exception)
            {
                // If an exception is thrown, the file is not a valid WAVE file
                return false;
            }
        }
        // Method to perform deletion and copying operations
        public async Task ReplaceAudio()
        {
            // Makes the current take the new base. When tmpRecording.wav exists, the duplicate,
            // the last joined result and the Marge copy are removed, the take is copied into
            // tmpRecordingDuplicate.wav, and the split flag is cleared. The take itself stays in
            // place, and with no take nothing changes.
            var targetDir = AppInfo.AppDataTempDirPath;
            string newfilePath = Path.Combine(targetDir, "newtmpRecording.wav");
            string originalFile = Path.Combine(targetDir, "tmpRecording.wav");
            string part1Path = Path.Combine(targetDir, "tmpRecordingDuplicate.wav");
            string part2Path = Path.Combine(targetDir, "tmpRecording_Marge.wav");
            if (File.Exists(originalFile))
            {
                MusicApp.Models.Utility.RemoveFileIfExists(part1Path);
                MusicApp.Models.Utility.RemoveFileIfExists(newfilePath);
                MusicApp.Models.Utility.RemoveFileIfExists(part2Path);
                File.Copy(originalFile, part1Path, true);
                _IsSplitAudio = false;
            }
        }


        /// <summary>
        /// Copies raw bytes one second at a time with no format conversion, so the file must
        /// already match the writer's format. Read and write errors are swallowed, leaving whatever
        /// was written so far.
        /// </summary>
        private async Task AppendFile1(WaveFileWriter writer, string filePath)
        {
            try
            {
                using (var reader = new WaveFileReader(filePath))
                {
                    byte[] buffer = new byte[reader.WaveFormat.AverageBytesPerSecond];
                    int bytesRead;
                    while ((bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the float samples from AudioFileReader, converted to the writer's format.
        /// </summary>
        private async Task AppendFile(WaveFileWriter writer, string inputPath)
        {
            // 1024 floats per read is 512 frames for a stereo file. A missing or unreadable file
            // throws to the caller, MergeAudio.
            using (AudioFileReader reader = new AudioFileReader(inputPath))
            {
                float[] buffer = new float[1024]; // Adjust buffer size as needed
                int samplesRead;

                while ((samplesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writer.WriteSamples(buffer, 0, samplesRead);
                }
            }
        }


        #endregion
        #endregion

        /// <summary>
        /// Plays the song being edited through the main window's player. The song goes into
        /// config.SelectedSong, and the button name picks the mode: original version, or playback
        /// started from the lyrics. If the file is missing, the main player's song is closed and a
        /// message is shown without being awaited. Any exception, such as from a null _Song, is
        /// written to the console.
        /// </summary>
        private void BtnPlayLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                config.SelectedSong = _Song;
                
                if (sender is Button btn)
                {
                    if(btn.Name == "BtnOriginalVersionPlay")
                    {
                        // Removing the handler before adding it keeps repeated clicks from
                        // stacking duplicate subscriptions.
                        config.PropertyChanged -= Config_PropertyChanged;
                        config.PropertyChanged += Config_PropertyChanged;
                        config.IsOriginalPlay = true;
                    }
                    else
                    {
                        config.PlayfromLyrics = true;
                    }
                  

                }


                if (File.Exists(_Song.FilePath))
                {
                    
                    _MainWin.BtnPopOut_Click(sender, e);
                    _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
                }
                else
                {
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    string message = "No audio file!";
                   ShowDialogMessage(new YesNoMsgBox("SongwritersdB", message, false, false, false, false, false, false));
                }

            }
            catch (Exception ex)
            {
                // Log the exception or display a message to the user indicating the error
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Opens a new rhyme window for the selected lyric text. It first closes the first open
        /// window that hosts a RhymeViewMaster, so a click replaces that window. The new window
        /// opens at RhymeViewMaster.LastWindowLeft and LastWindowTop and receives the trimmed
        /// selection, which is empty when nothing is selected.
        /// </summary>
        private void BtnRhyme_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is Window _Window && _Window.Content is Views.RhymeView.RhymeViewMaster rhymeWindow)
                    {
                        _Window.Close();
                        break;
                    }
                }
                string selectedText = string.Empty;
                if (TxtLyrics.Selection != null)
                {
                    var textRange = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    selectedText = textRange.Text.Trim();
                }
                var rhymesWindow = new Window()
                {
                    Title = "Rhyme View",
                    Content = new Views.RhymeView.RhymeViewMaster(selectedText),
                    Width = 350,
                    Height = 640,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = Views.RhymeView.RhymeViewMaster.LastWindowLeft,
                    Top = Views.RhymeView.RhymeViewMaster.LastWindowTop,
                    Icon = new BitmapImage(new Uri("pack://application:,,,/Images/AppIco.png"))
                };
                rhymesWindow.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles bold on the lyric box's selection. With an empty selection, WPF applies it at
        /// the caret to text typed next.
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
            }
        }

        /// <summary>
        /// Toggles italic the same way as the bold handler.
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
            }
        }

        /// <summary>
        /// Toggles underline the same way as the bold handler.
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
            }
        }
    }
}
