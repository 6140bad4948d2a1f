/*
 * Event handlers behind the song details window's versions and original-song controls: toggling
 * strikethrough in the lyrics editor, saving or deleting a version row, reopening the window for a
 * version, playing or pausing the original recording, sharing, printing the lyrics and adding the
 * song to pitches. Version rows come from buttons or text boxes whose DataContext is a
 * VersionModel.VersionData, and after a database change the list is reloaded through getVesrions.
 * Original playback goes through the main window's player, and config.PropertyChanged feeds the
 * IsOriginalPlay flag back so the play and pause buttons here follow the player's state. Several
 * actions close this window before opening another window or view.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
    public partial class EditSongDetailsWin : Window
    {
        /// <summary>
        /// Toggles strikethrough on the current lyrics selection, and does nothing when the
        /// selection is empty.
        /// </summary>
        private void btnStrikethroughText_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (TxtLyrics.Selection != null && TxtLyrics.Selection.Text.Length > 0)
                {
                    var selectedText = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    // For a selection with mixed formatting this returns
                    // DependencyProperty.UnsetValue rather than a decoration collection.
                    var textDecorations = selectedText.GetPropertyValue(Inline.TextDecorationsProperty);

                    // The comparison is by object reference against the shared Strikethrough
                    // collection, so only a selection whose whole span carries exactly that value
                    // is cleared; a mixed, undecorated or otherwise decorated selection gets
                    // strikethrough applied.
                    if (textDecorations == TextDecorations.Strikethrough)
                    {
                        // Remove strikethrough
                        selectedText.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    else
                    {
                        // Apply strikethrough
                        selectedText.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
                    }
                }
            }

            catch (Exception ex)
            {
                // Errors from the text API are reported to the user instead of escaping the click
                // handler.
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }

        private void txtSendToTextChange(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is only handled when it is a TextBox bound to a version row; any
                // other sender or DataContext is ignored.
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    VersionModel.VersionData itemData = textBox.DataContext as VersionModel.VersionData;
                    if (itemData != null)
                    {
                        string sendto = itemData.sentTo;
                        int versionSongId = itemData.VersionSongId;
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
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    VersionModel.VersionData itemData = textBox.DataContext as VersionModel.VersionData;
                    if (itemData != null)
                    {
                        string changes = itemData.changes;
                        int versionSongId = itemData.VersionSongId;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Saves the "sent to" and "changes" text of the version row behind the clicked button,
        /// then reloads the version list and confirms to the user.
        /// </summary>
        private async void btnVersionDataSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row object is the same VersionData instance the text boxes edit through
                // binding, so it already holds the user's typed values.
                if (sender is Button button && button.DataContext is VersionModel.VersionData itemData)
                {
                    var versionItem = itemData;
                    if (versionItem != null)
                    {
                        // Retrieve the existing data from the database
                        var existingData = config._SqliteManager.GetDataFromVersionmusictable(_Song.SongId).FirstOrDefault(x => x.VersionSongId == versionItem.VersionSongId);

                        string sendToText = "";
                        string changesText = "";

                        // Worked example: stored sentTo "A" and edited "B" gives "B"; stored "A"
                        // and edited "A" gives "A", so either way the edited value is sent. If no
                        // stored row matches the id, both strings stay empty when passed to the
                        // update.
                        if (existingData != null)
                        {
                            // Ensure only versionItem properties that have changed are considered
                            sendToText = versionItem.sentTo != existingData.sentTo ? versionItem.sentTo : existingData.sentTo;
                            changesText = versionItem.changes != existingData.changes ? versionItem.changes : existingData.changes;
                        }

                        // Update the database with the versionItem values
                        int versionSongId = versionItem.VersionSongId;
                        // The list is reloaded and the message shown only when the update reports
                        // success; a false result leaves the screen unchanged with no message.
                        if (await config._SqliteManager.updateVerisonDetails(versionSongId, sendToText, changesText))
                        {
                            getVesrions(_Song.SongId);
                            await ShowDialogMessage(new YesNoMsgBox("Version Details Updated", "Version details updated successfully.", false, false, true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Closes this window and reopens the editor in its version mode for the clicked version
        /// row, owned by and centred on the main window.
        /// </summary>
        private void BtnOnVersionEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (sender is Button button)
                    {
                        if (button.DataContext is VersionModel.VersionData selectedItem)
                        {
                            // Handle the click event
                            Close();
                            var newWindow = new EditSongDetailsWin(null, false, null, true, selectedItem)
                            {
                                Owner = _MainWin, // Set the owner for dialog behavior
                                WindowStartupLocation = WindowStartupLocation.CenterOwner // Optionally set the startup location
                            };
                            newWindow.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Plays the original song through the main window's player and flips this window's buttons
        /// to the pause state.
        /// </summary>
        private void BtnOriginalPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any playback from this window's own media manager is stopped first so two
                // sources do not play at once.
                if (_mediaPlayerManager != null)
                {
                    _mediaPlayerManager.Stop();
                }
                MusicFileData songToPlay = _Song;
                try
                {
                    // These config values are set before playback starts; IsOriginalPlay is the
                    // flag that Config_PropertyChanged watches.
                    config.SelectedSong = _Song;
                    config.PlayfromLyrics = true;
                    config.IsOriginalPlay = true;

                    // Removing the handler before adding it keeps exactly one subscription however
                    // many times Play is clicked.
                    config.PropertyChanged -= Config_PropertyChanged;
                    config.PropertyChanged += Config_PropertyChanged;
                    // Without the audio file on disk, the main player's song is closed and a
                    // message is shown instead of starting playback.
                    if (File.Exists(_Song.FilePath))
                    {
                        _MainWin.BtnPopOut_Click(sender, e);
                        _MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
                        BtnOriginalVersionPlay.Visibility = Visibility.Hidden;
                        BtnOriginalVersionPause.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Close the MainWinMediaPlayer When File Not Found
                        _MainWin.MusicPlayControl.Closesong(sender, e);
                        string message = "No audio file!";
                        ShowDialogMessage(new YesNoMsgBox("SongwritersdB", message));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }
                finally
                {
                    // The finally block puts the buttons in the pause state even when the file was
                    // missing or playback threw.
                    BtnOriginalVersionPlay.Visibility = Visibility.Hidden;
                    BtnOriginalVersionPause.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Pauses both the main window's player and this window's _musicPlayer, then shows Play
        /// again; Config_PropertyChanged also calls this with null arguments.
        /// </summary>
        private void BtnOriginalPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.MusicPlayControl.BtnPause_Click(sender, e);
                _musicPlayer.Pause();
                BtnOriginalVersionPlay.Visibility = Visibility.Visible;
                BtnOriginalVersionPause.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shares either the clicked version row or, when the button is not bound to one, the
        /// original song, after checking the cloud drive connection and that the file has been
        /// synced.
        /// </summary>
        private async void BtnSongShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no drive chosen at all, this window is closed and the user is sent to log
                // in; sharing stops here.
                if (config.ConnectedCloudDrive == CloudDriveOptions.None)
                {
                    this.Close();
                    var msg = "You are not connected to any Cloud Drive currently." + Environment.NewLine +
                        "Please go to Cloud Drive section and login to use share feature." + Environment.NewLine +
                        "After connecting to drive, please sync it manually to" + Environment.NewLine + "enable sharing.";
                    await DialogHost.Show(new YesNoMsgBox("Share Song", msg, true, false));
                    return;
                }
                else if (cloudManager.cloudDrive == null)
                {
                    // A chosen drive whose client is not yet created is initialised here; on
                    // failure the user is told and sharing stops.
                    if(!await cloudManager.InitializeDrive())
                    {
                        var msg = "Unable to connect with " + Utility.GetCloudDriveName(config.ConnectedCloudDrive) + "." + Environment.NewLine +
                       "Please go to Cloud Drive section and login to use share feature.";
                        await DialogHost.Show(new YesNoMsgBox("Unable to connect", msg, true, false));
                        return;
                    }

                }


                if (sender is Button button)
                {
                    if (button.DataContext is VersionModel.VersionData selectedItem)
                    {
                        VersionModel.VersionData VersionItem;
                        // The row is read again from the database so FilePath and CloudFileId
                        // reflect the latest sync state rather than the bound copy.
                        VersionItem = config._SqliteManager.GetAllVersionmusictable().FirstOrDefault(x => x.VersionSongId == selectedItem.VersionSongId);
                        // A local file with no cloud id has not been uploaded yet; the user may
                        // jump to the cloud view to sync, and sharing stops either way.
                        if (!string.IsNullOrEmpty(VersionItem.FilePath) && string.IsNullOrEmpty(VersionItem.CloudFileId))
                        {
                            // We can show and hide dialog based on request.
                            var result1 = "Before sharing a song, you need to Sync Manually on Cloud Drive page. Would you like to do this now?";
                            // The dialog result is cast to bool, so the dialog is expected to
                            // close with a true or false value.
                            if ((bool)await DialogHost.Show(new YesNoMsgBox("Share Song", result1, true, true)))
                            {
                                Close();
                                _MainWin.SwitchToView(NavOptions.CloudView);
                            }
                            return;
                        }
                        Close();
                        // The main window's shade is shown only while the modal share window is
                        // open; ShowDialog blocks until it closes, then the shade is collapsed.
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        new ShareSongWin(selectedItem)
                        {
                            Owner = _MainWin,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        }.ShowDialog();
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;
                        return;
                    }
                    else
                    {
                        // The original song is looked up by SongId from the music table, and the
                        // same sync check as for versions applies.
                        var SelectedSong = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.SongId == _Song.SongId);
                        var musicFileData = SelectedSong;
                        if (!string.IsNullOrEmpty(SelectedSong.FilePath) && string.IsNullOrEmpty(SelectedSong.CloudFileId))
                        {
                            // We can show and hide dialog based on request.
                            var result1 = "Before sharing a song, you need to Sync Manually on Cloud Drive page. Would you like to do this now?";
                            if ((bool)await DialogHost.Show(new YesNoMsgBox("Share Song", result1, true, true)))
                            {
                                Close();
                                _MainWin.SwitchToView(NavOptions.CloudView);
                            }
                            return;
                        }
                        Close();
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        new ShareSongWin(musicFileData)
                        {
                            Owner = _MainWin,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        }.ShowDialog();
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    }


                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns true when the app is already registered, or when the user accepts the
        /// buy-license dialog and then completes activation; declining either dialog returns false.
        /// </summary>
        private bool ShowBuyLicenseNag()
        {
            bool IsRegistered = false;
            try
            {
                if (!config.IsRegistered)
                {
                    // ShowDialog returns a nullable bool, and Value reads the dialog's result.
                    if (new Views.NagViews.BuyLicenseWin().ShowDialog().Value)
                    {
                        if (new ActivationWin().ShowDialog().Value)
                        {
                            IsRegistered = true;
                        }
                    }

                }
                else
                {
                    IsRegistered = true;
                }
            }
            catch (Exception ex)
            {
            }
            return IsRegistered;
        }

        /// <summary>
        /// Deletes the clicked version's audio file from disk, then its database row, and reloads
        /// the list only when the database delete succeeds.
        /// </summary>
        private async void BtnOnVersionDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (sender is Button button)
                    {
                        if (button.DataContext is VersionModel.VersionData selectedItem)
                        {
                            // The file is removed before the database call, so it is gone even if
                            // the row delete then fails.
                            Utility.RemoveFileIfExists(selectedItem.FilePath);
                            if (await config._SqliteManager.DeleteVersionSongDetailsAsync(selectedItem.VersionSongId))
                            {
                                await ShowDialogMessage(new YesNoMsgBox("Version Details Deleted", "Version details Deleted successfully.", false, false, true));
                                getVesrions(_Song.SongId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Switches to the editing tab for the original song, remembering the tab to return to and
        /// marking the session as a version edit.
        /// </summary>
        private void BtnOnOriginalEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                previousTabIndex = this.MainWinTab.SelectedIndex;
                _VersionEdit = true;
                this.MainWinTab.SelectedIndex = 1;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Prints the song title followed by a copy of the formatted lyrics, after the user
        /// confirms the print dialog.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrintDialog printDialog = new PrintDialog();
                string s = TxtSongTitle.Text;

                if (printDialog.ShowDialog() == true)
                {
                    FlowDocument resultDocument = new FlowDocument();

                    // Set up the page size
                    resultDocument.ColumnWidth = 300;
                    resultDocument.PagePadding = new Thickness(50);

                    // Create a new paragraph for the title
                    Paragraph titleParagraph = new Paragraph(new Run(s));
                    titleParagraph.FontSize = 26;
                    titleParagraph.FontWeight = FontWeights.Bold;
                    titleParagraph.TextAlignment = TextAlignment.Left;

                    // Add title to the document
                    resultDocument.Blocks.Add(titleParagraph);

                    // Serialize the rich text from the RichTextBox
                    string richText;
                    using (var memoryStream = new MemoryStream())
                    {
                        // Saving to XAML and loading it back yields an independent FlowDocument,
                        // so the editor's own blocks are never moved out of TxtLyrics.
                        XamlWriter.Save(TxtLyrics.Document, memoryStream);
                        memoryStream.Position = 0;
                        using (var reader = new StreamReader(memoryStream))
                        {
                            richText = reader.ReadToEnd();
                        }
                    }

                    // Ensure the rich text is not empty
                    if (!string.IsNullOrEmpty(richText))
                    {
                        // Deserialize the rich text and add it to the result document
                        using (var stringReader = new StringReader(richText))
                        using (var xmlReader = System.Xml.XmlReader.Create(stringReader))
                        {
                            var richTextDocument = (FlowDocument)XamlReader.Load(xmlReader);
                            // The blocks are copied into a list first because adding each one to
                            // resultDocument moves it out of richTextDocument.Blocks, which would
                            // otherwise change while being looped over.
                            var blocks = new List<Block>(richTextDocument.Blocks);
                            foreach (var block in blocks)
                            {
                                resultDocument.Blocks.Add(block);
                            }
                        }
                    }

                    // Send the result document to the printer
                    printDialog.PrintDocument(((IDocumentPaginatorSource)resultDocument).DocumentPaginator, "Printing RichTextBox Content");
                }
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Marks the song as pitched and stores its pitch details; on success it asks listeners to
        /// reload pitches and closes this window.
        /// </summary>
        private async void BtnAddPitche_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mark the song as associated with a pitch.
                _Song.AssociatedWithPitch = true;
                if (await config._SqliteManager.AddPitchDetails(_Song))
                {
                    // Subscribers of SongViewOptionsChanged act on this "LoadPitches" tag.
                    var tag = "LoadPitches";
                    SongViewOptionsChanged?.Invoke(tag);
                    Close();
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Keeps this window's play and pause buttons in step with the player through the
        /// IsOriginalPlay flag, which Play subscribes to.
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the flag turns false, the pause handler runs through the window's Dispatcher,
            // so it touches the buttons and players on the UI thread.
            if (e.PropertyName == "IsOriginalPlay" && !config.IsOriginalPlay)
            {
                // Playback of the original stopped, switch the buttons back to paused state
                this.Dispatcher.Invoke(() =>
                {
                    BtnOriginalPause_Click(null, null);
                });
            }
            else if (e.PropertyName == "IsOriginalPlay" && config.IsOriginalPlay)
            {
                // When the flag turns true, the buttons are set to the pause state as after Play.
                BtnOriginalVersionPlay.Visibility = Visibility.Hidden;
                BtnOriginalVersionPause.Visibility = Visibility.Visible;
            }
        }
    }

}
