/*
 * Modal upgrade prompt shown over the MainWindow. On construction it takes
 * Application.Current.MainWindow as owner and shows that window's GridShade overlay, and
 * Window_Closing hides the overlay again. The buttons either open a web page in the default
 * browser through Process.Start and set DialogResult to true, or set it to false and close. The
 * free path can queue the intro videos window on the dispatcher so that it opens after this dialog
 * closes, and the licence link closes this window before showing the activation dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using MusicApp.Models;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models.APIModels;
using Newtonsoft.Json;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using System.Windows.Media.Animation;
using CSCore.CoreAudioAPI;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using MusicApp.Views.IntroVideosView;

namespace MusicApp.Views.NagViews
{
    /// <summary>
    /// Interaction logic for BuyLicenseWin.xaml
    /// </summary>
    public partial class BuyLicenseWin: Window
    {
        #region Declarations
        private dynamic config = Configuration.GetInstance;
        /// <summary>
        /// Captured with an 'as' cast, so it is null if the main window is another type; the member
        /// access that follows would then throw into the catch.
        /// </summary>
        private MainWindow _MainWin;
       
        #endregion


        #region Constructor
        public BuyLicenseWin()
        {
            try
            {
                InitializeComponent();
                InitializeSettings();
                
               
            }
            catch (Exception)
            {
               
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Must run after InitializeComponent. In WPF, setting Owner to a window that has never
        /// been shown throws, so this expects the main window to be visible already.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The shade raised here is lowered in Window_Closing, so every way of closing the
                // dialog clears it.
                _MainWin.GridShade.Visibility = Visibility.Visible;
                
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region Events
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {

            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {

            }
        }
        



        private void LinkWebsite_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Process.Start("https://admin.example");
            }
            catch (Exception)
            {

            }
        }        
        /// <summary>
        /// Runs for the close button, Ok, DialogResult assignments and system close alike.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Hidden;
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it, which in turn
        /// triggers Window_Closing.
        /// </summary>
        private void BtnBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.example/paddle_api/index.html");
                DialogResult = true;
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// The intro window opens through BeginInvoke so that it runs after this handler, once the
        /// dialog has closed. The queued action raises the shade again because Window_Closing hides
        /// it during the close below.
        /// </summary>
        private void BtnContinueFree_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This user setting decides whether the intro videos window appears.
                if (Properties.Settings.Default.ShowMyWindowAgain == true)
                {
                    IntroVideosView.IntroVideosView introVideosView = new IntroVideosView.IntroVideosView();
                    introVideosView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        introVideosView.Owner = _MainWin;
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        introVideosView.ShowDialog();
                    }));
                }
                DialogResult = false;
                Close();
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Opens the pricing section of the site and, like the buy button, ends the dialog with
        /// true.
        /// </summary>
        private void Border_MouseDown_FreeVersionClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://admin.example/#pricing");
                DialogResult = true;
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Closes this prompt first, which also hides the shade, and then shows the activation
        /// dialog modally.
        /// </summary>
        private void OnClickLicense_Act(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
                var activationWin = new ActivationWin();
                activationWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                activationWin.ShowDialog();
            }
            catch (Exception)
            {
               
            }
        }
       
        #endregion
    }
}
