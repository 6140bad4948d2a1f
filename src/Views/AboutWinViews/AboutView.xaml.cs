using System;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models;
using System.Diagnostics;

namespace MusicApp.Views.AboutWinViews
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Page
    {
        private MainWindow _MainWin;
        Configuration config = Configuration.GetInstance;
        public AboutView()
        {
            try
            {
                InitializeComponent();

                // The year is read from the local clock each time the page is constructed, so it
                // is never stored or fixed in the markup.
                this.TxtCopyright.Text = string.Format("© {0} {1}, All rights reserved.", DateTime.Now.Year, "IxnoNor");

                TxtWebsite.Text = "https://admin.ixnonor.example";
                // The version is shown only when Configuration holds one; otherwise the text keeps
                // what the markup gives it. A version of 1.2 displays as v1.2.
                if (config.AppVersion != null) TxtVersion.Text = "v" + config.AppVersion.ToString();
            }
            catch (Exception ex)
            {
            }
        }
              
        private void LnkEULA_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.ixnonor.example/eula");
            }
            catch (Exception ex)
            {
            }
        }

        private void LnkPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.ixnonor.example/privacypolicy");
            }
            catch (Exception ex)
            {
            }
        }

        private void LinkWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://admin.ixnonor.example");
            }
            catch (Exception ex)
            {
            }
        }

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

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
