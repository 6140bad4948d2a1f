/*
 * Autocomplete popups for a song-details window, serving both the per-row session suggestion lists
 * and the cowriters textbox. In a session row, Enter or a mouse click on a ListBox turns the
 * selected item into a name. ApplySelectedTextAsync then looks that name up through
 * config._SqliteManager, first as a session and then as a contact, and copies, resets or clears
 * fields on the SessionDetails bound to the list. A shared _cancellationTokenSource lets a newer
 * selection cancel an older lookup that is still waiting. For cowriters, KeyUp queries contacts
 * for the text after the last comma and fills popupSuggestions; choosing an entry replaces that
 * last term.
 */
using MusicApp.Models;
using MusicApp.Models.ContactDetails;
using MusicApp.Models.SessionModel;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWinSession.xaml
    /// </summary>
    public partial class EditSongDetailsWinSession : Window
    {
        private async void lbSessionSuggestions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var lb = sender as ListBox;
            // This check comes before the key test, so with no selected item Escape also leaves
            // the popup open.
            if (lb == null || lb.SelectedItem == null) return;

            // Tag may hold either the Popup itself or a TextBox whose logical parent is the Popup;
            // if neither resolves, popup stays null and closing is skipped.
            var popup = lb.Tag as Popup;
            if (popup == null)
            {
                var tb = lb.Tag as TextBox;
                popup = tb?.Parent as Popup;
            }

            if (e.Key == Key.Return)
            {
                if (lb == null || lb.SelectedItem == null) return;

                string selectedText = string.Empty;
                // Contacts become "FirstName LastName" (for example "Ann" and "Lee" give "Ann
                // Lee"), session rows use FullLegalName, and any other item uses its ToString.
                var contactItem = lb.SelectedItem as ContactDetailsModel;
                if (contactItem != null)
                {
                    selectedText = contactItem.FirstName + " " + contactItem.LastName;
                }
                else
                {
                    var sessionItem = lb.SelectedItem as SessionDetails;
                    if (sessionItem != null)
                    {
                        selectedText = sessionItem.FullLegalName;
                    }
                    else
                    {
                        selectedText = lb.SelectedItem.ToString();
                    }
                }

                // The row to fill is the ListBox's DataContext, not the selected item; if it is
                // not a SessionDetails, no lookup runs but the popup still closes.
                var row = lb.DataContext as SessionDetails;
                if (row != null)
                    await ApplySelectedTextAsync(row, selectedText);

                // The popup closes only after the awaited lookup returns. A cancelled lookup is
                // caught inside ApplySelectedTextAsync, so this line is still reached.
                if (popup != null) popup.IsOpen = false;
            }
            else if (e.Key == Key.Escape)
            {
                if (popup != null) popup.IsOpen = false;
            }
        }

        private Popup FindParentPopup(DependencyObject child)
        {
            // Starts with child itself, so a Popup passed in is returned as is; null comes back
            // when the walk reaches the root without one.
            while (child != null)
            {
                if (child is Popup popup) return popup;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        private async void lbSessionSuggestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse counterpart of the Enter branch in lbSessionSuggestions_PreviewKeyDown, with
            // the same Tag lookup and name resolution.
            var lb = sender as ListBox;
            if (lb == null || lb.SelectedItem == null) return;

            var popup = lb.Tag as Popup;
            if (popup == null)
            {
                var tb = lb.Tag as TextBox;
                popup = tb?.Parent as Popup;
            }

            string selectedText = string.Empty;
            var contactItem = lb.SelectedItem as ContactDetailsModel;
            if (contactItem != null)
            {
                selectedText = contactItem.FirstName + " " + contactItem.LastName;
            }
            else
            {
                var sessionItem = lb.SelectedItem as SessionDetails;
                if (sessionItem != null)
                {
                    selectedText = sessionItem.FullLegalName;
                }
                else
                {
                    selectedText = lb.SelectedItem.ToString();
                }
            }

            var row = lb.DataContext as SessionDetails;
            if (row != null)
                await ApplySelectedTextAsync(row, selectedText);

            if (popup != null) popup.IsOpen = false;
        }

        private async Task ApplySelectedTextAsync(SessionDetails rowItem, string selectedText)
        {
            // Set before the null and blank checks, so the flag is raised even when nothing is
            // applied.
            _suppressPopup = true;

            if (rowItem == null || string.IsNullOrWhiteSpace(selectedText))
                return;

            // Cancelling the earlier source makes that call's pending Task.Delay throw
            // TaskCanceledException, which its catch swallows.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // A second selection within these 200 ms cancels this call, so only the latest one
                // goes on to the lookups. The token only stops the delay and any Task.Run not yet
                // started; a query already running returns normally.
                await Task.Delay(200, token);

                string searchTerm = selectedText.Trim();

                // PRIORITY 1: Session merge
                SessionDetails mergedSession = await Task.Run(() =>
                {
                    // The trimmed name is matched against stored sessions first; a hit wins over
                    // any contact with the same name.
                    return config._SqliteManager.FindSessionByName(searchTerm);
                }, token);

                if (mergedSession != null)
                {
                    // A session match copies all eight writer fields and ends the method, so no
                    // contact lookup follows.
                    rowItem.FullLegalName = mergedSession.FullLegalName;
                    rowItem.Email = mergedSession.Email;
                    rowItem.Publisher = mergedSession.Publisher;
                    rowItem.SessionIPI = mergedSession.SessionIPI;
                    rowItem.SessionPro = mergedSession.SessionPro;
                    rowItem.OtherProText = mergedSession.OtherProText;
                    rowItem.Split = mergedSession.Split;
                    rowItem.SignedOneStop = mergedSession.SignedOneStop;
                    return;
                }

                // PRIORITY 2: Contact merge
                ContactDetailsModel contact = (await Task.Run(() =>
                {
                    // The query returns a collection; only its first element is used, and a null
                    // result becomes null through the ?. operator.
                    return config._SqliteManager.FindContactByName(searchTerm);
                }, token))?.FirstOrDefault();

                if (contact != null)
                {
                    // A contact supplies only name and email; the other fields are reset, with
                    // Split set to null here, while ClearFields sets it to an empty string.
                    rowItem.FullLegalName = contact.FirstName + " " + contact.LastName;
                    rowItem.Email = contact.Email;
                    rowItem.Publisher = string.Empty;
                    rowItem.SessionIPI = string.Empty;
                    rowItem.SessionPro = 0;
                    rowItem.OtherProText = string.Empty;
                    rowItem.Split = null;
                    rowItem.SignedOneStop = 0;
                    return;
                }

                // PRIORITY 3: Clear manual fields
                ClearFields(rowItem);
            }
            catch (TaskCanceledException) { }
        }

        // ✅ helper method to find parent visually
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts from the parent, so child itself is never returned even if it is a T; returns
            // null if no ancestor matches.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
        /// <summary>
        /// Same upward walk as FindVisualParent: the first visual ancestor of type T, or null.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// Apply selected suggestion to the session row bound to the textbox
        private void ApplySelectedSessionSuggestion(TextBox textBox, object selectedItem)
        {
            // The popup is found by name in the textbox's direct visual parent, and the cast
            // assumes that parent is a Grid. Unlike ApplySelectedTextAsync, only name, email and
            // publisher are written here.
            var row = textBox.DataContext as SessionDetails;
            var popup = ((Grid)VisualTreeHelper.GetParent(textBox)).FindName("popupSessionSuggestions") as Popup;

            if (selectedItem is SessionDetails sd)
            {
                row.FullLegalName = sd.FullLegalName;
                row.Email = sd.Email;
                row.Publisher = sd.Publisher;
            }
            else if (selectedItem is ContactDetailsModel cd)
            {
                row.FullLegalName = cd.FirstName + " " + cd.LastName;
                row.Email = cd.Email;
                row.Publisher = string.Empty;
            }

            // The popup closes even when selectedItem matches neither type and the row is left
            // unchanged.
            popup.IsOpen = false;
            // Moving the caret to the end and refocusing lets the user keep typing after the
            // chosen name.
            textBox.CaretIndex = textBox.Text.Length;
            textBox.Focus();
        }


        /// Clears all writer/session fields when no match found.
        private void ClearFields(SessionDetails rowItem)
        {
            // FullLegalName is left as is, so the typed name survives while every other writer
            // field is emptied.
            rowItem.Email = string.Empty;
            rowItem.Publisher = string.Empty;
            rowItem.SessionIPI = string.Empty;
            rowItem.SessionPro = 0;
            rowItem.OtherProText = string.Empty;
            rowItem.Split = string.Empty;
            rowItem.SignedOneStop = 0;
        }

        #region CAWRITERS KEYUP EVENT IN DETAIL TAB 

        /// <summary>
        /// Handles KeyUp event on the "Cowriters" textbox - filters suggestions.
        /// </summary>
        private void txtCowriters_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter and Escape are handled by the suggestion list and must not reopen the popup.
            if (e.Key == Key.Return || e.Key == Key.Escape)
                return;

            // ✅ Proper arrow key handling
            if (popupSuggestions.IsOpen && lbSuggestions.Items.Count > 0)
            {
                // Down moves focus into the open list and selects the first entry if none is
                // selected; Handled stops the key here. Other keys fall through and refilter.
                if (e.Key == Key.Down)
                {
                    lbSuggestions.Focus();

                    if (lbSuggestions.SelectedIndex < 0)
                        lbSuggestions.SelectedIndex = 0;

                    e.Handled = true;
                    return;
                }
            }

            // Suggestions are rebuilt from the current text on every key release other than Enter,
            // Escape and the handled Down.
            string text = txtCowriters.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
                return;
            }

            // split by comma, last part is current term
            string[] parts = text.Split(',');
            // For "Ann Lee, Bo" the pieces are "Ann Lee" and " Bo", so the search term is "Bo";
            // text ending in a comma gives an empty term and closes the popup.
            string lastTerm = parts.Last().Trim();

            if (string.IsNullOrWhiteSpace(lastTerm))
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
                return;
            }

            // Entries are shown through their FullName property, the same value
            // ApplySelectedSuggestion later inserts.
            var matches = config._SqliteManager.FindContactsByName(lastTerm);
            if (matches != null && matches.Any())
            {
                lbSuggestions.ItemsSource = matches;
                lbSuggestions.DisplayMemberPath = "FullName";
                popupSuggestions.IsOpen = true;

                // highlight first item by default
                lbSuggestions.SelectedIndex = 0;
            }
            else
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles mouse click selection from the suggestions list.
        /// </summary>
        private void lbSuggestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only ContactDetailsModel items are applied; any other selection is ignored.
            if (lbSuggestions.SelectedItem is ContactDetailsModel model)
            {
                ApplySelectedSuggestion(model.FullName);
            }
        }

        /// <summary>
        /// Handles Enter or Escape key events inside the suggestions list.
        /// </summary>
        private void lbSuggestions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (lbSuggestions.SelectedItem is ContactDetailsModel model)
                {
                    ApplySelectedSuggestion(model.FullName);
                }
                // Enter is marked handled even when nothing is applied; Escape is not marked
                // handled and returns focus to the textbox.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                popupSuggestions.IsOpen = false;
                txtCowriters.Focus();
            }
        }

        /// <summary>
        /// Applies selected contact name in place of current search term, handling comma-separated text.
        /// </summary>
        private void ApplySelectedSuggestion(string fullName)
        {
            // Split existing text by commas
            var parts = txtCowriters.Text
                                    .Split(',')
                                    .Select(p => p.Trim())
                                    .Where(p => !string.IsNullOrEmpty(p))
                                    .ToList();

            // Blank pieces are dropped first, then the last remaining piece is replaced. For "Ann
            // Lee, Bo" and "Bob Ray" the pieces become "Ann Lee" and "Bob Ray", giving "Ann Lee,
            // Bob Ray".
            if (parts.Count > 0)
            {
                // Replace the last part (what user typed) with selected name
                parts[parts.Count - 1] = fullName;
            }
            else
            {
                parts.Add(fullName);
            }

            // Rebuild text with ", " separator
            txtCowriters.Text = string.Join(", ", parts);
            // The caret moves to the end so the next comma and name can be typed straight after
            // the inserted one.
            txtCowriters.CaretIndex = txtCowriters.Text.Length;
            popupSuggestions.IsOpen = false;
            txtCowriters.Focus();
        }

        #endregion


    }
}
