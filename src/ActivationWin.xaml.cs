/*
 * Activates a license from a modal window that sits over the application's main window. The user
 * types or pastes an email and a dashed license key. Each edit runs ValidateLicenseKeyData, which
 * enables the Activate button only when both fields have a valid form. BtnActivateNow_Click sends
 * the key and email to ActManager and maps the integer result code to a message. On success it
 * fills and saves the shared Configuration singleton, refreshes the main window, turns on cloud
 * backup and closes with DialogResult true. Messages appear through a MaterialDesign DialogHost,
 * which Window_Loaded adds at run time.
 */
using MusicApp.Models;
using MusicApp.Models.APIModels;
using MusicApp.Models.Activation;
using MusicApp.Views.CloudViews;
using MusicApp.Views.IntroVideosView;
using MusicApp.Views.SettingsViews;
using System;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for ActivationWin.xaml
    /// </summary>
    public partial class ActivationWin : Window
    {
        /// <summary>
        /// Shared settings singleton; activation writes license, user and backup state into it and
        /// persists it.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Main window this dialog belongs to; its shade grid and license display are updated from
        /// here.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// When false, this window shows the main window's shade on open and hides it again on
        /// close.
        /// </summary>
        private bool _IsModelWin;
        public ActivationWin()
        {
            InitializeComponent();
            // Runs from every constructor, so the owner and centring are set before the window is
            // shown.
            InitializeSettings();
        }

        public ActivationWin(bool isModelWin)
            : this()
        {
            _IsModelWin = isModelWin;
        }

        private void InitializeSettings()
        {
            try
            {
                // If the main window is not a MainWindow, the cast gives null, and the shade
                // access throws into the empty catch.
                _MainWin = (Application.Current.MainWindow as MainWindow);
                this.Owner = _MainWin;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (!_IsModelWin)
                {
                    _MainWin.GridShade.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void LinkPasteLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pastes only when the clipboard holds Unicode text, then trims it and revalidates
                // straight away.
                if (Clipboard.ContainsText(System.Windows.TextDataFormat.UnicodeText))
                {
                    string clipValue = Clipboard.GetText().Trim();
                    TxtLicenseKey.Text = clipValue;
                    ValidateLicenseKeyData();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Validates the email, awaits the server result code, and then takes either the success
        /// path or the failure path. Both paths update Configuration and the main window before the
        /// result message is shown.
        /// </summary>
        private async void BtnActivateNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel stays disabled while a request is running; only the failure path turns it
                // back on.
                if (BtnActivateNow.IsEnabled)
                {
                    BtnCancel.IsEnabled = false;
                }

                // Uses Utility.IsValid, while live validation uses Utility.IsEmailValid.
                if (!Utility.IsValid(TxtEmail.Text))
                {
                    string message = "Please enter a valid email address.";
                    await ShowDialogMessage(new YesNoMsgBox("IxnoNor", message, false, false, false, false, false, false));
                    return;
                }
                // Checking for activation
                string key = TxtLicenseKey.Text.ToUpper();
                string displayMsg = "Key is invalid, Please enter a valid key.";
                bool res = false;
                StatusAct.Visibility = Visibility.Visible;
                // Blocks a second click while waiting; after a failure it is only re-enabled when
                // a text edit passes validation again.
                BtnActivateNow.IsEnabled = false;
                LogWriter.Log("BtnActivateNow_Click", "checking license online");
                ActManager aM = new ActManager();
                int activationResult = await aM.ActivateLicense(key, TxtEmail.Text);
                string message1 = activationResult.ToString();
                Logger.Log("License Activation Response", message1);
                LogWriter.Log("BtnActivateNow_Click", "checking conditions");
                // Result codes 6676 and 3754 are the only success results; they refresh the main
                // window's list of login devices.
                if (activationResult == 6676 || activationResult == 3754)
                {
                    ActiveUserList activiseUserlist = new ActiveUserList();
                    await _MainWin.ActiveUserList.FetchLoginDevices();

                    res = true;
                    Logger.Log("License Activation Response", "6676 3754" + "Successfully activated");
                }
                else if (activationResult == 9499)
                {
                    displayMsg = "This machine is already linked with another email/license.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "9499 - machine linked to another email/license");
                }
                else if (activationResult == 4536)
                {
                    displayMsg = "You have reached the limit on number of devices (3). To activate and sync this device, first Deactivate one of your other devices.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "4536 9744 Device Limit Reached");
                }
                else if (activationResult == 9744)
                {
                    displayMsg = "Account blocked. Please contact support with any questions.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "9744 blocked key license key error");
                }
                else if (activationResult == 2522)
                {
                    displayMsg = "Your key has expired. Please update your package.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", " 2522" + "Key has expired");
                }
                else if (activationResult == 2523)
                {
                    displayMsg = "Expired License! To activate, please purchase a license at Ixnonor.com.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "2523 Expired License!");
                }
                else if (activationResult == 2524)
                {
                    displayMsg = "Expired License! To activate, please purchase a license at Ixnonor.com.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "2524 Expired License!");
                }
                else if (activationResult == 7553 || activationResult == 9482 || activationResult == 3152)
                {
                    displayMsg = "Please provide valid license details.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "7553,9482,3152 invalid request");

                }
                else if (activationResult == 1560)
                {
                    displayMsg = "Server error, Please try again after sometime";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "1560 Server error");
                }
                else if (activationResult == 4877)
                {
                    displayMsg = "License key is invalid, Please enter a valid key.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", "4877 License key is invalid");
                }
                else
                {
                    LogWriter.Log("BtnActivateNow_Click", activationResult.ToString());
                    displayMsg = "Please try again after sometime.";
                    config.IsRegistered = false;
                    res = false;
                    Logger.Log("License Activation Response", activationResult.ToString());
                }

                // The spinner is hidden before either result path begins its further awaits.
                StatusAct.Visibility = Visibility.Collapsed;
                if (res == true)
                {
                    displayMsg = "Thank you for activating IxnoNor.";
                    ActManager aH = new ActManager();
                    // Reads the key type and creation date from the stored config.LicenseKey and
                    // Email, not from the text boxes.
                    returnKeytype KeyDetails = await aH.CheckActivationKeyType(config.LicenseKey, config.Email);

                    string EmailAdd = TxtEmail.Text;
                    // Display email and name come from the server's user record for the typed
                    // email.
                    userDetails userDetailsFetch = await aH.getuserDetails(EmailAdd);
                    config.UserEmail = userDetailsFetch.userEmail;
                    config.UserFullName = userDetailsFetch.userName;

                    config.IsRegistered = true;
                    config.Licence_Type = KeyDetails.Keytype;
                    config.Licence_ActiveDate = DateTime.Now;
                    config.LicenseCreatedDate = KeyDetails.LicenseCreatedDate;
                    config.TrialLicence_Count = KeyDetails.TrialCount;
                    config.SubscriptionStatus = 1;
                    // SetLicenseData runs before SaveSettings so that the license fields set just
                    // above are included in what is saved.
                    config.SetLicenseData();
                    config.IsDbBackupOn = true;
                    config.SaveSettings();
                    var HttpCom = new HttpCom();
                    // Re-checks activation and subscription with the server before the main window
                    // rereads its license details and settings.
                    await aH.CheckActivation(config.LicenseKey, config.Email);
                    await HttpCom.ValidateSubscription();
                    _MainWin.UpdateLicenseDetails();
                    _MainWin.InitializeSettings();
                    var cloudSettings = new CloudSettings();

                    // Enabling auto backup runs on a thread-pool thread, keeping the UI responsive
                    // while it is awaited.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        cloudSettings.EnableAutoBackup();
                    });

                    await ShowDialogMessage(new YesNoMsgBox("IxnoNor Activated!", displayMsg, false, false, res, false, false, false));
                    // The intro window is queued rather than shown here, so this method goes on to
                    // save state and close.
                    OpenIntroWin();
                }
                else
                {
                    // Resets the registration and subscription state and disables backup, so a
                    // failed attempt never leaves stale activation data saved.
                    TxtLicenseKey.Focus();
                    config.IsRegistered = false;
                    config.SubscriptionStatus = 0;
                    config.SetLicenseData();
                    config.IsDbBackupOn = false;
                    config.SaveSettings();
                    _MainWin.UpdateLicenseDetails();
                    BtnCancel.IsEnabled = true;
                    await ShowDialogMessage(new YesNoMsgBox("Activation Failed!", displayMsg, false, false, res, false, false, false));
                }
                if (res == true)
                {
                    await config.SaveIsEnabledStatusInDB(true);
                    // Setting DialogResult closes this window and reports success to the caller of
                    // ShowDialog.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("Ex BtnActivateNow_Click", ex.Message);
                // Any exception in the flow closes the window with a false result after logging
                // the message.
                this.DialogResult = false;
            }
        }

        private void OpenIntroWin()
        {
            try
            {
                // The intro videos open only while the saved user setting asks for them.
                if (Properties.Settings.Default.ShowMyWindowAgain)
                {
                    IntroVideosView introVideosView = new IntroVideosView();
                    introVideosView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Deferred through the dispatcher, so the intro's modal loop does not block
                    // the rest of activation. The intro is owned by the main window, which keeps
                    // the shade visible behind it.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        introVideosView.Owner = _MainWin;
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        introVideosView.ShowDialog();
                    }));
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Inserts group dashes as the user types. Example: with "ABCDE", length 5 is under 29, the
        /// five letters without dashes divide by 5, and the last character is not a dash, so the
        /// text becomes "ABCDE-". Backspace is skipped so that a deleted dash is not put back at
        /// once.
        /// </summary>
        private void TxtLicenseKey_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Back)
                {
                    string dataText = TxtLicenseKey.Text;
                    // 29 is the full key length: five groups of five plus four dashes. No dash is
                    // added once that length is reached.
                    if (dataText.Length < 29 && dataText.Replace("-", "").Length % 5 == 0 && dataText.Length != 0 && dataText.Substring(dataText.Length - 1) != "-")
                    {
                        TxtLicenseKey.Text = TxtLicenseKey.Text + "-";
                        // Moves the caret to the end, after the inserted dash.
                        TxtLicenseKey.Select(TxtLicenseKey.Text.Length, 1);
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Leading and trailing spaces are removed after the handler returns. That sets the text
        /// again and raises this event once more with the trimmed value.
        /// </summary>
        private void TxtLicenseKey_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox)
            {
                var textBox = (System.Windows.Controls.TextBox)sender;
                int caretIndex = textBox.CaretIndex;
                var text = textBox.Text;
                var trimmedText = text.Trim();

                if (text != trimmedText)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        textBox.Text = trimmedText;
                        // Clamps the caret to the shorter text. Example: caret 30 on a
                        // 30-character text that trims to 29 goes to 29.
                        textBox.CaretIndex = Math.Min(caretIndex, trimmedText.Length);

                    }));


                }

            }

            // Runs on the untrimmed text now, and again when the trimmed text is applied.
            ValidateLicenseKeyData();
        }

        /// <summary>
        /// Checks the email first and returns early while it is invalid. In that case the key
        /// border is left as it was and the button stays off. Both fields then get a red border
        /// when invalid and a light grey border when valid.
        /// </summary>
        private void ValidateLicenseKeyData()
        {
            try
            {
                if (!Utility.IsEmailValid(TxtEmail.Text))
                {
                    TxtEmailBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF0000");
                    BtnActivateNow.IsEnabled = false;
                    return;
                }
                else
                {
                    TxtEmailBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6E6E6");
                }
                // Keys shorter than 29 characters fail without running the regex.
                if (TxtLicenseKey.Text.Length < 29)
                {
                    TxtLicenseKeyBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF0000");
                    BtnActivateNow.IsEnabled = false;
                }
                else
                {
                    string input = TxtLicenseKey.Text;

                    // Requires exactly five groups of five letters or digits joined by dashes.
                    // Longer text, or text with dashes in the wrong places, therefore fails.
                    Regex rg = new Regex("^([A-Za-z0-9]{5}-){4}[A-Za-z0-9]{5}$");
                    var result = rg.Match(input);
                    if (!result.Success)
                    {
                        TxtLicenseKeyBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF0000");
                        BtnActivateNow.IsEnabled = false;
                    }
                    else
                    {
                        TxtLicenseKeyBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFE6E6E6");
                        BtnActivateNow.IsEnabled = true;
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void TxtEmail_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox)
            {
                var text = ((System.Windows.Controls.TextBox)sender).Text.Trim();

                // Setting the text here raises this event again; the second pass finds nothing to
                // trim, so the change does not repeat.
                if (((System.Windows.Controls.TextBox)sender).Text != text)
                {
                    ((System.Windows.Controls.TextBox)sender).Text = text;
                    ((System.Windows.Controls.TextBox)sender).CaretIndex = ((System.Windows.Controls.TextBox)sender).Text.Length;
                }
            }
            ValidateLicenseKeyData();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel shares the close path, so Window_Closing still restores the main window's
            // shade.
            btnClose_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!_IsModelWin)
                {
                    // Undoes the shade shown in InitializeSettings.
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog host must be in the visual tree before ShowDialogMessage can find it
                // by identifier.
                AddAndInitializeDialogHost();
            }
            catch (Exception ex)
            {

            }
        }
        private void AddAndInitializeDialogHost()
        {
            try
            {
                MaterialDesignThemes.Wpf.DialogHost dialogHost = new MaterialDesignThemes.Wpf.DialogHost();
                // This identifier must match the one ShowDialogMessage passes to DialogHost.Show.
                dialogHost.Identifier = "WinDialogHost4";
                this.RootGrid.Children.Add(dialogHost);
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Shows the message box in this window's dialog host and returns whatever value closed it.
        /// If the host cannot show it, the result is false.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            object res;
            try
            {
                res = await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost4");
            }
            catch (Exception ex)
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Unlike the paste link, this reads plain text and relies on the TextChanged handler to
        /// revalidate. Empty clipboard text leaves the field unchanged.
        /// </summary>
        private void BtnPasteLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string textData = Clipboard.GetText(System.Windows.TextDataFormat.Text);
                if (!string.IsNullOrEmpty(textData))
                {
                    TxtLicenseKey.Text = textData.Trim();
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
