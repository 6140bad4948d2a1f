/*
 * Keeps a playlist of VersionData entries shown in ListRecentSongs and plays one at a time through
 * a MusicPlayer on a chosen MMDevice. The play bar's buttons, position slider and volume slider
 * mirror that playback. A track starts through PlaySong (row buttons, album play, next and
 * previous) or PlaySong2 (list selection); each opens the file, records its whole-second length,
 * sizes the position slider to it and starts a one-second timer. Each tick adds one to
 * StartTimeInSec and pushes it to the slider on the dispatcher; at the track's length the timer
 * either moves to the next entry or stops, depending on config.SongAutoPlay. StopSong resets the
 * shared _Song, StartTimeInSec and timer, and the play methods set them again. Auto-play and
 * repeat settings are stored in the shared Configuration and saved only when config.IsRegistered
 * is true; otherwise a license dialog is shown instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using CSCore.CoreAudioAPI;
using MusicApp.Models;
using MusicApp.Models.VersionModel;
using MusicApp.Views.NagViews;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for VersionMusicPlayBarControl.xaml
    /// </summary>
    public partial class VersionMusicPlayBarControl : UserControl
    {
        #region Class Members

        /// <summary>
        /// Playlist that InitializeSettings binds as the ItemsSource of ListRecentSongs.
        /// UpdateSongList, PlayAlbum and ResetPlayerList only change its contents, so the same
        /// instance stays bound. CurrentSongIndex and the next and previous buttons index into this
        /// collection.
        /// </summary>
        public ObservableCollection<VersionData> _Songs;


        /// <summary>
        /// Main window, found by casting Application.Current.MainWindow, so it is null when that
        /// window is not a MainWindow. It is used to mirror the volume slider, the album list
        /// selection and the settings view's auto-play checkbox.
        /// </summary>
        MainWindow _MainWin;

        /// <summary>
        /// Holds the Song that is currently playing
        /// </summary>
        private VersionData _Song;

        /// <summary>
        /// Shared configuration from Configuration.GetInstance. It supplies the speaker name, the
        /// settings database, the song catalog and the flags read here, such as SongAutoPlay,
        /// PlayfromLyrics, Albumbplay and IsRegistered.
        /// </summary>
        private Configuration config = Configuration.GetInstance;

        /// <summary>
        /// Player that plays the songs
        /// </summary>
        private MusicPlayer _musicPlayer = new MusicPlayer();

        /// <summary>
        /// Instance of the timer used to check the time code of the current playing song
        /// </summary>
        private System.Timers.Timer _SongPlayTimer;

        /// <summary>
        /// Describes the Volume of the <see cref="_musicPlayer"/>
        /// </summary>
        private double volumeLavel = 100;

        /// <summary>
        /// The Current Song playback time in seconds
        /// </summary>
        private int StartTimeInSec;

        /// <summary>
        /// Holds the index of the <see cref="_Songs"/> that is currently playing
        /// </summary>
        private int CurrentSongIndex;

        /// <summary>
        /// The audio output device used for playback
        /// </summary>
        private MMDevice _MMDevice;
        /// <summary>
        /// Read only by closeWin, which switches the original-version play and pause buttons of
        /// that window.
        /// </summary>
        private EditSongDetailsWin _editSongDetailsWin;

        /// <summary>
        /// True from DragStarted until DragCompleted. While it is set, timer ticks neither count
        /// nor move the thumb, so the slider is not pulled away from the user's hand.
        /// </summary>
        private bool IsDragging = false;
        #endregion

        #region User Code

        /// <summary>
        /// This is default constructor of this class
        /// </summary>
        public VersionMusicPlayBarControl()
        {
            // The XAML controls must exist before InitializeSettings, because that method attaches
            // handlers to them and sets their values.
            InitializeComponent();
            InitializeSettings();
        }
        /// <summary>
        /// The as-cast yields null rather than throwing when the application's main window is of
        /// another type.
        /// </summary>
        private MainWindow getMainWin()
        {
            return System.Windows.Application.Current.MainWindow as MainWindow;
        }
        /// <summary>
        /// Runs once from the constructor. It wires handlers, binds the list, sets the starting
        /// volume and prepares the timer without starting it. Any exception ends the remaining
        /// steps silently.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = getMainWin();

                // Default event handlers
                this.SliderVolume.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.SliderVolume_ValueChanged);
                // The position text follows every change of this slider, whether the timer or the
                // user moves it.
                this.SliderSong.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.SliderSong_ValueChanged);

                _Songs = new ObservableCollection<VersionData>();
                this.ListRecentSongs.ItemsSource = _Songs;
                // The handler is attached already, so this runs SliderVolume_ValueChanged when 100
                // differs from the current value. That stores 100 in volumeLavel and copies it to
                // the main window's slider.
                SliderVolume.Value = 100;

                // Initializing the SoundPlayTimer
                _SongPlayTimer = new System.Timers.Timer();
                _SongPlayTimer.Elapsed += this._SongPlayTimer_Elapsed;
                // Each tick counts one second, so the shown position is a count of ticks, not a
                // value read back from the player.
                _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                // AutoReset keeps the timer firing every second until StopSong, StopSong2,
                // Closesong or DisposeTimer stops it.
                _SongPlayTimer.AutoReset = true;

                //Update
                UpdateStatus();

                // When registered, this loads SongAutoPlay from the first settings row. When not
                // registered, it forces auto-play off and saves that.
                UpdateAutoPlayButtonState();
                // The checkbox is set checked when any settings row has SongAutoPlay true,
                // whatever the registration state. Setting IsChecked in code does not raise Click,
                // so ChkAutoPlay_Click does not run here.
                bool autoplay = config._SqliteManager.GetsettingDataFromDB().Any(x => x.SongAutoPlay);
                ChkAutoPlay.IsChecked = autoplay;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// This method will get the defaultl sound out device 
        /// </summary>
        public void LoadSoundOutDevice()
        {
            // Enumerates active render devices and takes the one whose FriendlyName equals
            // config.DefaultSpeaker. With no devices, or with a configured name that matches none,
            // _MMDevice keeps its previous value. With no name configured, it only asks config to
            // reload its device lists.
            try
            {
                //init the sound player
                MMDeviceCollection m_Outputdevices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active);
                if (!m_Outputdevices.Any())
                {
                    return;
                }
                if (!string.IsNullOrEmpty(config.DefaultSpeaker))
                {
                    // The comparison is exact and case-sensitive, so a speaker that is renamed or
                    // unplugged is not matched.
                    var defaultDevice = m_Outputdevices.FirstOrDefault(i => i.FriendlyName == config.DefaultSpeaker);
                    if (defaultDevice != null)
                    {
                        LogWriter.Log("audio device", defaultDevice.FriendlyName);
                        _MMDevice = defaultDevice;
                    }
                }
                else
                {
                    config.LoadOutputDevices();
                    config.LoadInputDevices();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Acts only while no output device is chosen. It reloads the device lists and shows the
        /// main window's prompt, but does not set _MMDevice itself; the caller must look the device
        /// up again afterwards.
        /// </summary>
        void SelectOutputDevice()
        {
            try
            {
                // if output device is null, load it from the configuration
                if (_MMDevice == null)
                {
                    config.LoadOutputDevices();
                    config.LoadInputDevices();
                    _MainWin = getMainWin();
                    _MainWin.ShowMsgToSelectAudioOutputDevice();
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will check the autoplayer off/on
        /// </summary>
        private void UpdateAutoPlayButtonState()
        {
            try
            {
                if (config.IsRegistered) // Only play when the registeration is successful
                {
                    var data = config._SqliteManager.GetsettingDataFromDB();
                    if (data != null && data.Any())
                    {
                        // Only the first settings row decides the value kept in config.
                        bool autoPlay = data.First().SongAutoPlay;
                        config.SongAutoPlay = autoPlay;
                    }
                }
                else
                {

                    // The null arguments are harmless because the repeat-off handler reads neither
                    // one. That handler also saves the settings and swaps the repeat buttons.
                    BtnRepeatOffSong_Click(null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SliderSong_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // Pauses the timer's counting and slider updates until the drag completes.
                IsDragging = true;
            }
            catch (Exception)
            {
            }
        }

        private void SliderSong_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // SliderSong.Maximum is set to the track length in seconds, so this fraction of
                // the length gives the new position. Example: Maximum 200 and Value 50 give 0.25,
                // which is 50 s into a 200 s track.
                var sliderValue = this.SliderSong.Value / this.SliderSong.Maximum;
                var time = TimeSpan.FromMilliseconds(_musicPlayer.Length.TotalMilliseconds * sliderValue);
                _musicPlayer.Position = time;
                // Resyncs the tick counter to the dropped position, dropping any fraction of a
                // second, so the next tick continues from there.
                StartTimeInSec = (int)this.SliderSong.Value;
                // Cleared last, so ticks resume only after the player and the counter both hold
                // the new position.
                IsDragging = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will update the songlist and update the status of the MucplayBar
        /// </summary>
        /// <param name="songList"></param>
        public void UpdateSongList(IEnumerable<VersionData> songList)
        {
            try
            {
                // Clearing and refilling keeps the bound collection instance. A null list leaves
                // the playlist empty. Playback, _Song and CurrentSongIndex are left as they were.
                this._Songs.Clear();
                if (songList != null)
                {
                    foreach (VersionData song in songList)
                    {
                        this._Songs.Add(song);
                    }
                }

                UpdateStatus();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will paly all the songs in a Album.
        /// </summary>
        /// <param name="albumSongIds"></param>
        public bool PlayAlbum(IEnumerable<int> albumSongIds)
        {
            // Returns the result of PlaySong for the first entry, or false when albumSongIds is
            // null or any step throws.
            bool Networkstatus = false;
            try
            {
                this._Songs.Clear();

                if (albumSongIds != null)
                {
                    foreach (var item in albumSongIds)
                    {
                        // Each id is looked up by VersionSongId in config._VersionSongs. Unknown
                        // ids are skipped, repeated ids add the song again, and the order follows
                        // albumSongIds.
                        var firstSong = config._VersionSongs.FirstOrDefault(i => i.VersionSongId == item);
                        if (firstSong != null)
                        {
                            this._Songs.Add(firstSong);
                        }
                    }

                    // When no id matched, _Songs is empty, First throws, and the catch returns
                    // false without reaching UpdateStatus.
                    if (this._Songs != null)
                    {
                        Networkstatus = PlaySong(this._Songs.First());
                    }
                }
                UpdateStatus();
            }
            catch (Exception)
            {
            }
            return Networkstatus;

        }

        /// <summary>
        /// This method will set all the UI in the main window when there is no songs for the selected menu.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                // Shows the list when there are songs and the no-song grid otherwise. Only the
                // empty case also resets the song name and refreshes the button states.
                if (_Songs.Count > 0)
                {

                    GridNoSongFound.Visibility = Visibility.Collapsed;
                    ListRecentSongs.Visibility = Visibility.Visible;
                }
                else
                {

                    this.GridNoSongFound.Visibility = Visibility.Visible;
                    this.ListRecentSongs.Visibility = Visibility.Collapsed;
                    TxtPlaySongName.Text = "...";
                    UpdateControlsState();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts to play the given <see cref="VersionData"/>
        /// </summary>
        /// <param name="song">The Song that should be played</param>
        public bool PlaySong(VersionData song)
        {
            // Finds the output device first. When none is found, it prompts and looks again, but
            // this call then returns false without playing. A paused current song resumes when it
            // is the same song and is stopped otherwise. A playing current song returns false when
            // it is the same song and is stopped when a different one is requested.
            try
            {


                //****** Lets check first if there is any output device available ******

                //init the sound player
                LoadSoundOutDevice();

                // Device not available
                if (_musicPlayer == null || _MMDevice == null)
                {
                    // Shows the main window's device prompt and reloads the device lists.
                    SelectOutputDevice();

                    // check again after loading once
                    LoadSoundOutDevice();

                }
                else
                {
                    if (_Song != null)
                    {
                        if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                        {
                            // Same paused song: playback resumes where it was, and the timer's
                            // counter carries on from its current value.
                            if (_Song == song)
                            {
                                _musicPlayer.Resume();
                                BtnPlay.Visibility = Visibility.Collapsed;
                                BtnPause.Visibility = Visibility.Visible;
                                _SongPlayTimer.Start();
                                return true;
                            }

                            // StopSong clears _Song, so the following playing check is skipped and
                            // the new song is opened.
                            StopSong(false);
                        }
                    }

                    // if player is still playing, stop it.
                    if (_Song != null)
                    {
                        if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing)
                        {
                            if (_Song != song)
                            {
                                StopSong(false);
                            }
                            else
                            {
                                // The requested song is already playing, so nothing changes and
                                // false is returned.
                                return false;
                            }
                        }
                    }


                    _Song = song;
                    int indexOf = 0;
                    // Normally the index is found by reference in _Songs, and -1 clears the list
                    // selection. With PlayfromLyrics set, it is found by the VersionSongId of
                    // config.SelectedVersionSong instead, and -1 leaves the selection untouched.
                    // In both cases CurrentSongIndex may end at -1; the next button then computes
                    // index 0 and plays the first entry.
                    if (this._Songs != null && !config.PlayfromLyrics)
                    {
                        indexOf = this._Songs.IndexOf(song);

                        // Changing SelectedIndex raises ListRecentSongs_SelectionChanged, which
                        // calls PlaySong2 for the selected item.
                        this.ListRecentSongs.SelectedIndex = indexOf;
                        if (config.Albumbplay)
                        {
                            // In album play, the album view's list follows the same index.
                            this._MainWin.AlbumView.ListSongs.SelectedIndex = indexOf;
                        }

                    }
                    else
                    {
                        indexOf = this._Songs.ToList().FindIndex(x => x.VersionSongId == config.SelectedVersionSong.VersionSongId);
                        if (indexOf != -1)
                        {
                            this.ListRecentSongs.SelectedIndex = indexOf;
                            if (config.Albumbplay)
                            {
                                this._MainWin.AlbumView.ListSongs.SelectedIndex = indexOf;
                            }
                        }
                    }
                    //Set the Current Song Index
                    this.CurrentSongIndex = indexOf;
                    // Runs after _Song is set, so the previous and next buttons reflect the new
                    // song's position.
                    UpdateControlsState();
                    //Play the Song                
                    if (this._Song != null)
                    {
                        _musicPlayer.Open(this._Song.FilePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                        _musicPlayer.Volume = 100;

                        BtnPlay.Visibility = Visibility.Collapsed;
                        BtnPause.Visibility = Visibility.Visible;
                        this.TxtPlaySongName.Text = this._Song.FileName;
                        this.TxtPlaySongName.ToolTip = this._Song.FileName;
                        // IsPlaying is an int flag: 1 while this entry is the open track, set back
                        // to 0 by StopSong and StopSong2.
                        this._Song.IsPlaying = 1;

                        TxtCurrentPosition.Text = "00:00";
                        TimeSpan songLength = _musicPlayer.Length;
                        // Truncated to whole seconds; the timer ends the track when its counter
                        // reaches this value.
                        _Song.SongLengthInSec = (int)songLength.TotalSeconds;
                        // Only the minute and second parts are shown. Example: 3725 s shows as
                        // "02:05" because the hour part is left out.
                        TxtTotalLength.Text = songLength.Minutes.ToString("00") + ":" + songLength.Seconds.ToString("00");

                        // No ValueChanged is raised when the value is already volumeLavel, so the
                        // player's volume is also set directly on the next line.
                        SliderVolume.Value = volumeLavel;
                        _musicPlayer.Volume = (int)volumeLavel;

                        SliderSong.Value = 0.0;
                        // With Maximum in seconds, the slider value equals the position in
                        // seconds. SliderSong_DragCompleted relies on this.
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
        /// Method is Called when the player for some reason stops unexpected;
        /// stops the song when playback ended with an error
        /// </summary>
        /// <param name="sender">the object that called this method</param>
        /// <param name="e">Playback Stopped Event</param>
        private void _musicPlayer_PlaybackStopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            try
            {
                // Only a stop that carries an exception resets the bar. The end of a track is
                // handled by the timer instead.
                if (e.Exception != null)
                {
                    StopSong(false);
                }
                // Cleared on every stop event, with or without an error.
                config.IsOriginalPlay = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method will change the slider value of timespan.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Without a song there is no position to show, so the text keeps its current
                // value.
                if (_Song != null)
                {
                    TimeSpan time = TimeSpan.FromSeconds(SliderSong.Value);
                    TxtCurrentPosition.Text = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                }
            }
            catch (Exception)
            {
            }
        }
        public void Closesong(object sender, RoutedEventArgs e)
        {
            try
            {
                // The play bar is reset and the timer stopped, but _Song stays set.
                this._musicPlayer.CleanupPlayback();
                _SongPlayTimer.Stop();

                this.BtnPlay.Visibility = Visibility.Visible;
                this.BtnPause.Visibility = Visibility.Collapsed;
                this.TxtPlaySongName.Text = "Song Not Selected";
                SliderSong.Value = 0;
                StartTimeInSec = 0;
                TxtCurrentPosition.Text = "00:00";
                TxtTotalLength.Text = "00:00";
                SliderSong.Value = 0;
                SliderSong.Maximum = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method will check the time when song is running.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SongPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a worker thread, because a System.Timers.Timer without a SynchronizingObject
            // raises Elapsed on the thread pool. The counting happens here, and every control
            // update is queued to the UI thread.
            try
            {
                if (_Song == null)
                {
                    return;
                }
                // While paused the timer keeps firing but counts nothing, so a resume continues
                // from the same second.
                if (IsDragging || _musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                {
                    return;
                }
                // Example: three counted ticks after a play give 3, which the queued update shows
                // as "00:03".
                StartTimeInSec++;

                // BeginInvoke queues the update without waiting. _Song is checked again inside
                // because a stop may clear it before the queued action runs.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_Song != null)
                    {
                        TimeSpan time = TimeSpan.FromSeconds(StartTimeInSec);
                        TxtCurrentPosition.Text = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                        // Setting the slider also raises SliderSong_ValueChanged, which writes the
                        // same position text.
                        SliderSong.Value = StartTimeInSec;
                        // End of track is found once the counter reaches the whole-second length,
                        // which is truncated. Example: a 183.7 s file gives 183, so the action
                        // fires on the 183rd tick, or on the first tick past it.
                        if (StartTimeInSec >= _Song.SongLengthInSec)
                        {
                            // With auto-play, BtnNextSong_Click stops, waits a second and plays
                            // the next entry. Its StopSong stops the timer, so no ticks arrive
                            // during that wait. Without auto-play the song is simply stopped.
                            if (config.SongAutoPlay)
                            {
                                BtnNextSong_Click(sender, null);
                            }
                            else
                            {
                                BtnListStop_Click(sender, null);
                            }

                        }
                    }
                }));

            }

            catch (Exception)
            {
            }
        }

        private void DisposeTimer()
        {
            // Stops the timer, detaches the Elapsed handler and disposes it, so no further ticks
            // reach this control.
            try
            {
                if (this._SongPlayTimer != null)
                {
                    this._SongPlayTimer.Stop();
                    this._SongPlayTimer.Elapsed -= this._SongPlayTimer_Elapsed;
                    this._SongPlayTimer.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the Song and resets some Controles
        /// </summary>
        public void StopSong(bool shouldDisposePlayer)
        {
            // Resets the position, counter and buttons, stops the player when it is not stopped
            // already, clears _Song and stops the timer. CurrentSongIndex is kept, so next and
            // previous still work relative to the last song.
            try
            {
                //Set the controls
                SliderSong.Value = 0;
                StartTimeInSec = 0;

                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;

                //Stop the player
                if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }

                //Clear
                if (_Song != null)
                {
                    _Song.IsPlaying = 0;
                    // With _Song null, the timer handler, SliderSong_ValueChanged and
                    // BtnPlay_Click all do nothing until a song is opened again.
                    _Song = null;
                }

                //Stop the SongtimePlayTimer if there is no Song playing
                _SongPlayTimer.Stop();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stop playing the current song and clear the playlist
        /// </summary>
        public void ResetPlayerList()
        {
            try
            {
                // Playback stops before the list is emptied, so no entry keeps IsPlaying set to 1.
                StopSong(false);
                this._Songs.Clear();
                UpdateStatus();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// continues to play the Song after the Song has been paused
        /// </summary>
        /// <param name="sender">the object that called this method</param>
        /// <param name="e">routed event arguments</param>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Pausing leaves the timer running, and ticks are skipped only while the player
            // reports Paused, so calling Play here is enough for counting to resume.
            try
            {
                if (_Song != null)
                {
                    _musicPlayer.Play();
                    BtnPlay.Visibility = Visibility.Collapsed;
                    BtnPause.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)  
            {
            }
        }
        /// <summary>
        /// This method will stop the audio on Versionwin when song is on close.
        /// </summary>
        private void closeWin()
        {
            // After the buttons are swapped, the pause button is collapsed, so the nested call
            // finds it hidden and returns. Unlike the other methods here, exceptions are rethrown.
            try
            {
                if (_editSongDetailsWin.BtnOriginalVersionPause.Visibility == Visibility.Visible)
                {
                    _editSongDetailsWin.BtnOriginalVersionPlay.Visibility = Visibility.Visible;
                    _editSongDetailsWin.BtnOriginalVersionPause.Visibility = Visibility.Collapsed;

                    closeWin();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method will change the volumn of media player control bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Remembered so PlaySong and PlaySong2 start the next song at this level.
                volumeLavel = SliderVolume.Value;
                // Example: a slider value of 40 sets the player's volume to 40 and moves the main
                // window's slider to 40.
                if (_musicPlayer != null && _MainWin != null)
                {
                    _MainWin.SliderVolume.Value = SliderVolume.Value;
                    float volumeValue = (float)(SliderVolume.Value) / 100;
                    _musicPlayer.Volume = (int)SliderVolume.Value;
                }
            }
            catch (Exception)
            {
            }
        }

        public void UpdateSliderVolume(int volume, double sliderValue)
        {
            // Lets outside callers set the slider and the player together. Setting the slider
            // raises SliderVolume_ValueChanged, which applies the slider's integer value first;
            // the assignment below then replaces it with the volume argument.
            try
            {
                SliderVolume.Value = sliderValue;
                volumeLavel = sliderValue;
                if (_musicPlayer != null)
                {
                    _musicPlayer.Volume = volume;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will play the next Song from current song when click on Nextbutton in MediaBar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnNextSong_Click(object sender, RoutedEventArgs e)
        {

            // Stops the current track, then waits a second without blocking the UI thread before
            // moving on. Because the method is async void, the try block also covers anything
            // thrown after the await.
            try
            {
                StopSong(false);
                await Task.Delay(TimeSpan.FromSeconds(1));
                var songList = _Songs;
                if (songList != null)
                {
                    if (songList.Count >= 0)
                    {
                        // Example: with 3 songs and CurrentSongIndex 2, the next index is 3, which
                        // is past the last index 2, so the album view's stop runs instead of a
                        // play.
                        int nextSongIndex = CurrentSongIndex + 1;
                        if (nextSongIndex >= 0 && nextSongIndex <= (songList.Count - 1))
                        {
                            CurrentSongIndex = nextSongIndex;
                            VersionData nextListSong = _Songs[CurrentSongIndex];
                            // _Song is set before PlaySong is called, but the player is stopped,
                            // so PlaySong's paused and playing checks do not fire and the song is
                            // opened.
                            _Song = nextListSong;
                            PlaySong(_Song);
                            return;
                        }
                        else
                        {

                            this._MainWin.AlbumView.BtnAlbumStop_Click(null, null);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        ListBox GetListBox()
        {
            // Looks up an element named songListBox in the parent's name scope. It returns null
            // when the parent is not a FrameworkElement or has no such name.
            FrameworkElement fe = Parent as FrameworkElement;
            if (fe != null)
            {
                return fe.FindName("songListBox") as ListBox;
            }
            return null;
        }
        /// <summary>
        /// This method will play the Before song from current song when click on BeforButton in MediaBar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnPreviousSong_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors BtnNextSong_Click one step back. Example: at index 0 the previous index is
            // -1, so the song stays stopped and nothing else plays.
            try
            {
                StopSong(false);
                await Task.Delay(TimeSpan.FromSeconds(1));
                var songList = _Songs;
                if (songList != null)
                {
                    if (songList.Count >= 0)
                    {
                        var prevSongIndex = CurrentSongIndex - 1;
                        if (prevSongIndex >= 0 && prevSongIndex <= (songList.Count - 1))
                        {
                            CurrentSongIndex = prevSongIndex;
                            VersionData prevSong = _Songs[CurrentSongIndex];
                            _Song = prevSong;
                            PlaySong(_Song);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will update the state of each buton within the media player bar.
        /// </summary>
        private void UpdateControlsState()
        {
            try
            {
                // The index is -1 when _Song is null or not in the list. Previous is enabled only
                // above 0, and next only while index + 1 is below Count. Example: with 3 songs and
                // no current song, -1 + 1 = 0, so next is enabled.
                int index = 0;
                var itemsSource = _Songs;
                if (itemsSource != null)
                {
                    index = _Songs.IndexOf(_Song);
                }

                var numberOfSongs = itemsSource.Count;
                if (index > 0)
                {
                    BtnPreviousSong.IsEnabled = true;
                }
                else
                {
                    BtnPreviousSong.IsEnabled = false;
                }

                if (itemsSource != null)
                {
                    index++;
                }

                if (index >= 0 && index < itemsSource.Count)
                {
                    BtnNextSong.IsEnabled = true;
                }
                else
                {
                    BtnNextSong.IsEnabled = false;
                }

                // The sliders need both a playlist and an open song. The play button needs only a
                // non-empty playlist.
                if (numberOfSongs > 0 && _Song != null)
                {
                    SliderVolume.IsEnabled = true;
                    SliderSong.IsEnabled = true;
                }
                else
                {
                    SliderVolume.IsEnabled = false;
                    SliderSong.IsEnabled = false;
                }

                if (numberOfSongs > 0)
                {
                    BtnPlay.IsEnabled = true;
                }
                else
                {
                    BtnPlay.IsEnabled = false;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will pause the player.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer keeps running; its ticks are skipped while the player reports Paused.
                _musicPlayer.Pause();
                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method will start to play when user drag the till thumb.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Also seeks when the user clicks the track without dragging the thumb. The null
            // arguments are harmless because the drag handler reads neither one.
            SliderSong_DragCompleted(null, null);
        }
        private async void ListRecentSongs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also raised when PlaySong or PlaySong2 sets SelectedIndex to a different index. When
            // the player is not stopped, it stops the player and runs the second handler before
            // playing the selected item.
            if (ListRecentSongs.SelectedItem != null)
            {
                // Get the selected VersionData object
                VersionData selectedSong = ListRecentSongs.SelectedItem as VersionData;

                if (selectedSong != null)
                {
                    if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                    {
                        await StopSong2(true);
                        ListRecentSongs_SelectionChanged2(sender, e);
                    }
                    await PlaySong2(selectedSong);
                }

            }

        }

        private async void ListRecentSongs_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if (ListRecentSongs.SelectedItem != null)
            {
                // Get the selected VersionData object
                VersionData selectedSong = ListRecentSongs.SelectedItem as VersionData;

                if (selectedSong!= null)
                {
                    if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                    {
                        await StopSong2(true);
                    }
                    await PlaySong2(selectedSong);
                }

            }
        }


        public async Task<bool> StopSong2(bool shouldDisposePlayer)
        {
            // Stops playback and resets the bar like StopSong, but keeps _Song set. There is no
            // await in the method, so it runs to completion before the returned task is handed
            // back. It returns true only when every step succeeded.
            bool stopsonginsidetask = false;
            try
            {
                //Set the controls
                SliderSong.Value = 0;
                StartTimeInSec = 0;


                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;

                //Stop the player
                if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }
                //Clear
                if (_Song != null)
                {
                    _Song.IsPlaying = 0;
                }

                //Stop the SongtimePlayTimer if there is no Song playing
                _SongPlayTimer.Stop();
                stopsonginsidetask = true;
            }

            catch (Exception)
            {
            }
            return stopsonginsidetask;
        }
        public async Task<bool> PlaySong2(VersionData song)
        {
            bool playsonginsidetask = false;
            try
            {

                // Any paused track is resumed and the call ends with false, whichever song was
                // passed in.
                if (_musicPlayer != null && _musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                {
                    _musicPlayer.Resume();
                    BtnPlay.Visibility = Visibility.Collapsed;
                    BtnPause.Visibility = Visibility.Visible;
                    return false;
                }

                // output device is not available
                if (_MMDevice == null)
                {
                    SelectOutputDevice();
                    return playsonginsidetask;
                }
                LoadSoundOutDevice();
                //Reset the timepassed
                StartTimeInSec = 0;
                // StopSong clears _Song and stops the timer before the new song is assigned below.
                StopSong(true);
                //Set the currentsong and the index
                _Song = song;
                int indexOf = 0;
                if (this._Songs != null)
                {
                    indexOf = this._Songs.IndexOf(song);
                    // Setting the same index again raises no selection change; a different index
                    // raises ListRecentSongs_SelectionChanged.
                    this.ListRecentSongs.SelectedIndex = indexOf;
                }



                //Set the Current Song Index
                this.CurrentSongIndex = indexOf;
                UpdateControlsState();

                // Load the Song and play it
                if (this._Song != null)
                {

                    BtnPlay.Visibility = Visibility.Collapsed;
                    BtnPause.Visibility = Visibility.Visible;
                    this.TxtPlaySongName.Text = this._Song.FileName;
                    this.TxtPlaySongName.ToolTip = this._Song.FileName;
                    this._Song.IsPlaying = 1;

                    _musicPlayer.Open(this._Song.FilePath, _MMDevice);
                    _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                    _musicPlayer.Volume = (int)volumeLavel;
                    // Like PlaySong, this path applies the remembered volumeLavel.
                    _musicPlayer.Play();
                    TxtCurrentPosition.Text = "00:00";
                    // Length is read after Play here. The slider and counter then start from 0, as
                    // in PlaySong.
                    TimeSpan songLength = _musicPlayer.Length;
                    _Song.SongLengthInSec = (int)songLength.TotalSeconds;
                    TxtTotalLength.Text = songLength.Minutes.ToString("00") + ":" + songLength.Seconds.ToString("00");

                    SliderSong.Value = 0;
                    SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;

                    _SongPlayTimer.Start();
                    playsonginsidetask = true;
                }
            }
            catch (Exception)
            {
            }
            return playsonginsidetask;
        }

        /// <summary>
        /// This method will play the selected song from grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        public void BtnListPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's play button has that row's VersionData as its DataContext.
                if (sender is Button button)
                {
                    // The data context of the clicked button is the song of the row
                    VersionData song = button.DataContext as VersionData;
                    if (song != null)
                    {
                        // Clicking the row of the song that is playing pauses it. Any other click
                        // stops the current track and plays the row's song; because StopSong
                        // clears _Song, a paused row starts again from the beginning rather than
                        // resuming.
                        if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing && _Song == song)
                        {
                            _musicPlayer.Pause();
                            BtnPlay.Visibility = Visibility.Visible;
                            BtnPause.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            StopSong(false);
                            PlaySong(song);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the song that is playing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnListStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Also used by the timer when a track ends without auto-play.
                StopSong(false);
            }
            catch (Exception)
            {
            }
        }

        private void BtnRepeatSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When registered, auto-play is turned on, saved, and the buttons swap so that
                // repeat-off is shown. When not registered, only the license dialog is shown, its
                // result is ignored and the setting stays unchanged.
                if (config.IsRegistered)
                {
                    config.SongAutoPlay = true; // on
                    if (this._MainWin.GeneralSettingsView != null)
                    {
                        this._MainWin.GeneralSettingsView.ChkAutoPlay.IsChecked = false;
                    }
                    config.SaveSettings();

                    BtnRepeatOffSong.Visibility = Visibility.Visible;
                    BtnRepeatSong.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ShowBuyLicenseNag();
                }

            }
            catch (Exception)
            {
            }
        }
        private bool ShowBuyLicenseNag()
        {
            bool isRegistered = false;
            // Shows the buy dialog modally. If it returns true, the activation dialog follows, and
            // the result is true only when that also returns true. It does not change
            // config.IsRegistered itself.
            try
            {
                if (!config.IsRegistered)
                {
                    BuyLicenseWin buyLicenseWin = new BuyLicenseWin();
                    var dialog = buyLicenseWin.ShowDialog();
                    if (dialog.Value)
                    {
                        var activationWin = new ActivationWin();
                        var activated = activationWin.ShowDialog();
                        if (activated.Value)
                        {
                            isRegistered = true;
                        }
                    }
                }
                else
                {
                    isRegistered = true;
                }
            }
            catch (Exception)
            {
            }
            return isRegistered;
        }

        private void BtnRepeatOffSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Turns auto-play off, saves it and shows the repeat-on button.
                // UpdateAutoPlayButtonState also calls this with null arguments, which are not
                // read.
                config.SongAutoPlay = false; // off
                if (this._MainWin != null && this._MainWin.GeneralSettingsView != null)
                {
                    this._MainWin.GeneralSettingsView.ChkAutoPlay.IsChecked = true;
                }
                config.SaveSettings();

                BtnRepeatOffSong.Visibility = Visibility.Collapsed;
                BtnRepeatSong.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        private void BtnAudioSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches the main window to its settings view, where the audio options live.
                this._MainWin.SwitchToView(NavOptions.SettingsView);
            }
            catch (Exception)
            {
            }
        }

        private void ChkAutoPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When registered, the checkbox state is stored, with an indeterminate state
                // counted as off, and saved. When not registered, the box is unchecked after the
                // license dialog whatever its result, so even after activating the user must click
                // it again.
                if (config.IsRegistered)
                {
                    config.SongAutoPlay = ChkAutoPlay.IsChecked ?? false;
                    config.SaveSettings();
                }
                else
                {
                    ShowBuyLicenseNag();
                    ChkAutoPlay.IsChecked = false;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
