/*
 * Lists the songs the user has shared, with per-row unshare, copy-link and open-link actions. On
 * load it checks that a cloud drive is connected. FetchShareSongHistory then asks HttpCom for the
 * history of config.Email, decodes the escaped names, and fills an ObservableCollection bound to
 * ListHistory. UpdateStatus then shows either the list or the TxtNoSong message, depending on
 * whether the collection is empty. ShowHideProgress puts a progress overlay around the network
 * calls, and each row button finds its song through the button's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MusicApp.Models;
using MusicApp.Models.APIModels;

namespace MusicApp.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for ShareSongHistoryView.xaml
    /// </summary>
    public partial class ShareSongHistoryView : Page
    {
        private MainWindow _MainWin;
        /// <summary>
        /// Filled by FetchShareSongHistory and shrunk by the unshare handler; UpdateStatus reads
        /// its count.
        /// </summary>
        private ObservableCollection<ReqSongShareHistory> _History;
        /// <summary>
        /// One client is created at setup and reused for the history request and for every unshare
        /// call.
        /// </summary>
        private HttpCom _client;
        private Configuration config = Configuration.GetInstance as Configuration;

        public ShareSongHistoryView()
        {
            // InitializeSettings runs after InitializeComponent, so the page's XAML elements exist
            // before its fields are set up.
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                _History = new ObservableCollection<ReqSongShareHistory>();
                _client = new HttpCom();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This event triggers when this page is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // With no cloud drive connected, no request is made; the message is placed in
                // TxtNoSong and UpdateStatus is not called, so visibility stays as the XAML sets
                // it.
                if (config.ConnectedCloudDrive != CloudDriveOptions.None)
                {
                    await FetchShareSongHistory();
                    // UpdateStatus runs after the fetch completes, so it sees the final item
                    // count.
                    UpdateStatus();
                }
                else
                {
                    TxtNoSong.Text = $"Not connected to any Cloud Drive.{Environment.NewLine}Please go to Cloud Drive section and login.";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fetches the shared song history data
        /// </summary>
        private async Task<bool> FetchShareSongHistory()
        {
            try
            {
                // false shows the overlay; the finally block hides it again on every way out,
                // including the early return true.
                ShowHideProgress(false);
                // Only a registered configuration fetches history; otherwise the page shows a
                // subscription message and returns false.
                if (config.IsRegistered == true)
                {
                    // The collection is cleared before the request so that loading the page again
                    // does not duplicate rows.
                    _History.Clear();
                    // This text is set ahead of time so it is ready if the request returns no rows
                    // or null.
                    TxtNoSong.Text = "No song shared so far.";

                    var sharedSongItems = new ReqShareHistory 
                    { 
                        Email = config.Email
                    };
                    var history = await _client.GetShareHistory(sharedSongItems);

                    if (history != null)
                    {
                        foreach (var item in history)
                        {
                            // Names arrive escaped, so "My%20Song" becomes "My Song". Empty values
                            // become "Unnamed song" and "Blank" so the rows never show empty text.
                            item.SongName = !string.IsNullOrEmpty(item.SongName) ? Uri.UnescapeDataString(item.SongName) : "Unnamed song";
                            item.GenreName = !string.IsNullOrEmpty(item.GenreName) ? Uri.UnescapeDataString(item.GenreName) : "Blank";
                            _History.Add(item);
                        }

                        // ItemsSource is assigned only when the service returned a collection; a
                        // null result leaves the list unbound and empty.
                        ListHistory.ItemsSource = _History;
                    }

                    return true;
                }
                else
                {
                    TxtNoSong.Text = "Please activate subscipriton to use song sharing feature.";
                }
            }
            catch (Exception) { }
            finally { ShowHideProgress(true); }
            return false;
        }

        /// <summary>
        /// Shows or Hides the progress bar
        /// </summary>
        /// <param name="shouldHide"></param>
        private void ShowHideProgress(bool shouldHide)
        {
            try
            {
                // Hidden rather than Collapsed, so the overlay keeps its place in the layout when
                // not shown.
                if (shouldHide == false)
                {
                    GridShowProgress.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    GridShowProgress.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Updates the shared songs status display
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                // Exactly one of TxtNoSong and ListHistory is visible at a time; for example,
                // removing the last shared song switches to the message.
                if (_History.Count > 0)
                {
                    TxtNoSong.Visibility = System.Windows.Visibility.Hidden;
                    ListHistory.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TxtNoSong.Visibility = System.Windows.Visibility.Visible;
                    ListHistory.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unshares a song
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnUnshareSong_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var btn = sender as Button;
                    if (btn != null)
                    {
                        // The row's DataContext is the ReqSongShareHistory item it shows, and its
                        // SharingCode identifies the share for the service.
                        var currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            string sMsg = $"Are you sure you wish to unshare this song details?";
                            var yesnoMsg = new YesNoMsgBox("Share song", sMsg,
                                isYesNoDialog: true);
                            // The service is called only after the user confirms the yes/no
                            // dialog.
                            if ((bool)await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg) == true)
                            {
                                ShowHideProgress(false);
                                // If this call throws, the catch skips the success dialog and the
                                // row removal, and the finally hides the overlay.
                                await _client.SongUnshare(new ReqSongUnshare { Email = config.Email, SongSharingCode = currentSong.SharingCode });
                                ShowHideProgress(true);
                                sMsg = $"Song unshared successfully.";
                                var yesnoMsg2 = new YesNoMsgBox("Share song", sMsg);
                                await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                                // Removing the item from the bound collection updates the list at
                                // once; UpdateStatus then swaps to the message if no items are
                                // left.
                                _History.Remove(currentSong);
                                UpdateStatus();
                            }
                            else
                            {
                                // This branch runs when the user declines the confirmation; no
                                // request is sent.
                                ShowHideProgress(true);
                                sMsg = $"'Failed to unshare this song, please try again after sometime.";
                                var yesnoMsg2 = new YesNoMsgBox("Share song", sMsg);
                                await MaterialDesignThemes.Wpf.DialogHost.Show(yesnoMsg2);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            finally { ShowHideProgress(true); }
        }

        /// <summary>
        /// Copies the share link to clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCopyLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var btn = sender as Button;
                    if (btn != null)
                    {
                        var currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            // The link is built from the row's SharingCode; if the clipboard
                            // cannot be opened, the exception is caught and nothing is copied.
                            Clipboard.SetText($"https://share.example/songShare?id={currentSong.SharingCode}");
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the shared link in web browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenSharedLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    var btn = sender as Button;
                    if (btn != null)
                    {
                        var currentSong = btn.DataContext as ReqSongShareHistory;
                        if (currentSong != null)
                        {
                            // The link is handed to Process.Start so the system opens it; if that
                            // fails, the exception is caught and ignored.
                            System.Diagnostics.Process.Start($"https://share.example/songShare?id={currentSong.SharingCode}");
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
