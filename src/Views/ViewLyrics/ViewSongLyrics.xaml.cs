/*
 * Window for viewing, editing, saving, printing and playing a song's lyrics, which are stored as
 * HTML on the song record. On open, the stored HTML is converted to XAML and loaded into the rich
 * text box, with plain text as the fallback. On save, the box content is serialized to XAML,
 * converted back to HTML and written to the database, and the saved record is then reloaded. A
 * suppression flag keeps that reload from re-enabling the Save button, which otherwise turns on
 * for any text change, and the license state decides whether the rich editor, rhyme and print
 * features are shown.
 */
using MusicApp.Converters;
using MusicApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;
using TextBlock = System.Windows.Controls.TextBlock;
using WindowsFormsApp = System.Windows.Forms.Application;

namespace MusicApp.Views.ViewLyrics
{
    /// <summary>
    /// Interaction logic for ViewSongLyrics.xaml
    /// </summary>
    public partial class ViewSongLyrics : Window
    {
        private MainWindow _MainWin;
        Configuration config = Configuration.GetInstance;

        /// <summary>
        /// Song being edited; saving updates its Lyrics and LastEdited in place, and its SongId and
        /// FilePath are used for reloading and playback.
        /// </summary>
        MusicFileData _song;
        /// <summary>
        /// True only during a save, so the reload that the save performs does not count as a user
        /// edit.
        /// </summary>
        private bool _suppressTextChanged = false;

        #region Startup

        public ViewSongLyrics(MusicFileData song)
        {
            _song = song;
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;

                // Show Pro Version 
                ShowProVersionUIIfNotRegistered();

                // Null or empty stored lyrics leave the box as it is declared in XAML.
                if (!string.IsNullOrEmpty(_song.Lyrics))
                {
                    LoadLyricsIntoRichTextBox(TxtLyrics, _song.Lyrics);
                }
            }
            catch (Exception ex) { }
        }

        private void ShowProVersionUIIfNotRegistered()
        {
            try
            {
                // The Rhyme and Print buttons stay hidden, still taking layout space, unless a
                // license is registered.
                BtnRhyme.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;
                BtnPrint.Visibility = config.IsRegistered ? Visibility.Visible : Visibility.Hidden;

                if (!config.IsRegistered)
                {
                    GridUpgradeToProPlusRichEditor.Visibility = Visibility.Visible;
                    RichTextEditor.Visibility = Visibility.Hidden;
                    RichTextBorder.Visibility = Visibility.Visible;
                    RichTextBorder.Margin = new Thickness(20, 10, 20, 10);
                }
                else if (config.IsRegistered)
                {
                    // Only these three license types switch to the rich editor; other registered
                    // types keep whatever visibility the XAML declares for these three elements.
                    if ((config.Licence_Type == LicenceType.Professional) ||
                        (config.Licence_Type == LicenceType.Professional1Yr) ||
                        (config.Licence_Type == LicenceType.FullVersion_Lifetime))
                    {
                        GridUpgradeToProPlusRichEditor.Visibility = Visibility.Hidden;
                        RichTextEditor.Visibility = Visibility.Visible;
                        RichTextBorder.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// First tries the stored value as HTML converted to XAML. A XamlParseException from the
        /// load, or any other exception during conversion, falls through to setting the raw string
        /// as plain text. A successful XAML load returns early, so the plain-text fallback never
        /// overwrites it.
        /// </summary>
        private void LoadLyricsIntoRichTextBox(RichTextBox richTextBox, string lyrics)
        {
            // Null or empty lyrics only empty the document, so the box shows nothing rather than
            // earlier content.
            if (string.IsNullOrEmpty(lyrics))
            {
                richTextBox.Document.Blocks.Clear();
                return;
            }

            // Clear existing document
            richTextBox.Document.Blocks.Clear();

            // Create a TextRange to hold the lyrics
            var textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            try
            {
                // Convert HTML to XAML (if your lyrics are in HTML format)
                var xaml = XamlHtmlConverter.ConvertHtmlToXamlString(lyrics);

                // Attempt to load XAML into the RichTextBox
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
                {
                    try
                    {
                        textRange.Load(stream, DataFormats.Xaml);
                        return;
                    }
                    catch (XamlParseException)
                    {
                    }
                }

                // If user has changes the formatting
                xaml = GetRichTextBoxContentAsXaml();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading XAML into RichTextBox: " + ex.Message);
            }

            // Fallback: Load plain text
            textRange.Text = lyrics;
        }

        /// <summary>
        /// Serializes the whole TxtLyrics document in the XAML data format as UTF-8;
        /// BtnSaveLyricsOnly converts this string to HTML before storing it.
        /// </summary>
        private string GetRichTextBoxContentAsXaml()
        {
            var textRange = new TextRange(TxtLyrics.Document.ContentStart, TxtLyrics.Document.ContentEnd);

            // Save to a MemoryStream
            using (var stream = new MemoryStream())
            {
                textRange.Save(stream, DataFormats.Xaml);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        #endregion

        #region Events

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
          
            try
            {
                Close();
            }
            catch (Exception ex) { }
        }

        private void btnBoldText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The bold, italic and underline buttons send the built-in editing commands to
                // TxtLyrics, and each command toggles that format on the current selection.
                if (TxtLyrics.Selection != null)
                {
                    EditingCommands.ToggleBold.Execute(null, TxtLyrics);
                }
            }
            catch (Exception ex) { }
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
            catch (Exception ex) { }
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
            catch (Exception ex) { }
        }

        private void btnStrikethroughText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Strikethrough has no built-in toggle, so the decoration is read and swapped by
                // hand, and an empty selection does nothing. A selection that mixes struck and
                // plain text does not read as Strikethrough, so the whole selection gets struck.
                if (TxtLyrics.Selection != null && TxtLyrics.Selection.Text.Length > 0)
                {
                    var selection = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);

                    // Check if the selection is already struck
                    if (selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Strikethrough)
                    {
                        // Remove strikethrough
                        selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    else
                    {
                        // Apply strikethrough
                        selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }
        }

        private void BtnSaveLyricsOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before saving because the reload below rewrites the document and raises
                // TextChanged, which would otherwise re-enable Save right after it is disabled.
                // The finally block clears it even when saving fails.
                this._suppressTextChanged = true;

                // Save lyrics to the database
                var music = this._song;

                // Round trip from box content to XAML and then to HTML, the same format
                // LoadLyricsIntoRichTextBox expects when it converts back.
                string xaml = XamlHtmlConverter.ConvertXamlToHtmlString(GetRichTextBoxContentAsXaml());
                music.Lyrics = xaml;
                music.LastEdited = DateTime.Now;

                // Update the song only music table
                var result = config._SqliteManager.UpdateOnlySongLyrics(music);
                // If the update fails, the button stays enabled so the user can retry, while the
                // song object still keeps the new lyrics and timestamp.
                if (result)
                {
                    BtnSaveLyricsOnly.IsEnabled = false;
                    this.LoadSongLyrics();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message);
            }
            finally
            {
                this._suppressTextChanged = false;
            }
        }

        private void LoadSongLyrics()
        {
            try
            {
                // Reloads from the database by SongId so the box shows what was stored after the
                // HTML conversion; empty stored lyrics leave the box untouched.
                var song = this.config._SqliteManager.GetDataForIdFromMusicTable(this._song.SongId);
                if (!string.IsNullOrEmpty(song.Lyrics))
                {
                    this.LoadLyricsIntoRichTextBox(TxtLyrics, song.Lyrics);
                }
            }
            catch (Exception ex) { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only set a default if Height is missing
                if (double.IsNaN(Height) || Height < 700)
                {
                    // A Height that is unset (NaN) or below 700 is raised to 700; for example 620
                    // becomes 700, while 800 is kept.
                    Height = 700;
                }

                // Optionally prevent auto-resizing to fit content
                SizeToContent = SizeToContent.Manual;

                // Attached only after load, so the text set in the constructor does not enable
                // Save; each later change goes through TxtLyricsChane.
                TxtLyrics.TextChanged += (s, args) =>
                {
                    TxtLyricsChane();
                };
            }
            catch (Exception ex) { }
        }

        private void TxtLyricsChane()
        {
            try
            {
                if (this._suppressTextChanged)
                {
                    return;
                }

                BtnSaveLyricsOnly.IsEnabled = true;
            }
            catch (Exception ex) { }
        }

        private void BtnPlayLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The main window reads the selected song from the shared configuration, so it is
                // set even when the file check below fails.
                this.config.SelectedSong = this._song;

                // PlayfromLyrics is set only here and only to true, and only when a Button raised
                // the click; any other sender leaves its previous value.
                if (sender is Button)
                {
                    this.config.PlayfromLyrics = true;
                }

                // Check if song is valid or exists
                if (System.IO.File.Exists(this._song.FilePath))
                {
                    // Both main-window handlers receive this window's sender and event args, and
                    // playback starts only when the song's file exists on disk.
                    this._MainWin.BtnPopOut_Click(sender, e);
                    this._MainWin.MusicPlayControl.BtnListPlay_Click(sender, e);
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
                // Closes the first open window that hosts a RhymeViewMaster, so only the new one
                // remains. The pattern test matches every non-null window, so the Content check
                // does the filtering.
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window is Window currentWindow)
                    {
                        if (currentWindow.Content is RhymeView.RhymeViewMaster)
                        {
                            currentWindow.Close();
                            break;
                        }
                    }
                }

                var selectedText = string.Empty;

                if (TxtLyrics.Selection != null)
                {
                    var textRange = new TextRange(TxtLyrics.Selection.Start, TxtLyrics.Selection.End);
                    selectedText = textRange.Text.Trim();
                }

                // A plain host window placed at the last position values stored statically on
                // RhymeViewMaster, and shown modeless so lyrics editing can continue.
                var winRhyme = new Window
                {
                    Title = "Rhyme View",
                    Content = new RhymeView.RhymeViewMaster(selectedText),
                    Width = 350,
                    Height = 640,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = RhymeView.RhymeViewMaster.LastWindowLeft,
                    Top = RhymeView.RhymeViewMaster.LastWindowTop,
                    Icon = new BitmapImage(new Uri("pack://application:,,,/Images/AppIco.png"))
                };

                winRhyme.Show();
            }
            catch (Exception ex) { }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create a PrintDialog
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    // The printed document starts with the song's file name as a bold heading,
                    // followed by the lyrics blocks.
                    string title = this._song.FileName;
                    FlowDocument titleDocument = new FlowDocument
                    {
                        ColumnWidth = 300,
                        PagePadding = new Thickness(50)
                    };

                    var titleParagraph = new Paragraph(new Run(title))
                    {
                        FontSize = 26,
                        FontWeight = FontWeights.Bold,
                        TextAlignment = TextAlignment.Left
                    };

                    titleDocument.Blocks.Add(titleParagraph);

                    var xaml = "";
                    // The editor's document is written to XAML and parsed back, so the printed
                    // blocks are copies and TxtLyrics keeps its own content.
                    using (var stream = new MemoryStream())
                    {
                        // Save the FlowDocument to the stream
                        XamlWriter.Save(TxtLyrics.Document, stream);

                        // Rewind the stream to read from the start
                        stream.Position = 0;
                        using (var reader = new StreamReader(stream))
                        {
                            xaml = reader.ReadToEnd();
                        }
                    }

                    // Merge the content of the copy into the combined FlowDocument
                    if (!string.IsNullOrEmpty(xaml))
                    {
                        using (var stringReader = new StringReader(xaml))
                        using (var xmlReader = XmlReader.Create(stringReader))
                        {
                            var tempDocument = (FlowDocument)XamlReader.Load(xmlReader);
                            // Blocks are copied into a list before the loop because adding a block
                            // to titleDocument takes it out of tempDocument.Blocks, which would
                            // change that collection while it is being enumerated.
                            var tempParagraphs = new List<Block>(tempDocument.Blocks);
                            foreach (Block block in tempParagraphs)
                            {
                                titleDocument.Blocks.Add(block);
                            }
                        }
                    }

                    // Print the combined document
                    printDialog.PrintDocument(((IDocumentPaginatorSource)titleDocument).DocumentPaginator, "Printing RichTextBox Content");
                }
            }
            catch (Exception ex) { }
        }

        private void TxtLyrics_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Control must be the only modifier held, so Ctrl+Shift+S does not save; the save
                // handler ignores its sender and args, so nulls are passed.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
                {
                    BtnSaveLyricsOnly_Click(null, null);
                }
            }
            catch (Exception ex) { }
        }

        #endregion
    }
}
