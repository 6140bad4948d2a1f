/*
 * Asks a trial user why they want a trial extension and saves the chosen reason. Window_Loaded
 * adds a dialog host named WinDialogHost16, and ShowDialogMessage shows every warning and
 * confirmation on that host, so the host must exist before Continue is used. btnContinue_Click
 * checks that one of five radio options is chosen and, for the fifth, that the free text is filled
 * in and at least 15 characters long. It then sends the reason with the configured email and, on
 * success, updates license details, shows a confirmation and closes. The compare button opens a
 * license-purchase window modally.
 */
using MusicApp.Models;
using MusicApp.Models.TrialDetailsModel;
using MusicApp.Views.NagViews;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace MusicApp.Views.FourteenTrialReminder
{
    /// <summary>
    /// Interaction logic for TrialReminder.xaml
    /// </summary>
    public partial class TrialReminder : Window
    {
        Configuration config = Configuration.GetInstance;
        public TrialReminder()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();
            }
            catch (Exception ex)
            {

            }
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


        private void btnCompare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BuyLicenseWin buyLicenseupgrde = new BuyLicenseWin();
                buyLicenseupgrde.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }


        private async void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no option selected, a warning is shown and the method stops before any data
                // is sent.
                if (rbOption1.IsChecked != true &&
                    rbOption2.IsChecked != true &&
                    rbOption3.IsChecked != true &&
                    rbOption4.IsChecked != true &&
                    rbOption5.IsChecked != true)
                {
                    string info = "Please Select One Option!!";
                    await ShowDialogMessage(new YesNoMsgBox("Warning!!", info, true, false, false, false, false, false));
                    return;
                }
                else
                {
                    // Option 5 needs free text: empty text is rejected first, then text shorter
                    // than 15 characters. For example, 10 characters stops here and 15 passes.
                    if (rbOption5.IsChecked == true && string.IsNullOrEmpty(txtOther.Text))
                    {
                        string info = "Please indicate your reason for requesting a Free trial extension";
                        await ShowDialogMessage(new YesNoMsgBox("Warning!!", info, true, false, false, false, false, false));
                        return;
                    }
                    else if (rbOption5.IsChecked == true && txtOther.Text.Length < 15)
                    {
                        string Info = "Please Enter Maximum 15 Characters!";
                        await ShowDialogMessage(new YesNoMsgBox("Warning!!", Info, true, false, false, false, false, false));
                        return;
                    }
                    TrialUser trialUser = new TrialUser();
                    TrialDetails tl = new TrialDetails();

                    tl.email = config.Email;
                    // The reason is the selected radio button's content text; only option 5 also
                    // fills trialDesc with the typed text.
                    if (rbOption1.IsChecked == true)
                    {
                        tl.trialReason = rbOption1.Content.ToString();
                    }
                    else if (rbOption2.IsChecked == true)
                    {
                        tl.trialReason = rbOption2.Content.ToString();
                    }
                    else if (rbOption3.IsChecked == true)
                    {
                        tl.trialReason = rbOption3.Content.ToString();
                    }
                    else if (rbOption4.IsChecked == true)
                    {
                        tl.trialReason = rbOption4.Content.ToString();
                    }
                    else if (rbOption5.IsChecked == true)
                    {
                        tl.trialDesc = txtOther.Text;
                        tl.trialReason = rbOption5.Content.ToString();
                    }
                    else
                    {
                        tl.trialDesc = string.Empty;
                    }
                    // When the save returns false, nothing is shown and the window stays open.
                    bool issaved = await trialUser.addUserTrialDetails(tl);
                    if (issaved)
                    {
                        // Runs only after a successful save, before the confirmation. The window
                        // closes only after the user dismisses that dialog.
                        config.updateLicenseDetails();
                        string info = "Thank you for activating IxnoNor.";
                        await ShowDialogMessage(new YesNoMsgBox("IxnoNor Activated!", info, false, false, true, false, false, false));
                        this.Close();
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        private void AddAndInitializeDialogHost()
        {
            try
            {
                var msgBox = new MaterialDesignThemes.Wpf.DialogHost();
                msgBox.Identifier = "WinDialogHost16";
                RootGrid.Children.Add(msgBox);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows the message on the WinDialogHost16 host and returns the dialog's result. Any
        /// exception returns false instead, and the callers here ignore the result.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost16");
            }
            catch (Exception ex)
            {

            }
            return false;
        }
    }
}
