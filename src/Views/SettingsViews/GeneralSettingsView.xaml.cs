/*
 * Runs the general settings page. It shows the auto play option and an upgrade panel for
 * unregistered users, fills the microphone and speaker combo boxes from the active Core Audio
 * capture and render endpoints, and writes changes to the shared Configuration through
 * SaveSettings. On construction the page registers itself as the main window's
 * GeneralSettingsView. In Page_Loaded, the device lists are built before the selection handlers
 * are attached, and then the stored defaults are applied. Other handlers clear the cached song
 * table or open a feedback site with a token from productroadJwtManager, and most handlers drop
 * exceptions silently.
 */
#region Using Directives

using CSCore.CoreAudioAPI;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.productroad;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

#endregion

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for GeneralSettingsView.xaml
    /// </summary>
    public partial class GeneralSettingsView : Page
    {
        Configuration config = Configuration.GetInstance;
        private MainWindow _MainWin;
        /// <summary>
        /// _InputDevice and _OutputDevice hold a placeholder at index 0 followed by device friendly
        /// names. The combo boxes receive copies made with ToList, so later changes to these lists
        /// reach them only when ItemsSource is assigned again.
        /// </summary>
        private List<string> _InputDevice;
        private List<string> _OutputDevice;
        public GeneralSettingsView()
        {
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                _MainWin.GeneralSettingsView = this;
                _InputDevice = new List<string>();
                _OutputDevice = new List<string>();

                ChkAutoPlay.IsChecked = config.SongAutoPlay;

                if (!config.IsRegistered)
                {
                    GridUpgradeToPro.Visibility = Visibility.Visible;
                }
                else
                {
                    GridUpgradeToPro.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void BtnResetSearchResults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Are you sure you wish to delete this song?";
                // The dialog result is unboxed to bool, and a null result makes the cast throw
                // into the empty catch, so nothing is deleted. Only the song table is cleared
                // here; the album table and the scan folders are left as they are.
                if ((bool)await DialogHost.Show(new YesNoMsgBox("IxnoNor", message, false, true, false, false, false, false)))
                {
                    bool isDeleted = config._SqliteManager.ExecuteNonQuery("DELETE FROM tbl_MusicFilesData");
                    if (isDeleted)
                    {
                        message = "Songs cache cleared successfully. Please re-scan to add songs.";
                        await DialogHost.Show(new YesNoMsgBox("Cache Cleared!", message, true, false, true, false, false, false));
                        // The main window's SongView reference is cleared only when the delete
                        // reports success.
                        _MainWin.SongView = null;
                    }
                }
            }
            catch { }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadInputDevices();
                LoadOutputDevices();
                // The handlers are attached after both lists are loaded, so filling the combo
                // boxes does not save a selection. UpdateDefaultOrSelectedValues runs after this,
                // so its selection changes do pass through the handlers and are saved again.
                this.CmbMic.SelectionChanged += CmbMic_SelectionChanged;
                this.CmbSpeaker.SelectionChanged += CmbSpeaker_SelectionChanged;
                UpdateDefaultOrSelectedValues();
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateDefaultOrSelectedValues()
        {
            try
            {
                if (!string.IsNullOrEmpty(config.DefaultMic))
                {
                    // Setting Text selects the matching entry when the stored name is in the list.
                    // With no stored default, index 0 is selected instead, and that placeholder is
                    // ignored by the selection handlers.
                    CmbMic.Text = config.DefaultMic;
                }
                else
                {
                    CmbMic.SelectedIndex = 0;
                }
                if (!string.IsNullOrEmpty(config.DefaultSpeaker))
                {
                    CmbSpeaker.Text = config.DefaultSpeaker;
                }
                else
                {
                    CmbSpeaker.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region Mic Settings
        private void LoadInputDevices()
        {
            try
            {
                // Clearing in place keeps the same list instance, created in InitializeSettings,
                // across refreshes.
                if (_InputDevice != null)
                    _InputDevice.Clear();

                string _SelectedMic = config.DefaultMic;
                using (MMDeviceCollection devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
                {
                    _InputDevice.Add("Select input device");
                    // With no active capture device, the method returns here from inside the try
                    // block. ItemsSource is not reassigned, and the UpdateMicrophoneStatus call
                    // after the try block is not reached.
                    if (!devices.Any())
                    {
                        LogWriter.Log("LoadInputDevices", "No devices found.");
                        return;
                    }
                    bool hasSelected = false;
                    foreach (var item in devices)
                    {
                        _InputDevice.Add(item.FriendlyName);
                        // A device matches the stored default only by exact friendly name. Once a
                        // match is found, hasSelected stops later devices from resetting the
                        // selection to the placeholder.
                        if (item.FriendlyName == _SelectedMic)
                        {
                            CmbMic.SelectedItem = item;
                            hasSelected = true;
                        }
                        else if (!hasSelected)
                        {
                            CmbMic.SelectedItem = _InputDevice[0];
                        }
                    }
                    if (_InputDevice.Count > 0)
                    {
                        // The combo box gets the placeholder followed by every device name in
                        // enumeration order; for example, three devices give four entries.
                        CmbMic.ItemsSource = _InputDevice.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            UpdateMicrophoneStatus();
        }

        private void LoadOutputDevices()
        {
            try
            {
                if (_OutputDevice != null)
                    _OutputDevice.Clear();

                string _SelectedSpeaker = config.DefaultSpeaker;
                // This repeats LoadInputDevices for render endpoints, using the stored default
                // speaker and the output placeholder.
                using (MMDeviceCollection devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active))
                {
                    _OutputDevice.Add("Select output device");
                    if (!devices.Any())
                    {
                        LogWriter.Log("LoadOutputDevices", "No devices found.");
                        return;
                    }
                    bool hasSelected = false;
                    foreach (var item in devices)
                    {
                        _OutputDevice.Add(item.FriendlyName);
                        if (item.FriendlyName == _SelectedSpeaker)
                        {
                            CmbSpeaker.SelectedItem = item;
                            hasSelected = true;
                        }
                        else if (!hasSelected)
                        {
                            CmbSpeaker.SelectedItem = _OutputDevice[0];
                        }
                    }
                    if (_OutputDevice.Count > 0)
                    {
                        CmbSpeaker.ItemsSource = _OutputDevice.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            UpdateSpeakerStatus();
        }

        private void UpdateMicrophoneStatus()
        {
            try
            {
                if (_InputDevice != null)
                {
                    // The count includes the placeholder entry added at index 0.
                    if (_InputDevice.Count > 0)
                    {
                        TxtNoMicStatus.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TxtNoMicStatus.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    TxtNoMicStatus.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateSpeakerStatus()
        {
            try
            {
                if (_OutputDevice != null)
                {
                    if (_OutputDevice.Count > 0)
                    {
                        TxtNoSpeakerStatus.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TxtNoSpeakerStatus.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    TxtNoSpeakerStatus.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnRefreshMic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both lists are rebuilt, not only the microphone list. The selection handlers
                // stay attached, and they ignore a rebuild that leaves the selection at -1 or 0.
                LoadInputDevices();
                LoadOutputDevices();
            }
            catch (Exception ex)
            {
            }
        }

        private async void BtnSetDefaultMic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null SelectedItem throws here into the empty catch. If only the speaker is
                // unselected, DefaultMic has already changed in memory, but SaveSettings is not
                // reached.
                string _SelectedMic = CmbMic.SelectedItem.ToString();
                config.DefaultMic = _SelectedMic;

                string _SelectedSpeaker = CmbSpeaker.SelectedItem.ToString();
                config.DefaultSpeaker = _SelectedSpeaker;

                config.SaveSettings();

                string message = "Audio settings saved successfully.";
                await DialogHost.Show(new YesNoMsgBox("Audio Settings", message, true, false, true, false, false, false));
                BtnSetDefaultAudio.IsEnabled = false;
            }
            catch (Exception ex)
            {
            }
        }

        private void CmbMic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 is the "Select input device" placeholder, not a device name.
                if (CmbMic.SelectedIndex <= 0)
                    return;
                string _SelectedMic = CmbMic.SelectedItem.ToString();
                config.DefaultMic = _SelectedMic;
                config.SaveSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void CmbSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 is the output placeholder and -1 means nothing is selected, so both
                // return without saving.
                if (CmbSpeaker.SelectedIndex <= 0)
                    return;
                string _SelectedSpeaker = CmbSpeaker.SelectedItem.ToString();
                config.DefaultSpeaker = _SelectedSpeaker;
                config.SaveSettings();
                // The player control reloads its output device only after the new default speaker
                // has been stored and saved.
                _MainWin.MusicPlayControl.LoadSoundOutDevice();
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// With auto play on, the repeat-off button is shown and the repeat button hidden, as the
        /// play bar does; with it off, the reverse. An unset checkbox state counts as off.
        /// </summary>
        private void ChkAutoPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                config.SongAutoPlay = ChkAutoPlay.IsChecked.GetValueOrDefault() ? true : false;
                if (_MainWin != null)
                {
                    _MainWin.MusicPlayControl.BtnRepeatSong.Visibility = config.SongAutoPlay ? Visibility.Collapsed : Visibility.Visible;
                    _MainWin.MusicPlayControl.BtnRepeatOffSong.Visibility = config.SongAutoPlay ? Visibility.Visible : Visibility.Collapsed;
                }
                // Settings are saved after the play bar buttons are updated. If that update
                // throws, the catch below skips the save and the new value stays unsaved.
                config.SaveSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void RequestNavigate_bugReport(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // This uses the stored user name as it is. Button_Click below differs in first
                // getting the name from ActManager.getuserDetails.
                string email = config.UserEmail;
                string userName = config.UserFullName;

                productroadJwtManager jwtManager = new productroadJwtManager();
                // The token is added to the feedback URL without further encoding, and
                // UseShellExecute hands the URL to the default browser.
                string token = jwtManager.CreateProductRoadJwtToken(email, userName);

                // Append the token as a query string parameter to the product road URL
                var productRoadUrl = $"https://feedback.vendor.example/company/auth/?token={token}";

                // Open the URL in the default web browser
                Process.Start(new ProcessStartInfo
                {
                    FileName = productRoadUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string email = config.UserEmail;
                Models.Activation.ActManager _ActManager = new Models.Activation.ActManager();
                // The fetched name replaces config.UserFullName in memory only, because
                // SaveSettings is not called. A null details object throws into the empty catch,
                // and no page is opened.
                Models.APIModels.userDetails details = await _ActManager.getuserDetails(email);
                config.UserFullName = details.userName;


                productroadJwtManager jwtManager = new productroadJwtManager();
                string token = jwtManager.CreateProductRoadJwtToken(email, details.userName);

                // Append the token as a query string parameter to the product road URL
                var productRoadUrl = $"https://feedback.vendor.example/company/auth/?token={token}";

                // Open the URL in the default web browser
                Process.Start(new ProcessStartInfo
                {
                    FileName = productRoadUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
