/*
 * Lets the user add, edit and delete contacts (first name, last name, email) stored through the
 * shared configuration's SQLite manager, and lists them in the contactDetails control. The same
 * Add button both inserts and updates: the selectedContact field decides which, and
 * EditContact_Click, AddContact_Click and BtnCancelEdit_Click move the page in and out of edit
 * mode. Input is checked live by the TextChanged handlers and again on submit, where the email
 * must also match a simple pattern and be unique among stored contacts. Result messages and the
 * delete prompt use two MaterialDesign dialog hosts that the constructor adds to RootGrid, one per
 * message type.
 */
using MusicApp.Models;
using MusicApp.Models.ContactDetails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for ContactView.xaml
    /// </summary>
    public partial class ContactView : Page
    {
        public ObservableCollection<Contact> Contacts { get; set; }
        /// <summary>
        /// Shared singleton; every database call here goes through its _SqliteManager, and
        /// IsRegistered decides whether the upgrade banner shows.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Null means the form adds a new contact; otherwise it holds the contact being edited,
        /// whose ContactId is reused for the update and excluded from the duplicate-email check.
        /// </summary>
        private ContactDetailsModel selectedContact;
        public ContactView()
        {
            InitializeComponent();
            // Both dialog hosts must be in the visual tree before ShowDialogMessage or
            // ShowDialogMessage2 can find them by identifier, so they are added right after the
            // XAML is built.
            AddAndInitializeDialogHost();
            AddAndInitializeDialogHost1();

            LoadContacts();
            if (config.IsRegistered == false)
            {
                GridUpgradeToPro.Visibility = Visibility.Visible;
            }
            else
            {
                GridUpgradeToPro.Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Reads every stored contact and binds the list straight to the contactDetails control,
        /// replacing the previous items source; if the query throws, the exception is discarded and
        /// the old list stays on screen.
        /// </summary>
        private void LoadContacts()
        {
            try
            {
                List<MusicApp.Models.ContactDetails.ContactDetailsModel> contacts = config._SqliteManager.GetAllContacts();
                contactDetails.ItemsSource = contacts;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        private async void AddContact_Click(object sender, RoutedEventArgs e)
        {
            // Each field is checked in turn rather than stopping at the first error, so all
            // invalid fields are marked red at once.
            bool hasValidationErrors = false;

            // Validate FirstName
            if (string.IsNullOrWhiteSpace(TxtFirstName.Text))
            {
                TxtFirstName.BorderBrush = Brushes.Red;
                ErrFirstName.Visibility = Visibility.Visible;
                hasValidationErrors = true;
            }
            else
            {
                TxtFirstName.ClearValue(Control.BorderBrushProperty);
                ErrFirstName.Visibility = Visibility.Collapsed;
            }

            // Validate LastName
            if (string.IsNullOrWhiteSpace(TxtLastName.Text))
            {
                TxtLastName.BorderBrush = Brushes.Red;
                ErrLastName.Visibility = Visibility.Visible;
                hasValidationErrors = true;
            }
            else
            {
                TxtLastName.ClearValue(Control.BorderBrushProperty);
                ErrLastName.Visibility = Visibility.Collapsed;
            }

            // Validate Email format
            string email = TxtEmail.Text.Trim();
            // The email is trimmed before checking, so leading or trailing spaces neither fail the
            // pattern nor affect the duplicate lookup.
            if (string.IsNullOrWhiteSpace(email) || !IsValidEmail(email))
            {
                TxtEmail.BorderBrush = Brushes.Red;
                ErrEmail.Text = "Invalid Email";
                ErrEmail.Visibility = Visibility.Visible;
                hasValidationErrors = true;
            }
            else if (IsDuplicateEmail(email, selectedContact?.ContactId))
            {
                // 🔁 Check for duplicate email
                TxtEmail.BorderBrush = Brushes.Red;
                // Only reached once the format is valid; when editing, the contact's own Id is
                // passed, so keeping its unchanged email is not reported as a duplicate.
                ErrEmail.Text = "Email already exists";
                ErrEmail.Visibility = Visibility.Visible;
                hasValidationErrors = true;
            }
            else
            {
                TxtEmail.ClearValue(Control.BorderBrushProperty);
                ErrEmail.Visibility = Visibility.Collapsed;
            }

            if (hasValidationErrors)
                return;

            // Create contact from inputs
            ContactDetailsModel contact = new ContactDetailsModel
            {
                FirstName = TxtFirstName.Text.Trim(),
                LastName = TxtLastName.Text.Trim(),
                Email = TxtEmail.Text.Trim()
            };

            bool result;

            // Edit mode, set by EditContact_Click, turns the save into an update keyed by the
            // selected contact's Id.
            if (selectedContact != null)
            {
                // Update existing contact
                contact.ContactId = selectedContact.ContactId;
                result = config._SqliteManager.UpdateContact(contact);

                // Reset edit state
                selectedContact = null;
                // Edit mode ends here, before the update result is checked, so the button returns
                // to Add either way.
                BtnAddContact.Content = "Add";
                BtnCancelEdit.Visibility = Visibility.Collapsed;
            }
            else
            {
                result = config._SqliteManager.InsertContact(contact);
            }

            if (result)
            {
                // The dialog result is discarded; awaiting it holds the reload and form reset
                // until the message is closed.
                _ = await ShowDialogMessage(
                    new YesNoMsgBox("Contact Details Added", "Contact details added successfully.", false, false, true, false, false, false)
                );

                LoadContacts();

                // Clear fields
                TxtFirstName.Clear();
                TxtLastName.Clear();
                TxtEmail.Clear();

                // Reset error states
                ErrFirstName.Visibility = Visibility.Collapsed;
                // These resets must come after the Clear calls: clearing each box raises its
                // TextChanged handler, which sees empty text and marks the field red with its
                // error visible.
                ErrLastName.Visibility = Visibility.Collapsed;
                ErrEmail.Visibility = Visibility.Collapsed;

                // Reset border colors
                TxtFirstName.ClearValue(Control.BorderBrushProperty);
                TxtLastName.ClearValue(Control.BorderBrushProperty);
                TxtEmail.ClearValue(Control.BorderBrushProperty);
            }

        }
        private bool IsDuplicateEmail(string email, int? excludeContactId = null)
        {
            var existing = config._SqliteManager.GetAllContacts();
            return existing.Any(c =>
                string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase) &&
                (!excludeContactId.HasValue || c.ContactId != excludeContactId.Value)
            );
        }

        /// <summary>
        /// The row's contact comes from the button's DataContext, so a sender bound to anything
        /// else does nothing.
        /// </summary>
        private async void DeleteContact_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn?.DataContext is ContactDetailsModel contact)
            {
                // Prompt confirmation
                string msg = $"Delete {contact.FirstName} {contact.LastName}?";
                // ShowDialogMessage2 returns the boolean false on error, and a dialog closed
                // without a button returns null; only Yes deletes.
                object result = await ShowDialogMessage2
                    (new YesNoCancelMsgBox("Confirm Delete!!",
                    msg, true, true, false, false));
                if (result is MessageBoxResult.Yes)
                {
                    bool deleted = config._SqliteManager.DeleteContact(contact.ContactId);
                    if (deleted)
                    {
                        _ = await ShowDialogMessage(new YesNoMsgBox("Contact Details Deleted", "Contact details deleted successfully.", false, false, true, false, false, false));
                        LoadContacts(); // Refresh
                    }
                }
            }
        }
        /// <summary>
        /// Loads the row's contact into the form and enters edit mode; setting the text boxes runs
        /// their TextChanged validation, so an empty stored field shows its error at once.
        /// </summary>
        private void EditContact_Click(object sender, RoutedEventArgs e)
        {
            // Switch Add button to Update mode

            Button btn = sender as Button;
            if (btn != null)
            {
                ContactDetailsModel contact = btn.DataContext as ContactDetailsModel;
                if (contact != null)
                {
                    selectedContact = contact;

                    // Populate input fields
                    TxtFirstName.Text = contact.FirstName;
                    TxtLastName.Text = contact.LastName;
                    TxtEmail.Text = contact.Email;

                    // Change Add button to Update
                    BtnAddContact.Content = "Update";
                    BtnCancelEdit.Visibility = Visibility.Visible;

                }
            }
        }
        /// <summary>
        /// Leaves edit mode without saving; the listed contact is unchanged because the form only
        /// held its text.
        /// </summary>
        private void BtnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            // Clear fields
            TxtFirstName.Clear();
            TxtLastName.Clear();
            TxtEmail.Clear();

            // Reset UI state
            BtnAddContact.Content = "Add";
            selectedContact = null;

            // Hide cancel button
            BtnCancelEdit.Visibility = Visibility.Collapsed;
        }
        private bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

            return Regex.IsMatch(email, pattern, RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Live check as the user types; it mirrors the first-name rule in AddContact_Click but
        /// sets no flag, so saving is still decided on submit.
        /// </summary>
        private void TxtFirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtFirstName.Text))
            {
                TxtFirstName.BorderBrush = Brushes.Red;
                ErrFirstName.Visibility = Visibility.Visible;
            }
            else
            {
                TxtFirstName.ClearValue(Control.BorderBrushProperty);
                ErrFirstName.Visibility = Visibility.Collapsed;
            }
        }

        private void TxtLastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtLastName.Text))
            {
                TxtLastName.BorderBrush = Brushes.Red;
                ErrLastName.Visibility = Visibility.Visible;
            }
            else
            {
                TxtLastName.ClearValue(Control.BorderBrushProperty);
                ErrLastName.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks only the pattern on the untrimmed text and sets the message to Invalid Email on
        /// failure; the duplicate check runs only on submit.
        /// </summary>
        private void TxtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtEmail.Text) || !IsValidEmail(TxtEmail.Text))
            {
                TxtEmail.BorderBrush = Brushes.Red;
                ErrEmail.Text = "Invalid Email";
                ErrEmail.Visibility = Visibility.Visible;
            }
            else
            {
                TxtEmail.ClearValue(Control.BorderBrushProperty);
                ErrEmail.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Adds a dialog host named WinDialogHost34 to RootGrid for ShowDialogMessage; a failure
        /// here is ignored, and later shows on that identifier then return false.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                var globalDialogHost = new MaterialDesignThemes.Wpf.DialogHost
                {
                    Identifier = "WinDialogHost34"
                };
                RootGrid.Children.Add(globalDialogHost);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// A second host, WinDialogHost35, used only by ShowDialogMessage2 for the delete prompt,
        /// so the two dialog kinds use separate identifiers.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                var globalDialogHost = new MaterialDesignThemes.Wpf.DialogHost
                {
                    Identifier = "WinDialogHost35"
                };
                RootGrid.Children.Add(globalDialogHost);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Shows a YesNoMsgBox on WinDialogHost34 and returns whatever the dialog closes with; any
        /// exception, such as no loaded host with that identifier, becomes the boolean false.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost34");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as ShowDialogMessage, but for a YesNoCancelMsgBox on WinDialogHost35.
        /// </summary>
        private async Task<object> ShowDialogMessage2(YesNoCancelMsgBox msgBox)
        {
            try
            {
                return await MaterialDesignThemes.Wpf.DialogHost.Show(msgBox, "WinDialogHost35");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Plain holder of a contact's names and email; the Contacts collection is typed with it, while
    /// the list and the database calls here use ContactDetailsModel.
    /// </summary>
    public class Contact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}
