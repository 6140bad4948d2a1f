using MusicApp.Models;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace MusicApp.Views.IntroVideosView
{
    /// <summary>
    /// Interaction logic for IntroVideosView.xaml. Opened after an activation while
    /// Settings.ShowMyWindowAgain is on; the opener raises its owner's shade, which this window
    /// lowers when it closes.
    /// </summary>
    public partial class IntroVideosView : Window
    {
        public IntroVideosView()
        {
            InitializeComponent();
            ChkDontShowAgain.IsChecked = !Properties.Settings.Default.ShowMyWindowAgain;
        }

        private void BtnWatchVideos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(AppInfo.LinkYoutube);
            }
            catch (Exception ex)
            {
            }
        }

        private void ChkDontShowAgain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowMyWindowAgain = ChkDontShowAgain.IsChecked != true;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                (Owner as MainWindow).GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
