/*
 * A window whose constructor only loads its XAML. Every handler for recording, playback, seeking
 * with the slider, rhyme, lyrics, saving and closing has an empty body, so these events change no
 * state and run no code here. Any behavior the window shows comes from the XAML and from the
 * framework's own defaults.
 */
using MaterialDesignThemes.Wpf;
using NAudio.CoreAudioApi;
using NAudio.Utils;
using NAudio.Wave;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Microsoft.Win32;
using Ionic.Zip;
using MusicApp.Models.APIModels;
using System.Security.Policy;
using System.Media;

namespace MusicApp.Views.SongVersionView
{
    /// <summary>
    /// Interaction logic for VersionEditWin.xaml
    /// </summary>
    public partial class VersionEditWin : Window
    {
        /// <summary>
        /// Builds the controls and wires the handlers named in the XAML; nothing else is set up.
        /// </summary>
        public VersionEditWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// e.Cancel is never set, so the window always closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void BtnRecord_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {

        }



        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnStartOver_Click(object sender, RoutedEventArgs e)
        {

        }
        #region Slider events
        /// <summary>
        /// The slider handlers do nothing, so dragging or clicking the slider only moves its thumb.
        /// </summary>
        private void SliderSong_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

        }
        #endregion
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnListenPause_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnBackward_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnForward_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The save and cancel handlers send nothing and do not close the window.
        /// </summary>
        private void BtnVersionSave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnPlayLyrics_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnRhyme_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SliderSong_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }

        private void SliderSong_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Value changes are not passed on to any playback position.
        /// </summary>
        private void SliderSong_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
