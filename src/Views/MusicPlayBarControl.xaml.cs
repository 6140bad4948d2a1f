using CSCore;
using CSCore.CoreAudioAPI;
using MusicApp.Models;
using MusicApp.Models.VersionModel;
using MusicApp.Views.NagViews;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;

namespace MusicApp.Views
{
    public partial class MusicPlayBarControl : UserControl
    {
        Configuration config = Configuration.GetInstance;
        public ObservableCollection<MusicFileData> _Songs;
        MainWindow _MainWin;
        object _Song;
        MusicPlayer _musicPlayer = new MusicPlayer();
        /// <summary>
        /// One-second tick that drives the position display and end-of-song detection.
        /// </summary>
        Timer _SongPlayTimer;
        /// <summary>
        /// Whole seconds played in the current song. It is counted by the timer and reset on stop
        /// and on seek.
        /// </summary>
        int StartTimeInSec;
        /// <summary>
        /// Position of the current song in _Songs, or -1 when it is not in the list.
        /// </summary>
        int CurrentSongIndex;
        MMDevice _MMDevice = null;
        EditSongDetailsWin _editSongDetailsWin;
        double volumeLavel = 100;
        private bool IsDragging;
        public MusicPlayBarControl()
        {
            InitializeComponent();
            InitializeSettings();
        }

        MainWindow getMainWin()
        {
            return Application.Current.MainWindow as MainWindow;
        }


        #region "Player Method"

        private void InitializeSettings()
        {
            try
            {
                _MainWin = getMainWin();

                // Handle volume and slider value changes
                SliderVolume.ValueChanged += SliderVolume_ValueChanged;
                SliderSong.ValueChanged += SliderSong_ValueChanged;

                // Initialize collections and UI
                _Songs = new ObservableCollection<MusicFileData>();
                ListRecentSongs.ItemsSource = _Songs;
                SliderVolume.Value = 100;

                // Initialize the song play timer
                _SongPlayTimer = new Timer();
                _SongPlayTimer.Elapsed += _SongPlayTimer_Elapsed;
                // A one-second interval matches the one-second steps of StartTimeInSec.
                _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                _SongPlayTimer.AutoReset = true;

                // Update status and AutoPlay button
                UpdateStatus();
                UpdateAutoPlayButtonState();

                // Check if any setting has SongAutoPlay enabled
                bool autoPlayEnabled = config._SqliteManager.GetsettingDataFromDB().Any(x => x.SongAutoPlay);
                ChkAutoPlay.IsChecked = autoPlayEnabled;
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSoundOutDevice()
        {
            try
            {
                // Enumerate audio output devices
                var devices = CSCore.CoreAudioAPI.MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active);

                // Check if devices are available
                if (!devices.Any())
                {
                    // No output devices available
                    return;
                }

                // If the default speaker is set, search and set the corresponding device
                if (!string.IsNullOrEmpty(config.DefaultSpeaker))
                {
                    // Search for the device matching the default speaker name
                    var selectedDevice = devices.FirstOrDefault(i => i.FriendlyName == config.DefaultSpeaker);

                    // If the device is found, assign it to the MMDevice property
                    if (selectedDevice != null)
                    {
                       // Log or handle the selection of the audio device
                        LogWriter.Log("audio device", selectedDevice.FriendlyName);
                        _MMDevice = selectedDevice;
                    }
                }
                else
                {
                    // If no default device is set, load output and input devices from the config
                    config.LoadOutputDevices();
                    config.LoadInputDevices();
                }
            }
            catch (Exception ex)
            {
                // Handle any other exceptions
            }
        }


        void SelectOutputDevice()
        {
            try
            {
                if (_MMDevice == null)
                {
                    // Load available output and input devices
                    config.LoadOutputDevices();
                    config.LoadInputDevices();

                    // Show a user message to select an audio output device
                    _MainWin = getMainWin();
                    // The prompt is shown only when no output device has been resolved.
                    _MainWin.ShowMsgToSelectAudioOutputDevice();
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        void UpdateAutoPlayButtonState()
        {
            try
            {
                // Check if the user has a registered license
                if (config.IsRegistered)
                {
                    // Safely retrieve user settings from the database
                    var settings = config._SqliteManager.GetsettingDataFromDB();
                    if (settings != null && settings.Any())
                    {
                        // Get the AutoPlay setting from the first configuration
                        bool autoPlay = settings.First().SongAutoPlay;
                        config.SongAutoPlay = autoPlay;
                    }
                }
                else
                {
                    // If the user is not registered, disable AutoPlay by clicking the repeat-off button
                    BtnRepeatOffSong_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }


        #endregion

        #region "Song Play/Pause/Next/previous Method/Events"

        private void SliderSong_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // Mark that dragging has started
                IsDragging = true;
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void SliderSong_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Calculate the new position based on the slider value
                var newPosition = SliderSong.Value / SliderSong.Maximum;

                // Calculate the corresponding time for the new position
                var newTime = TimeSpan.FromMilliseconds(_musicPlayer.Length.TotalMilliseconds * newPosition);

                // Set the music player to the new position
                _musicPlayer.Position = newTime;

                // Update the start time in seconds based on the new slider value
                StartTimeInSec = (int)SliderSong.Value;

                // Mark that dragging has ended
                IsDragging = false;
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        public void UpdateSongList(IEnumerable<object> songList)
        {
            try
            {
                // The list is replaced, not merged. Entries that are not MusicFileData are
                // dropped.
                _Songs.Clear();

                // Add only valid songs to the collection
                if (songList != null)
                {
                    foreach (var song in songList)
                    {
                        if (song is MusicFileData musicFileData)
                        {
                            _Songs.Add(musicFileData);
                        }
                    }
                }
                UpdateStatus();
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }


        public bool PlayAlbum(IEnumerable<int> albumSongIds)
        {
            bool play = false;
            try
            {
                _Songs.Clear();

                // Only proceed if albumSongIds is not null
                if (albumSongIds != null)
                {
                    // Add valid songs to the collection based on their IDs
                    foreach (var item in albumSongIds)
                    {
                        // IDs with no matching catalogue song are skipped, and the order of the
                        // remaining IDs is kept.
                        var song = config._Songs.FirstOrDefault(i => i.SongId == item);
                        if (song != null)
                        {
                            _Songs.Add(song);
                        }
                    }

                    // Play the first song if any songs were added
                    if (_Songs != null && _Songs.Count > 0)
                    {
                        play = PlaySong(_Songs.First());
                    }
                }
                UpdateStatus();
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }

            return play;
        }

        void UpdateStatus()
        {
            try
            {
                // If there are songs, show the song list; otherwise, show the "No songs found" view.
                if (_Songs.Count > 0)
                {
                    // Show song list
                    GridNoSongFound.Visibility = Visibility.Collapsed;
                    ListRecentSongs.Visibility = Visibility.Visible;
                }
                else
                {
                    // Show "No songs found" message
                    GridNoSongFound.Visibility = Visibility.Visible;
                    ListRecentSongs.Visibility = Visibility.Collapsed;

                    // Reset the song name display and update controls' state
                    TxtPlaySongName.Text = "...";
                    // An empty list also refreshes the buttons, which disables Play, seek and
                    // volume.
                    UpdateControlsState();
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }


        public bool PlaySong(object song)
        {
            try
            {
                LoadSoundOutDevice();

                // Without a resolved output device nothing is opened. The user is prompted and the
                // device list is read again, but this call still returns false.
                if (_musicPlayer == null || _MMDevice == null)
                {
                    SelectOutputDevice();
                    LoadSoundOutDevice();
                }
                else
                {
                    // If a different song is already playing, stop it
                    if (_Song != null && _musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                    {
                        if (_Song == song)
                        {
                            // Resume playback if it is the same song
                            _musicPlayer.Resume();
                            BtnPlay.Visibility = Visibility.Collapsed;
                            BtnPause.Visibility = Visibility.Visible;
                            _SongPlayTimer.Start();
                            return true;
                        }
                        else
                        {
                            StopSong(false); // Stop the current song
                        }
                    }

                    // Check if the same song is already playing
                    if (_Song != null && _musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing)
                    {
                        // Reference comparison: asking to play the object that is already playing
                        // returns false and does not restart it.
                        if (_Song != song)
                        {
                            StopSong(false); // Stop the previous song if it's different
                        }
                        else
                        {
                            return false; // Return false if it's the same song, so no need to restart
                        }
                    }

                    // Set the new song to be played
                    _Song = song;

                    // Find the current song's index in the list
                    int index = -1;
                    if (_Songs != null)
                    {
                        // When playback starts from lyrics, the list lookup is skipped, so index
                        // stays -1 and no list row is selected.
                        if (!config.PlayfromLyrics)
                        {
                            if (song is MusicFileData)
                            {
                                index = _Songs.IndexOf((MusicFileData)song);
                            }

                            if (index != -1)
                            {
                                ListRecentSongs.SelectedIndex = index;

                                if (config.Albumbplay)
                                {
                                    // The album view's list is assumed to hold songs in the same
                                    // order as _Songs, since the same index is applied to both.
                                    _MainWin.AlbumView.ListSongs.SelectedIndex = index;
                                }
                            }
                        }
                    }

                    // Update the current song index
                    CurrentSongIndex = index;

                    // Update control states
                    UpdateControlsState();

                    // Play the song
                    if (_Song != null)
                    {
                        string filePath = null;

                        if (song is MusicFileData musicFileData)
                        {
                            filePath = musicFileData.FilePath;
                        }
                        else if (song is VersionData versionData)
                        {
                            filePath = versionData.FilePath;
                        }

                        // Validate file path
                        if (string.IsNullOrEmpty(filePath))
                        {
                            // A VersionData or MusicFileData without a path, or an object of any
                            // other type, ends here with false after _Song and the selection have
                            // already been updated.
                            return false; // Return false if the file path is invalid
                        }

                        _musicPlayer.Open(filePath, _MMDevice);
                        _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                        _musicPlayer.Volume = 100;

                        // Update UI for play/pause
                        BtnPlay.Visibility = Visibility.Collapsed;
                        BtnPause.Visibility = Visibility.Visible;

                        // Update song title and play state
                        string songName = song is MusicFileData
                            ? ((MusicFileData)song).FileName
                            : ((VersionData)song).FileName;
                        TxtPlaySongName.Text = songName;
                        TxtPlaySongName.ToolTip = songName;

                        // Set the song as playing
                        if (song is MusicFileData)
                            ((MusicFileData)song).IsPlaying = 1;
                        else if (song is VersionData)
                            ((VersionData)song).IsPlaying = 1;

                        // Set playback position and song length
                        TxtCurrentPosition.Text = "00:00";
                        var songLength = _musicPlayer.Length;
                        var songLengthInSec = (int)songLength.TotalSeconds;

                        if (song is MusicFileData)
                            ((MusicFileData)song).SongLengthInSec = songLengthInSec;
                        else if (song is VersionData)
                            ((VersionData)song).SongLengthInSec = songLengthInSec;

                        // Shown as minutes and seconds of the TimeSpan, so a 185 s song reads
                        // 03:05.
                        TxtTotalLength.Text = $"{songLength.Minutes:00}:{songLength.Seconds:00}";

                        // Set volume and playback slider values
                        SliderVolume.Value = volumeLavel;
                        _musicPlayer.Volume = (int)volumeLavel;
                        SliderSong.Value = 0;
                        // The slider range is in seconds so that it shares units with
                        // StartTimeInSec, which the timer writes straight into SliderSong.Value.
                        SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;

                        // Start playback
                        _musicPlayer.Play();
                        _SongPlayTimer.Start();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }

            return false; // Return false if playback was not successful
        }

        private void _musicPlayer_PlaybackStopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            try
            {
                // If an exception occurred during playback, stop the song
                if (e.Exception != null)  // Check if there was an error during playback
                {
                    StopSong(false);  // Handle the stop of the song
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (_Song != null)
                {
                    // Convert the slider value (in seconds) to a TimeSpan
                    var currentTime = TimeSpan.FromSeconds(SliderSong.Value);

                    // Update the current position text on the UI with the formatted time
                    TxtCurrentPosition.Text = currentTime.Minutes.ToString("00") + ":" + currentTime.Seconds.ToString("00");
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        public void Closesong(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop the song and clean up the playback resources
                _musicPlayer.CleanupPlayback();
                // The position stops with it, so it neither advances nor starts the next song.
                _SongPlayTimer.Stop();

                // Reset UI to default state
                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;

                // Clear the selected version song, if any
                if (config.SelectedVersionSong != null)
                {
                    // A pending version selection is dropped along with the closed song.
                    config.SelectedVersionSong = null;
                }

                // Reset song information in the UI
                TxtPlaySongName.Text = "Song Not Selected";
                // The position display and range go back to zero, so no seek is possible until a
                // new song is opened.
                SliderSong.Value = 0;
                StartTimeInSec = 0;
                TxtCurrentPosition.Text = "00:00";
                TxtTotalLength.Text = "00:00";

                // Reset the song slider
                SliderSong.Value = 0;
                SliderSong.Maximum = 0;

            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void _SongPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Check if the song is currently playing
                if (_Song == null)
                {
                    return;  // No song is playing
                }

                // If dragging or the song is paused, don't update the timer
                if (IsDragging || _musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                {
                    return;
                }

                // Increment the start time in seconds when the song is playing
                StartTimeInSec++;

                // Use the dispatcher to update the UI on the correct thread
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // _Song can become null between the tick and this queued delegate running, for
                    // example if StopSong2 clears it, so it is checked again on the UI thread.
                    if (_Song != null)  // Double-check that the song is still playing
                    {
                        // Format and update the current playback time
                        var currentTime = TimeSpan.FromSeconds(StartTimeInSec);
                        TxtCurrentPosition.Text = currentTime.Minutes.ToString("00") + ":" + currentTime.Seconds.ToString("00");
                        SliderSong.Value = StartTimeInSec;

                        // Check if the song has reached the end
                        if (_Song is MusicFileData musicFileData && StartTimeInSec >= musicFileData.SongLengthInSec ||
                            _Song is VersionData versionData && StartTimeInSec >= versionData.SongLengthInSec)
                        {
                            if (config.SongAutoPlay)
                            {
                                // If auto-play is enabled, trigger the next song
                                BtnNextSong_Click(sender, null);
                            }
                            else
                            {
                                // Otherwise, stop the song
                                BtnListStop_Click(sender, null);
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void DisposeTimer()
        {
            try
            {
                // Check if the timer is initialized
                if (_SongPlayTimer != null)
                {
                    // Stop the timer to prevent further events from being triggered
                    _SongPlayTimer.Stop();

                    // Ensure no more events will fire before disposal
                    _SongPlayTimer.Elapsed -= _SongPlayTimer_Elapsed;

                    // Dispose of the timer to release system resources
                    _SongPlayTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }

        }

        public void StopSong(bool shouldDisposePlayer)
        {
            try
            {
                // Reset slider and timer
                SliderSong.Value = 0;
                StartTimeInSec = 0;

                // Update play/pause buttons
                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;

                // Reset original multitrack button state if not needed
                if (!shouldDisposePlayer && config.IsOriginalPlay)
                {
                    config.IsOriginalPlay = false;
                }

                // Stop the playback only if it's currently running
                if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }

                // Update the song's play status
                if (_Song != null)
                {
                    if (_Song is MusicFileData musicFileData)
                    {
                        musicFileData.IsPlaying = 0;
                    }

                    if (_Song is VersionData versionData)
                    {
                        versionData.IsPlaying = 0;
                    }
                }

                // Stop the timer
                _SongPlayTimer.Stop();
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        public void ResetPlayerList()
        {
            try
            {
                // Stop the currently playing song
                StopSong(false);

                // Clear the song list
                _Songs.Clear();

                // Update the status
                UpdateStatus();

            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }


        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Song != null)
                {
                    // Play the selected song
                    PlaySong(_Song);

                    // Update button visibility to the play/pause state
                    BtnPlay.Visibility = Visibility.Collapsed;
                    BtnPause.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void closeWin()
        {
            try
            {
                // Check if the pause button is visible, change to play button state
                if (_editSongDetailsWin.BtnOriginalVersionPause.Visibility == Visibility.Visible)
                {
                    _editSongDetailsWin.BtnOriginalVersionPlay.Visibility = Visibility.Visible;
                    _editSongDetailsWin.BtnOriginalVersionPause.Visibility = Visibility.Collapsed;

                    // Called again only once the buttons are switched, so it returns at once
                    closeWin();
                }
            }
            catch (Exception ex)
            {
                // Handle any unexpected exceptions
                throw;
            }
        }

        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Check if the music player and main window are available
                if (_musicPlayer != null && _MainWin != null)
                {
                    // Update the volume of the music player and the main window slider
                    _MainWin.SliderVolume.Value = SliderVolume.Value;

                    // Calculate volume as a fraction and update the music player's volume control
                    var volume = (float)SliderVolume.Value / 100;
                    _musicPlayer.Volume = (int)SliderVolume.Value;
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        public void UpdateSliderVolume(int volume, double sliderValue)
        {
            try
            {
                // Set the slider value for volume
                SliderVolume.Value = sliderValue;

                // Update the volume level and the music player's volume
                volumeLavel = sliderValue;

                // Update the music player’s volume if it is available
                if (_musicPlayer != null)
                {
                    // The player volume and the slider position are passed separately, so the
                    // caller decides how one maps to the other.
                    _musicPlayer.Volume = volume;
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private async void BtnNextSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop the current song
                StopSong(false);

                // Wait for 1 second before playing the next song
                await Task.Delay(TimeSpan.FromSeconds(1));

                // Retrieve the songs from the configuration
                var songs = _Songs;
                if (songs != null && songs.Count >= 0)
                {
                    // Ensure the song index is within bounds
                    int nextSongIndex = CurrentSongIndex + 1;
                    // Moves forward only while a song follows. Past the last song, album playback
                    // is stopped through the album view.
                    if (nextSongIndex >= 0 && nextSongIndex <= songs.Count - 1)
                    {
                        // Set the current song index to the next one
                        CurrentSongIndex = nextSongIndex;
                        var songData = _Songs[CurrentSongIndex];
                        _Song = songData;

                        // Play the next song
                        PlaySong(_Song);
                    }
                    else
                    {
                        // No more songs to play, stop the album playback
                        _MainWin.AlbumView.BtnAlbumStop_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private ListBox GetListBox()
        {
            // Check if the parent of the current control is a FrameworkElement
            if (this.Parent is FrameworkElement parentElement)
            {
                // Attempt to find the "songListBox" element by name within the parent
                return parentElement.FindName("songListBox") as ListBox;
            }

            // If not a FrameworkElement or the ListBox is not found, return null
            return null;
        }

        private async void BtnPreviousSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop the current song
                StopSong(false);

                // Wait for 1 second before playing the previous song
                await Task.Delay(TimeSpan.FromSeconds(1));

                // Retrieve the songs from the configuration
                var songs = _Songs;
                if (songs != null && songs.Count >= 0)
                {
                    // Calculate the previous song index
                    int previousSongIndex = CurrentSongIndex - 1;

                    // Ensure the previous song index is within bounds
                    if (previousSongIndex >= 0 && previousSongIndex <= songs.Count - 1)
                    {
                        CurrentSongIndex = previousSongIndex;  // Update current song index

                        // Play the selected song
                        var songData = _Songs[CurrentSongIndex];
                        _Song = songData;

                        // Play the previous song
                        PlaySong(_Song);
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void UpdateControlsState()
        {
            try
            {
                var songs = _Songs;
                int songCount = 0;
                int songIndex = 0;

                if (_Songs != null)
                {
                    if (_Song is MusicFileData currentSong)
                    {
                        // Only MusicFileData is looked up. For a VersionData, or a song not in the
                        // list, songIndex stays 0 or becomes -1, and in both cases Previous is
                        // disabled.
                        songIndex = _Songs.IndexOf(currentSong);
                    }
                }

                songCount = (songs.Count);

                BtnPreviousSong.IsEnabled = songIndex > 0;

                if (songs != null)
                {
                    // Enable Next button if there are more songs after the current song
                    songIndex++;

                }

                // songIndex now points at the following song. For the last song in a list of 3
                // (index 2) it becomes 3, so Next is disabled.
                BtnNextSong.IsEnabled = songIndex >= 0 && songIndex < songs.Count;

                // If the song player is doing a multitrack or current song is part of version data, don't allow skipping
                if (config.SelectedVersionSong != null || config.IsOriginalPlay)
                {
                    BtnNextSong.IsEnabled = false;
                }

                // Enable song player controls based on song count and current song type (MusicFileData or VersionData)
                bool enableControls = (songCount > 0 && (_Song is MusicFileData || _Song is VersionData));

                SliderVolume.IsEnabled = enableControls;
                SliderSong.IsEnabled = enableControls;
                BtnPlay.IsEnabled = songCount > 0;
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        public void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pause the current playback
                _musicPlayer.Pause();

                // Set IsOriginalPlay to false since playback is paused
                config.IsOriginalPlay = false;

                // Update play and pause buttons visibility
                BtnPlay.Visibility = Visibility.Visible;
                // The row is marked not playing while paused, and IsOriginalPlay is cleared so
                // that the next play is treated as a plain one.
                BtnPause.Visibility = Visibility.Collapsed;

                // Mark the song as paused by setting IsPlaying to 0
                if (_Song is MusicFileData musicFile)
                {
                    musicFile.IsPlaying = 0;
                }
                if (_Song is VersionData versionData)
                {
                    versionData.IsPlaying = 0;
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        #endregion


        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse on the track, not only ending a thumb drag, also seeks to the
            // slider's current value.
            SliderSong_DragCompleted(null, null);
        }

        private async void ListRecentSongs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListRecentSongs.SelectedItem != null)
            {
                var selectedSong = ListRecentSongs.SelectedItem as MusicFileData;
                if (selectedSong != null)
                {
                    if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                    {
                        // When something is playing, it is stopped and the second handler runs the
                        // same select-and-play sequence; the selected song is then played again
                        // below.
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
                var selectedSong = ListRecentSongs.SelectedItem as MusicFileData;
                if (selectedSong != null)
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
            bool stop = false;
            try
            {
                // Reset slider and timer
                SliderSong.Value = 0;
                StartTimeInSec = 0;

                // Update play/pause buttons
                BtnPlay.Visibility = Visibility.Visible;
                BtnPause.Visibility = Visibility.Collapsed;

                // Stop the playback
                if (_musicPlayer.PlaybackState != CSCore.SoundOut.PlaybackState.Stopped)
                {
                    _musicPlayer.Stop();
                }

                // Reset song play status
                if (_Song != null)
                {
                    if (_Song is MusicFileData musicFileData)
                    {
                        musicFileData.IsPlaying = 0;
                    }

                    if (_Song is VersionData versionData)
                    {
                        versionData.IsPlaying = 0;
                    }

                    // Clear current song
                    _Song = null;
                }

                // Stop the timer
                _SongPlayTimer.Stop();
                stop = true;
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
            return stop;
        }

        public async Task<bool> PlaySong2(object song)
        {
            bool play = false;
            try
            {
                LoadSoundOutDevice();

                if (_musicPlayer != null)
                {
                    // Any paused player is resumed, whatever song was passed in, and false is
                    // returned even though playback continues.
                    if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Paused)
                    {
                        _musicPlayer.Resume();
                        BtnPlay.Visibility = Visibility.Collapsed;
                        BtnPause.Visibility = Visibility.Visible;
                        return false;
                    }
                }

                if (_MMDevice == null)
                {
                    SelectOutputDevice();
                    return play;
                }

                StartTimeInSec = 0;
                // StopSong(true) stops the previous track without clearing IsOriginalPlay.
                StopSong(true);

                _Song = song;

                // Index defaults to 0, so a VersionData, which is never looked up in _Songs,
                // selects the first list row.
                int index = 0;
                if (_Songs != null)
                {
                    if (song is MusicFileData)
                    {
                        index = _Songs.IndexOf((MusicFileData)song);
                    }

                    // Update the selected song in the list
                    ListRecentSongs.SelectedIndex = index;
                }

                CurrentSongIndex = index;

                // Update control states
                UpdateControlsState();

                if (_Song != null)
                {
                    BtnPlay.Visibility = Visibility.Collapsed;
                    BtnPause.Visibility = Visibility.Visible;
                    TxtPlaySongName.Text = (song as MusicFileData) != null
                        ? ((MusicFileData)song).FileName
                        : ((VersionData)song).FileName;
                    TxtPlaySongName.ToolTip = (song as MusicFileData) != null
                        ? ((MusicFileData)song).FileName
                        : ((VersionData)song).FileName;

                    if (song is MusicFileData)
                    {
                        ((MusicFileData)song).IsPlaying = 1;
                    }
                    else if (song is VersionData)
                    {
                        ((VersionData)song).IsPlaying = 1;
                    }

                    // The path is taken from MusicFileData, and otherwise the song is cast to
                    // VersionData.
                    _musicPlayer.Open(song is MusicFileData
                        ? ((MusicFileData)song).FilePath
                        : ((VersionData)song).FilePath, _MMDevice);

                    // Attach event handler
                    _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;
                    _musicPlayer.Volume = (int)volumeLavel;
                    _musicPlayer.Play();
                    TxtCurrentPosition.Text = "00:00";

                    var lengthSong = _musicPlayer.Length;

                    // The length is stored on the song so that the timer tick can detect the end.
                    if (song is MusicFileData)
                    {
                        ((MusicFileData)song).SongLengthInSec = (int)lengthSong.TotalSeconds;
                    }
                    else
                    {
                        ((VersionData)song).SongLengthInSec = (int)lengthSong.TotalSeconds;
                    }

                    TxtTotalLength.Text = lengthSong.Minutes.ToString("00") + ":" + lengthSong.Seconds.ToString("00");

                    SliderSong.Value = 0;
                    SliderSong.Maximum = _musicPlayer.Length.TotalSeconds;
                    _SongPlayTimer.Start();
                    play = true;
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
            return play;
        }

        #region "Button Events"

        public void BtnListPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Adjust UI visibility if a multitrack or version song is playing
                if (config.IsOriginalPlay || config.SelectedVersionSong != null)
                {
                    // Only a sender other than the bar's own BtnListPlay hides the list and
                    // auto-play check box, so the bar shows the single recording.
                    if (sender is Button button && button.Name != "BtnListPlay")
                    {
                        GridNoSongFound.Visibility = Visibility.Visible;
                        ListRecentSongs.Visibility = Visibility.Collapsed;
                        ChkAutoPlay.Visibility = Visibility.Collapsed;
                        BtnNextSong.IsEnabled = false;
                    }
                }

                // Handle playback from the list
                if (sender is Button listButton)
                {
                    // A button whose DataContext is a list row toggles that row: pause if it is
                    // the song playing, otherwise restart with it.
                    var song = listButton.DataContext as MusicFileData;
                    if (song != null)
                    {
                        // Pause if the same song is playing, otherwise restart with the selected song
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
                        return;
                    }
                }

                // Handle playback based on various play configurations
                if (config.PlayfromLyrics || config.IsOriginalPlay)
                {
                    // Play the selected song from lyrics or original version
                    if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing && _Song == (config.SelectedSong))
                    {
                        _musicPlayer.Pause();
                        BtnPlay.Visibility = Visibility.Visible;
                        BtnPause.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Stop the current song and play the selected one
                        StopSong(false);
                        PlaySong((config.SelectedSong));
                        // Once PlaySong has set _Song, this re-enters PlaySong for the same
                        // object, which returns early and leaves the pause button shown.
                        BtnPlay_Click(null, null);

                        // Playing from lyrics is a one-shot request, so the flag is cleared once
                        // it has been served.
                        config.PlayfromLyrics = false;
                    }
                }
                else if (config.SelectedVersionSong != null)
                {
                    // Play the selected version song
                    if (_musicPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing && _Song == config.SelectedVersionSong)
                    {
                        _musicPlayer.Pause();
                        BtnPlay.Visibility = Visibility.Visible;
                        BtnPause.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Stop the current song and play the version song
                        StopSong(false);
                        PlaySong(config.SelectedVersionSong);
                        // The version selection is consumed once played, so a later list play does
                        // not pick it up again.
                        config.SelectedVersionSong = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void BtnListStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop the current song playback
                StopSong(false);
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void BtnRepeatSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Check if the user is registered
                if (config.IsRegistered)
                {
                    // Enable song auto-play
                    config.SongAutoPlay = true;

                    // Check the checkbox in general settings view
                    if (_MainWin.GeneralSettingsView != null)
                    {
                        _MainWin.GeneralSettingsView.ChkAutoPlay.IsChecked = true;
                    }

                    // Save the updated configuration
                    config.SaveSettings();

                    // Update button visibility
                    BtnRepeatOffSong.Visibility = Visibility.Visible;
                    BtnRepeatSong.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Show the nag dialog if the user is not registered
                    ShowBuyLicenseNag();
                }
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private bool ShowBuyLicenseNag()
        {
            bool isRegistered = false;
            try
            {
                // Check if the user is not registered
                if (!config.IsRegistered)
                {
                    // Show the buy license window
                    BuyLicenseWin buyLicenseWin = new BuyLicenseWin();
                    bool? result = buyLicenseWin.ShowDialog();

                    // If the user chooses to buy the license, show activation window
                    if (result.Value == true)
                    {
                        ActivationWin activationWin = new ActivationWin();
                        if (activationWin.ShowDialog().Value == true)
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
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
            return isRegistered;
        }

        private void BtnRepeatOffSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disable song auto-play
                config.SongAutoPlay = false;

                // Update the checkbox in general settings view
                if (_MainWin != null && _MainWin.GeneralSettingsView != null)
                {
                    _MainWin.GeneralSettingsView.ChkAutoPlay.IsChecked = false;
                }

                // Save the updated configuration
                config.SaveSettings();

                // Update button visibility
                BtnRepeatOffSong.Visibility = Visibility.Collapsed;
                BtnRepeatSong.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void BtnAudioSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.SwitchToView(NavOptions.SettingsView);
            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }

        private void ChkAutoPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Check if the user is registered
                if (config.IsRegistered)
                {
                    // Update the AutoPlay setting based on the checkbox state
                    config.SongAutoPlay = ChkAutoPlay.IsChecked.GetValueOrDefault() ? true : false;

                    // Save the updated configuration
                    config.SaveSettings();
                }
                else
                {
                    // Show the nag dialog if the user is not registered
                    ShowBuyLicenseNag();
                    // The check box is unchecked after the nag whatever the dialog's result, so
                    // auto-play is not turned on in the same click.
                    ChkAutoPlay.IsChecked = false;
                }

            }
            catch (Exception ex)
            {
                // Handle any other unexpected exceptions
            }
        }


        #endregion
    }
}
