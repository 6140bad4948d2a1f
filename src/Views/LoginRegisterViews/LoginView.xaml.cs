/*
 * Drives the sign-in panel hosted by a LoginWindow. LoginApp enables the login button only for a
 * non-empty, valid-looking email whenever it runs, and the login click repeats that check before
 * calling HttpCom. On a zero error code the click validates the subscription, stores licence data,
 * optionally saves the remember-me setting, then replaces the application's main window and closes
 * the parent. Otherwise it shows a dialog through the parent. BlockUI locks the inputs and spins
 * the progress bar around each network call, a finally block unlocks them, and most handlers
 * swallow every exception.
 */
using System;
using System.Configuration;
using System.Windows.Controls;
using System.Drawing.Imaging;
using MusicApp.Models;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using MusicApp.Models.APIModels;
using System.Security.AccessControl;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.CodeDom;

namespace MusicApp.Views.LoginRegisterViews
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {

        #region Declarations
        /// <summary>
        /// Shared settings object typed dynamic, so members such as IsFirstStart, RememberMe and
        /// SaveSettings are bound at run time; a missing member throws only when reached, and the
        /// surrounding catch blocks absorb it.
        /// </summary>
        private dynamic config = MusicApp.Models.Configuration.GetInstance;
        /// <summary>
        /// Host window used for dialogs, screen switching and closing; only the constructors that
        /// take a LoginWindow set it.
        /// </summary>
        private LoginWindow _Parent;
        #endregion

        #region Constructor
        public LoginView()
        {
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// Chained through this(), so the controls exist and the greeting is set before the parent
        /// is stored.
        /// </summary>
        public LoginView(LoginWindow parent) : this()
        {
            try
            {
                _Parent = parent;
            }
            catch (Exception)
            {
              
            }
        }
        /// <summary>
        /// Pre-fills the email box with the given address; it runs after this(), so the text box
        /// already exists.
        /// </summary>
        public LoginView(LoginWindow parent, string userEmail):this()
        {
            try
            {
                _Parent = parent;
                this.TxtUserName.Text = userEmail;
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Defaults remember-me to checked and picks the greeting from config.IsFirstStart, so a
        /// first start reads "Welcome" and any later start "Welcome Back".
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                ChkRememberMe.IsChecked = true;
                if (config.IsFirstStart)
                {
                    WelcomeMessage.Text = "Welcome";
                }
                else
                {
                    WelcomeMessage.Text = "Welcome Back";
                }
            }
            catch (Exception)
            {
               
            }
        }

       
        #endregion


        #region Events


        /// <summary>
        /// Order matters here: remember-me is saved only after a successful login, and the new
        /// window is made the application's MainWindow and shown before the login window is closed.
        /// </summary>
        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // LoginApp re-checks the email and also sets the button state, so a click with an
                // invalid address ends in the credentials dialog without any request being made.
                if (LoginApp())
                {
                    BlockUI(true);
                    var myclient = new HttpCom();
                    

                    // Only the email text is passed. A null result is reported as invalid
                    // credentials, while a non-null result with a non-zero error shows the
                    // server's own message.
                    var res = await myclient.LoginAsync(TxtUserName.Text);
                    if (res != null)
                    {
                        if (res.error == 0)
                        {
                            
                            // Awaited before the licence data is set and the main window is built,
                            // so those steps run only after validation completes.
                            await myclient.ValidateSubscription();
                            // The licence row carries the signed-in email, which the start reads
                            // back into Email and UserEmail.
                            config.SetLicenseData();
                            // IsChecked is a bool?, so comparing with true treats an indeterminate
                            // (null) state as unchecked.
                            if (ChkRememberMe.IsChecked == true)
                            {
                                config.RememberMe = true;
                                config.SaveSettings();
                            }
                                
                            var mw = new MainWindow();
                            Application.Current.MainWindow = mw;

                            
                            mw.Show();
                            _Parent.Close();
                            
                        }
                        else
                        {
                            await _Parent.ShowDialogBox(new OkMsgbox("Login", res.msg));
                        }
                    }
                    else
                    {
                        ShowMsg();
                    }
                    
                }
                else
                {
                    ShowMsg();
                }

            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every path, so after any outcome the email box, login button and
                // forgot-password link are enabled again and the progress bar stops.
                BlockUI(false);
            }
        }

        /// <summary>
        /// async void, so callers continue without waiting for the dialog; any exception from
        /// ShowDialogBox can be caught only here.
        /// </summary>
        private async void ShowMsg()
        {
            try
            {
                await _Parent.ShowDialogBox(new OkMsgbox("Invalid Credentials", "Please enter valid login credentials and try again."));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Re-runs validation on each text change so the login button tracks the current email.
        /// </summary>
        private void TxtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                LoginApp();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The password takes no part in the check, but each change still re-evaluates the email so
        /// the button state stays current.
        /// </summary>
        private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                LoginApp();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only when the email box is non-empty and IsEmailValid accepts it, and
        /// mirrors the result onto BtnLogin.IsEnabled; isValid starts false, so an exception also
        /// yields false.
        /// </summary>
        private bool LoginApp()
        {
            bool isValid = false;
            try
            {
                if (!string.IsNullOrEmpty(TxtUserName.Text) && Utility.IsEmailValid(TxtUserName.Text))
                {
                    BtnLogin.IsEnabled = true;
                    isValid = true;
                }
                else
                {
                    BtnLogin.IsEnabled = false;
                    isValid = false;
                }

            }
            catch (Exception)
            {

            }
            return isValid;
        }

        private void ChkRememberMe_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The true branch disables the email box, login button and forgot-password link and starts
        /// the indeterminate progress bar; the false branch reverses all four.
        /// </summary>
        private void BlockUI(bool shouldBlock)
        {
            try
            {
                if (shouldBlock)
                {
                    TxtUserName.IsEnabled = false;
                    BtnLogin.IsEnabled = false;
                    LinkForgotPw.IsEnabled = false;
                    AppProgress.IsIndeterminate = true;
                }
                else
                {
                    TxtUserName.IsEnabled = true;
                    BtnLogin.IsEnabled = true;
                    LinkForgotPw.IsEnabled = true;
                    AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sets the login button's initial state once the control is loaded, for example when the
        /// email was pre-filled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoginApp();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// SwitchScreen(true) asks the parent to show the registration screen; RegisterView passes
        /// false to come back.
        /// </summary>
        private void LinkCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _Parent.SwitchScreen(true);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Applies the same email rule as LoginApp inline. An invalid address shows a dialog
        /// without blocking the UI, a null response is reported as an invalid email, and otherwise
        /// the server message is shown.
        /// </summary>
        private async void LinkForgotPw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(TxtUserName.Text) && Utility.IsEmailValid(TxtUserName.Text))
                {
                    BlockUI(true);
                    var myclient = new HttpCom();

                    var res = await myclient.ForgotPwAsync(TxtUserName.Text);
                    if (res != null)
                    {
                        // The result is the server message, a blank line, and then the spam-folder
                        // reminder.
                        string msg = res.msg + Environment.NewLine + Environment.NewLine + "Also check your spam folder if you do not receive the password reset email promptly."; 
                        await _Parent.ShowDialogBox(new YesNoMsgBox("Forgot Password", msg, true,false,true));
                        
                    }
                    else
                    {
                        await _Parent.ShowDialogBox(new OkMsgbox("Invalid Email", "Please enter a valid email address and try again."));
                    }
                }
                else
                {
                    await _Parent.ShowDialogBox(new OkMsgbox("Invalid Email", "Please enter a valid email address and try again."));
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                BlockUI(false);
            }
        }
        #endregion
    }
}
