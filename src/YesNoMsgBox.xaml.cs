/*
 * Builds a user control for a titled message with Yes and Cancel buttons whose labels, sizes,
 * colours and images come from constructor flags. The private parameterless constructor makes
 * callers go through the parameterized one. When the message contains the site name, the text is
 * rebuilt as inlines, and that name becomes a hyperlink opened through the shell. Later blocks
 * override earlier ones: the upgrade flag takes over the button setup, including the delete label,
 * and the backup image replaces the success or warning image.
 */
using MusicApp.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for YesNoMsgBox.xaml
    /// </summary>
    public partial class YesNoMsgBox : UserControl
    {
        MainWindow _MainWin;

        #region CONSTRUCTOR

        private YesNoMsgBox()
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

        public YesNoMsgBox(string txtTitle, string msg, bool IsYesDefault = true, bool isYesNoDialog = false, bool IsSuccess = false, bool shouldShowBackup = false, 
            bool shouldShowUpgradetoPro = false, bool isDeleteDialoBox = false) : this()
        {
            try
            {
                //Add Message
                TxtTitle.Text = txtTitle;

                // The text is split around the site name, so "See X for help" becomes "See ", the
                // link and " for help"; only parts[0] and parts[1] are added, so the link appears
                // once.
                if (msg.Contains(@"Ixnonor.com"))
                {
                    TxtMsg.Inlines.Clear();
                    var parts = msg.Split(new[] { "Ixnonor.com" }, StringSplitOptions.None);
                    TxtMsg.Inlines.Add(new Run(parts[0]));
                    var link = new Hyperlink(new Run("Ixnonor.com"))
                    {
                        NavigateUri = new Uri("https://ixnonor.com")
                    };

                    link.RequestNavigate += (sender, e) =>
                    {
                        // Outside a navigation host a Hyperlink does not navigate by itself, so
                        // the handler opens the URI through the shell and marks the event handled.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                        e.Handled = true;
                    };
                    TxtMsg.Inlines.Add(link);
                    if (parts.Length > 1)
                    {
                        TxtMsg.Inlines.Add(new Run(parts[1]));
                    }
                }
                else
                {
                    TxtMsg.Text = msg;
                }
               

                //Set Default costume
                if (IsYesDefault)
                {
                    BtnYes.IsDefault = true;
                }
                else
                {
                    BtnYes.IsDefault = false;
                }

                // With the upgrade flag set, this block is skipped and the upgrade block below
                // configures both buttons instead.
                if (!shouldShowUpgradetoPro)
                {
                    if (isYesNoDialog)
                    {
                        BtnCancel.Visibility = Visibility.Visible;
                        BtnCancel.Content = "No";
                    }
                    else
                    {
                        BtnYes.Content = "OK";
                        BtnCancel.Visibility = Visibility.Collapsed;
                    }
                }
                

                if (isDeleteDialoBox)
                {
                    // The wider button fits the longer delete label.
                    BtnYes.Content = "Yes, delete selected";
                    BtnYes.Width = 170;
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

                if (shouldShowUpgradetoPro)
                {
                    // Both buttons get fixed ARGB colours and then the NoHoverButtonStyle
                    // resource; the local Background and Foreground values take precedence over
                    // the style's setters. If FindResource finds no such resource it throws, and
                    // the catch below ends the setup.
                    BtnCancel.Visibility = Visibility.Visible;
                    BtnCancel.Content = "Back to Free version";
                    BtnCancel.Margin = new Thickness(0, 0, 0, 0);
                    BtnCancel.Width = 170;

                    BtnCancel.Background = new SolidColorBrush(Color.FromArgb(255, 103, 58, 183));
                    BtnCancel.Foreground = new SolidColorBrush(Colors.White);
                    BtnCancel.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 103, 58, 183));
                    BtnCancel.BorderThickness = new Thickness(1);

                    var cancelButtonStyle = (Style)FindResource("NoHoverButtonStyle");
                    BtnCancel.Style = cancelButtonStyle;


                    BtnYes.Content = "Go Pro! Sign up here.";
                    BtnYes.Margin = new Thickness(0,0,50,0);
                    BtnYes.Width = 170;

                    BtnYes.Background = new SolidColorBrush(Color.FromArgb(255, 254, 202, 52)); 
                    BtnYes.Foreground = new SolidColorBrush(Colors.Black); 
                    BtnYes.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 254, 202, 52)); 
                    BtnYes.BorderThickness = new Thickness(1);

                    var yesButtonStyle = (Style)FindResource("NoHoverButtonStyle");
                    BtnYes.Style = yesButtonStyle;

                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion CONSTRUCTOR
    }
}
