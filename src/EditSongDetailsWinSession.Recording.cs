/*
 * Records microphone audio for a song into a temporary WAV file and manages the window's recording
 * controls, tabs, lyrics editor and dialogs. BtnRecord_Click starts a fresh capture through
 * StartRecording, which resamples the selected WASAPI device to 44.1 kHz 16-bit stereo and streams
 * it into a WaveWriter. BtnPause_Click stops capture and the one-second timer; a second record
 * click restarts the same capture and timer, so new audio is added to the same file. BtnStop_Click
 * releases the capture, writer and timer, then runs ProcessAudioFilesAsync to merge, append or
 * replace audio. The flags _IsRecording, _IsPaused and _IsStartover are shared by these handlers
 * and decide which path each one takes.
 */
using MusicApp.Converters;
using MusicApp.Models;
using MusicApp.Views.FreeVersion;
using MusicApp.Views.NagViews;
using MaterialDesignThemes.Wpf;
using NAudio.Wave;
using NAudio.Lame;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using CSCore.Codecs.WAV;
using CSCore.SoundIn;
using CSCore.Streams;
using CSCore;
using Microsoft.Win32;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWinSession.xaml
    /// </summary>
    public partial class EditSongDetailsWinSession : Window
    {
        /// <summary>
        /// Fills _OutputDevice with a placeholder entry at index 0 followed by the friendly names
        /// of all active render devices, then selects the saved default speaker, or else the first
        /// real device. For example, with devices "A" and "B" and a saved speaker "B", the list is
        /// [placeholder, A, B] and index 2 is selected. UpdateSpeakerStatus runs at the end on
        /// every path, so the record controls follow the final list.
        /// </summary>
        private void LoadOutputDevices()
        {
            try
            {
                if(_OutputDevice != null)
                {
                    _OutputDevice.Clear();
                }

                // The saved speaker is matched by exact friendly name; a renamed device is not
                // found and the first real device is used instead.
                var defaultSpeaker = config.DefaultSpeaker;

                using (var enumerator = CSCore.CoreAudioAPI.MMDeviceEnumerator.EnumerateDevices(CSCore.CoreAudioAPI.DataFlow.Render, CSCore.CoreAudioAPI.DeviceState.Active))
                {
                    // With no active devices the list stays cleared, so UpdateSpeakerStatus sees a
                    // count of 0 and disables the record controls.
                    if (!enumerator.Any())
                    {
                        UpdateSpeakerStatus();
                        LogWriter.Log("LoadOutputDevices", "No devices found.");
                        return;
                    }

                    // Index 0 is a placeholder, so real devices start at index 1; the selection
                    // fallback below relies on this offset.
                    _OutputDevice.Add("Select output device");
                    var savedDeviceIndex = -1;

                    foreach (var item in enumerator)
                    {
                        _OutputDevice.Add(item.FriendlyName);
                        if (item.FriendlyName == defaultSpeaker)
                        {
                            savedDeviceIndex = _OutputDevice.IndexOf(item.FriendlyName);
                        }
                    }

                    // Picks the saved device, then the first real device at index 1, then nothing.
                    if (savedDeviceIndex != -1)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[savedDeviceIndex];
                    }
                    else if(_OutputDevice.Count > 1)
                    {
                        CmbSpeaker.SelectedItem = _OutputDevice[1];
                    }
                    else
                    {
                        CmbSpeaker.SelectedItem = null;
                    }

                    // The selection is applied again after ItemsSource is assigned, so the final
                    // selection is the one made against the bound list.
                    if (_OutputDevice.Count > 0)
                    {
                        CmbSpeaker.ItemsSource = _OutputDevice;
                        CmbSpeaker.SelectedItem = savedDeviceIndex != -1 ? _OutputDevice[savedDeviceIndex] : (_OutputDevice.Count > 1 ? _OutputDevice[1] : null);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            UpdateSpeakerStatus();
        }

        /// <summary>
        /// Enables the record controls only when the output list has entries; with no entries it
        /// shows the no-speaker message and dims the grid to 0.6 opacity. UpdateRecordControls
        /// writes to the same grid, so whichever of the two runs last decides its state.
        /// </summary>
        private void UpdateSpeakerStatus()
        {
            try
            {
                if (_OutputDevice.Count > 0)
                {
                    TxtNoCmbSpeakerStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1.0;
                }
                else
                {
                    TxtNoCmbSpeakerStatus.Visibility = Visibility.Visible;
                    GridRecordControls.IsEnabled = false;
                    GridRecordControls.Opacity = 0.6;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Does the same enable or dim step as UpdateSpeakerStatus, but bases it on the
        /// InputDevices count and shows the no-microphone message instead.
        /// </summary>
        private void UpdateRecordControls()
        {
            try
            {
                if (InputDevices.Count > 0)
                {
                    TxtNoMicStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1.0;
                }
                else
                {
                    TxtNoMicStatus.Visibility = Visibility.Visible;
                    GridRecordControls.IsEnabled = false;
                    GridRecordControls.Opacity = 0.6;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Lets the user pick an audio file and shows its path, size, extension and length in the
        /// import fields. A file whose name already exists in the songs folder is only shown for
        /// licence types 4, 5 or 7, and the import-as-version button is then made visible; other
        /// licence types get only a message.
        /// </summary>
        private void BtnOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog folderDialog = new OpenFileDialog();
                folderDialog.Filter = "Audio files (*.mp3;*.wav;*.m4a)|*.mp3;*.m4a;*.wav";
                bool? selectToAddSong = folderDialog.ShowDialog();
                if (selectToAddSong.GetValueOrDefault())
                {
                    string selectedFilePath = folderDialog.FileName;
                    string fileName = System.IO.Path.GetFileName(selectedFilePath);
                    // The clash check compares the file name only, so a different file with the
                    // same name inside AppSongDir still counts as already present.
                    if(System.IO.File.Exists(AppInfo.AppSongDir + "\\" + fileName))
                    {
                        if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                        {
                            btnImportVersionSave.Visibility = Visibility.Visible;
                            _ = ShowDialogMessage(new YesNoMsgBox("Selected", fileName + " is already in Songs. You can save it as new version", false, false, false, false, false, false));
                            FileInfo fileInfo = new FileInfo(selectedFilePath);
                            TxtExistingSongFilePath.Text = selectedFilePath;
                            long fileSizeInBytes = fileInfo.Length;
                            // The size uses integer division, so the KB value is rounded down; for
                            // example, 1,500,000 bytes shows as 1464 KB.
                            long fileSizeInKB = fileSizeInBytes / 1024;
                            TxtCurrentFileSize.Text = string.Format("{0} KB", fileSizeInKB);
                            TxtCurrentFileFormat.Text = fileInfo.Extension;
                            TxtCurrentLength.Text = GetSongLength(fileInfo.Extension, selectedFilePath);
                        }
                        else
                        {
                            _ = ShowDialogMessage(new YesNoMsgBox("Selected", fileName + " is already in Songs.", false, false, false, false, false, false));
                        }
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(selectedFilePath);
                        TxtExistingSongFilePath.Text = selectedFilePath;
                        long fileSizeInBytes = fileInfo.Length;
                        long fileSizeInKB = fileSizeInBytes / 1024;
                        TxtCurrentFileSize.Text = string.Format("{0} KB", fileSizeInKB);
                        TxtCurrentFileFormat.Text = fileInfo.Extension;
                        TxtCurrentLength.Text = GetSongLength(fileInfo.Extension, selectedFilePath);
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows or hides the toolbar panels and version-save buttons for the newly selected tab,
        /// and records the tab in _SelectedTab as a number from 1 to 6. A header that matches no
        /// case leaves the previous value unchanged.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var newItem = e.AddedItems[0] as TabItem;
                // The checks on the named buttons skip selection events raised before those
                // controls have been assigned.
                if(newItem != null && newItem.Header != null && BtnPlayLyrics != null && BtnRhyme != null)
                {
                    btnPanel.Visibility = newItem.Header.ToString() == "Lyrics" ? Visibility.Visible : Visibility.Hidden;
                    btnSessionPanel.Visibility = newItem.Header.ToString() == "Session" ? Visibility.Visible : Visibility.Hidden;
                    BtnRhyme.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;
                    BtnPrint.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;
                    // The record version-save button is shown only to registered users with
                    // licence type 4, 5 or 7 while the Record/Edit Audio tab is active; the import
                    // button follows the same rule on the Import Audio tab.
                    btnVersionSave.Visibility = config.IsRegistered && (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7) && (newItem.Header.ToString() == "Record/Edit Audio") ? Visibility.Visible : Visibility.Hidden;
                    btnImportVersionSave.Visibility = config.IsRegistered && (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7) && (newItem.Header.ToString() == "Import Audio") ? Visibility.Visible : Visibility.Hidden;

                    switch (newItem.Header.ToString())
                    {
                        case "Session":
                            _SelectedTab = 6;
                            break;
                        case "Versions":
                            _SelectedTab = 5;
                            break;
                        case "Import Audio":
                            _SelectedTab = 4;
                            break;
                        case "Lyrics":
                            _SelectedTab = 3;
                            break;
                        case "Record/Edit Audio":
                            _SelectedTab = 2;
                            break;
                        case "Song Details":
                            _SelectedTab = 1;
                            break;
                    }

                    // Only the Versions tab reloads data from the database, and it does so each
                    // time that tab is selected.
                    if (_SelectedTab == 5 && _Song != null)
                    {
                        getVesrions(_Song.SongId);
                    }
                }
            }

        }

        /// <summary>
        /// Loads the stored versions of song id into config._VersionSongs and the version list,
        /// numbering them SrNo 1, 2, 3 in the order the database returns them. The shared list is
        /// reset to empty first, so if the query returns null or throws, config._VersionSongs stays
        /// empty and the list's ItemsSource is left as it was.
        /// </summary>
        protected void getVesrions(int id)
        {
            try
            {
                config._VersionSongs = new List<VersionModel.VersionData>();
                var versions = config._SqliteManager.GetDataFromVersionmusictable(id);
                if (versions != null)
                {
                    int _SrNo = 1;
                    foreach (VersionModel.VersionData version in versions)
                    {
                        version.SrNo = _SrNo++;
                    }
                    config._VersionSongs = versions;
                    originalVersionList = versions;
                    versionList.ItemsSource = config._VersionSongs;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

        }

        private void RadioOverrideRecording_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only for unregistered users with songs loaded: reloads config._Songs from the database
        /// and counts the enabled songs. If the count is exactly 0 or exactly 20, it opens the
        /// modal limited-songs selector and saves the enabled flags when the dialog returns true.
        /// </summary>
        public async Task ShowSelectVersionSongsWindow()
        {
            try
            {
                if (!config.IsRegistered && config._Songs.Count > 0)
                {
                    List<MusicFileData> songsList = config._SqliteManager.GetDataFrommusictable();
                    config._Songs.Clear();
                    foreach (var song in songsList)
                    {
                        config._Songs.Add(song);
                    }
                    var activeSongArrayCount = config._Songs.Count(i => i.IsEnabled == true);
                    if (activeSongArrayCount == 0 || activeSongArrayCount == 20) //means not selected anything
                    {
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        SelectLimitedSongs selectLimitedSongsWin = new SelectLimitedSongs(false);
                        var res = selectLimitedSongsWin.ShowDialog();
                        if (res != null && res == true)
                        {
                           await config.SaveIsEnabledStatusInDB(false);
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Either resumes a paused capture or starts a new one into tmpRecording.wav. A new
        /// recording resets the counters and labels, creates a fresh one-second timer, points the
        /// current song or selected version at the temp path, deletes any old temp file and
        /// disables playback controls before calling StartRecording. Recording is refused while
        /// listening is active, and for free users who already have exactly 20 songs.
        /// </summary>
        private async void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_IsLisning)
                {
                    string message = "Song is being listened to. Please stop listening to proceed with the new recording.";
                    await ShowDialogMessage(new YesNoMsgBox("listening", message, false, false, false, false, false, false));
                    return;
                }
                var songsCount = config._SqliteManager.GetDataFrommusictable().Count();
                if (!config.IsRegistered && songsCount == 20)
                {
                    string message = "You have reached the 20-song limit for Free users. In order to add another song, you must first delete one of your other songs or become a Pro user.";
                    await ShowDialogMessage(new YesNoMsgBox("Upgrade to Pro", message, false, false, false, false, false, false));
                    BuyLicenseWin buyLicenseWin = new BuyLicenseWin();
                    buyLicenseWin.ShowDialog();
                    return;
                }
                // Combo index 0 means no microphone has been chosen, so that case goes to
                // SelectInputDevice instead of recording.
                bool IsMicSelected = CmbMic.SelectedIndex == 0 ? true : false;

                // The non-short-circuit | evaluates both sides, and either a null player or no
                // chosen microphone leads to device selection.
                if (_musicPlayer == null | IsMicSelected)
                {
                    SelectInputDevice();
                }
                else
                {
                    _IsRecording = true;


                    // Resume path: restarts the existing capture and timer without resetting
                    // counters or recreating the writer, so new audio continues in the same WAV
                    // file.
                    if (_IsPaused)
                    {
                        BtnPause.Visibility = Visibility.Visible;
                        BtnRecord.Visibility = Visibility.Collapsed;
                        BtnPause.IsEnabled = true;
                        BtnRecord.IsEnabled = false;
                        soundIn.Start();
                        _RecordingTimer.Start();
                        _IsPaused = false;
                        return;
                    }
                    if (!_IsPaused)
                    {
                        var tempLocation = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                        // Moves playback back to the start before the old temp file is deleted.
                        BtnBackward_Click(sender, e);
                        if (File.Exists(tempLocation))
                        {
                            File.Delete(tempLocation);
                        }
                    }
                    RecSecCounter = 0;
                    recCounter = new TimeSpan(0, 0, 0);
                    BtnPause.Visibility = Visibility.Visible;
                    BtnRecord.Visibility = Visibility.Collapsed;
                    BtnStop.IsEnabled = true;
                    BtnPause.IsEnabled = true;
                    var defaultTxt = "00:00:00";
                    TxtRecordingTimer.Text = defaultTxt;
                    TxtRecLength.Text = defaultTxt;
                    TxtRecFileSize.Text = "0 KB";
                    TxtTotalLength.Text = defaultTxt;

                    // A new timer is created for each fresh recording; StopTimer unhooks and
                    // disposes the previous one, so only one timer advances the counter.
                    _RecordingTimer = new System.Timers.Timer();
                    _RecordingTimer.Elapsed += _RecordingTimer_Elapsed;
                    _RecordingTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                    _RecordingTimer.AutoReset = true;
                    _RecordingTimer.Start();

                    var tempFilePath = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                    // The song's FilePath is changed to the temp file; BtnStop_Click later reads
                    // the recorded size from this same path.
                    if(_Song != null)
                    {
                        _Song.FilePath = tempFilePath;
                    }
                    else if(_SelectedVersionSong != null)
                    {
                        _SelectedVersionSong.FilePath = tempFilePath;
                    }

                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                    PlaybackBtnController(false, false, false);
                    StartRecording(tempFilePath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens a WASAPI capture on the chosen microphone, converts it to 44,100 Hz, 16-bit stereo
        /// and writes every chunk to outputFilePath as it arrives. The level meter is attached to
        /// the same device and reports through MicrophonePitch. The source and writer are kept in
        /// fields because BtnPause_Click and StopRecording need them later.
        /// </summary>
        private void StartRecording(string outputFilePath)
        {
            try
            {
                int deviceIndex = CmbMic.SelectedIndex; 
                var micDevices = InputDevices;
                // The combo has a placeholder at index 0, so combo index n maps to InputDevices[n
                // - 1]; index 0 never reaches here because BtnRecord_Click handles it first.
                var selectedDevice = InputDevices[CmbMic.SelectedIndex - 1]; ;

                meter.Endpoint = selectedDevice;
                meter.StartTimer();
                meter.pitchHandler += MicrophonePitch;

                //convert to 44100 sample rate otherwise files will go faster  
                int sampleRate = 44100;
                int bitDepth = 16;
                soundIn = new WasapiCapture();
                soundIn.Device = selectedDevice;
                soundIn.Initialize();
                // With FillWithZeros off, the source returns only captured bytes, so the read loop
                // below ends once the buffered data is used up instead of producing silence.
                var soundInSource = new SoundInSource(soundIn)
                {
                    FillWithZeros = false
                };

                var convertedSource = soundInSource
                    .ChangeSampleRate(sampleRate) // sample rate
                    .ToSampleSource()
                    .ToWaveSource(bitDepth); //bits per sample

                // The writer takes its format from the final stereo source, so the header matches
                // the bytes written: 44,100 Hz × 2 bytes × 2 channels = 176,400 bytes per second.
                this.convertedSource = convertedSource.ToStereo();

                waveWriter = new WaveWriter(outputFilePath, this.convertedSource.WaveFormat);

                soundInSource.DataAvailable += (s, e) =>
                {
                    // The buffer holds half a second of converted audio, 88,200 bytes at this
                    // format; the loop keeps reading until the source has no data left, so one
                    // DataAvailable event can write several buffers.
                    byte[] buffer = new byte[this.convertedSource.WaveFormat.BytesPerSecond / 2];
                    int read;

                    while ((read = this.convertedSource.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        waveWriter.Write(buffer, 0, read);
                    }

                };


                soundIn.Start();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Recording could not be started: " + ex.Message);
                // The stop is queued on the dispatcher, and it only runs if _IsRecording was
                // already set, so the UI goes back to the stopped state after a failed start.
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
        /// Clamps the meter value to 0 to 100 before showing it; for example, 130 shows as 100 and
        /// -5 shows as 0. The meter calls in from outside the UI thread, so the bar is updated
        /// through the dispatcher, and it reads 0 while recording is paused.
        /// </summary>
        private void MicrophonePitch(object sender, double value)
        {
            double pitchValue = value;
            if (pitchValue > 100)
                pitchValue = 100.0;
            else if (pitchValue < 0)
                pitchValue = 0;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_IsPaused)
                {
                    AudioProgressBar.Value = 0.0;
                }
                else
                {
                    AudioProgressBar.Value = pitchValue;
                }
            }));
        }

        /// <summary>
        /// Returns true when the title is NOT usable, that is, when it is empty or when a stored
        /// song's file name equals it, ignoring case ("My Song" matches "my song"). A false result
        /// means the title can be used, and so does an exception, because res stays false.
        /// </summary>
        private async Task<bool> CheckForInvalidSongTitle()
        {
            bool res = false;
            try
            {
                if (string.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    string messageBoxText = "Please enter valid Song Title to save recording.";
                    await ShowDialogMessage(new YesNoMsgBox("Invalid Song Title", messageBoxText, false, false, false, false, false, false));
                    res = true;
                }
                else
                {
                    var input = TxtSongTitle.Text;
                    var file_Name = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(i => i.FileName.ToLower() == input.ToLower());


                    if (file_Name != null)
                    {
                        string messageBoxText = "This song is already listed in app. Please enter different Song Title.";
                        await ShowDialogMessage(new YesNoMsgBox("Existing Song", messageBoxText, false, false, false, false, false, false));
                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Runs on a timer thread once per second. It advances the elapsed counter only while
        /// _IsRecording is true, so pause and the start-over prompt freeze it. It then shows the
        /// counter as hh:mm:ss through the dispatcher.
        /// </summary>
        private void _RecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_IsRecording)
                    return;
                recCounter = recCounter.Add(TimeSpan.FromSeconds(1));
                RecSecCounter = RecSecCounter + 1;
                TimeSpan time = recCounter;
                string coutnerStr = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    TxtRecordingTimer.Text = coutnerStr;
                }));

                //code for auto stop recording on 10 minutes
                if (recCounter.TotalSeconds == 600)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BtnStop_Click(null, null);
                    }));
                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Stops capture first so no more DataAvailable writes arrive, then disposes the writer to
        /// close the WAV file, then the converted source and the capture. soundIn is set to null so
        /// the null check handles a repeated call.
        /// </summary>
        private void StopRecording()
        {
            try
            {
                if (soundIn != null)
                {
                    soundIn.Stop();
                }
                waveWriter.Dispose();
                convertedSource.Dispose();
                soundIn?.Dispose();
                soundIn = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unhooks the handler before disposing, so this timer instance can no longer advance the
        /// counter even if a tick is still queued.
        /// </summary>
        private void StopTimer()
        {
            try
            {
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
        /// Shows or hides the shade and the busy spinner. It completes synchronously and always
        /// returns true, so callers awaiting it always take the true branch.
        /// </summary>
        private async Task<bool> loadder(bool enable)
        {
            if (enable)
            {
                GridShade.Visibility = Visibility.Visible;
                VersionAndSessionLoader.IsActive = true;
            }
            else
            {
                GridShade.Visibility = Visibility.Hidden;
                VersionAndSessionLoader.IsActive = false;
            }
            return true;
        }
        /// <summary>
        /// Ends a recording and then post-processes it. It restores playback controls, releases the
        /// capture, timer and meter, and shows the recorded length and file size. Unless the window
        /// is closing, it then merges, appends or replaces the audio and starts and pauses playback
        /// with _IsDontSplitAudio set. The loader stays visible for 5 seconds after the work
        /// finishes.
        /// </summary>
        private async void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StopSong(false);
                TxtCurrentPosition.IsEnabled = true;
                SliderSong.IsEnabled = true;
                TxtTotalLength.IsEnabled = true;
                BtnPlay.IsEnabled = true;
                BtnBackward.IsEnabled = true;
                BtnForward.IsEnabled = true;
                _IsRecording = false;
                _IsPaused = false;

                    StopRecording();
                    StopTimer();
                    BtnRecord.IsEnabled = true;
                    BtnPause.IsEnabled = false;
                    BtnStop.IsEnabled = false;
                    CmbRecordStatus.IsEnabled = true;

                    BtnStartOver.IsEnabled = true;
                    AudioProgressBar.Value = 0;

                    BtnPause.Visibility = Visibility.Collapsed;
                    BtnRecord.Visibility = Visibility.Visible;

                    // fileInfo comes from the song or version path that BtnRecord_Click pointed at
                    // the temp file; the size line reads from it.
                    FileInfo fileInfo = null;
                    if (_Song != null)
                    {
                        fileInfo = new FileInfo(_Song.FilePath);
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        fileInfo = new FileInfo(_SelectedVersionSong.FilePath);
                    }
                    // The shown length comes from the whole-second counter rather than from the
                    // file; for example, 75 ticks show as 00:01:15.
                    TimeSpan time = TimeSpan.FromSeconds(RecSecCounter);
                    TxtRecordingTimer.Text = "00:00:00";
                    TxtRecLength.Text = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                    TxtRecFileSize.Text = Utility.ToFileSizeString(fileInfo.Length);
                    TxtTotalLength.Text = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");

                    // The handler is removed before the meter is disposed, so no further level
                    // updates reach MicrophonePitch.
                    meter.pitchHandler -= MicrophonePitch;
                    meter.Dispose();

                // Set loadder
                if ((await loadder(true)))
                {
                    if(!_IsClose)
                    {
                        await ProcessAudioFilesAsync(sender, e);
                        _IsDontSplitAudio = true;
                        // _IsDontSplitAudio is true only during this play-and-pause step; the
                        // finally block clears it again.
                        BtnPlay_Click(sender, e);
                        BtnListenPause_Click(sender, e);
                        PlaybackBtnController(true, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The finally block runs on every path, so the flag is cleared and the loader
                // hidden even if processing throws.
                _IsDontSplitAudio = false;
                await Task.Delay(5000);
                // Close Loadder
                await loadder(false);
            }
        }

        /// <summary>
        /// Picks the post-recording step from the temp files. If part 1, the main recording and
        /// part 2 all exist they are merged; otherwise the recording is appended when
        /// _IsAppendAudio is set, which is then cleared, or it replaces the audio. Nothing is
        /// processed while a start-over is in progress. Every path ends with a one-second delay.
        /// </summary>
        public async Task ProcessAudioFilesAsync(object sender, RoutedEventArgs e)
        {
            string appDataTempDirPath = AppInfo.AppDataTempDirPath;
            string wavFilePath = System.IO.Path.Combine(appDataTempDirPath, "tmpRecording_Part1.wav");
            string mp3FilePath = System.IO.Path.Combine(appDataTempDirPath, "tmpRecording.wav");
            string wavFilePath1 = System.IO.Path.Combine(appDataTempDirPath, "tmpRecording_Part2.wav");

            if (!_IsStartover)
            {
                if (File.Exists(wavFilePath) && File.Exists(mp3FilePath) && File.Exists(wavFilePath1))
                {
                    await MergeButton_Click(sender, e);
                }
                else
                {
                    if (_IsAppendAudio)
                    {
                        //Append Audio method calling here...
                        await AppendAudio();
                        _IsAppendAudio = false;
                    }
                    else
                    {
                        //Replace Audio method calling here...
                        await ReplaceAudio();
                    }
                    Console.WriteLine("One or more files do not exist.");
                }
            }
            await Task.Delay(1000);
        }

        /// <summary>
        /// Throws away the current recording after a yes/no prompt. It deletes the whole temp
        /// folder and rebuilds tmpRecording.wav and tmpRecordingDuplicate.wav from
        /// _OriginalSongPath. It applies while recording or paused, or when the title matches a
        /// loaded song or the song's file exists. On "No" it restores the previous _IsRecording
        /// value and changes nothing else.
        /// </summary>
        private async void BtnStartOver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentLocation = AppInfo.AppDataTempDirPath;
                string tempLocation = System.IO.Path.Combine(currentLocation, "tmpRecording.wav");
                string tempLocation2 = System.IO.Path.Combine(currentLocation, "tmpRecordingDuplicate.wav");
                bool wasRecording = _IsRecording;

                if (_IsRecording || _IsPaused)
                {
                    // _IsRecording is cleared before the prompt so timer ticks stop counting while
                    // the dialog is open, and _IsStartover keeps ProcessAudioFilesAsync from
                    // processing during this time.
                    _IsRecording = false;
                    _IsStartover = true;
                    var msg = "Are you sure you would like to delete current recording and start over?";
                    if ((bool)await ShowDialogMessage(new YesNoMsgBox("Start Over", msg, true, true, false, false, false, false)))
                    {
                        StopSong(false);
                        StopRecording();
                        StopTimer();
                        _IsPaused = false;
                        BtnPause.Visibility = Visibility.Collapsed;
                        BtnRecord.Visibility = Visibility.Visible;
                        BtnRecord.IsEnabled = true;

                        if (Directory.Exists(AppInfo.AppDataTempDirPath))
                        {
                            // Deleting the folder removes every temp file, including the part
                            // files that would trigger a merge; the paths are then built again
                            // from the same base path.
                            Directory.Delete(AppInfo.AppDataTempDirPath, true);
                        }

                        currentLocation = AppInfo.AppDataTempDirPath;
                        tempLocation = System.IO.Path.Combine(currentLocation, "tmpRecording.wav");
                        tempLocation2 = System.IO.Path.Combine(currentLocation, "tmpRecordingDuplicate.wav");

                        if (File.Exists(tempLocation))
                        {
                            File.Delete(tempLocation);
                        }
                        if (File.Exists(tempLocation2))
                        {
                            File.Delete(tempLocation2);
                        }

                        // The song is restored into the recording and its duplicate.
                        await ConvertMp3AndCopyFile(_OriginalSongPath, tempLocation);
                        await ConvertMp3AndCopyFile(_OriginalSongPath, tempLocation2);

                        SliderSong.Value = 0;
                    }
                    else
                    {
                        _IsRecording = wasRecording;
                        _IsStartover = false;
                        return;
                    }
                }
                else //LoadProcessFile
                {
                    // The title is compared without case against the in-memory song list; for
                    // example, "Demo" matches a stored "demo".
                    var checkIFExist = config._Songs.Any(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower());

                    var isFile = false;
                    if (_Song != null && _Song.FilePath != null && File.Exists(_Song.FilePath))
                    {
                        isFile = true;
                    }

                    if (checkIFExist || isFile)
                    {
                        _IsRecording = false;
                        _IsStartover = true;
                        var msg = "Are you sure you would like to delete current recording and start over?";
                        if ((bool)await ShowDialogMessage(new YesNoMsgBox("Start Over", msg, true, true, false, false, false, false)))
                        {
                            StopSong(false);

                            if (Directory.Exists(AppInfo.AppDataTempDirPath))
                            {
                                Directory.Delete(AppInfo.AppDataTempDirPath, true);
                            }

                            currentLocation = AppInfo.AppDataTempDirPath;
                            tempLocation = System.IO.Path.Combine(currentLocation, "tmpRecording.wav");
                            tempLocation2 = System.IO.Path.Combine(currentLocation, "tmpRecordingDuplicate.wav");

                            if (File.Exists(tempLocation))
                            {
                                File.Delete(tempLocation);
                            }
                            if (File.Exists(tempLocation2))
                            {
                                File.Delete(tempLocation2);
                            }

                            await ConvertMp3AndCopyFile(_OriginalSongPath, tempLocation);
                            await ConvertMp3AndCopyFile(_OriginalSongPath, tempLocation2);

                            SliderSong.Value = 0;
                        }
                        else
                        {
                            _IsRecording = wasRecording;
                            _IsStartover = false;
                            return;
                        }
                    }
                }
                // The counters shown in the labels are reset only on the paths that were confirmed
                // or that needed no prompt; the "No" answers return before this point.
                TxtRecLength.Text = "00:00:00";
                TxtTotalLength.Text = "00:00:00";
                TxtRecFileSize.Text = "0 KB";
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Always cleared, so a cancelled or failed start-over does not block later
                // post-processing.
                _IsStartover = false;
            }
        }
        /// <summary>
        /// Pauses capture and the timer but keeps the writer, converted source and counter, so
        /// BtnRecord_Click can resume into the same file. Clearing _IsRecording makes any queued
        /// timer tick a no-op, and setting _IsPaused makes MicrophonePitch show 0.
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
                soundIn.Stop();

                UpdatePlaybackPosition();
                _RecordingTimer.Stop();
                BtnPause.Visibility = Visibility.Collapsed;
                BtnRecord.Visibility = Visibility.Visible;
                BtnRecord.IsEnabled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Saves only the lyrics of the current song, converting the editor's XAML to HTML and
        /// stamping LastEdited with the local time. The save button is disabled only when the
        /// database update reports success; TxtLyrics_TextChanged enables it again on the next
        /// edit. A null _Song or a conversion error is shown as an error message.
        /// </summary>
        private void BtnSaveLyricsOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var x = _Song;
                var lyrics = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                x.Lyrics = lyrics;
                x.LastEdited = DateTime.Now;
                if (config._SqliteManager.UpdateOnlySongLyrics(x))
                {
                    BtnSaveLyricsOnly.IsEnabled = false;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Serializes the whole lyrics document, start to end, as XAML text decoded as UTF-8.
        /// </summary>
        private string GetRichTextBoxContentAsXaml()
        {
            TextRange range = new TextRange(TxtLyrics.Document.ContentStart, TxtLyrics.Document.ContentEnd);
            using (MemoryStream ms = new MemoryStream())
            {
                range.Save(ms, DataFormats.Xaml);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Shows stored HTML lyrics in the rich text box. The HTML is converted to XAML and loaded
        /// as formatted content; if that fails with a XAML parse error or any other exception, the
        /// raw lyrics string is set as plain text. An empty or null value only clears the box.
        /// </summary>
        private void LoadLyricsIntoRichTextBox(RichTextBox richTextBox, string lyrics)
        {
            if (string.IsNullOrEmpty(lyrics))
            {
                richTextBox.Document.Blocks.Clear();
                return;
            }

            richTextBox.Document.Blocks.Clear();

            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            try
            {
                string sampleXaml = XamlHtmlConverter.ConvertHtmlToXamlString(lyrics);
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sampleXaml)))
                {
                    try
                    {
                        // Load the XAML content
                        textRange.Load(ms, System.Windows.DataFormats.Xaml);
                        // Returning here skips the plain-text fallback at the end of the method.
                        return;
                    }
                    catch (System.Windows.Markup.XamlParseException)
                    {
                        // If loading as XAML fails, fall through to plain text loading
                    }
                }

                sampleXaml = GetRichTextBoxContentAsXaml();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading XAML into RichTextBox: " + ex.Message);
            }

            // If loading as XAML failed, load as plain text
            textRange.Text = lyrics;
        }

        private void TxtLyrics_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The equality test needs Control alone, so Ctrl+Shift+S does not save.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
                {
                    BtnSaveLyricsOnly_Click(null, null);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void TxtLyrics_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                BtnSaveLyricsOnly.IsEnabled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the album tagging window as a modal dialog centred on the main window, with the
        /// shade shown while it is open. It does nothing when no song is loaded.
        /// </summary>
        private void BtnTagUntagSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Song != null)
                {
                    GridShade.Visibility = Visibility.Visible;
                    TagAlbumsWin tagAlbumsWin = new TagAlbumsWin(_Song, true);
                    tagAlbumsWin.Owner = _MainWin;
                    tagAlbumsWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    tagAlbumsWin.ShowDialog();

                    GridShade.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The identifier must match the one passed to DialogHost.Show in ShowDialogMessage, so the
        /// message boxes have a host in this window's root grid.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost3";

                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Adds the host used by ShowDialogMessage2; its identifier must match the one passed
        /// there.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost27";

                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Shows msgBox in the WinDialogHost3 host and returns the value it is closed with. It
        /// returns false if showing fails, so callers that cast the result to bool read a failure
        /// as "No".
        /// </summary>
        private async Task<dynamic> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                var result = await DialogHost.Show(msgBox, "WinDialogHost3");
                return result;
            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// Works like ShowDialogMessage but uses the WinDialogHost27 host for three-choice boxes,
        /// and also returns false on failure.
        /// </summary>
        private async Task<dynamic> ShowDialogMessage2(YesNoCancelMsgBox msgBox)
        {
            try
            {
                var result = await DialogHost.Show(msgBox, "WinDialogHost27");
                return result;
            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// Applies the enabled state first, then disposes the player resources, then clears the
        /// references, each step only when its flag is set. BtnRecord_Click passes all false, which
        /// only disables the controls.
        /// </summary>
        private void PlaybackBtnController(bool activate = false, bool PlayerDispose = false, bool nullparamaters = false)
        {
            try
            {
                SetPlaybackControlsEnabledState(activate);
                if (PlayerDispose)
                {
                    DisposeResources();
                }
                if (nullparamaters)
                {
                    NullifyResources();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sets one state on the position text, slider, total length and all three transport
        /// buttons together, so they stay in step.
        /// </summary>
        private void SetPlaybackControlsEnabledState(bool state)
        {
            TxtCurrentPosition.IsEnabled = SliderSong.IsEnabled = TxtTotalLength.IsEnabled = BtnPlay.IsEnabled = BtnBackward.IsEnabled = BtnForward.IsEnabled = state;
        }
    }
}
