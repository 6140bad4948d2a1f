/*
 * Handles the actions of the song-editing window: playing, pausing, sharing, editing and deleting
 * versions, formatting, rhyming and printing the lyrics, and keeping the session-details grid and
 * its description. Playback goes through the shared config object and the main window's player
 * control. Config_PropertyChanged watches IsOriginalPlay so the window's play and pause buttons
 * match the player's state. The session handlers work on the _sessionDetails collection that
 * SessionDetails_Loaded builds and that BtnSaveSession_Click writes back and then reloads. Edits
 * to version rows and session rows reach the database through config._SqliteManager.
 */
using NAudio.Wave;
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.SessionModel;
using MusicApp.Models.MediaPlayer;
using MusicApp.Models.VersionModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static MusicApp.EditSongDetailsWin;
using static MusicApp.MainWindow;
using System.Windows.Controls.Primitives;
using wf = System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Linq.Expressions;
using System.Windows.Input;

namespace MusicApp
{
    public partial class EditSongDetailsWinSession : Window
    {
        private void BtnPlayLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The main window's player reads the song from config.SelectedSong, so it is set
                // before either flag and before the play call.
                config.SelectedSong = this._Song;

                if (sender is Button button)
                {
                    // Only the original-version button marks the play as original and listens for
                    // IsOriginalPlay changes; any other button sets PlayfromLyrics instead.
                    if (button.Name == "BtnOriginalVersionPlay")
                    {
                        // Removing the handler before adding it keeps exactly one subscription
                        // however many times the button is pressed, so each config change triggers
                        // one UI update.
                        config.PropertyChanged -= Config_PropertyChanged;
                        config.PropertyChanged += Config_PropertyChanged;
                        config.IsOriginalPlay = true;
                    }
                    else
                    {
                        config.PlayfromLyrics = true;
                    }
                }

                // With no file on disk, the current song is closed and a message is shown, so
                // nothing stays loaded in the player for a song that cannot play. The dialog task
                // is not awaited, so the handler returns at once.
                if (File.Exists(_Song.FilePath))
                {
                    // The main window first shows its player through the pop-out handler, and then
                    // its list-play handler starts the song that was just put in
                    // config.SelectedSong.
                    _MainWin.BtnPopOut_Click(sender, e);
                    _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
                }
                else
                {
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    ShowDialogMessage(new YesNoMsgBox("SongwritersdB", "No audio file!", false, false));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
            }
        }

        private void BtnRhyme_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Find and close only windows created by pressing the Rhyme button
                foreach (Window window in Application.Current.Windows)
                {
                    // Only a window whose content is a RhymeViewMaster is closed, and the loop
                    // stops at the first match, so at most one rhyme window is replaced per click.
                    if (window is Window w && w.Content is Views.RhymeView.RhymeViewMaster)
                    {
                        w.Close();
                        break;
                    }
                }

                string highlightedText = string.Empty;

                if (TxtLyrics.Selection != null)
                {
                    TextRange textRange = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    // The selected lyrics are trimmed and passed to the rhyme view as its starting
                    // text; with no selection the view gets an empty string.
                    highlightedText = textRange.Text.Trim();
                }

                // The window opens at the position held in RhymeViewMaster's static LastWindowLeft
                // and LastWindowTop, so a reopened rhyme window appears where those values point.
                Window rhymeWindow = new Window
                {
                    Title = "Rhyme View",
                    Content = new Views.RhymeView.RhymeViewMaster(highlightedText),
                    Width = 350,
                    Height = 640,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = Views.RhymeView.RhymeViewMaster.LastWindowLeft,
                    Top = Views.RhymeView.RhymeViewMaster.LastWindowTop,
                    Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/AppIco.png"))
                };
                rhymeWindow.Show();
            }
            catch (Exception)
            {
            }
        }

        private void btnBoldText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    // ToggleBold applies to the current selection of TxtLyrics, or to the caret's
                    // formatting when nothing is selected. Any exception is rethrown to the
                    // caller.
                    EditingCommands.ToggleBold.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void btnItalicText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleItalic.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void btnUnderlineText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleUnderline.Execute(null, TxtLyrics);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void btnStrikethroughText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty selection is skipped, so the toggle only changes existing text and
                // never the caret's formatting.
                if (TxtLyrics.Selection != null && TxtLyrics.Selection.Text.Length > 0)
                {
                    TextRange selectedTextRange = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    // A mixed selection returns DependencyProperty.UnsetValue here, so it does not
                    // match Strikethrough and gets strikethrough applied to all of it.
                    object existingDecoration = selectedTextRange.GetPropertyValue(Inline.TextDecorationsProperty);

                    // The value is compared with the shared TextDecorations.Strikethrough
                    // collection. A match clears every decoration on the range, not only the
                    // strikethrough; any other value applies strikethrough alone.
                    if (existingDecoration == TextDecorations.Strikethrough)
                    {
                        // Remove strikethrough
                        selectedTextRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    else
                    {
                        // Apply strikethrough
                        selectedTextRange.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }

        private void txtSendToTextChange(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textBox)
                {
                    var versionItem = textBox.DataContext as VersionData;
                    if (versionItem != null)
                    {
                        string text1 = versionItem.sentTo;
                        int verId = versionItem.VersionSongId;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private void txtChangesTextChange(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textBox)
                {
                    var versionItem = textBox.DataContext as VersionData;
                    if (versionItem != null)
                    {
                        string text1 = versionItem.changes;
                        int verId = versionItem.VersionSongId;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private async void btnVersionDataSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (sender is Button button)
                {
                    object rowData = button.DataContext;
                    VersionData versionItem = rowData as VersionData;
                    if (versionItem != null)
                    {
                        // The stored row for this song with the same VersionSongId is looked up so
                        // the edited fields can be set against it.
                        VersionData dbData = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId).FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);

                        string sentTo = "";
                        string changes = "";

                        // When the stored row is found, each ternary yields the edited row's value
                        // whether or not it differs. When no row is found, both stay empty and
                        // empty strings are passed to the update.
                        if (dbData != null)
                        {
                            sentTo = versionItem.sentTo != dbData.sentTo ? versionItem.sentTo : dbData.sentTo;
                            changes = versionItem.changes != dbData.changes ? versionItem.changes : dbData.changes;
                        }

                        int verId = versionItem.VersionSongId;

                        // After a successful update the version list is reloaded before the
                        // confirmation, so the grid already shows the saved values. On failure
                        // nothing happens and no message is shown.
                        var result = await config._SqliteManager.updateVerisonDetails(verId, sentTo, changes);
                        if (result)
                        {
                            getVesrions(_Song.SongId);
                            await ShowDialogMessage(new YesNoMsgBox("Version Details Updated", "Version details updated successfully.", false, false, true));
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnOnVersionEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender is Button)
                {
                    Button button = sender as Button;

                    if (button != null)
                    {
                        // The clicked row's VersionData comes from the button's DataContext, which
                        // the version grid sets for each row.
                        VersionData _song = button.DataContext as VersionData;

                        if (_song != null)
                        {
                            // This window closes first, and then a new instance opens for the
                            // chosen version, owned by and centred on the main window.
                            this.Close();
                            EditSongDetailsWinSession editSongWin = new EditSongDetailsWinSession(null, false, null, true, _song)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            };
                            editSongWin.Show();
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        private void BtnOriginalPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any media this window is playing is stopped before the main player starts, so
                // two sources do not play at once.
                if (_mediaPlayerManager != null)
                {
                    _mediaPlayerManager.Stop(); // Stop and close any active media
                }

                var test = _Song;

                try
                {
                    // Both PlayfromLyrics and IsOriginalPlay are set here, unlike
                    // BtnPlayLyrics_Click, which sets only one of them per button.
                    config.SelectedSong = this._Song;
                    config.PlayfromLyrics = true;
                    config.IsOriginalPlay = true;

                    // The handler is removed and then added again so it is subscribed exactly
                    // once. Later changes to IsOriginalPlay, such as playback ending, then update
                    // this window's buttons.
                    config.PropertyChanged -= Config_PropertyChanged;
                    config.PropertyChanged += Config_PropertyChanged;

                    if (File.Exists(_Song.FilePath))
                    {
                        _MainWin.BtnPopOut_Click(sender, e);
                        // Simulate clicking the list play button in MainWindow
                        _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);

                        BtnOriginalVersionPlay.Visibility = Visibility.Collapsed;
                        BtnOriginalVersionPause.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _MainWin.MusicPlayControl.Closesong(sender, e);
                        ShowDialogMessage(new YesNoMsgBox("SongwritersdB", "No audio file!", false, false));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }
                finally
                {
                    // The finally block runs after either branch and after a caught exception, so
                    // the pause button is shown in every case once this handler runs.
                    BtnOriginalVersionPlay.Visibility = Visibility.Collapsed;
                    BtnOriginalVersionPause.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void BtnOriginalPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Simulate clicking the BtnPause button in MainWindow
                _MainWin.MusicPlayControl.BtnPause_Click(sender, e);
                _musicPlayer.Pause();

                BtnOriginalVersionPlay.Visibility = Visibility.Visible;
                BtnOriginalVersionPause.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {

                throw;
            }
        }

        private async void BtnSongShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A ConnectedCloudDrive of zero is handled as no drive connected. The window
                // closes and a dialog explains the steps before sharing stops.
                if (config.ConnectedCloudDrive == 0)
                {
                    this.Close();
                    string message = "You are not connected to any Cloud Drive currently." + Environment.NewLine + 
                        "Please go to Cloud Drive section and login to use share feature." + Environment.NewLine +
                        "After connecting to drive, please sync it manually to" + Environment.NewLine + 
                        "enable sharing.";

                    await DialogHost.Show(new YesNoMsgBox(
                    "Share Song",
                        message,
                    true, false));
                    return;
                }

                // With a drive chosen but not yet created, InitializeDrive is tried once. If it
                // reports failure, the drive's display name appears in the error and sharing
                // stops.
                if (cloudManager.cloudDrive == null)
                {
                    if (!await cloudManager.InitializeDrive())
                    {
                        string message1 = "Unable to connect with " + Utility.GetCloudDriveName(config.ConnectedCloudDrive) + "."+Environment.NewLine + 
                        "Please go to Cloud Drive section and login to use share feature.";
                        await DialogHost.Show(new YesNoMsgBox(
                        "Unable to connect",
                            message1,
                        true, false));
                        return;
                    }
                }

                if (sender != null && sender is Button)
                {
                    Button button = sender as Button;

                    if (button != null)
                    {
                        // A button whose DataContext is a VersionData shares that version.
                        // Otherwise the code further down shares the song itself from the music
                        // table.
                        VersionData selectedItem = button.DataContext as VersionData;

                        if(selectedItem != null)
                        {
                            var lstVerData = config._SqliteManager.GetAllVersionmusictable();
                            VersionData _verData = lstVerData.FirstOrDefault(x => x.VersionSongId == selectedItem.VersionSongId);

                            // A version with a local file but no cloud file id has not been
                            // uploaded. The user is asked to sync first, and a yes answer closes
                            // this window and opens the cloud view.
                            if (!string.IsNullOrEmpty(_verData.FilePath) && string.IsNullOrEmpty(_verData.CloudFileId))
                            {
                                string message1 = "Before sharing a song, you need to Sync Manually on Cloud Drive page. Would you like to do this now?";
                                var confirmation = await DialogHost.Show(new YesNoMsgBox(
                                "Share Song",
                                    message1,
                                    true, true));

                                // DialogHost.Show returns the dialog's result as an object, and
                                // this code casts it to bool.
                                if ((bool)confirmation)
                                {
                                    this.Close();
                                    _MainWin.SwitchToView(NavOptions.CloudView);
                                }

                                return;
                            }

                            this.Close();
                            // GridShade is shown while the modal share dialog is open and hidden
                            // again after ShowDialog returns.
                            _MainWin.GridShade.Visibility = Visibility.Visible;
                            ShareSongWin songWin = new ShareSongWin(selectedItem)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            songWin.ShowDialog();
                            _MainWin.GridShade.Visibility = Visibility.Collapsed;
                            return;
                        }

                        var mData = config._SqliteManager.GetDataFrommusictable();
                        // The song row is reloaded from the music table by SongId, so the share
                        // check uses the stored FilePath and CloudFileId rather than the window's
                        // copy.
                        MusicFileData _musicData = mData.FirstOrDefault(x => x.SongId == _Song.SongId);

                        // The same sync rule applies to the song: a local file with no cloud id
                        // sends the user to sync instead of sharing.
                        if (!string.IsNullOrEmpty(_musicData.FilePath) && string.IsNullOrEmpty(_musicData.CloudFileId))
                        {
                            string message1 = "Before sharing a song, you need to Sync Manually on Cloud Drive page. Would you like to do this now?";
                            var confirmation = await DialogHost.Show(new YesNoMsgBox(
                            "Share Song",
                                message1,
                                true, true));

                            if((bool)confirmation)
                            {
                                this.Close();
                                _MainWin.SwitchToView(NavOptions.CloudView);
                            }
                            
                            return;
                        }

                        this.Close();
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        ShareSongWin songWin1 = new ShareSongWin(_musicData)
                        {
                            Owner = _MainWin,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        songWin1.ShowDialog();
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //Method to show buy license popup to user if not activated
        private bool ShowBuyLicenseNag()
        {
            // Returns true at once when the app is registered. Otherwise it returns true only if
            // the user accepts the buy-license dialog and then completes activation. Closing
            // either dialog or any exception gives false.
            bool result = false;
            try
            {
                if (!config.IsRegistered)
                {
                    Views.NagViews.BuyLicenseWin buyLicenseWin = new Views.NagViews.BuyLicenseWin();
                    var dialogResult = buyLicenseWin.ShowDialog();

                    if (dialogResult == true)
                    {
                        ActivationWin activation = new ActivationWin();
                        if (activation.ShowDialog() == true)
                        {
                            result = true;
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private async void BtnOnVersionDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender is Button)
                {
                    Button button = sender as Button;

                    if (button != null)
                    {
                        VersionData _song = button.DataContext as VersionData;

                        if (_song != null)
                        {
                            // The version's audio file is removed from disk before the database
                            // row is deleted, so the file is gone even if the row delete then
                            // fails.
                            Utility.RemoveFileIfExists(_song.FilePath);

                            // Only a successful delete shows the confirmation and reloads the
                            // version list; the list is reloaded after the dialog is awaited.
                            if (await config._SqliteManager.DeleteVersionSongDetailsAsync(_song.VersionSongId))
                            {
                                await ShowDialogMessage(new YesNoMsgBox(
                                            "Version Details Deleted",
                                            "Version details Deleted successfully.",
                                            false, false, true));
                                getVesrions(_Song.SongId);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnOnOriginalEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current tab index is saved before moving, so other code can return to it.
                // _VersionEdit is set before the tab changes, so tab handlers can see it during
                // the switch.
                previousTabIndex = MainWinTab.SelectedIndex;
                _VersionEdit = true;
                MainWinTab.SelectedIndex = 1;
            }
            catch (Exception)
            {
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed unless the user confirms the print dialog.
                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    string songName = TxtSongTitle.Text;

                    // Create a FlowDocument for printing
                    var printFlowDocument = new FlowDocument
                    {
                        ColumnWidth = 300,
                        PagePadding = new Thickness(50) // Set uniform margins
                    };

                    // Add the song title as a Paragraph directly to the FlowDocument blocks
                    var titleParagraph = new Paragraph(new Run(songName))
                    {
                        FontSize = 26,
                        FontWeight = FontWeights.Bold,
                        TextAlignment = TextAlignment.Left
                    };
                    printFlowDocument.Blocks.Add(titleParagraph);

                    // Get the string representation of lyrics from the RichTextBox
                    string rtfContent;
                    using (var stream = new MemoryStream())
                    {
                        // The lyrics are serialized to XAML and loaded back as a new FlowDocument.
                        // A block can belong to only one document, so this copy lets the blocks
                        // move into the print document without removing them from the on-screen
                        // RichTextBox.
                        XamlWriter.Save(TxtLyrics.Document, stream); // Save to memory
                        stream.Position = 0;

                        using (var reader = new StreamReader(stream))
                        {
                            rtfContent = reader.ReadToEnd();
                        }
                    }

                    // Convert the string to FlowDocument
                    if (!string.IsNullOrEmpty(rtfContent))
                    {
                        using (var stringReader = new StringReader(rtfContent))
                        using (var xmlReader = System.Xml.XmlReader.Create(stringReader))
                        {
                            var lyricsDocument = (FlowDocument)XamlReader.Load(xmlReader);

                            // Migrate blocks from the loaded FlowDocument to the original one
                            var blocksToMigrate = new List<Block>();
                            foreach (var block in lyricsDocument.Blocks)
                            {
                                blocksToMigrate.Add(block);
                            }

                            foreach (var block in blocksToMigrate)
                            {
                                printFlowDocument.Blocks.Add(block);
                            }
                        }
                    }

                    // Print the document
                    printDialog.PrintDocument(((IDocumentPaginatorSource)printFlowDocument).DocumentPaginator,
                        "Printing RichTextBox Content");
                }
            }
            catch (Exception)
            {
            }
        }

        private async void BtnAddPitche_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only when the pitch row is saved do listeners to SongViewOptionsChanged get the
                // method name "LoadPitches" to act on, and then this window closes.
                var status = await config._SqliteManager.AddPitchDetails(_Song);

                if (status)
                {
                    string methodName = "LoadPitches";
                    SongViewOptionsChanged?.Invoke(methodName);
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When IsOriginalPlay turns false, for example when playback stops elsewhere, the
            // pause handler runs through the Dispatcher. The event can be raised off the UI
            // thread, and the pause handler touches buttons and players.
            if (e.PropertyName == nameof(config.IsOriginalPlay) && !config.IsOriginalPlay)
            {
                // Ensure UI updates happen on the main thread
                this.Dispatcher.Invoke(() =>
                {
                    // Simulate clicking the BtnPause button in MainWindow
                    BtnOriginalPause_Click(null, null);
                });

                return;
            }

            // When IsOriginalPlay turns true, the pause button replaces the play button. This
            // branch sets visibility directly, without the Dispatcher.
            if (e.PropertyName == nameof(config.IsOriginalPlay) && config.IsOriginalPlay)
            {
                BtnOriginalVersionPlay.Visibility = Visibility.Collapsed;
                BtnOriginalVersionPause.Visibility = Visibility.Visible;
            }
        }

        //Session details functions
        private void DataGrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Add a new blank row
                if (_sessionDetails != null)
                {
                    // A new row starts with default values; RefreshLastRow then moves the IsLast
                    // flag onto it.
                    _sessionDetails.Add(new SessionDetails());

                    RefreshLastRow();
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row comes from the clicked button's DataContext and is removed only if it is
                // still in the collection. The row is removed from the grid only; nothing is
                // deleted from the database here.
                if ((sender as Button)?.DataContext is SessionDetails selectedRow && _sessionDetails.Contains(selectedRow))
                {
                    _sessionDetails.Remove(selectedRow);
                    RefreshLastRow();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Keeps IsLast true on exactly one row, the final one. With three rows, rows one and two
        /// get false and row three gets true. An empty or null collection is left unchanged.
        /// </summary>
        private void RefreshLastRow()
        {
            if (_sessionDetails != null && _sessionDetails.Count > 0)
            {
                foreach (var item in _sessionDetails)
                {
                    item.IsLast = false;
                }
                _sessionDetails[_sessionDetails.Count - 1].IsLast = true;
            }
        }

        private void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void SessionDetails_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The session tables are created if missing, so the reads below work on a fresh
                // database.
                config._SqliteManager.CreateSessionIfNotAvailable();
                config._SqliteManager.CreateSessionDescIfNotAvailable();
                int songId = _Song.SongId;

                var data = config._SqliteManager.GetAllSessions(songId);
                // Check if there are sessions for the given songId
                if (data != null && data.SessionDetails.Any())
                {
                    _sessionDetails = new ObservableCollection<SessionDetails>(data.SessionDetails);

                    foreach (SessionDetails session in _sessionDetails)
                    {
                        if (session.SessionPro.GetValueOrDefault() == 4)
                            session.IsOtherProEditable = true;
                    }
                    SessionDetails.ItemsSource = _sessionDetails;
                }
                else
                {
                    // With no stored sessions, the grid gets one blank row so it is never empty.
                    _sessionDetails = new ObservableCollection<SessionDetails>
                    {
                        new SessionDetails()
                    };
                    SessionDetails.ItemsSource = _sessionDetails;
                }

                // data may be null here, so the null-conditional access decides whether the
                // description box is filled or cleared.
                if (!string.IsNullOrWhiteSpace(data?.SessionDescriptions))
                {
                    SessionDescriptionTextBox.Text = data.SessionDescriptions;
                }
                else
                {
                    SessionDescriptionTextBox.Text = string.Empty;
                }

                RefreshLastRow();
            }
            catch (Exception)
            {
            }

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first selection change only sets the initialized flag and returns, so the
                // change raised while the grid loads is ignored.
                if (!_isComboBoxInitialized)
                {
                    _isComboBoxInitialized = true;
                    return;
                }

                if (sender is ComboBox cb)
                {
                    var row = cb.DataContext as SessionDetails;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ComboBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private async void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_sessionDetails != null)
                {
                    var rowData = (sender as Button)?.DataContext as SessionDetails;

                    if (rowData != null)
                    {
                        // A row with SessionId zero has never been saved (the save handler inserts
                        // exactly such rows), so it is only removed from the grid. A saved row has
                        // its SessionId passed to DeleteSessionDescription first.
                        if (rowData.SessionId == 0)
                        {
                            _sessionDetails.Remove(rowData);
                        }
                        else
                        {
                            config._SqliteManager.DeleteSessionDescription(rowData.SessionId);
                            _sessionDetails.Remove(rowData);
                        }

                        RefreshLastRow();
                        // Refreshing the items regenerates the rows, so SessionDetails_LoadingRow
                        // numbers their headers again after the removal.
                        SessionDetails.Items.Refresh();

                        // Show success dialog
                        await ShowDialogMessage(new YesNoMsgBox(
                                      "Session Details Deleted",
                                    "Session details deleted successfully.",
                                    false, false, true));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SessionDetails_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // Row headers are one-based: the row at index 0 shows "1".
                e.Row.Header = (e.Row.GetIndex() + 1).ToString();
            }
            catch (Exception)
            {
            }
        }

        private async void BtnSaveSession_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Committing the cell and then the row pushes any edit still open in the grid into
                // the bound SessionDetails objects before they are read.
                SessionDetails.CommitEdit(DataGridEditingUnit.Cell, true);
                SessionDetails.CommitEdit(DataGridEditingUnit.Row, true);

                if (_sessionDetails == null || !_sessionDetails.Any())
                {
                    return;
                }

                int songId = _Song.SongId;

                foreach (var session in _sessionDetails)
                {
                    // Rows that IsEmpty reports as empty are skipped, so blank rows added by
                    // AddRow or SessionDetails_Loaded are never saved.
                    if (!session.IsEmpty())
                    {
                        // Contacts are checked only when a row has both a legal name and an email.
                        if (session.FullLegalName != null && session.Email != null)
                        {
                            CheckContactDetailsAndUpdate(session.FullLegalName, session.Email);
                        }

                        // Determine if this is a new session or an update
                        if (session.SessionId == 0)
                        {
                            config._SqliteManager.InsertSession(session, songId);
                        }
                        else
                        {
                            config._SqliteManager.UpdateSession(session);
                        }
                    }
                }

                #region Sesion descriptions handling
                // Save session description
                // Fetch current description from DB
                string currentDescription = config._SqliteManager.GetSessionDescription(songId);
                string newDescription = SessionDescriptionTextBox.Text.Trim();

                // With no stored description, the trimmed text is inserted, even when it is empty.
                // An existing one is updated only when it differs by ordinal comparison, so case
                // changes count as edits.
                if (string.IsNullOrEmpty(currentDescription))
                {
                    config._SqliteManager.InsertSessionDescription(songId, newDescription);
                }
                else if (!string.Equals(currentDescription, newDescription, StringComparison.Ordinal))
                {
                    config._SqliteManager.UpdateSessionDescription(songId, newDescription);
                }
                #endregion

                // Show success dialog
                await ShowDialogMessage(new YesNoMsgBox(
                               "Session Details Updated",
                             "Session details Updated successfully.",
                             false, false, true));

                // Reloading after the save replaces _sessionDetails with the rows now stored, so
                // the grid shows the rows as read back from the database.
                SessionDetails_Loaded(null, null);
            }
            catch (Exception)
            {
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (sender is ComboBox cb)
            {
                var row = cb.DataContext as SessionDetails;
                if (row != null)
                {
                    // Choosing "Other" opens a text dialog prefilled with the row's current
                    // other-PRO text, with this window blurred behind it.
                    if (cb.SelectedItem?.ToString() == "Other")
                    {
                        try
                        {
                            this.Effect = new System.Windows.Media.Effects.BlurEffect { Radius = 8 };
                            var inputWin = new Views.InputDialogBox.OtherProTextInput(string.IsNullOrWhiteSpace(row.OtherProText) ? string.Empty : row.OtherProText)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                            };
                            var win = inputWin.ShowDialog();
                            // The text changes only when the dialog returns true with non-blank
                            // text. Cancelling, or entering only spaces, keeps the previous value.
                            if (win == true && !string.IsNullOrWhiteSpace(inputWin.OtherProText))
                            {
                                row.OtherProText = inputWin.OtherProText;
                            }
                        }
                        finally
                        {
                            // The blur is removed in finally, so the window is never left blurred
                            // if the dialog throws.
                            this.Effect = null;
                        }
                    }
                    else
                    {
                        // Closing the drop-down on any choice but "Other" clears the other-PRO
                        // text for that row.
                        row.OtherProText = string.Empty;
                    }

                }
            }
        }

        private async void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // _suppressPopup skips exactly one text change and then resets itself.
            if (_suppressPopup)
            {
                _suppressPopup = false;
                return;
            }

            var textBox = sender as TextBox;
            if (textBox == null) return;

            var contact = textBox.DataContext as SessionDetails;
            if (contact == null) return;

            // Only the focused box reacts, so text set while the box is not focused does not open
            // the suggestions.
            if (!textBox.IsFocused) return;


            // The popup and list box are named parts found through the text box's parent Grid, so
            // this expects the box to sit directly inside that Grid.
            var grid = (Grid)VisualTreeHelper.GetParent(textBox);
            var popup = grid.FindName("popupSessionSuggestions") as Popup;
            var listBox = grid.FindName("lbSessionSuggestions") as ListBox;

            string input = textBox.Text.Trim();

            // Clearing the name closes the popup and calls ClearFields on the row.
            if (string.IsNullOrWhiteSpace(input))
            {
                popup.IsOpen = false;
                ClearFields(contact);
                return;
            }

            // One non-blank character does nothing, and a popup that is already open stays as it
            // is.
            if (input.Length < 2)
                return;

            // Each keystroke cancels the previous search and starts a new 400 ms delay. Typing
            // "Jo" and then "Joh" within 400 ms cancels the "Jo" wait, so only "Joh" is searched.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                await Task.Delay(400, token);

                // The contact search runs on a thread-pool thread so the UI stays responsive. A
                // cancel that arrives before the search starts also ends in TaskCanceledException.
                var results = await Task.Run(() =>
                {
                    return config._SqliteManager.FindContactByName(input);
                }, token);

                var list = new List<object>();

                if (results != null)
                {
                    list.AddRange(results);
                }

                if (list.Any())
                {
                    // Matches are listed by their FullName property, the popup is sized to the
                    // text box, and the first match is preselected.
                    listBox.ItemsSource = list;
                    listBox.DisplayMemberPath = "FullName"; //Bind the FullName property

                    popup.PlacementTarget = textBox;
                    popup.Width = textBox.ActualWidth;
                    popup.IsOpen = true;

                    listBox.SelectedIndex = 0; // Preselect first item only
                }
                else
                {
                    popup.IsOpen = false;
                }

            }
            catch (TaskCanceledException) { }
        }

        private void txtSessionName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var grid = (Grid)VisualTreeHelper.GetParent(sender as TextBox);
            var popup = grid.FindName("popupSessionSuggestions") as Popup;
            var listBox = grid.FindName("lbSessionSuggestions") as ListBox;

            // Keys are only intercepted while the suggestion popup is open.
            if (!popup.IsOpen)
                return;

            // The Down key moves focus into the suggestion list and selects its first item.
            // Marking the event handled stops the text box from also handling the key.
            if (e.Key == Key.Down && listBox.Items.Count > 0)
            {
                listBox.Focus();
                listBox.SelectedIndex = 0;
                e.Handled = true;
            }
        }
    }
}
