/*
 * Settings page for checking for and installing app updates, and for turning automatic update
 * checks on or off. On load it shows the current version from the shared Configuration instance.
 * If the main window has set its pending-check flag, it runs the update check once. The check asks
 * an Updater whether an update exists. For an optional update it fetches release notes, shows them
 * as bullets and asks for confirmation before opening the modal update window, while forced
 * updates skip the prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MusicApp.Models;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System.Data.SQLite;
using System.Windows.Interop;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using MusicApp.Models.APIModels;
using CSCore.CoreAudioAPI;
using NAudio.Wave.SampleProviders;
using NAudio.Wave;
using System.Runtime.CompilerServices;

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for SettingsUpdateView.xaml
    /// </summary>
    public partial class SettingsUpdateView : Page
    {
        #region Page Code

        /// <summary>
        /// Assigned in InitializeSettings and used for the pending-check flag and for shading the
        /// main window while the update window is open.
        /// </summary>
        MainWindow _MainWin;
        Configuration config = Configuration.GetInstance;

        public SettingsUpdateView()
        {
            InitializeComponent();
            InitializeSettings();

        }
      
        private void InitializeSettings()
        {
            try
            {
                   // Uses an `as` cast, so the field stays null if the main window is some other
                   // type; Page_Loaded then throws, and the empty catch swallows it.
                   _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                ChkAppUpdate.IsChecked = config.AutoAppUpdate;

            }
            catch (Exception ex)
            {
            }
        }
        
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TxtCurrentVersion.Text = config.AppVersion?.ToString();

                // BtnAppUpdate_Click is async void and returns to this method at its first await,
                // so the flag is cleared as soon as the check starts, not when it finishes.
                if (_MainWin.CheckForAppUpdate)
                {
                    BtnAppUpdate_Click(this, e);
                    _MainWin.CheckForAppUpdate = false;

                }

            }
            catch (Exception ex)
            {
                
            }
        }
        #endregion
        #region Updates
        /// <summary>
        /// Only switches the bar's indeterminate animation on or off; it does not show or hide the
        /// bar.
        /// </summary>
        private void ShowProgress(bool showProgress)
        {
            try
            {
                if (showProgress)
                {
                    AppProgress.IsIndeterminate = true;
                }
                else
                {
                    AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public async void BtnAppUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProgress(true);
                BtnAppUpdate.Content = "Please wait...";
                // Disabling the button prevents a second check from starting while this one is
                // still awaiting.
                BtnAppUpdate.IsEnabled = false;


                try
                {
                    Updater appUpdater = new Updater();
                    if ((await appUpdater.CheckForUpdate()).HasAppUpdateAvailable)
                    {
                        // Forced updates skip the release notes and the confirmation and go
                        // straight to the update window.
                        if (appUpdater.ForceUpdate == false)
                        {
                            HttpCom Com = new HttpCom();
                            // The notes arrive as one string separated by '#'. For example, "Fix
                            // crash#Add export#" becomes two entries, "Fix crash" and "Add
                            // export", and the empty trailing piece is dropped.
                            List<string> lstupdate = new List<string>((await Com.GetVersionDesc(new InputVersioncontrol { DeviceType = 0, Version = config.AppVersion.ToString() })).Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries));

                            string str = "A new version of SongwritersdB is available. Do you wish to update to the latest version of SongwritersdB?" + Environment.NewLine + Environment.NewLine + "Note: This will close app in order to install newer version." + Environment.NewLine + Environment.NewLine;

                            foreach (var item in lstupdate)
                            {
                                str += "• " + item.Trim() + Environment.NewLine + Environment.NewLine;
                            }
                            var msgBoxDialogResult = await DialogHost.Show(new YesNoMsgBox("App Update", str, false, true, true));
                            var MsgBoxDialogResult = msgBoxDialogResult as bool?;
                            // Any result other than an explicit true cancels, including a closed
                            // dialog or a non-bool result. The button and progress bar are then
                            // restored here because the method returns early.
                            if (MsgBoxDialogResult != true)
                            {
                                BtnAppUpdate.Content = "Check for Updates";
                                BtnAppUpdate.IsEnabled = true;
                                ShowProgress(false);
                                return;
                            }
                        }
                        // ShowDialog blocks until the update window closes, so the main window's
                        // shade covers it only for that time.
                        var updateWin = new UpdateWin(ref appUpdater);
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                            updateWin.ShowDialog();
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        string str = "You are already running the latest version of SongwritersdB." + Environment.NewLine + Environment.NewLine + "Current version: " + config.AppVersion?.ToString();
                        var msgBoxDialogResult = await DialogHost.Show(new YesNoMsgBox("SongwritersdB Update", str, false, false,true));
                        var MsgBoxDialogResult = msgBoxDialogResult as bool?;
                        // Only an explicit false returns here; any other result falls through to
                        // the identical reset below.
                        if (MsgBoxDialogResult == false)
                        {
                            BtnAppUpdate.Content = "Check for Updates";
                            BtnAppUpdate.IsEnabled = true;
                            ShowProgress(false);
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failure at any stage (update check, release notes, dialogs) is reported
                    // with its message, and execution continues to the reset.
                    await DialogHost.Show(new YesNoMsgBox("SongwritersdB Update", "Unable to check for updates." + Environment.NewLine + Environment.NewLine + ex.Message, false, false, false));
                }

                BtnAppUpdate.Content = "Check for Updates";
                BtnAppUpdate.IsEnabled = true;
                ShowProgress(false);
                
            }
            catch (Exception)
            {
            }
        }
#endregion
        private void ChkAppUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An indeterminate (null) checkbox state is saved as false, and the setting is
                // persisted at once on each click.
                config.AutoAppUpdate = ChkAppUpdate.IsChecked ?? false;
                config.SaveSettings();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
