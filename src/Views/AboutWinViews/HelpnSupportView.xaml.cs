/*
 * Handles clicks on a help and support page, where each button or link opens one fixed web address
 * (social media pages, the user guide or the main site) through Process.Start. No state is kept
 * between clicks, and every handler catches and ignores any exception, so a failed launch does
 * nothing visible.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp.Views.AboutWinViews
{
    /// <summary>
    /// Interaction logic for HelpnSupportView.xaml
    /// </summary>
    public partial class HelpnSupportView : Page
    {
        public HelpnSupportView()
        {
            InitializeComponent();
        }

        
        /// <summary>
        /// Every handler here has the same shape: one Process.Start call inside a try with an empty
        /// catch. Its name must match the Click handler named in the page markup, so renaming one
        /// means changing both.
        /// </summary>
        private void BtnFacebook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.facebook.com/IxnoNor");
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnTwitter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.twitter.com/ixnonor");
            }
            catch (Exception ex)
            {
            }
        }
        
        private void BtnYoutube_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.youtube.com/@ixnonor");
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnInstagram_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.instagram.com/ixnonor");
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Opens the same user guide address as LnkUserGuide_Click on the about page.
        /// </summary>
        private void LnkUserGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.ixnonor.example/manual/");
            }
            catch (Exception ex)
            {
            }
        }

        private void LnkBelrirexWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.ixnonor.example");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the same channel as BtnYoutube_Click, so both controls lead to one address.
        /// </summary>
        private void LnkVideoUserGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.youtube.com/@ixnonor");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
