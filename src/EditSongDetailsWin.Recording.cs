/*
 * Handles the recording, import, lyrics and versions parts of the song-editing window. Record
 * captures the chosen microphone through WASAPI into a temporary WAV file, and a one-second timer
 * drives the on-screen counter. Pause, Record and Stop share the capture objects and the
 * _IsRecording, _IsPaused and _IsStartover flags, so StartRecording must have run before a pause,
 * resume or stop touches them. Stop closes the capture, shows the result and post-processes the
 * temporary files. Lyrics go from HTML in the database to XAML in the RichTextBox and back, and
 * messages are shown through named DialogHost instances.
 */
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using CSCore.Streams;
using HtmlAgilityPack;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using MusicApp.Converters;
using MusicApp.Models;
using MusicApp.Views;
using MusicApp.Views.NagViews;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using WinForms = System.Windows.Forms;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWin.xaml
    /// </summary>
    public partial class EditSongDetailsWin : Window
    {
        /// <summary>
        /// Lets the user pick an audio file and shows its path, size, extension and length. A file
        /// whose name already exists in the app's song folder is not taken as a new song. With
        /// licence type 4, 5 or 7 it can still be saved as a new version; otherwise only a message
        /// is shown.
        /// </summary>
        private async void BtnOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog
                {
                    Filter = "Audio files (*.mp3;*.wav;*.m4a)|*.mp3;*.m4a;*.wav"
                };
                if (openFile.ShowDialog() == true)
                {
                    string filePath = openFile.FileName;
                    string fileName = Path.GetFileName(filePath);
                    // The match is by file name only, so a file with the same name from a
                    // different folder still counts as already present.
                    if (File.Exists(AppInfo.AppSongDir + "\\" + fileName))
                    {
                        // Licence types 4, 5 and 7 are the same set the tab handler uses to show
                        // the version-save buttons.
                        if (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                        {
                            btnImportVersionSave.Visibility = Visibility.Visible; 
                            await ShowDialogMessage(new YesNoMsgBox("Selected", fileName + " is already in Songs. You can save it as new version", false, false, false, false, false, false));
                            FileInfo file = new FileInfo(filePath);
                            TxtExistingSongFilePath.Text = filePath;
                            // Integer division truncates: a 1,536,500-byte file shows as 1500 KB.
                            long fileSizeInKB = file.Length / 1024;
                            TxtCurrentFileSize.Text = String.Format("{0} KB", fileSizeInKB);
                            // FileInfo.Extension includes the leading dot, for example ".mp3", and
                            // GetSongLength receives it in that form.
                            TxtCurrentFileFormat.Text = file.Extension;
                            TxtCurrentLength.Text = GetSongLength(file.Extension, filePath);
                        }
                        else
                        {
                            await ShowDialogMessage(new YesNoMsgBox("Selected", fileName + " is already in Songs.", false, false, false, false, false, false));
                        }
                        return;
                    }

                    FileInfo newfile = new FileInfo(filePath);
                    TxtExistingSongFilePath.Text = filePath;
                    long fileSizeInKB1 = newfile.Length / 1024;
                    TxtCurrentFileSize.Text = String.Format("{0} KB", fileSizeInKB1);
                    TxtCurrentFileFormat.Text = newfile.Extension;
                    TxtCurrentLength.Text = GetSongLength(newfile.Extension, filePath);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selections inside child ComboBoxes also
        /// arrive here. The "as TabItem" cast filters those out.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as TabItem;
                // If any of these named elements is still null, as can happen while the XAML is
                // loading, the handler does nothing.
                if (item != null && item.Header != null && BtnPlayLyrics != null && BtnRhyme != null)
                {
                    // The lyrics button panel is only shown on the Lyrics tab. The two
                    // version-save buttons each need registration, licence type 4, 5 or 7, and
                    // their own tab.
                    btnPanel.Visibility = item.Header.ToString() == "Lyrics" ? Visibility.Visible : Visibility.Hidden;
                    BtnRhyme.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;
                    BtnPrint.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;
                    btnVersionSave.Visibility = (config.IsRegistered && (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7) && item.Header.ToString() == "Record/Edit Audio") ? Visibility.Visible : Visibility.Hidden;
                    btnImportVersionSave.Visibility = (config.IsRegistered && (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7) && item.Header.ToString() == "Import Audio") ? Visibility.Visible : Visibility.Hidden;

                    // Tab headers are matched by their exact text. A header not listed here leaves
                    // _SelectedTab at its previous value.
                    switch (item.Header.ToString())
                    {
                        case "Song Details":
                            _SelectedTab = 1; // Song Details Tab
                            break;
                        case "Versions":
                            _SelectedTab = 5; // Versions tab
                            break;
                        case "Import Audio":
                            _SelectedTab = 4; // Import audio tab
                            break;
                        case "Lyrics":
                            _SelectedTab = 3; // Lyrics tab
                            break;
                        case "Record/Edit Audio":
                            _SelectedTab = 2; // Record/Edit Audio tab
                            break;
                    }

                    // The version list is reloaded from the database each time the Versions tab is
                    // opened, and only when a song is loaded.
                    if(_SelectedTab == 5 && _Song != null)
                    {
                        getVesrions(_Song.SongId);
                    }
                }
            }
        }

        /// <summary>
        /// Loads all saved versions of the song with this id and binds them to the version list.
        /// The rows are numbered from 1 in database order, so three versions get SrNo 1, 2 and 3.
        /// </summary>
        protected void getVesrions(int id)
        {
            try
            {
                // The shared list is reset first. If the query returns null it stays empty, and
                // the list control keeps its previous binding.
                config._VersionSongs = new List<VersionModel.VersionData>();
                List<VersionModel.VersionData> songs = config._SqliteManager.GetDataFromVersionmusictable(id);
                if (songs != null)
                {
                    int count = 1;
                    foreach (VersionModel.VersionData song in songs)
                    {
                        song.SrNo = count++;
                    }

                    config._VersionSongs = songs;
                    // originalVersionList holds the same list instance as config._VersionSongs,
                    // not a copy.
                    originalVersionList = songs;

                    // Set the new binding source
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
        /// For unregistered users only, refreshes config._Songs from the database. When the number
        /// of enabled songs is exactly 0 or 20, it asks the user to choose which songs stay
        /// enabled.
        /// </summary>
        public async Task ShowSelectVersionSongsWindow()
        {
            try
            {
                if (!config.IsRegistered && config._Songs.Count > 0)
                {
                    List<MusicFileData> dataFrommusictable = config._SqliteManager.GetDataFrommusictable();
                    config._Songs.Clear();
                    foreach (var item in dataFrommusictable)
                    {
                        config._Songs.Add(item);
                    }

                    // Only the values 0 and 20 open the dialog. For example, 19 enabled songs skip
                    // it.
                    int activeSongsCount = config._Songs.Count(i => i.IsEnabled == true);
                    // Check for limited songs:
                    if (activeSongsCount == 0 || activeSongsCount == 20)
                    {
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        bool isFrame = false;
                        var dialog = new MusicApp.Views.FreeVersion.SelectLimitedSongs(isFrame);
                        // The enabled flags are saved only when the dialog returns true.
                        if (dialog.ShowDialog().Value)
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
        /// Starts a new recording or resumes a paused one. The checks run in order: song still
        /// being listened to, the 20-song limit for unregistered users, and a selected microphone.
        /// Combo index 0 counts as no microphone.
        /// </summary>
        private async void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (_IsLisning)
                {
                    string val = "Song is being listened to. Please stop listening to proceed with the new recording.";
                    await ShowDialogMessage(new YesNoMsgBox("listening", val, false, false, false, false, false, false));
                    return;
                }

                var allSongsinDB = config._SqliteManager.GetDataFrommusictable().Count();
                // The limit check uses equality, so it blocks only at exactly 20 songs in the
                // table.
                if (!config.IsRegistered && allSongsinDB == 20)
                {
                    string val = "You have reached the 20-song limit for Free users. In order to add another song, you must first delete one of your other songs or become a Pro user.";
                    await ShowDialogMessage(new YesNoMsgBox("Upgrade to Pro", val, false, false, false, false, false, false));

                    MusicApp.Views.NagViews.BuyLicenseWin buyLicense = new BuyLicenseWin();
                    buyLicense.ShowDialog();
                    return;
                }

                if (_musicPlayer == null || (CmbMic.SelectedIndex == 0))
                {

                    SelectInputDevice();
                    return;
                }
                // _IsRecording is set before the paused check, so both the resume path and the
                // new-recording path count time in the timer handler.
                _IsRecording = true;
                // On resume, the existing capture, converter and writer are restarted as they are.
                // The DataAvailable handler is still attached, so new audio keeps appending to the
                // same WAV file.
                if (_IsPaused == true)
                {
                    BtnPause.Visibility = Visibility.Visible;
                    BtnRecord.Visibility = Visibility.Hidden;
                    BtnPause.IsEnabled = true;
                    BtnRecord.IsEnabled = false;
                    soundIn.Start();

                    _RecordingTimer.Start();
                    _IsPaused = false;
                    return;
                }


                // A fresh recording starts here. Any temp file from an earlier take is deleted so
                // the new take starts with an empty file.
                if (_IsPaused == false)
                {
                    var tempRecordingDir = AppInfo.AppDataTempDirPath;
                    string tempFilePath = System.IO.Path.Combine(tempRecordingDir, "tmpRecording.wav");

                    BtnBackward_Click(sender, e);
                    // Clean up old files
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }

                }

                RecSecCounter = 0;
                recCounter = TimeSpan.Zero;
                BtnPause.Visibility = Visibility.Visible;
                BtnRecord.Visibility = Visibility.Hidden;
                BtnStop.IsEnabled = true;
                BtnPause.IsEnabled = true;
                string tm = "00:00:00";
                TxtRecordingTimer.Text = tm;
                TxtRecLength.Text = tm;
                TxtRecFileSize.Text = "0 KB";
                TxtTotalLength.Text = tm;

                // A new timer is created on every fresh start. Its Elapsed events arrive on
                // thread-pool threads because no SynchronizingObject is set.
                _RecordingTimer = new System.Timers.Timer();
                _RecordingTimer.Elapsed += _RecordingTimer_Elapsed;
                _RecordingTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                _RecordingTimer.AutoReset = true;
                _RecordingTimer.Start();

                string outputFilePath = System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                // The song, or else the selected version, is pointed at the temp file.
                // BtnStop_Click later reads this FilePath to show the recorded file size.
                if (_Song != null)
                {
                    _Song.FilePath = outputFilePath;
                }
                else if (_SelectedVersionSong != null)
                {
                    _SelectedVersionSong.FilePath = outputFilePath;
                }
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }

                // Playback controls are disabled during recording, but no player resources are
                // disposed or cleared.
                PlaybackBtnController(activate: false, PlayerDispose: false, nullparamaters: false);
                StartRecording(outputFilePath);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the capture chain microphone → WasapiCapture → SoundInSource → 44100 Hz, 16-bit
        /// wave source → stereo → WaveWriter, then starts it. The writer is fed from the
        /// DataAvailable event, not by a separate loop.
        /// </summary>
        private void StartRecording(string outputFilePath)
        {
            try
            {
                var selectedMicIndex = CmbMic.SelectedIndex;

                var inDev = InputDevices;
                // The combo box has a placeholder entry at index 0, so combo index n maps to
                // device n - 1. For example, index 2 selects InputDevices[1].
                MMDevice mmDevice = (MMDevice)InputDevices[CmbMic.SelectedIndex - 1];

                meter.Endpoint = mmDevice;
                meter.StartTimer();
                // The level meter reports values through MicrophonePitch. BtnStop_Click removes
                // the handler again before disposing the meter.
                meter.pitchHandler += new EventHandler<double>(MicrophonePitch);
                int value = 44100;
                int bits = 16;
                soundIn = new WasapiCapture
                {
                    Device = mmDevice
                };
                soundIn.Initialize();

                // Convert from sound in source to wavesource object
                var soundInSource = new SoundInSource(soundIn) { FillWithZeros = false };
                //converted from your mic source
                convertedSource = soundInSource
                    .ChangeSampleRate(value)
                    .ToSampleSource()
                    .ToWaveSource(bits);

                // Ensure stereo writing
                convertedSource = convertedSource.ToStereo();

                // Record to wave file
                waveWriter = new WaveWriter(outputFilePath, convertedSource.WaveFormat);

                soundInSource.DataAvailable += (object s, DataAvailableEventArgs e) =>
                {
                    // The buffer holds half a second of converted audio. At 44100 Hz, 16-bit
                    // stereo that is 176400 bytes per second, halved to 88200 bytes.
                    byte[] buffer = new byte[convertedSource.WaveFormat.BytesPerSecond / 2];
                    int num;
                    // Reading continues until the converter has nothing buffered. Because
                    // FillWithZeros is false, silence is not padded in and the loop ends as soon
                    // as the data runs out.
                    while ((num = convertedSource.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        waveWriter.Write(buffer, 0, num);
                    }
                };

                soundIn.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Recording could not be started: " + ex.Message);
                // The stop handler is queued on the dispatcher, not called inline. It only runs if
                // the flag still says a recording is active, and then it resets the UI.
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
        /// Clamps the meter value to the progress bar's 0–100 range and shows it on the UI thread.
        /// For example, 130 becomes 100 and -5 becomes 0. While paused the bar is held at 0.
        /// </summary>
        void MicrophonePitch(object sender, double value)
        {
            double _PitchValue = value;
            if (_PitchValue > 100)
            {
                _PitchValue = 100;
            }
            else if (_PitchValue < 0)
            {
                _PitchValue = 0;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_IsPaused)
                {
                    AudioProgressBar.Value = 0;
                }
                else
                {
                    AudioProgressBar.Value = _PitchValue;
                }
            }));
        }

        /// <summary>
        /// Returns true when the title is unusable, that is, empty or already used by a song in the
        /// database. A false result means the title may be saved.
        /// </summary>
        async Task<bool> CheckForInvalidSongTitle()
        {
            bool res = false;
            try
            {
                if (String.IsNullOrEmpty(TxtSongTitle.Text))
                {
                    string val = "Please enter valid Song Title to save recording.";
                    await ShowDialogMessage(new YesNoMsgBox("Invalid Song Title", val, false, false, false, false, false, false));
                    res = true;
                    return res;
                }

                // The comparison ignores case through ToLower, so "My Song" matches an existing
                // "my song".
                var res1 = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower());
                if (res1 != null)
                {
                    string val = "This song is already listed in app. Please enter different Song Title.";
                    await ShowDialogMessage(new YesNoMsgBox("Existing Song", val, false, false, false, false, false, false));
                    res = true;
                    return res;
                }

                return res;
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Runs once per second on a thread-pool thread. It only counts while _IsRecording is true,
        /// so paused time and open dialogs are not counted.
        /// </summary>
        private void _RecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_IsRecording)
                {
                    // Stop counter if paused
                    return;
                }

                recCounter = recCounter.Add(TimeSpan.FromSeconds(1));
                RecSecCounter++;
                TimeSpan time1 = recCounter;
                // For example, a counter of 75 seconds is shown as "00:01:15".
                string coutnerStr = time1.Hours.ToString("00") + ":" +
                                            time1.Minutes.ToString("00") + ":" +
                                            time1.Seconds.ToString("00");

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    TxtRecordingTimer.Text = coutnerStr;
                }));

                // At exactly 600 seconds, or ten minutes, the recording is stopped through the
                // stop handler on the UI thread.
                if (recCounter.TotalSeconds == 600.0)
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
        /// Stops capture before disposing the writer, so no further DataAvailable writes reach the
        /// closed file. soundIn is then set to null.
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
        /// Removes the Elapsed handler before disposing the timer, so a late tick cannot reach this
        /// window.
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
        /// Finishes a recording. It re-enables playback, closes the capture and timer, shows the
        /// length and file size, and disposes the meter. When the overlay step succeeds and
        /// _IsClose is false, it post-processes the temp files and loads the result into the
        /// player. The same handler is also called with null arguments by the ten-minute limit and
        /// after a failed start.
        /// </summary>
        private async void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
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
                    BtnPause.Visibility = Visibility.Hidden;
                    BtnRecord.Visibility = Visibility.Visible;

                    FileInfo file = null;
                    if (_Song != null)
                    {
                        file = new FileInfo(_Song.FilePath);
                    }
                    else if (_SelectedVersionSong != null)
                    {
                        file = new FileInfo(_SelectedVersionSong.FilePath);
                    }
                    
                    // The length comes from the timer's second counter, not from the file. For
                    // example, 125 counted seconds are shown as "00:02:05".
                    TimeSpan time = TimeSpan.FromSeconds(RecSecCounter);

                    TxtRecordingTimer.Text = "00:00:00";
                    TxtRecLength.Text = time.Hours.ToString("00") + ":" +
                                        time.Minutes.ToString("00") + ":" +
                                        time.Seconds.ToString("00");

                    TxtRecFileSize.Text = Utility.ToFileSizeString(file.Length);
                    TxtTotalLength.Text = time.Hours.ToString("00") + ":" +
                                        time.Minutes.ToString("00") + ":" +
                                        time.Seconds.ToString("00"); ;
                    meter.pitchHandler -= new EventHandler<double>(MicrophonePitch);
                    meter.Dispose();

                    if (await ShowLoadingOverlay(true) && !_IsClose)
                    {
                        await ProcessAudioFilesAsync(sender, e);

                        // _IsDontSplitAudio is only true while the play and listen-pause handlers
                        // run. The finally block clears it again.
                        _IsDontSplitAudio = true;
                        BtnPlay_Click(sender, e);
                        BtnListenPause_Click(sender, e);
                        PlaybackBtnController(activate: true, PlayerDispose: false, nullparamaters: false);
                    }
                }
                catch (Exception ex)
                {

                }
            }
            finally
            {
                _IsDontSplitAudio = false;
                // The loading overlay stays up for five seconds after the handler finishes,
                // whichever path it took.
                await Task.Delay(5000);
                await ShowLoadingOverlay(false);
            }
        }

        /// <summary>
        /// Combines the new take with existing audio using temp files in the app data folder. If
        /// the part-1 file, the main recording and the part-2 file all exist, they are merged.
        /// Otherwise the take is appended or replaces the audio, depending on _IsAppendAudio.
        /// </summary>
        public async Task ProcessAudioFilesAsync(object sender, RoutedEventArgs e)
        {
            string path = AppInfo.AppDataTempDirPath;

            string filePath_1 = System.IO.Path.Combine(path, "tmpRecording_Part1.wav");
            string filePath_2 = System.IO.Path.Combine(path, "tmpRecording.wav");
            string filePath_3 = System.IO.Path.Combine(path, "tmpRecording_Part2.wav");

            // During a start-over, nothing is combined. The method only waits one second.
            if (_IsStartover)
            {
                await Task.Delay(1000);
                return;
            }
            


            if (File.Exists(filePath_1) && File.Exists(filePath_2) && File.Exists(filePath_3))
            {
                await MergeButton_Click(sender, e);
            }
            else
            {
                if (_IsAppendAudio)
                {
                    // Append audio
                    await AppendAudio();
                    // The append flag is cleared after use, so the next stop defaults to replacing
                    // the audio unless the flag is set again.
                    _IsAppendAudio = false;

                }
                else
                {
                    await ReplaceAudio();
                }

                Console.WriteLine("One or more files do not exist.");
            }

            await Task.Delay(1000);
        }

        /// <summary>
        /// Discards the current take after a confirmation. It restores tmpRecording.wav and
        /// tmpRecordingDuplicate.wav from _OriginalSongPath. It asks when a recording is active or
        /// paused, or when the title matches a song or the song's file exists on disk.
        /// </summary>
        private async void BtnStartOver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string originalDUplicateFilePath;
                // The state before the dialog is saved so that a "no" answer can restore it.
                bool wasRecording = _IsRecording;
                if (_IsRecording || _IsPaused)
                {
                    _IsRecording = false;
                    // _IsStartover tells ProcessAudioFilesAsync to skip merging. The finally block
                    // always clears it.
                    _IsStartover = true;
                    string val = "Are you sure you would like to delete current recording and start over?";
                    object resYesNo = await ShowDialogMessage(new YesNoMsgBox("Start Over", val, true, true, false, false, false, false));
                    // A "no" answer restores the earlier recording state, since _IsRecording was
                    // cleared before asking.
                    if ((bool)resYesNo)
                    {

                        StopSong(false);
                        StopRecording();
                        StopTimer();
                        _IsPaused = false;
                        BtnPause.Visibility = Visibility.Hidden;
                        BtnRecord.Visibility = Visibility.Visible;
                        BtnRecord.IsEnabled = true;

                        // The whole temp folder, including any partial recording files, is removed
                        // before the two working copies are rebuilt.
                        if (Directory.Exists(AppInfo.AppDataTempDirPath))
                            Directory.Delete(AppInfo.AppDataTempDirPath, recursive: true);

                        string appPath = AppInfo.AppDataTempDirPath;
                        string sourceFilePath = System.IO.Path.Combine(appPath, "tmpRecording.wav");
                        originalDUplicateFilePath = System.IO.Path.Combine(appPath, "tmpRecordingDuplicate.wav");
                        if (File.Exists(sourceFilePath))
                        {
                            File.Delete(sourceFilePath);
                        }
                        if (File.Exists(originalDUplicateFilePath))
                        {
                            File.Delete(originalDUplicateFilePath);
                        }

                        await ConvertMp3AndCopyFile(_OriginalSongPath, sourceFilePath);
                        await ConvertMp3AndCopyFile(_OriginalSongPath, originalDUplicateFilePath);
                        SliderSong.Value = 0;

                    }
                    else
                    {
                        _IsRecording = wasRecording;
                        _IsStartover = false;
                        return;
                    }
                }
                else
                {
                    // Title comparison ignores case, as in CheckForInvalidSongTitle.
                    bool check = config._Songs.Any(i => i.FileName.ToLower() == TxtSongTitle.Text.ToLower());
                    bool check2 = false;
                    if (_Song != null && !String.IsNullOrEmpty(_Song.FilePath))
                    {
                        if (File.Exists(_Song.FilePath))
                            check2 = true;
                    }
                    if (check || check2)
                    {
                        _IsRecording = false;
                        _IsStartover = true;

                        string val = "Are you sure you would like to delete current recording and start over?";
                        object resYesNo = await ShowDialogMessage(new YesNoMsgBox("Start Over", val, true, true, false, false, false, false));
                        if ((bool)resYesNo)
                        {
           
                        // No capture is running in this branch, so only playback is stopped before
                        // the files are rebuilt.
                        StopSong(false);

                        if (Directory.Exists(AppInfo.AppDataTempDirPath))
                            Directory.Delete(AppInfo.AppDataTempDirPath, recursive: true);

                            string appPath = AppInfo.AppDataTempDirPath;
                            string sourceFilePath = System.IO.Path.Combine(appPath, "tmpRecording.wav");
                            originalDUplicateFilePath = System.IO.Path.Combine(appPath, "tmpRecordingDuplicate.wav");
                            if (File.Exists(sourceFilePath))
                            {
                                File.Delete(sourceFilePath);
                            }
                            if (File.Exists(originalDUplicateFilePath))
                            {
                                File.Delete(originalDUplicateFilePath);
                            }

                            await ConvertMp3AndCopyFile(_OriginalSongPath, sourceFilePath);
                            await ConvertMp3AndCopyFile(_OriginalSongPath, originalDUplicateFilePath);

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

                // These fields are reset after a confirmed start-over and also when no
                // confirmation was needed.
                TxtRecLength.Text = "00:00:00";
                TxtTotalLength.Text = "00:00:00";
                TxtRecFileSize.Text = "0 KB";
            }

            catch (Exception ex)
            {
            }
            finally
            {

                _IsStartover = false;
            }

        }

        /// <summary>
        /// Pauses by stopping capture without disposing it, so BtnRecord_Click can resume into the
        /// same WAV file. Seeking controls are disabled while paused.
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

                BtnPause.Visibility = Visibility.Hidden;
                BtnRecord.Visibility = Visibility.Visible;

                BtnRecord.IsEnabled = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnSaveLyricsOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag keeps TxtLyrics_TextChanged from re-enabling the save button while
                // LoadSongDetails reloads the text.
                _suppressTextChanged = true;

                MusicFileData md = _Song;
                // The rich text goes to XAML and then to an HTML string, which is stored in the
                // Lyrics field with the current time as LastEdited.
                string lyricsHtml = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());

                md.Lyrics = lyricsHtml;
                md.LastEdited = DateTime.Now;
                bool res = config._SqliteManager.UpdateOnlySongLyrics(md);
                // The button is disabled and the details reloaded only when the database update
                // reports success.
                if (res)
                {
                    BtnSaveLyricsOnly.IsEnabled = false;
                    LoadSongDetails();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                _suppressTextChanged = false;
            }
        }
        /// <summary>
        /// Serialises the whole document, from ContentStart to ContentEnd, as XAML into memory and
        /// decodes the bytes as UTF-8.
        /// </summary>
        private string GetRichTextBoxContentAsXaml()
        {
            TextRange textRange = new TextRange(TxtLyrics.Document.ContentStart, TxtLyrics.Document.ContentEnd);
            using (MemoryStream stream = new MemoryStream())
            {
                textRange.Save(stream, DataFormats.Xaml);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }


        /// <summary>
        /// Loads stored lyrics, which reverses the save path by converting HTML to XAML. If the
        /// XAML does not parse, or the conversion throws, the raw string is loaded as plain text.
        /// Null or empty lyrics just clear the document.
        /// </summary>
        private void LoadLyricsIntoRichTextBox(RichTextBox richTextBox, string lyrics)
        {
            if (string.IsNullOrEmpty(lyrics))
            {
                richTextBox.Document.Blocks.Clear();
                return;
            }

            richTextBox.Document.Blocks.Clear();
            TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            try
            {
                string xaml = XamlHtmlConverter.ConvertHtmlToXamlString(lyrics);

                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
                {
                    try
                    {
                        range.Load(stream, DataFormats.Xaml);
                        // A successful XAML load returns here, so the plain-text fallback below is
                        // skipped.
                        return;
                    }
                    catch (System.Windows.Markup.XamlParseException)
                    {
                        // If loading as XAML fails, load as plain text instead
                    }
                }

                xaml = GetRichTextBoxContentAsXaml();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading XAML into RichTextBox: " + ex.Message);
            }

            // Load as plain text if XAML loading failed
            range.Text = lyrics;
        }

        private void TxtLyrics_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The modifiers must equal Control exactly, so Ctrl+Shift+S does not save.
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
            {
                try
                {
                    // Edits made by the code itself while the flag is set do not count as unsaved
                    // changes.
                    if (_suppressTextChanged)
                        return;

                    BtnSaveLyricsOnly.IsEnabled = true;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Opens the tag dialog modally for the current song, with the shade shown behind it.
        /// Without a loaded song, nothing happens.
        /// </summary>
        private void BtnTagUntagSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Song != null)
                {
                    GridShade.Visibility = Visibility.Visible;
                    TagAlbumsWin tagSongWin = new TagAlbumsWin(_Song, true)
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    tagSongWin.ShowDialog(); // Use ShowDialog to make it modal
                    GridShade.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Adds the DialogHost that ShowDialogMessage targets. It has to be in the tree before a
        /// message is shown.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost windowDialogHost = new DialogHost() { Identifier = "WinDialogHost" };
                RootGrid.Children.Add(windowDialogHost);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds the second DialogHost, which is the one ShowDialogMessage2 uses.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                DialogHost windowDialogHost = new DialogHost() { Identifier = "WinDialogHost27" };
                RootGrid.Children.Add(windowDialogHost);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the result of the dialog on "WinDialogHost". If showing it throws, false is
        /// returned, so callers that cast the result to bool treat it as "no".
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost");
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// Same as ShowDialogMessage, but for YesNoCancelMsgBox on the second host. It also falls
        /// back to false.
        /// </summary>
        private async Task<object> ShowDialogMessage2(YesNoCancelMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost27");
            }
            catch (Exception ex)
            {
            }
            return false;
        }


        /// <summary>
        /// Enables or disables the playback controls. On request it also disposes the player and
        /// recording objects and clears their references. Disposal runs first, so the references
        /// are still set when their objects are disposed.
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

        private void SetPlaybackControlsEnabledState(bool state)
        {
            TxtCurrentPosition.IsEnabled =
            SliderSong.IsEnabled =
            TxtTotalLength.IsEnabled =
            BtnPlay.IsEnabled =
            BtnBackward.IsEnabled =
            BtnForward.IsEnabled = state;
        }

        /// <summary>
        /// Each dispose runs in its own SafeDispose call, so a failure such as a null field does
        /// not stop the remaining objects from being disposed.
        /// </summary>
        private void DisposeResources()
        {
            SafeDispose(() => _musicPlayer.CleanupPlayback(), "Error cleaning up playback");
            SafeDispose(() => soundIn.Dispose(), "Error disposing soundIn");
            SafeDispose(() => _RecordingTimer.Dispose(), "Error disposing _RecordingTimer");
            SafeDispose(() => waveWriter.Dispose(), "Error disposing waveWriter");
            SafeDispose(() => convertedSource.Dispose(), "Error disposing convertedSource");
            SafeDispose(() => _musicPlayer.Dispose(), "Error disposing _musicPlayer");
            SafeDispose(() => _MMDevice.Dispose(), "Error disposing _MMDevice");
            SafeDispose(() => _SongPlayTimer.Dispose(), "Error disposing _SongPlayTimer");
        }

        /// <summary>
        /// Clears the references so later null checks, such as the one in StopRecording, see no
        /// active objects. The player's playback is cleaned up first.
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

        /// <summary>
        /// Runs the action and ignores any exception it throws.
        /// </summary>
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
        /// Playback is paused during a drag so the position does not move under the thumb.
        /// </summary>
        private void SliderSong_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            _musicPlayer.Pause();
        }

        /// <summary>
        /// After a drag, seeks to the slider value. Playback resumes if the push-recording button
        /// is visible or the recording is not paused, and that button is then shown.
        /// </summary>
        private void SliderSong_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            UpdatePlaybackPosition();
            if (Btnpushreocrding.IsVisible || !_IsPaused)
            {
                Btnpushreocrding.Visibility = Visibility.Visible;
                _musicPlayer.Play();
            }
        }

        /// <summary>
        /// Handles a click on the slider track without a drag, so it applies the same
        /// seek-and-resume logic as a finished drag.
        /// </summary>
        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDragging)
            {
                IsDragging = false;
                UpdatePlaybackPosition();
                if (Btnpushreocrding.IsVisible || !_IsPaused)
                {
                    Btnpushreocrding.Visibility = Visibility.Visible;
                    _musicPlayer.Play();
                }
            }
        }

        /// <summary>
        /// Only user drags update the time text. For example, 3725 seconds show as "01:02:05". The
        /// listen-pause handler is then called with null event arguments.
        /// </summary>
        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsDragging)
            {
                TimeSpan currentTime = TimeSpan.FromSeconds(SliderSong.Value);
                TxtCurrentPosition.Text = $"{currentTime.Hours:D2}:{currentTime.Minutes:D2}:{currentTime.Seconds:D2}";

                BtnListenPause_Click(sender, null);
            }
        }
    }
}
