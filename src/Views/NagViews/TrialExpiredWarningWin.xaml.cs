/*
 * Modal limit notice shown over the MainWindow in one of two modes. Before anything is displayed,
 * InitializeSettings drops the registration: it clears IsRegistered and SubscriptionStatus, writes
 * and then removes the current licence data, refreshes the main window's licence details, turns
 * off database backup and saves the settings. In trial mode the title reports the ended trial and
 * the continue-free button is shown. Otherwise the title reports the song or album limit and the
 * free button is shown. Closing the window hides the main window's GridShade overlay.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using MusicApp.Models;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;


using MaterialDesignThemes.Wpf;
using System.Windows.Media.Animation;


namespace MusicApp.Views.NagViews
{
    /// <summary>
    /// Interaction logic for TrialExpiredWarningWin.xaml
    /// </summary>
    public partial class TrialExpiredWarningWin : Window
    {
        #region Declarations
        private dynamic config = Configuration.GetInstance;
        private MainWindow _MainWin;
        private bool _IsTrialWarning;
        private bool _IsSongLimit;
        private DateTime? licenseCreatedDate;
        #endregion


        #region Constructor
        /// <summary>
        /// All three arguments are stored before InitializeComponent because InitializeSettings
        /// reads them to pick the text and buttons; LicenseCreatedDate defaults to null and
        /// IsSongLimit to false.
        /// </summary>
        public TrialExpiredWarningWin(bool isTrialWarning, DateTime? LicenseCreatedDate = null, bool IsSongLimit = false)
        {
            
             _IsTrialWarning = isTrialWarning;
            _IsSongLimit = IsSongLimit;
            licenseCreatedDate = LicenseCreatedDate;
            InitializeComponent();
            
            
            InitializeSettings();
        }
        #endregion
        #region methods
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;

                // The downgrade runs in this order: the cleared flags are written with
                // SetLicenseData, then RemoveCurrentLicenseData runs, and UpdateLicenseDetails
                // shows the result on the main window.
                config.IsRegistered = false;
                config.SubscriptionStatus = 0;
                config.SetLicenseData();
                config.RemoveCurrentLicenseData();
                _MainWin.UpdateLicenseDetails();

                // The backup flag is persisted together with the other changes by the single
                // SaveSettings call.
                config.IsDbBackupOn = false;
                config.SaveSettings();

                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _MainWin.GridShade.Visibility = Visibility.Visible;
                if (_IsTrialWarning)
                {
                    // The trial length shown depends on when the licence was created. A date
                    // before the fixed cutoff shows 14 days, and a later date or a null one shows
                    // 7.
                    if( licenseCreatedDate.HasValue && licenseCreatedDate.Value < new DateTime(2025, 8, 11)) //for users created before 11th Aug 2025
                    {
                        this.TxtTitle.Text = $"Your 14-days trial has ended.";
                    }
                    else
                    {
                        this.TxtTitle.Text = $"Your 7-days trial has ended.";
                    }
                    BtnContinueFree.Visibility = Visibility.Visible;
                    BtnFree.Visibility = Visibility.Collapsed;
                }
                else
                {
                    var limitMsg = string.Empty;
                    if (_IsSongLimit)
                    {
                        // The number to delete is the unique-song count minus 20, so 23 songs
                        // gives 3 and exactly 20 gives 0.
                        limitMsg = $"You have reached the 20-song limit for Free users. In order to add another song, you must first delete {config._allUniqueSongs.Count - 20} of your other songs or become a Pro/Pro+ user.";

                    }
                    else
                    {
                        // {5} is an interpolated constant, so the message always reads 5 Albums.
                        limitMsg = $"You have reached the Free limit of {5} Albums!";
                    }
                    this.TxtTitle.Text = limitMsg;
                    BtnContinueFree.Visibility = Visibility.Collapsed;
                    BtnFree.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion
        #region Events
       /// <summary>
       /// Visible only in trial mode; opens the switch warning as a child dialog of this window,
       /// which stays open behind it.
       /// </summary>
       private void BtnContinueFree_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var switchWarningWin = new Views.SwitchWarningView.SwitchWarning();
                switchWarningWin.Owner = this;
                switchWarningWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                switchWarningWin.ShowDialog();
            }
            catch (Exception)
            {

            }
        }
        

        



        
        /// <summary>
        /// Hides the shade before opening the purchase page; setting DialogResult then closes the
        /// modal window.
        /// </summary>
        private void BtnBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
                Process.Start("https://admin.example/paddle_api/index.html");
                DialogResult = true;
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Hides the shade for every way the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
                Close();
                
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Visible only in limit mode; closes the window without setting DialogResult.
        /// </summary>
        private void BtnFree_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
                Close();
                
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }

}
