/*
 * Provides a rhyme lookup: the user enters a word, OnSubmitButtonClick fetches rhymes through
 * HttpCom.GetRhyme, and DisplayRhymes either lists them one per line or reports that none were
 * found. A word passed to the constructor is looked up at once. When the hosting window closes,
 * its position is copied into static properties, which keep it after this control is gone.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicApp.Views.RhymeView
{
    /// <summary>
    /// Interaction logic for RhymeViewMaster.xaml
    /// </summary>
    public partial class RhymeViewMaster : UserControl
    {
        // Static properties to store window position
        public static double LastWindowLeft { get; set; } = 80;
        /// <summary>
        /// These are static, so the values are shared by all instances and survive this control.
        /// The defaults of 80 and 170 apply until the first hosting window closes.
        /// </summary>
        public static double LastWindowTop { get; set; } = 170;

        public RhymeViewMaster(string selectedWord)
        {
            InitializeComponent();
            // Subscribing to the window's Closed event waits for Loaded because Window.GetWindow
            // finds no parent until the control has been placed in a window.
            this.Loaded += RhymeViewMaster_Loaded;
            if (!string.IsNullOrEmpty(selectedWord))
            {
                InputTextBox.Text = selectedWord;
                // This starts the lookup from the constructor without awaiting it. The empty-word
                // warning cannot appear on this path, because the text was just checked to be
                // non-empty.
                OnSubmitButtonClick(null, null);
            }
        }

        private void RhymeViewMaster_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the parent window of this UserControl
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                // Subscribe to the parent window's Closed event
                parentWindow.Closed += ParentWindow_Closed;
            }
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            // Store the window position when it closes
            Window w = sender as Window;
            if (w != null)
            {
                LastWindowLeft = w.Left;
                LastWindowTop = w.Top;
            }
        }
        private async void OnSubmitButtonClick(object sender, RoutedEventArgs e)
        {
            // Retrieve the text from the TextBox
            string inputText = InputTextBox.Text;
            // Only an exactly empty string is rejected, so input made only of whitespace is still
            // sent to the lookup.
            if (inputText == String.Empty)
            {
                var message = "Please Enter Word!";
                await ShowDialogMessage(new YesNoMsgBox("Warning!!", message, true, false, false, false, false, false));
            }
            else
            {
                HttpCom hh = new HttpCom();
                var ss = await hh.GetRhyme(inputText);
                DisplayRhymes(ss);
            }

        }

        // Returns a list of rhyming words
        public async Task<List<string>> GetRhymesAsync(string word)
        {
            // The word goes into the query string as typed. Only the word field of each element in
            // the returned JSON array is kept, and elements without it are skipped. On failure a
            // message box is shown and whatever was collected is returned, which is an empty list
            // if the request or the parse failed.
            string url = $"https://api.datamuse.com/words?rel_rhy={word}";
            List<string> rhymesList = new List<string>();

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();

                    // Parse JSON response
                    var words = JArray.Parse(responseBody);
                    foreach (var item in words)
                    {
                        if (item["word"] != null)
                        {
                            string rhymingWord = item["word"].ToString();
                            rhymesList.Add(rhymingWord);
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    // This handler catches HttpRequestException, which EnsureSuccessStatusCode
                    // raises for a non-success status. Every other exception falls to the next
                    // handler and is reported under the JSON parsing label.
                    MessageBox.Show("Request error: " + e.Message);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("JSON parsing error: " + ex.Message);
                }
            }

            return rhymesList;
        }

        private void DisplayRhymes(List<string> rhymes)
        {
            if (rhymes.Count > 0)
            {
                ResultTextBlock.Visibility = Visibility.Visible;
                TxtRymes.Visibility = Visibility.Visible;
                TxtRymes.Text = String.Join("\n", rhymes);
            }
            else
            {
                ResultTextBlock.Visibility = Visibility.Hidden;
                TxtRymes.Visibility = Visibility.Hidden;
                MessageBox.Show("No rhymes found.");
            }
        }

        private void TxtLyrics_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost31");
            }
            catch (Exception ex)
            {
                // A failure to show the dialog is returned as false instead of being thrown, so
                // the async void caller does not get an unhandled exception.
                return false;
            }
        }

        public void OnWindowClosed()
        {
        }
    }
}
