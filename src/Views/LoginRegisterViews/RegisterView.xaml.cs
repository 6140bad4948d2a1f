/*
 * Drives the signup panel inside a LoginWindow. RegisterApp enables the register button when the
 * name box is non-empty and the email box holds a valid address, and the create-account click
 * repeats that check before sending both values through HttpCom.SignupAsync. A zero error code
 * shows a success dialog and then asks the parent to switch to the login screen with the email
 * pre-filled. A non-zero code shows the server's message, and a null result shows the generic
 * invalid-details dialog. BlockUI locks the fields around the request, and the finally block
 * unlocks them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using MusicApp.Models.APIModels;

namespace MusicApp.Views.LoginRegisterViews
{
    /// <summary>
    /// Interaction logic for RegisterView.xaml
    /// </summary>
    public partial class RegisterView : UserControl
    {

        #region Declarations
        private LoginWindow _Parent;
        #endregion

        #region Constructor

        public RegisterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs this() first so the controls exist before the parent, which is needed for dialogs
        /// and screen switching, is stored.
        /// </summary>
        public RegisterView(LoginWindow parent) : this()
        {
            try
            {
                _Parent = parent;
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region Methods
       
        #endregion


        #region Events
       
        private async void BtnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RegisterApp())
                {
                    BlockUI(true);
                    var myclient = new HttpCom();

                    // TxtUserName goes in as the name and TxtUserEmail as the email; the password
                    // box plays no part in this request.
                    var res = await myclient.SignupAsync(TxtUserName.Text, TxtUserEmail.Text);


                    
                    if (res != null)
                    {
                        if (res.error == 0)
                        {
                            // The dialog is awaited before switching, so the login screen appears
                            // only once ShowDialogBox's task completes.
                            await _Parent.ShowDialogBox(new YesNoMsgBox("Signup", "Your signup has completed successfully." + Environment.NewLine + "Please login with your credentials.", true, false, true));
                            // Passes the email rather than the name, so the login screen receives
                            // the address that LoginView validates.
                            _Parent.SwitchToLoginScreenWithCreds(TxtUserEmail.Text);
                        }
                        else
                        {
                            await _Parent.ShowDialogBox(new OkMsgbox("Signup", res.msg));
                        }
                    }
                    else
                    {
                        // A null response shows the same invalid-details message as a failed local
                        // check.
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
                // Unblocks on every path, including the one where nothing was blocked.
                BlockUI(false);
            }
        }

        /// <summary>
        /// async void, so callers continue without waiting for the dialog to close.
        /// </summary>
        private async void ShowMsg()
        {
            try
            {
                await _Parent.ShowDialogBox(new OkMsgbox("Invalid Details", "Please enter valid signup details and try again."));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Re-evaluates both fields whenever the name text changes.
        /// </summary>
        private void TxtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                RegisterApp();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Re-evaluates on password edits even though the password is not part of the check.
        /// </summary>
        private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                RegisterApp();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only when the name is non-empty and IsEmailValid accepts the email, and
        /// mirrors the result onto BtnRegister; an exception leaves the initial false.
        /// </summary>
        private bool RegisterApp()
        {
            bool isValid = false;
            try
            {
                if (!string.IsNullOrEmpty(TxtUserName.Text) && Utility.IsEmailValid(TxtUserEmail.Text))
                {
                    BtnRegister.IsEnabled = true;
                    isValid = true;
                }
                else
                {
                    BtnRegister.IsEnabled = false;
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
        /// The true branch disables the name box, email box and register button and starts the
        /// progress bar; the false branch reverses all four.
        /// </summary>
        private void BlockUI(bool shouldBlock)
        {
            try
            {
                if (shouldBlock)
                {
                    TxtUserName.IsEnabled = false;
                    TxtUserEmail.IsEnabled = false;
                    BtnRegister.IsEnabled = false;
                    AppProgress.IsIndeterminate = true;
                }
                else
                {
                    TxtUserName.IsEnabled = true;
                    TxtUserEmail.IsEnabled = true;
                    BtnRegister.IsEnabled = true;
                    AppProgress.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sets the register button's initial state once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RegisterApp();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// SwitchScreen(false) returns the parent to the login screen and is the counterpart of
        /// LoginView's SwitchScreen(true).
        /// </summary>
        private void LinkLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                _Parent.SwitchScreen(false);

            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
