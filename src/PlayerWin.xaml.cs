/*
 * Shows the music player in a separate window. On construction it assigns its MusicPlayControlOut
 * to the application's MainWindow, so that window's MusicPlayControl refers to this control. Any
 * close runs Window_Closing, which stops the song and clears the configuration's pop-out flag and
 * playerWin reference. The close button also clears IsOriginalPlay. Each non-empty method swallows
 * exceptions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MusicApp.Models;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for PlayerWin.xaml
    /// </summary>
    public partial class PlayerWin : Window
    {
        private MainWindow _MainWin;
        Configuration config = Configuration.GetInstance;

        public PlayerWin()
        {
            try
            {
                InitializeComponent();
                // If the main window isn't a MainWindow, the cast yields null. The next line then
                // throws, the catch swallows it, and the control is never handed over.
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                _MainWin.MusicPlayControl = MusicPlayControlOut;
            }
            catch (Exception)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            try
            {
                // Only a press within the top 50 pixels of the sender drags the window.
                if (Mouse.GetPosition(sender as IInputElement).Y < 50)
                {
                    this.DragMove();
                }
            }
            catch (Exception)
            {
            }
        }

        public void BringToFront()
        {
            try
            {
                // Topmost is switched on and then off to raise the window above others without
                // pinning it on top, and Normal restores it if it was minimized.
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

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This flag is cleared only here: closeWin leaves IsOriginalPlay unchanged, though
                // Window_Closing runs for both.
                config.IsOriginalPlay = false;
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        public void closeWin()
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Playback on this control stops before the flags are reset, so the configuration
                // no longer points at a window that is closing.
                MusicPlayControlOut.StopSong(true);
                config.hasPlayerWindowPopedOut = false;
                config.playerWin = null;
            }
            catch (Exception)
            {
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch (Exception)
            {
            }
        }
    }
}
