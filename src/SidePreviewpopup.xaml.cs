using System;
using System.Windows;
using MusicApp.Models;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for SidePreviewpopup.xaml. Hosts the sidepannel, which loads the song
    /// whose id is in config.songid.
    /// </summary>
    public partial class SidePreviewpopup : Window
    {
        Configuration config = Configuration.GetInstance;

        public SidePreviewpopup(MusicFileData song)
        {
            InitializeComponent();
            Title = song.FileName;
        }

        public void BringToFront()
        {
            try
            {
                this.Activate();
                this.Topmost = true;
                this.Show();
                WindowState = WindowState.Normal;
                this.Topmost = false;
                this.Focus();
            }
            catch (Exception)
            {
            }
        }

        public void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            config.sidePreviewpopup = null;
        }
    }
}
