/*
 * Builds a user control that shows a title, a message and Yes, No and Cancel buttons, set up
 * entirely by the parameterized constructor. Its flags choose the default button, whether No and
 * Cancel appear or Yes becomes OK, and which of the success, warning or backup images is shown.
 * The parameterless constructor only loads the XAML and looks up the main window.
 */
using MusicApp.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for YesNoCancelMsgBox.xaml
    /// </summary>
    public partial class YesNoCancelMsgBox : UserControl
    {
        MainWindow _MainWin;

        #region CONSTRUCTOR

        public YesNoCancelMsgBox()
        {
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                // _MainWin is null when the application's main window is not a MainWindow.
                _MainWin = Application.Current.MainWindow as MainWindow;
            }
            catch (Exception ex)
            {

            }
        }

        public YesNoCancelMsgBox(string txtTitle, string msg, bool IsYesDefault, bool isYesNoDialog, bool IsSuccess = false, bool shouldShowBackup = false) : this()
        {
            try
            {
                //Add Message
                TxtTitle.Text = txtTitle;
                TxtMsg.Text = msg;

                //Set Default costume
                if (IsYesDefault)
                {
                    BtnYes.IsDefault = true;
                }
                else
                {
                    BtnYes.IsDefault = false;
                }

                if (isYesNoDialog)
                {
                    BtnCancel.Visibility = Visibility.Visible;
                    BtnCancel.Content = "cancel";
                    Btnno.Visibility = Visibility.Visible;
                    Btnno.Content = "No";
                }
                else
                {
                    // In the single-button case Yes is relabelled OK and Cancel is hidden, while
                    // Btnno keeps the visibility the XAML gives it.
                    BtnYes.Content = "OK";
                    BtnCancel.Visibility = Visibility.Collapsed;
                }

                //Set Image
                if (IsSuccess)
                {
                    ImgSuccess.Visibility = Visibility.Visible;
                    ImgWarning.Visibility = Visibility.Collapsed;

                    // SoundPlayer.Play starts the sound without waiting for it to finish.
                    using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(Properties.Resources.SuccessSound))
                    {
                        player.Play();
                    }
                }
                else
                {
                    ImgSuccess.Visibility = Visibility.Collapsed;
                    ImgWarning.Visibility = Visibility.Visible;
                }

                //Backup
                if (shouldShowBackup)
                {
                    // The backup image overrides the success or warning choice above, so this
                    // block must stay after it.
                    ImgWarning.Visibility = Visibility.Collapsed;
                    ImgSuccess.Visibility = Visibility.Collapsed;
                    ImgBackup.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

    }
}
