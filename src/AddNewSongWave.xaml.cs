/*
 * Drives a WPF window for adding a song: it fills the detail combo boxes from Utility lists and
 * lists the active microphones and speakers through CSCore. It records into tmpRecording.wav under
 * AppInfo.AppDataTempDirPath, and appending, insert and punch-in/out recording keep the earlier
 * audio in tmpRecordingDuplicate.wav. The handlers share the player (_musicPlayer), the capture
 * chain (soundIn, soundInSource, convertedSource, waveWriter), _RecordingTimer and the flags
 * _IsRecording, _IsPaused, _IsLisning and _IsClose. Window_Loaded must run first, because it adds
 * the dialog hosts and loads the device lists that BtnRecord_Click and PreparePunchInOutRecording
 * index into. Almost every method wraps its body in a try whose catch ignores the exception and
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CSCore.SoundIn;
using CSCore.MediaFoundation;
using CSCore;
using CSCore.Codecs;
using CSCore.CoreAudioAPI;
using CSCore.Streams;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Views.FreeVersion;
using System.Collections.Generic;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for AddNewSongWave.xaml
    /// </summary>
    public partial class AddNewSongWave : Window
    {
        #region Combobox 

        /// <summary>
        /// Binds each combo box to its Utility list and then fills the title and album list. All of
        /// these steps share one try, so if an assignment throws, the remaining bindings,
        /// LoadSongData and RefreshAlbumList are all skipped.
        /// </summary>
        private void InitializeComboboxes()
        {
            try
            {
                CmbStyle.ItemsSource = Utility.Styles;
                CmbRating.ItemsSource = Utility.Ratings;
                CmbTempo.ItemsSource = Utility.Tempos;
                // Only the first four entries of SongCompletedStatus are offered. ToList turns
                // that Take into a concrete list for the combo box.
                CmbCompleteStatus.ItemsSource = Utility.SongCompletedStatus.Take(4).ToList();
                CmbRecordStatus.ItemsSource = Utility.RecordStatus;
                CmbCopyrightStatus.ItemsSource = Utility.CopyrightStatus;
                CmbRegProStatus.ItemsSource = Utility.RegisteredWithProStatus;


                LoadSongData();
                RefreshAlbumList();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Rebuilds _Albums from the titles in albumManager.Albums. The Clear comes first, so
        /// calling it again replaces the entries instead of adding duplicates. When albumManager
        /// has no albums, _Albums is left empty.
        /// </summary>
        public void RefreshAlbumList()
        {
            try
            {
                _Albums.Clear();

                if (albumManager.Albums.Count > 0)
                {
                    foreach (AlbumInfo album in albumManager.Albums)
                    {
                        _Albums.Add(album.AlbumTitle);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        private void CmbAlbums_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }



        /// <summary>
        /// Copies _Song.FileName into the title box. When _Song is null, the box keeps whatever
        /// text it already had.
        /// </summary>
        private void LoadSongData()
        {
            try
            {
                if (_Song != null)
                {
                    TxtSongTitle.Text = _Song.FileName;

                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        /// <summary>
        /// Hands the click to BtnCancel_Click. That handler is async void, so this try only sees
        /// exceptions thrown before its first await.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnCancel_Click(sender, e);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops playback, the song timer, capture and the recording timer, then decides whether
        /// the window may close. _IsClose is true for the duration of the handler and is reset in
        /// finally on every exit, including the early returns that leave the window open.
        /// </summary>
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _IsClose = true;

                _musicPlayer.Stop();
                _SongPlayTimer.Stop();
                // soundIn and _RecordingTimer may still be null before any recording has been
                // made, hence the null-conditional calls.
                soundIn?.Stop();

                _RecordingTimer?.Stop();

                // The devices are already stopped by this point. While _IsRecording is set, the
                // window only shows the notice and stays open.
                if (_IsRecording)
                {
                    string msg = "Song is being recorded, please stop recording to proceed.";
                    await ShowDialogMessage(new YesNoMsgBox("Recording", msg, false, false, false, false, false, false));
                    return;
                }
                else
                {
                    // An existing tmpRecording.wav means recorded audio that has not been saved.
                    // Without it, no question is asked and the window closes through the shared
                    // code below.
                    string fv = Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");

                    if (File.Exists(fv))
                    {
                        string msg = "Want to save your changes?";

                        var ret_ = await ShowDialogMessage2(new YesNoCancelMsgBox("Save Changes", msg, true, true));
                        // Yes means save, No means discard,
                        // and any other value returns with the window left open. A result that is
                        // no MessageBoxResult, such as the false that ShowDialogMessage2 returns on
                        // failure, throws here and the outer catch returns.
                        MessageBoxResult m = (MessageBoxResult)ret_;

                        // YES 
                        if (m == MessageBoxResult.Yes)
                        {
                            // Stop runs before Save. After both, control falls through to
                            // DialogResult = true and the shared close code.
                            BtnStop_Click(sender, e);
                            BtnSave_Click(sender, e);
                        }
                        else
                        {
                            // CANCEL 
                            if (m == MessageBoxResult.No)
                            {
                                // The No branch stops recording, removes the audio files through
                                // ClearAllAudioFiles, hides the shade and closes. It then also
                                // falls through to DialogResult = true and the shared close code.
                                BtnStop_Click(sender, e);

                                ClearAllAudioFiles();

                                _MainWin.GridShade.Visibility = Visibility.Collapsed;
                                this.Close();
                            }
                            else
                            {
                                // Cancel, or any result other than Yes or No, leaves the window
                                // open. The finally block still clears _IsClose.
                                return;
                            }
                        }
                        DialogResult = true;
                    }
                    
                    // Disables the playback controls, disposes every audio resource and then nulls
                    // the fields, in that order, before the window closes.
                    PlaybackBtnController(false, true, true);
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    this.Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception on the way leaves the window open.
                return;
            }
            finally
            {
                _IsClose = false;

            }
        }

        /// <summary>
        /// Adds a MaterialDesign DialogHost named WinDialogHost30 to RootGrid. ShowDialogMessage2
        /// finds the host by this identifier, so this has to run first, which Window_Loaded does.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                DialogHost h = new DialogHost();
                h.Identifier = "WinDialogHost30";
                RootGrid.Children.Add(h);

            }
            catch (Exception ex)
            {
            }
        }

        async Task<object> ShowDialogMessage2(YesNoCancelMsgBox msgBox)
        {
            try
            {
                // DialogHost.Show completes only when the dialog closes. It yields the value the
                // dialog was closed with, such as the MessageBoxResult that BtnCancel_Click casts.
                object ret = await DialogHost.Show(msgBox, "WinDialogHost30");
                return ret;
            }
            catch (Exception ex)
            {
                // Returning false here (a bool, not a MessageBoxResult) makes the caller's cast
                // throw.
                return false;
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RadioExistingSong_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks IsChecked == true because the property is a nullable bool. Only a checked state
        /// switches the section to recording.
        /// </summary>
        private void RadioRecordSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RadioRecordSong.IsChecked == true)
                {
                    UpdateRecordingSection(RecordingSectionOptions.RecordSong);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Switches the section to details-only mode when the button ends up checked.
        /// </summary>
        private void RadioWithoutSongFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RadioWithoutSongFile.IsChecked == true)
                {
                    UpdateRecordingSection(RecordingSectionOptions.SaveDetailsOnly);
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Saves the whole lyrics document, from ContentStart to ContentEnd, as XAML into a memory
        /// stream and decodes those bytes as UTF-8. There is no try here, so a failing Save reaches
        /// the caller.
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
        /// Encodes a WAV file to MP3 at 192 kbps with the Media Foundation encoder. It returns
        /// false when no MP3 media type exists, when opening or resampling the input fails, or on
        /// any later exception, and true only after every byte has been written.
        /// </summary>
        private bool ConvertWaveToMp3(string inputWaveFile, string outputFilePath)
        {
            try
            {
                //find suitable sample rate for output file
                //(must be supported by the encoder)
                Guid encoderAudioSubType = AudioSubTypes.MpegLayer3;
                // An empty list means Media Foundation offers no MP3 encoder on this machine, so
                // the method stops before opening the input.
                var mediaTypes = MediaFoundationEncoder.GetEncoderMediaTypes(encoderAudioSubType);
                if (!mediaTypes.Any())
                    return false;

                //find suitable sample rate for output file
                //(same channels as input, supported by the encoder)
                IWaveSource source;
                try
                {
                    source = CodecFactory.Instance.GetCodec(inputWaveFile);

                    #region If Necessary
                    // Resampling runs when no encoder media type has both the source's sample rate
                    // and its channel count.
                    if (mediaTypes.All(x => x.SampleRate != source.WaveFormat.SampleRate || x.Channels != source.WaveFormat.Channels))
                    {
                        // Picks the encoder rate closest to the source rate among types with the
                        // same channel count. Example: a 48000 Hz stereo source with types (48000,
                        // mono), (44100, stereo) and (32000, stereo) has no exact match, and the
                        // nearest stereo type gives 44100. If no type has the source's channel
                        // count, First throws and the inner catch returns false.
                        var sampleRate = mediaTypes.OrderBy(x => Math.Abs(source.WaveFormat.SampleRate - x.SampleRate))
                            .First(x => x.Channels == source.WaveFormat.Channels).SampleRate;
                        source = source.ChangeSampleRate(sampleRate);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    return false;
                }

                // Disposes whichever source is current: the resampled one when resampling ran,
                // otherwise the decoded file.
                using (source)
                {
                    // 192000 is the bit rate in bits per second. Disposing the encoder at the end
                    // of the block finishes the MP3 file.
                    using (var encoder =
                        MediaFoundationEncoder.CreateMP3Encoder(source.WaveFormat, outputFilePath, 192000))
                    {
                        // Holds one second of audio per read. For example, 44100 Hz, 16-bit stereo
                        // gives 44100 × 4 = 176400 bytes.
                        byte[] buffer = new byte[source.WaveFormat.BytesPerSecond];
                        int read;
                        // Read returns 0 at the end of the input, which ends the copy loop. Only
                        // the bytes actually read are passed to the encoder.
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                            encoder.Write(buffer, 0, read);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }


        private void BtnUnTagAlbum_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick an MP3, WAV or M4A file starting in the Music folder. If the chosen
        /// path already belongs to a song in config._Songs, it shows a notice naming that song. For
        /// a new file, nothing further happens in this handler.
        /// </summary>
        private async void BtnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog od = new Microsoft.Win32.OpenFileDialog()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    Title = "Select Song File",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "MP3 files (*.mp3)|*.mp3|WAV files (*.wav)|*.wav|M4A files (*.m4a)|*.m4a",
                    FilterIndex = 0,
                    RestoreDirectory = true,
                    ReadOnlyChecked = true,
                    ShowReadOnly = true
                };



                if (od.ShowDialog() == true)
                {
                    // Both sides are lowercased, so paths that differ only in letter case count as
                    // the same file. The lookup runs a second time to fetch the existing song's
                    // name for the message.
                    if (config._Songs.FirstOrDefault(i => i.FilePath.ToLower() == od.FileName.ToLower()) != null)
                    {
                        string msg = "This song file is already listed in app as '" + config._Songs.FirstOrDefault(i => i.FilePath.ToLower() == od.FileName.ToLower()).FileName + "'. Please try selecting different file.";
                        await ShowDialogMessage(new YesNoMsgBox("Existing Song", msg, false, false, false, false, false, false));
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs on every close, including the this.Close() calls in BtnCancel_Click, so the main
        /// window's shade is always hidden again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_MainWin.GridShade.Visibility == Visibility.Visible)
                {
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The dialog hosts are added before anything can show a dialog. Device lists are loaded
        /// before UpdateRecordControls reads InputDevices. A leftover tmpRecording.wav is deleted,
        /// so each window starts with no recorded audio and the save prompt in BtnCancel_Click only
        /// appears after a new recording.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();

                // Adds the second host (WinDialogHost30), the one ShowDialogMessage2 uses.
                AddAndInitializeDialogHost1();

                LoadInputDevices();
                LoadOutputDevices();

                // LoadOutputDevices has just set GridRecordControls through UpdateSpeakerStatus.
                // This call runs later, so the microphone state decides whether the grid is
                // enabled.
                UpdateRecordControls();

                string fv = Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");

                BtnBackward_Click(sender, e);

                if (File.Exists(fv))
                {
                    File.Delete(fv);
                }

                // Reset Waveform Display and Playhead
                WaveformCanvas.Children.Clear(); // Clears all elements
                // Moves the playhead to 0 while it is detached, so it reappears at the start when
                // added back.
                UpdatePlayheadPosition(0);
                WaveformCanvas.Children.Add(PlayheadLine); // Re-add the playhead line
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Lists active capture endpoints in InputDevices and in CmbMic, with a placeholder at
        /// combo index 0. That keeps CmbMic index i matched to InputDevices[i - 1]. The device
        /// whose FriendlyName equals config.DefaultMic is selected, otherwise the placeholder. When
        /// no capture device is active, both lists are left as they were.
        /// </summary>
        private void LoadInputDevices()
        {
            try
            {
                string inputDeviceNameFromConfig = config.DefaultMic;

                using (var mmdeviceEnumerator = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
                {
                    if (mmdeviceEnumerator.Any())
                    {
                        InputDevices.Clear();
                        CmbMic.Items.Clear();
                        CmbMic.Items.Add("Select input device");

                        bool found = false;

                        foreach (var device in mmdeviceEnumerator)
                        {
                            InputDevices.Add(device);
                            CmbMic.Items.Add(device);


                            if (device.FriendlyName == inputDeviceNameFromConfig)
                            {
                                CmbMic.SelectedItem = device;
                                found = true;
                            }
                            else
                            {
                                // Before a match, each device resets the selection to the
                                // placeholder. After a match, later devices leave it alone. If two
                                // devices share the configured name, the later one ends up
                                // selected.
                                if (!found)
                                    CmbMic.SelectedItem = CmbMic.Items[0];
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
        /// Fills _OutputDevice with speaker names behind a placeholder at index 0 and selects the
        /// configured speaker, else the first real device, else nothing. Example: devices A and B
        /// with config "B" give [placeholder, A, B] and indx 2, so B is chosen. Config "C" gives
        /// indx -1, so A is chosen. UpdateSpeakerStatus always runs at the end.
        /// </summary>
        private void LoadOutputDevices()
        {
            try
            {
                if (_OutputDevice != null)
                {
                    // Clearing first means a reload replaces the old names, and an empty render
                    // list leaves _OutputDevice with no entries.
                    _OutputDevice.Clear();
                }

                string outputDeviceNameFromConfig = config.DefaultSpeaker;

                using (var mmdeviceEnumerator = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active))
                {
                    if (mmdeviceEnumerator.Any())
                    {
                        _OutputDevice.Add("Select output device");
                        var indx = -1;
                        foreach (var device in mmdeviceEnumerator)
                        {
                            _OutputDevice.Add(device.FriendlyName);

                            if (device.FriendlyName == outputDeviceNameFromConfig)
                            {
                                // IndexOf includes the placeholder, so a match is never at 0.
                                indx = _OutputDevice.IndexOf(device.FriendlyName);
                            }
                        }

                        if (indx != -1)
                        {
                            CmbSpeaker.SelectedItem = _OutputDevice[indx];
                        }
                        else
                        {
                            if (_OutputDevice.Count > 1)
                            {
                                CmbSpeaker.SelectedItem = _OutputDevice[1];
                            }
                            else
                            {
                                CmbSpeaker.SelectedItem = null;
                            }
                        }

                        if (_OutputDevice.Count > 0)
                        {
                            // Binds the list as ItemsSource and applies the same selection rule as
                            // above to the bound items.
                            CmbSpeaker.ItemsSource = _OutputDevice;
                            CmbSpeaker.SelectedItem = indx != -1 ? _OutputDevice[indx] : (_OutputDevice.Count > 1 ? _OutputDevice[1] : null);
                        }
                    }
                    else
                    {
                        // With no active speaker, _OutputDevice is empty here, so the status text
                        // shows the no-speaker message.
                        UpdateSpeakerStatus();
                        MusicApp.Models.LogWriter.Log("LoadOutputDevices", "No devices found.");
                    }
                }
            }
            catch (Exception ex)
            {
            }

            UpdateSpeakerStatus();
        }

        /// <summary>
        /// Enables GridRecordControls at full opacity when at least one microphone is listed.
        /// Otherwise it disables the grid, dims it to 0.6 and shows the no-mic text.
        /// UpdateSpeakerStatus writes the same grid, so whichever of the two runs last decides its
        /// state.
        /// </summary>
        private void UpdateRecordControls()
        {
            try
            {
                if (InputDevices.Count > 0)
                {
                    TxtNoMicStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1;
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
        /// Counts the placeholder, so the grid is enabled whenever any render device was found, and
        /// disabled and dimmed when none was.
        /// </summary>
        private void UpdateSpeakerStatus()
        {
            try
            {
                if (_OutputDevice.Count > 0)
                {
                    TxtNoCmbSpeakerStatus.Visibility = Visibility.Collapsed;
                    GridRecordControls.IsEnabled = true;
                    GridRecordControls.Opacity = 1;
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
        /// Runs only for an unregistered config that already holds songs. It reloads config._Songs
        /// from the SQLite music table and counts the enabled songs. When that count is 0 or
        /// exactly 20, it opens SelectLimitedSongs modally behind the shade and saves the enabled
        /// flags if the dialog returns true.
        /// </summary>
        public async Task ShowSelectVersionSongsWindow()
        {
            try
            {
                if (!config.IsRegistered)
                {
                    if (config._Songs.Count > 0)
                    {
                        List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();
                        // Clearing and re-adding keeps the same collection object, so every holder
                        // of config._Songs sees the reloaded songs.
                        config._Songs.Clear();

                        foreach (var song in songs)
                        {
                            config._Songs.Add(song);
                        }

                        int count = config._Songs.Count(i => i.IsEnabled);

                        if (count == 0 || count == 20)
                        {
                            _MainWin.GridShade.Visibility = Visibility.Visible;
                            SelectLimitedSongs win = new SelectLimitedSongs(false);

                            if (win.ShowDialog().Value)
                            {
                                await config.SaveIsEnabledStatusInDB(false);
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
        /// Starts or resumes recording. It refuses while listening, when punch-in is checked
        /// without both markers, or when insert mode has no position, and it asks for a microphone
        /// when the placeholder is selected or no player exists. A paused take resumes on the same
        /// capture. Otherwise insert mode wins over punch-in/out, which wins over normal recording,
        /// where an existing file means append and no file means a fresh take.
        /// </summary>
        private async void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_IsLisning)
                {
                    string msg = "Song is being listened to. Please stop listening to proceed with the new recording.";
                    await ShowDialogMessage(new YesNoMsgBox("listening", msg, false, false, false, false, false, false));
                    return;
                }

                if (PunchInOutCheckBox.IsChecked == true)
                {
                    // -1 marks a marker that has not been set.
                    if (this._startMarkerPositionSeconds == -1 || this._endMarkerPositionSeconds == -1)
                    {
                        string msg = "Punch-in is selected! Either de-select Punch-In or set Punch-in/Out points before trying to record.";
                        await ShowDialogMessage(new YesNoMsgBox("Alert!", msg, false, false, false, false, false, false));
                        return;
                    }
                }

                if (SplitCheckBox.IsChecked == true && _insertStartPositionSeconds == -1)
                {
                    string msg = "Insert mode is selected! Either de-select Insert mode or set Insert position before trying to record.";
                    await ShowDialogMessage(new YesNoMsgBox("Alert!", msg, false, false, false, false, false, false));
                    return;
                }

                // Index 0 is the "Select input device" placeholder, not a microphone.
                var m = CmbMic.SelectedIndex == 0;

                if (_musicPlayer == null || m == true)
                {
                    SelectInputDevice();
                    return;
                }
                else
                {
                    _IsRecording = true;
                    BtnPause.Visibility = Visibility.Visible;
                    BtnPause.IsEnabled = true;

                    // Resuming restarts the existing capture and timer without touching the file,
                    // counters or recorded duration.
                    if (_IsPaused)
                    {
                        BtnRecord.Visibility = Visibility.Collapsed;
                        BtnRecord.IsEnabled = false;
                        soundIn.Start();
                        _RecordingTimer.Start();
                        _IsPaused = false;
                    }
                    else
                    {
                        if (!_IsPaused)
                        {
                            // The undo state is saved before any temp file is copied or deleted.
                            await SaveUndoStateAsync();

                            string path = AppInfo.AppDataTempDirPath;
                            string outputFilePath1 = Path.Combine(path, "tmpRecording.wav");
                            // Punch-in counts as selected only when both markers are at or past 0.
                            bool isPunchInSelected = (_startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds >= 0);
                            bool isPunchInOutChecked = (PunchInOutCheckBox != null && PunchInOutCheckBox.IsChecked == true);

                            // ── MODE 1: Insert mode (highest priority) ──────────────────────────────
                            bool isInsertMode = (SplitCheckBox != null && SplitCheckBox.IsChecked == true) &&
                                                _insertStartPositionSeconds >= 0;

                            // Insert and punch modes need an existing recording. Without
                            // tmpRecording.wav both fall through to normal mode, which then starts
                            // a fresh take.
                            if (isInsertMode && File.Exists(outputFilePath1))
                            {
                                await StartInsertModeRecordingAsync(outputFilePath1);
                                return;
                            }
                            // ── MODE 2: Punch In/Out (second priority) ───────────────────────────────
                            else if (isPunchInSelected && isPunchInOutChecked && File.Exists(outputFilePath1))
                            {
                                await StartPunchInOutRecordingAsync(outputFilePath1);
                                return;
                            }
                            // ── MODE 3: Normal Overwrite/Append ──────────────────────────────────────
                            else
                            {
                                if (File.Exists(outputFilePath1))
                                {
                                    _IsAppendAudio = true;

                                    string duplicateFilePath = Path.Combine(path, "tmpRecordingDuplicate.wav");
                                    // Passing true overwrites any older duplicate, so it always
                                    // holds the audio as it was just before this take.
                                    File.Copy(outputFilePath1, duplicateFilePath, true);

                                    if (SplitCheckBox != null && SplitCheckBox.IsChecked == true)
                                    {
                                        double startSeconds = 0;
                                        // The start point comes from the first source that has a
                                        // value: the player position if a file is loaded, else the
                                        // slider, else the parsed position text. If parsing fails,
                                        // startSeconds stays 0.
                                        if (_musicPlayer != null && _musicPlayer.Length.TotalSeconds > 0)
                                        {
                                            startSeconds = _musicPlayer.Position.TotalSeconds;
                                        }
                                        else if (SliderSong != null && SliderSong.Maximum > 0)
                                        {
                                            startSeconds = SliderSong.Value;
                                        }
                                        else
                                        {
                                            if (TryParseTime(TxtCurrentPosition.Text, out int ts))
                                                startSeconds = ts;
                                        }
                                        _appendStartSeconds = startSeconds;
                                        // The cast drops the fraction. For example, 12.9 seconds
                                        // splits at 12 while _appendStartSeconds keeps 12.9.
                                        await SplitAudioForInsert(outputFilePath1, (int)startSeconds);
                                    }
                                    else
                                    {
                                        if (_musicPlayer != null && _musicPlayer.Length.TotalSeconds > 0)
                                        {
                                            _appendStartSeconds = _musicPlayer.Position.TotalSeconds;
                                        }
                                        else if (SliderSong != null && SliderSong.Maximum > 0)
                                        {
                                            _appendStartSeconds = SliderSong.Value;
                                        }
                                        else
                                        {
                                            if (TryParseTime(TxtCurrentPosition.Text, out int ts))
                                                _appendStartSeconds = ts;
                                        }
                                    }
                                }
                                else
                                {
                                    // No earlier recording exists, so this take is not appended to
                                    // anything.
                                    _IsAppendAudio = false;
                                }
                            }

                            // ── CLEANUP before recording ───────────────────────────────
                            BtnBackward_Click(sender, e);
                            // The player is disposed and given 100 ms before the delete, so it no
                            // longer holds the file.
                            _musicPlayer.CleanupPlayback();
                            _musicPlayer.Dispose();
                            await Task.Delay(100);

                            if (File.Exists(outputFilePath1))
                            {
                                try
                                {
                                    File.Delete(outputFilePath1);
                                }
                                catch (IOException)
                                {
                                    // A locked file gets one retry after 200 ms. A second failure
                                    // is ignored.
                                    await Task.Delay(200);
                                    try { File.Delete(outputFilePath1); } catch { }
                                }
                            }
                        }



                        // A new take starts its counters, recorded duration and displayed times
                        // and size from zero.
                        RecSecCounter = 0;
                        recCounter = new TimeSpan(0, 0, 0);
                        // Reset duration to 0 for a new recording (starting fresh)
                        // Duration is preserved only when continuing a paused recording
                        _recordedAudioDurationSeconds = 0;
                        BtnPause.Visibility = Visibility.Visible;
                        BtnRecord.Visibility = Visibility.Collapsed;
                        BtnStop.IsEnabled = true;
                        String text1 = "00:00:00";
                        TxtRecordingTimer.Text = text1;
                        TxtRecLength.Text = text1;
                        TxtRecFileSize.Text = "0 KB";
                        TxtTotalLength.Text = text1;

                        // Each take gets a new timer firing every second. System.Timers.Timer
                        // raises Elapsed on a thread-pool thread, not the UI thread.
                        _RecordingTimer = new System.Timers.Timer();
                        _RecordingTimer.Elapsed += new System.Timers.ElapsedEventHandler(this._RecordingTimer_Elapsed);
                        _RecordingTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                        _RecordingTimer.AutoReset = true;
                        _RecordingTimer.Start();

                        string outputFilePath = Path.Combine(AppInfo.AppDataTempDirPath, "tmpRecording.wav");
                        // The song now points at the temp file being recorded. When appending, the
                        // earlier audio is kept in the duplicate.
                        _Song.FilePath = outputFilePath;

                        _musicPlayer.CleanupPlayback();
                        _musicPlayer.Dispose();

                        if (File.Exists(outputFilePath))
                        {
                            File.Delete(outputFilePath);
                        }

                        // Reset Waveform Display and Playhead
                        WaveformCanvas.Children.Clear(); // Clears all elements
                        UpdatePlayheadPosition(0);
                        WaveformCanvas.Children.Add(PlayheadLine); // Re-add the playhead line
                        PlaybackBtnController(false, false); // Disables playback controls, if any are used on this window

                        // Capture writes into tmpRecording.wav, which was deleted just above, so
                        // the new take starts an empty file.
                        StartRecording(outputFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Applies the enabled state, then optionally disposes resources, then optionally nulls
        /// them, in that order. With the defaults it only disables the playback controls.
        /// </summary>
        private void PlaybackBtnController(bool activate = false, bool PlayerDispose = false, bool nullparamaters = false)
        {

            try
            {
                SetPlaybackControlsEnabledState(activate);
                if (PlayerDispose) DisposeResources();
                if (nullparamaters) NullifyResources();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The chained assignment gives all six playback controls the same enabled state.
        /// </summary>
        private void SetPlaybackControlsEnabledState(bool state)
        {
            TxtCurrentPosition.IsEnabled = SliderSong.IsEnabled = TxtTotalLength.IsEnabled = BtnPlay.IsEnabled = BtnForward.IsEnabled = BtnBackward.IsEnabled = state;
        }

        /// <summary>
        /// Each disposal runs through its own SafeDispose call, so a null field or a failing
        /// Dispose does not stop the rest.
        /// </summary>
        private void DisposeResources()
        {
            SafeDispose(() => _musicPlayer.CleanupPlayback(), "Error cleaning up playback");
            SafeDispose(() => soundIn.Dispose(), "Error disposing soundIn");
            SafeDispose(() => soundIn.Dispose(), "Error disposing soundIn");
            SafeDispose(() => _RecordingTimer.Dispose(), "Error disposing _RecordingTimer");
            SafeDispose(() => waveWriter.Dispose(), "Error disposing waveWriter");
            SafeDispose(() => convertedSource.Dispose(), "Error disposing convertedSource");
            SafeDispose(() => _musicPlayer.Dispose(), "Error disposing _musicPlayer");
            SafeDispose(() => _MMDevice.Dispose(), "Error disposing _MMDevice");
            SafeDispose(() => _SongPlayTimer.Dispose(), "Error disposing _SongPlayTimer");
        }

        /// <summary>
        /// Has no try of its own, so a null _musicPlayer throws here and PlaybackBtnController's
        /// catch ends the call. _musicPlayer itself keeps its reference.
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
        #region PUNCH IN/OUT RECORDING MANAGEMENT

        /// <summary>
        /// Tears down any previous capture chain: soundIn, then soundInSource (with its handler
        /// removed first), convertedSource and waveWriter. It then builds a new chain on the chosen
        /// microphone and converts the input to 44.1 kHz, 16-bit stereo. Capture is initialized but
        /// not started here, and waveWriter stays null until OnDataAvailable receives data.
        /// </summary>
        private void PreparePunchInOutRecording(string outputFilePath)
        {
            try
            {
                // Store the output path
                currentOutputFilePath = outputFilePath;

                // ──────────────────────────────────────────────
                // Clean up any previous recording objects
                // ──────────────────────────────────────────────
                if (soundIn != null)
                {
                    try { soundIn.Stop(); } catch { }
                    soundIn.Dispose();
                    soundIn = null;
                }

                if (soundInSource != null)
                {
                    // The handler is removed before Dispose, so the old source can no longer call
                    // OnDataAvailable.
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

                // ──────────────────────────────────────────────
                // Setup fresh audio capture
                // ──────────────────────────────────────────────
                MMDevice mmd = InputDevices[CmbMic.SelectedIndex - 1];

                // The device comes from SelectedIndex - 1 because of the placeholder at index 0.
                // For example, combo index 2 selects InputDevices[1].
                meter.Endpoint = mmd;
                meter.StartTimer();
                // Removing before adding keeps a single pitch subscription however often this
                // runs. A new delegate removes the old one because delegates compare equal by
                // target and method.
                meter.pitchHandler -= new EventHandler<double>(MicrophonePitch);
                meter.pitchHandler += new EventHandler<double>(MicrophonePitch);

                // Create new SoundIn capture
                soundIn = new WasapiCapture();
                soundIn.Device = mmd;
                soundIn.Initialize();

                // Setup audio source chain - keep it simple and direct
                soundInSource = new SoundInSource(soundIn);
                soundInSource.FillWithZeros = false; // Don't fill gaps - we'll handle that ourselves

                // Convert to the format we need (44.1kHz, 16-bit stereo)
                convertedSource = soundInSource
                    .ChangeSampleRate(44100)
                    .ToSampleSource()
                    .ToWaveSource(16)
                    .ToStereo();

                // Initialize variables for new recording
                waveWriter = null; // Will be created when first data arrives
                // The early-buffer list is reused across takes and emptied, so data from a
                // previous take is never written into this one.
                if (initialBuffers == null)
                {
                    initialBuffers = new List<byte[]>();
                }
                else
                {
                    initialBuffers.Clear();
                }
                _skipLeadingSilence = true;

                // Hook up the DataAvailable event
                soundInSource.DataAvailable += OnDataAvailable;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets up punch-in/out recording. It copies the current recording into the duplicate,
        /// deletes tmpRecording.wav so the merged result is written fresh, arms the punch flags and
        /// resets counters and UI, and replaces the timer without starting it. It then prepares
        /// capture, rebuilds the player on the duplicate and starts background playback, while
        /// recording waits for the punch-in.
        /// </summary>
        private async Task StartPunchInOutRecordingAsync(string baseRecordingPath)
        {
            try
            {
                //Keep punch recording based on the original tmpRecording.wav,
                //but stage it into the duplicate file that the normal overwrite/append flow uses.
                string path = AppInfo.AppDataTempDirPath;
                string duplicateFilePath = Path.Combine(path, "tmpRecordingDuplicate.wav");
                string outputFilePath1 = Path.Combine(path, "tmpRecording.wav");

                // Preserve existing song + stage the current song into duplicate so PlayRecord keeps using duplicate
                // while the merged song gets written back to tmpRecording.wav.
                try
                {
                    // baseRecordingPath is tmpRecording.wav in BtnRecord_Click, so the copy must
                    // come before the delete below or the existing audio would be lost.
                    if (File.Exists(baseRecordingPath))
                    {
                        File.Copy(baseRecordingPath, duplicateFilePath, true);
                    }

                    if (File.Exists(outputFilePath1))
                    {
                        File.Delete(outputFilePath1);
                    }
                }
                catch (Exception)
                {
                }


                // Reset punch-in/out mode state
                isPunchInOutMode = true;
                // Punch mode is armed but not yet capturing. isWaitingForPunchInStart marks that
                // the punch-in point has not been reached.
                isPunchInOutRecording = false;
                isWaitingForPunchInStart = true;

                _recordedAudioDurationSeconds = 0;
                _IsAppendAudio = true;
                RecSecCounter = 0;
                recCounter = TimeSpan.Zero;
                string text1 = "00:00:00";
                TxtRecordingTimer.Text = text1;
                TxtRecLength.Text = text1;
                TxtRecFileSize.Text = "0 KB";
                TxtTotalLength.Text = text1;

                // Show pause button and hide record button for punch-in/out mode
                BtnPause.Visibility = Visibility.Visible;
                BtnPause.IsEnabled = true;
                BtnRecord.Visibility = Visibility.Collapsed;
                BtnRecord.IsEnabled = false;
                BtnStop.IsEnabled = true;

                // Clean up old timer
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Stop();
                    // Removing the handler before disposing means the old timer can no longer run
                    // _RecordingTimer_Elapsed. A new delegate removes the old one because delegate
                    // equality compares target and method.
                    _RecordingTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this._RecordingTimer_Elapsed);
                    _RecordingTimer.Dispose();
                }

                // Set up timer
                _RecordingTimer = new System.Timers.Timer(1000);
                _RecordingTimer.AutoReset = true;
                _RecordingTimer.Elapsed += new System.Timers.ElapsedEventHandler(this._RecordingTimer_Elapsed);


                PreparePunchInOutRecording(outputFilePath1);

                // Prepare the player for playback
                try
                {
                    if (_musicPlayer != null)
                    {
                        try { _musicPlayer.Stop(); } catch { }
                        _musicPlayer.CleanupPlayback();
                        _musicPlayer.Dispose();
                    }
                }
                catch (Exception)
                {
                }
                // A fresh player is created after the old one is disposed, and PlaybackStopped is
                // subscribed again.
                _musicPlayer = new MusicPlayer();
                _musicPlayer.PlaybackStopped += _musicPlayer_PlaybackStopped;

                // IMPORTANT: For punch-in recording, set _Song.FilePath to the DUPLICATE (original audio)
                // This ensures the background audio plays continuously during recording
                // The duplicate file is always the original audio when in punch-in mode
                _Song.FilePath = File.Exists(duplicateFilePath) ? duplicateFilePath : baseRecordingPath;

                // Start playback from 3 seconds before punch-in point (or from beginning if punch-in starts early)
                double currentPos = 0.0;

                // Get current playback position from the playhead, falling back to the slider
                if (PlayheadLine != null)
                {
                    // The playhead's canvas X is turned into seconds, and it takes precedence over
                    // the slider when both exist.
                    currentPos = SecondsFromCanvasX(PlayheadLine.X1);
                }
                else if (SliderSong != null)
                {
                    currentPos = SliderSong.Value;
                }

                double startPlaybackSeconds = currentPos;

                // If we reached punch-in start, start playback 3 s before it instead
                if (_startMarkerPositionSeconds >= 0 && currentPos >= _startMarkerPositionSeconds)
                {
                    double lookBackSeconds = 3.0;
                    // Example: with the punch-in marker at 10 s and the playhead at 15 s, playback
                    // starts at 7 s. With the marker at 2 s, Math.Max clamps the start to 0. A
                    // playhead before the marker starts playback right where it is.
                    startPlaybackSeconds = Math.Max(0.0, _startMarkerPositionSeconds - lookBackSeconds);
                }

                _pausedTime = TimeSpan.FromSeconds(startPlaybackSeconds);
                // The cast drops the fraction, so 7.6 seconds becomes 7.
                StartTimeInSec = (int)startPlaybackSeconds;

                if (SliderSong != null)
                {
                    SliderSong.Value = startPlaybackSeconds;
                }

                // Update playhead visual position
                UpdatePlayheadPosition(startPlaybackSeconds);

                // Make sure IsPlaying is false so PlayRecord will start fresh
                IsPlaying = false;
                // Only disables the playback controls. Nothing is disposed or nulled, since the
                // new player and capture chain are about to be used.
                PlaybackBtnController(false, false, false);


                // Small delay to ensure cleanup is complete
                await Task.Delay(100);

                // Start playback first, which will continue through the entire recording
                PlayRecord(_Song);

                // Don't start recording immediately - wait for Punch In button press
            }
            catch (Exception)
            {
            }
        }
    
        #endregion
    }
}
