/*
 * Modal warning shown over the main window, which it shades. Continuing drops the license, and
 * when the library holds more than 20 songs it first makes the user trim it. It then refreshes the
 * main window's license display.
 */
using MusicApp.Models;
using MusicApp.Views.FreeVersion;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp.Views.SwitchWarningView
{
    /// <summary>
    /// Interaction logic for SwitchWarning.xaml
    /// </summary>
    public partial class SwitchWarning : Window
    {
        private MainWindow _MainWin;

        Configuration config = Configuration.GetInstance;

        public SwitchWarning()
        {
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                // If the application's main window is not a MainWindow, the cast gives null and
                // the shade line below throws; the catch hides that, so no shade is shown.
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;

                Owner = _MainWin; 
                WindowStartupLocation = WindowStartupLocation.CenterOwner;

                _MainWin.GridShade.Visibility = Visibility.Visible;
            }
            catch (Exception ex) { }
        }

        #region Events

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        
            try
            {
                Close();
            }
            catch (Exception ex) { }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before the follow-up dialog opens. For example, a library of 25
            // songs opens SelectLimitedSongs in forced mode, and when that reports true the
            // enabled status is saved with shouldEnableAllSongs false before the license data is
            // removed.
            Close();

            // Check the number of music in the play list and remove all other songs and keep only 20
            if (config._SqliteManager.GetDataFrommusictable().Count() > 20)
            {
                bool forceRemoveLicenseData = true;

                var winLimit = new SelectLimitedSongs(forceRemoveLicenseData);
                var result = winLimit.ShowDialog();

                // ShowDialog returns a nullable bool; forced, the window closes only through OK, so it is true.
                if (result.Value)
                {
                    this.config.SaveIsEnabledStatusInDB(shouldEnableAllSongs: false);
                    this.config.RemoveLicenseData(this.config.LicenseKey);
                }
            }

            // Runs on every path, including libraries of 20 songs or fewer, and
            // UpdateLicenseDetails then shows the removed license in the main window.
            this.config.RemoveLicenseData(this.config.LicenseKey);
            _MainWin.UpdateLicenseDetails();
        }
     
        private void BtnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://store.example/paddle_api/index.html");

                // Setting DialogResult closes the window. It is accepted only when the window was
                // opened with ShowDialog; otherwise the exception is swallowed after the browser
                // has been launched.
                this.DialogResult = true;
            }
            catch (Exception ex) { }
        }

        #endregion
    }
}
