/*
 * Hosts the login and registration screens in one window: it reads the shared configuration
 * singleton, shows the app version, and navigates a single frame between LoginView and
 * RegisterView, each built with this window as an argument. Dialogs appear through the
 * MaterialDesign DialogHost named MainDialogHost, which Window_Loaded makes visible first. Every
 * mouse, click and load handler swallows exceptions, so a failure leaves the window as it was and
 * shows no message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MusicApp.Models;
using MusicApp.Views.LoginRegisterViews;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Shared configuration singleton, read here only for AppVersion.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        public LoginWindow()
        {
            InitializeComponent();
            InitializeSettings();
        }
        private void InitializeSettings()
        {

        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a left-button press starts a drag, and only within the top 50 pixels of the
                // sender, so the rest of the window stays clickable.
                if (e.ChangedButton != MouseButton.Left)
                    return;
                if (Mouse.GetPosition(sender as IInputElement).Y < 50)
                {
                    this.DragMove();
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainDialogHost.Visibility = Visibility.Visible;
                // A null AppVersion leaves TxtVersion with its XAML text; otherwise a value whose
                // ToString is 1.2.0 shows as v1.2.0.
                if (config.AppVersion != null)
                {
                    TxtVersion.Text = "v" + config.AppVersion.ToString();
                }
                // Passing true makes RegisterView the first page shown, because SwitchScreen maps
                // true to RegisterView.
                SwitchScreen(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// False navigates to LoginView and true to RegisterView; every call builds a new page, so
        /// no page state carries over between switches.
        /// </summary>
        public void SwitchScreen(bool isLogin)
        {
            try
            {
                if (isLogin == false)
                {
                    AppFrameLoginSignup.Navigate(new LoginView(this));
                }
                else
                {
                    AppFrameLoginSignup.Navigate(new RegisterView(this));

                }
            }
            catch (Exception)
            {
            }
        }

        public void SwitchToLoginScreenWithCreds(string useremail)
        {
            try
            {
                // Builds a new LoginView from this window and useremail instead of reusing an
                // earlier page.
                AppFrameLoginSignup.Navigate(new LoginView(this, useremail));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Both overloads await until the dialog shown in the host identified as MainDialogHost is
        /// closed, so that host must be loaded, as Window_Loaded ensures.
        /// </summary>
        public async Task ShowDialogBox(YesNoMsgBox msgBox)
        {
            await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "MainDialogHost");
        }

        public async Task ShowDialogBox(OkMsgbox msgBox)
        {
            await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "MainDialogHost");
        }


    }
}
