/*
 * Shows a modal dialog telling the user a free limit was reached, with buttons to buy a license,
 * start a trial or open the vendor website. While the dialog is open, the main window's GridShade
 * overlay is visible, and Window_Closing hides it again, so the two steps must stay paired. The
 * buy and trial buttons open the browser and then set DialogResult to true. OK and close only
 * close the window, so the caller's ShowDialog returns false.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;

#endregion

namespace MusicApp.Views.NagViews
{
    /// <summary>
    /// Interaction logic for ActivateNowWin.xaml
    /// </summary>
    public partial class ActivateNowWin : Window
    {
        Configuration config = Configuration.GetInstance;
        private MainWindow _MainWin;

        public ActivateNowWin()
        {
            try
            {
                InitializeComponent();
                InitializeSettings();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This chains to the parameterless constructor first, so InitializeComponent has already
        /// created TxtLimitTitle before it is written. A null or empty message falls back to the
        /// built-in 20-song text.
        /// </summary>
        public ActivateNowWin(string limitMsg) : this()
        {
            try
            {
                if (!string.IsNullOrEmpty(limitMsg))
                {
                    TxtLimitTitle.Text = limitMsg;
                }
                else
                {
                    TxtLimitTitle.Text = "Your free limit of 20 songs has reached!";
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region Default Loads

        private void InitializeSettings()
        {
            try
            {
                // If the application's main window is not a MainWindow, _MainWin stays null. The
                // GridShade line then throws into the empty catch after the owner and centring are
                // already set, so only the overlay is skipped.
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _MainWin.GridShade.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void LinkWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.vendor.example");
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.vendor.example/paddle_api/index.html");
                // In WPF, setting DialogResult on a window opened with ShowDialog closes it and
                // returns true to the caller. It is set only after Process.Start succeeds, so a
                // failed browser launch leaves the dialog open.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnTrial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.vendor.example/jointrial");
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
