/*
 * Runs a modal import window over the main window: it shades the main window while open, starts on
 * a welcome grid, and can switch to a grid where audio folders and files are collected. Input from
 * the folder picker, the file picker and drag and drop all goes to AddPath. AddPath expands
 * folders recursively into their files, keeps only .mp3, .m4a and .wav files, and warns about
 * invalid files and about names already in the song database. It then appends each new path to
 * both the bound list and the shared configuration's ScanFolderPath. File names are also gathered
 * in the configuration's _allUniqueSongs, which BtnScanNow_Click checks against a 20-song limit
 * for unregistered use before closing with a true dialog result. Messages go through two
 * DialogHost instances that Window_Loaded adds, so they can appear only after the window has
 * loaded.
 */
using MusicApp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using MusicApp.Views.NagViews;
using System.Windows.Forms;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for WelcomeWin.xaml
    /// </summary>
    public partial class WelcomeWin : Window
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow in InitializeSettings; its GridShade is made
        /// visible there and hidden again in Window_Closing.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Shared configuration singleton. Its ScanFolderPath list must stay in the same order as
        /// _ListDirs, because ImgDelete_PreviewMouseLeftButtonUp removes from both at the same
        /// index. Its _allUniqueSongs list holds file names with extension, which BtnScanNow_Click
        /// counts toward the trial limit.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Entries shown in the ListDirectories list view. After AddPath, an entry is normally a
        /// single audio file path, because selected folders are expanded into their files before
        /// anything is added.
        /// </summary>
        ObservableCollection<DirectoryModel> _ListDirs;
        /// <summary>
        /// Collects the entries added during this window session; neither the delete handler nor
        /// the clear methods remove anything from it.
        /// </summary>
        public ObservableCollection<DirectoryModel> _OnlyAddedNewFolders;
        bool _OnlyFolderWin = false;
        /// <summary>
        /// Used only to build the file-picker filter in BtnAddFiles_Click; AddPath checks against
        /// its own fixed list of .mp3, .m4a and .wav, whatever this list contains.
        /// </summary>
        List<string> supportedExtensions = LibUtility.GetAllSupportedAudioExtensions(false);
        /// <summary>
        /// InitializeComponent runs first so that the named controls exist before
        /// InitializeSettings uses them.
        /// </summary>
        public WelcomeWin()
        {
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// This constructor for show only AddFolder win
        /// </summary>
        /// <param name="showOnlyAddFolderWin"></param>
        public WelcomeWin(bool showOnlyAddFolderWin) : this()
        {
            // The chained parameterless constructor has already shown the welcome grid through
            // UpdateUI(0); UpdateUI(2) then switches straight to the scan-folder grid. With false,
            // the window stays on the welcome grid.
            if (showOnlyAddFolderWin)
            {
                _OnlyFolderWin = showOnlyAddFolderWin;
                UpdateUI(2);
            }
        }

        /// <summary>
        /// This function is use to initialize settings first time
        /// </summary>
        private async void InitializeSettings()
        {
            try
            {
                // If the application's main window is not a MainWindow, _MainWin is null and the
                // shade line throws; the empty catch then skips the rest of the setup, including
                // creating the collections.
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                // Owner has to be set before the window is shown for CenterOwner to place it over
                // the main window.
                this.Owner = _MainWin;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                //Blur main view
                _MainWin.GridShade.Visibility = Visibility.Visible;

                //Settings UI
                UpdateUI(0);
                //Initialize All Directories
                _ListDirs = new ObservableCollection<DirectoryModel>();
                _OnlyAddedNewFolders = new ObservableCollection<DirectoryModel>();
                // Adds and removals on _ListDirs reach the list view through the
                // ObservableCollection change notifications.
                ListDirectories.ItemsSource = _ListDirs;
                //show saved folders
                RefreshList();
                // Runs right after RefreshList, so the saved entries just copied into the list are
                // cleared again, together with config.ScanFolderPath and _allUniqueSongs; the
                // window opens with an empty list.
                AutoclearListedsongs();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to clost welcome win and back to main win.
        /// This function also clear all selected directories
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes the dialog; the selection is then cleared.
                this.DialogResult = false;
                // Btnclear_Click also empties config.ScanFolderPath and replaces _allUniqueSongs,
                // so nothing picked in this session remains queued for a scan.
                Btnclear_Click(sender, e);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to remove background shade when window is close
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Removes the shade shown in InitializeSettings; if _MainWin is null the exception
                // is swallowed and the close still proceeds.
                _MainWin.GridShade.Visibility = Visibility.Hidden;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to refresh Listview
        /// </summary>
        private void RefreshList()
        {
            try
            {
                if (_ListDirs != null)
                {
                    // Copies the configuration's entries in their stored order, which keeps the
                    // index pairing that the delete handler relies on.
                    _ListDirs.Clear();
                    if (config.ScanFolderPath.Count > 0)
                    {
                        foreach (var x in config.ScanFolderPath)
                        {
                            _ListDirs.Add(x);
                        }
                    }
                }
                ShowNoFolderGrid();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to show or hide "No folders are imported" grid on Listview
        /// </summary>
        private void ShowNoFolderGrid()
        {
            try
            {
                // Scan Now and Clear are enabled only when at least one entry is listed; with
                // none, the no-folders section and the dashed border are shown instead.
                if (_ListDirs.Count > 0)
                {
                    BtnScanNow.IsEnabled = true;
                    Btnclear.IsEnabled = true;

                    SectionNoFolders.Visibility = Visibility.Hidden;
                    BorderDashed.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtnScanNow.IsEnabled = false;
                    Btnclear.IsEnabled = false;

                    SectionNoFolders.Visibility = Visibility.Visible;
                    BorderDashed.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to handle remove button fro selected directories
        /// </summary>
        private void ImgDelete_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    // The clicked Image's DataContext must be a DirectoryModel; any other sender
                    // or context is ignored.
                    var img = sender as System.Windows.Controls.Image;
                    if (img != null && img.DataContext != null)
                    {
                        DirectoryModel directoryModel = img.DataContext as DirectoryModel;
                        if (directoryModel != null)
                        {
                            // Gives the file name with extension, for example C:\Music\Song.mp3
                            // gives Song.mp3. This matches how AddPath stored the name in
                            // _allUniqueSongs, so removing the row also lowers the trial count.
                            string fileName = System.IO.Path.GetFileName(directoryModel.DirectoryName);
                            if (config._allUniqueSongs.Contains(fileName))
                            {
                                config._allUniqueSongs.Remove(fileName);
                            }
                            // The same index is removed from config.ScanFolderPath, so this only
                            // works while both lists hold matching entries in matching order.
                            var index = _ListDirs.IndexOf(directoryModel);
                            if (index > -1)
                            {
                                _ListDirs.RemoveAt(index);
                                config.ScanFolderPath.RemoveAt(index);
                                ShowNoFolderGrid();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use for Adding new folders to listview(using add folder Button)
        /// </summary>
        private async void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder dialog is shown modally with this window as owner; only a true result
                // with at least one directory reaches AddPath, passed as a list with isFile false.
                FolderSelectDialog dialog = new FolderSelectDialog(true, false);
                bool? result = dialog.ShowDialog(this);

                if (result == true)
                {
                    if (dialog.SelectedDirectories != null && dialog.SelectedDirectories.Length > 0)
                    {
                        await AddPath(null, dialog.SelectedDirectories.ToList(), false);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Central import step for the folder button, the file button and drag and drop. Callers
        /// pass either a list of paths or a null list with a single path. Each file is checked
        /// against the accepted extensions and against database names. Valid files become entries
        /// in _ListDirs, _OnlyAddedNewFolders and config.ScanFolderPath, and their names go into
        /// _allUniqueSongs. Each message is awaited, so processing pauses until the user dismisses
        /// it.
        /// </summary>
        private async Task AddPath(string selectedSinglePath, List<string> selectedPaths, bool isFile)
        {
            try
            {
                // Extensions are compared in lower case, so Song.MP3 passes while Song.flac is
                // counted as invalid.
                string[] ValidExtensions = { ".mp3", ".m4a", ".wav" };
                if (selectedPaths == null)
                {
                    // Drag and drop passes one path with a null list; wrapping it lets both kinds
                    // of caller share the loop below. The passed list itself is later cleared and
                    // refilled with the valid files.
                    selectedPaths = new List<string> { selectedSinglePath };
                }

                int invalidCount = 0;
                // Declared once for the whole call, so once one folder has duplicates the notice
                // is shown again for every later folder in the same call.
                int duplicateCount = 0;
                List<string> allValidFiles = new List<string>();

                foreach (var path in (selectedPaths.ToList()))
                {
                    // A path that is neither an existing folder nor an existing file matches
                    // neither branch: it is not added and not counted as invalid.
                    if (Directory.Exists(path))
                    {
                        // All subfolders are walked. Subfolders or files that cannot be read are
                        // skipped, and the readable ones are still added.
                        string[] allFilesInFolder = GetFilesSkippingUnreadable(path)
                            .ToArray();

                        // The library is read once per folder. A file counts as a duplicate when
                        // its name without extension equals a stored FileName, ignoring case.
                        var s5Songs = config._SqliteManager.GetDataFrommusictable();
                        foreach (var file in allFilesInFolder)
                        {
                            var fileExtension = Path.GetExtension(file);
                            var fileName = Path.GetFileNameWithoutExtension(file); // Get file name without extension
                            var existingSongs = config._SqliteManager.GetDataFrommusictable();
                            if (fileExtension != null && ValidExtensions.Contains(fileExtension.ToLower()))
                            {
                                // Check for duplicates using FileName
                                if (s5Songs.Any(song => song.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    duplicateCount++;
                                }
                                // A duplicate is still added to allValidFiles; the count only
                                // decides whether the notice below is shown.
                                allValidFiles.Add(file); // Add valid files
                            }
                            else
                            {
                                // Every non-audio file in the folder tree, such as an image, adds
                                // to invalidCount and can trigger a warning after the loop.
                                invalidCount++;
                            }
                        }
                        if (duplicateCount > 0)
                        {
                            string message = "Some of the selected files were already in your Songs library and have been skipped.\nIf a file with the same name but a different size was found, it has been saved with a suffix like (1) after the song title.";
                            await ShowDialogMessage1(new YesNoMsgBox("Heads up!", message, false, false, false, false, false, false));
                        }
                    }
                    else if (File.Exists(path))
                    {
                        var s5Songs = config._SqliteManager.GetDataFrommusictable();
                        string fileName = Path.GetFileNameWithoutExtension(path); // Get file name without extension
                        bool isDuplicate = false;
                        foreach (var song in s5Songs)
                        {
                            // Unlike the folder branch, this comparison is case-sensitive, so a
                            // file named song does not match a stored Song.
                            if (song.FileName.Equals(fileName))
                            {
                                isDuplicate = true;
                            }
                        }
                        string fileExtension = Path.GetExtension(path);
                        bool isValidAudio = fileExtension != null && ValidExtensions.Contains(fileExtension.ToLower());
                        if (isDuplicate)
                        {
                            string message = "\"" + fileName + "\" is already in your Songs library and has been skipped.\nIf a file with the same name but a different size was found, it has been saved with a suffix like (1) after the song title.";
                            // Shown once per duplicate file; as in the folder branch, the file is
                            // still added below if its extension is valid.
                            await ShowDialogMessage1(new YesNoMsgBox("Duplicate File", message, false, false, false, false, false, false));
                        }
                        // Validate and add file extensions
                        if (isValidAudio)
                            allValidFiles.Add(path);
                        else
                            invalidCount++;
                    }

                }

                // If every candidate was invalid, the warning is shown and nothing is added.
                // Example: dropping only cover.jpg gives invalidCount 1 and no valid files, so the
                // method returns here.
                if (invalidCount > 0 && (allValidFiles.Count == 0))
                {
                    string message = "Please select .mp3, .m4a, or .wav files only!";
                    await ShowDialogMessage1(new YesNoMsgBox("Warning!!", message, false, false, false, false, false, false));
                    return;
                }
                else if (invalidCount > 0)
                {
                    // With mixed input, for example three .mp3 files and one .txt, this warning is
                    // shown and the three valid files continue.
                    string message = "Some files were invalid. Only .mp3, .m4a, or .wav files were added!";
                    await ShowDialogMessage1(new YesNoMsgBox("Warning!!", message, false, false, false, false, false, false));
                }
                // The caller's list is changed in place: it now holds only the expanded, validated
                // file paths.
                selectedPaths.Clear();
                selectedPaths.AddRange(allValidFiles); // Update selectedPaths with valid files

                // When nothing valid remains, such as for an empty folder where invalidCount is
                // also zero, the loop falls back to selectedSinglePath. That is the dropped path
                // for drag and drop and null for the two buttons.
                var tmpPathList = selectedPaths.Count > 0 ? selectedPaths : new List<string> { selectedSinglePath };

                bool isAlreadyAdded = false;
                bool IsAdded1 = false;
                foreach (var path in tmpPathList)
                {
                    // A path is skipped when exactly the same string is already listed; the
                    // comparison is ordinal, so differently cased paths count as new.
                    if (_ListDirs.Any(i => i.DirectoryName == path))
                    {
                        isAlreadyAdded = true;
                    }
                    else
                    {
                        // IsFile follows the caller's flag, not the path itself, so files found by
                        // expanding a folder are stored with IsFile 0.
                        var model = new DirectoryModel()
                        {
                            DirectoryName = path,
                            IsFile = isFile ? 1 : 0
                        };

                        _ListDirs.Add(model);
                        _OnlyAddedNewFolders.Add(model);
                        // All three collections are appended in the same step, which keeps
                        // _ListDirs and config.ScanFolderPath index-aligned.
                        config.ScanFolderPath.Add(model);
                        IsAdded1 = true;
                    }

                    //Songs Total Count;
                    if (isFile && (ValidExtensions.Contains(Path.GetExtension(path).ToLower())))
                    {
                        // Both branches record the file name with extension, so C:\A\Song.mp3 and
                        // D:\B\Song.mp3 count once toward the unique-song total.
                        string fileName = System.IO.Path.GetFileName(path);
                        if (!config._allUniqueSongs.Contains(fileName))
                        {
                            config._allUniqueSongs.Add(fileName);
                        }
                    }
                    else if (File.Exists(path))
                    {
                        string fileName = System.IO.Path.GetFileName(path);
                        if (!config._allUniqueSongs.Contains(fileName))
                        {
                            config._allUniqueSongs.Add(fileName);
                        }
                    }
                }
                if (IsAdded1)
                {
                    // The placeholder and buttons are refreshed only when something new was added.
                    ShowNoFolderGrid();
                }
                if (isAlreadyAdded)
                {
                    // One message covers all already-listed paths in the call; it uses the first
                    // dialog host, while the other messages in this method use the second.
                    await ShowDialogMessage(new YesNoMsgBox(isFile ? "Select File" : "Select Folder", isFile == true ? "Selected File is already added. Please select a different song file." : "Selected Folder is already added. Please select a different song folder.", false, false, false, false, false, false));
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Depth-first walk: the folder's own files come first, then each subfolder recursively.
        /// Listing files and listing subfolders are in separate try blocks, so a folder whose files
        /// cannot be listed still has its subfolders searched, and the reverse.
        /// </summary>
        private static List<string> GetFilesSkippingUnreadable(string folder)
        {
            List<string> files = new List<string>();
            try { files.AddRange(Directory.GetFiles(folder)); } catch (Exception) { }
            try
            {
                foreach (var dir in Directory.GetDirectories(folder))
                    files.AddRange(GetFilesSkippingUnreadable(dir));
            }
            catch (Exception) { }
            return files;
        }

        /// <summary>
        /// This function is use to get the path of selected file or folder
        /// </summary>
        private List<string> GetSelectedPaths(string selectedPaths)
        {
            List<string> values = new List<string>();
            try
            {
                if (selectedPaths != null)
                {
                    // Keeps only non-empty pieces that exist on disk. Example:
                    // "C:\Music;;C:\Missing" yields just C:\Music when only that folder exists.
                    var paths = selectedPaths.Split(';');

                    foreach (var i in paths)
                    {
                        if (!string.IsNullOrEmpty(i))
                        {
                            if (Directory.Exists(i) || File.Exists(i))
                            {
                                values.Add(i);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return values;
        }

        /// <summary>
        /// This function is use to hide welcome win. It hide after scan is complete and user can use directories
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close runs first; the DialogResult assignment after it is in the same try, so
                // any exception it raises is swallowed.
                this.Close();
                this.DialogResult = false;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to handle the get started button
        /// </summary>
        private void BtnGetStarted_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value 1 makes UpdateUI close the window, so Get Started ends the dialog directly
                // instead of moving to another grid.
                UpdateUI(1);

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to handle multiple actions for UI
        /// </summary>
        private async void UpdateUI(int value)
        {
            try
            {
                // Value 0 shows the welcome grid, 1 closes the window, and any other value (2 in
                // the calls here) shows the scan-folder grid. No branch makes GridSetPreference
                // visible.
                if (value == 0)
                {
                    //Welcome Win
                    GridWelcome.Visibility = Visibility.Visible;
                    GridSetPreference.Visibility = Visibility.Hidden;
                    GridScanFolder.Visibility = Visibility.Hidden;
                }
                else if (value == 1)
                {
                    //Close Window
                    this.Close();
                }
                else
                {
                    GridWelcome.Visibility = Visibility.Hidden;
                    GridSetPreference.Visibility = Visibility.Hidden;
                    GridScanFolder.Visibility = Visibility.Visible;
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to display "add folder" grid
        /// </summary>
        private void RadioScanSongs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdatePreferenceBtn(true);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to Hide add folder grid
        /// </summary>
        private void RadioNewStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdatePreferenceBtn(false);

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to update preference button
        /// </summary>
        private void UpdatePreferenceBtn(bool ShowScanBtn)
        {
            try
            {
                // Exactly one of Next and Done is enabled and visible at a time: scanning songs
                // continues through Next, while a new start finishes with Done.
                if (ShowScanBtn)
                {
                    BtnNext.IsEnabled = true;
                    BtnNext.Visibility = Visibility.Visible;

                    BtnDone.IsEnabled = false;
                    BtnDone.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtnNext.IsEnabled = false;
                    BtnNext.Visibility = Visibility.Hidden;

                    BtnDone.IsEnabled = true;
                    BtnDone.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to close preference win and move to main win
        /// </summary>
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without setting a true result first, so ShowDialog returns false to the
                // caller.
                this.Close();
                this.DialogResult = false;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to open add folder grid from preference win
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value 2 shows the scan-folder grid, where folders and files are added.
                UpdateUI(2);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to scan songs from added directories and add songs to main win
        /// </summary>
        private async void BtnScanNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var allSongsData = config._SqliteManager.GetDataFrommusictable();
                var UniqueSongs = config._allUniqueSongs;
                var Songs = config._Songs;


                // Names from the whole library are merged in first, so the limit below counts
                // existing songs plus newly listed ones, each name once.
                foreach (var song in allSongsData)
                {
                    var fileName = Path.GetFileName(song.FilePath);
                    if (!config._allUniqueSongs.Contains(fileName))
                    {
                        config._allUniqueSongs.Add(fileName);

                    }
                }

                if (!config.IsRegistered)
                {
                    // Unregistered use allows at most 20 unique names. Example: 15 library songs
                    // plus 6 new files give 21, so the warning is shown and the window stays open
                    // with its list; exactly 20 passes.
                    if (config._allUniqueSongs.Count > 20)
                    {
                        TrialExpiredWarningWin dlg = new TrialExpiredWarningWin(false, IsSongLimit: true);
                        dlg.ShowDialog();

                        // Shows the shade again if it is no longer visible once the warning
                        // closes, because this window is still open over the main window.
                        if (_MainWin.GridShade.Visibility != Visibility.Visible)
                        {
                            _MainWin.GridShade.Visibility = Visibility.Visible;
                        }

                        return;
                    }

                }


                // Closes the dialog with a true result; config.ScanFolderPath is emptied
                // afterwards, while _OnlyAddedNewFolders still holds this session's entries.
                this.DialogResult = true;
                config.ScanFolderPath.Clear();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function is use to clear all imported songs without any warning
        /// </summary>
        private async void Btnclear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _ListDirs.Clear();
                // Setting ItemsSource to null and back forces the list view to rebind to the
                // now-empty collection.
                ListDirectories.ItemsSource = null;
                ListDirectories.ItemsSource = _ListDirs;
                // The buttons are disabled directly rather than through ShowNoFolderGrid, so the
                // no-folders section and dashed border keep their current visibility.
                BtnScanNow.IsEnabled = false;
                Btnclear.IsEnabled = false;
                config.ScanFolderPath.Clear();
                // A new list replaces _allUniqueSongs instead of clearing it, so any other
                // reference to the old list keeps its contents.
                config._allUniqueSongs = new List<string>();
                // Uses the first dialog host, which exists only after Window_Loaded has run.
                await ShowDialogMessage(new YesNoMsgBox("Import Songs Cleared", "Imported songs have been cleared.", false, false, true, false, false, false));

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Performs the same reset as Btnclear_Click but shows no message; it runs from the
        /// constructor, before Window_Loaded has added any dialog host.
        /// </summary>
        private async void AutoclearListedsongs()
        {
            try
            {
                _ListDirs.Clear();
                ListDirectories.ItemsSource = null;
                ListDirectories.ItemsSource = _ListDirs;
                BtnScanNow.IsEnabled = false;
                Btnclear.IsEnabled = false;
                config.ScanFolderPath.Clear();
                config._allUniqueSongs = new List<string>();

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds an empty DialogHost to RootGrid under the identifier that ShowDialogMessage looks
        /// up; DialogHost.Show finds hosts by identifier, so the two strings must match.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost15";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completes when the user closes the message and returns the dialog's result; any
        /// exception from DialogHost.Show is swallowed and false is returned instead.
        /// </summary>
        private async Task<object> ShowDialogMessage(MusicApp.YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost15");
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Second host, used by ShowDialogMessage1 for the import notices and warnings in AddPath.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                DialogHost dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost31";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as ShowDialogMessage but on the second host, whose identifier must match the one
        /// set in AddAndInitializeDialogHost1.
        /// </summary>
        private async Task<object> ShowDialogMessage1(MusicApp.YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost31");
            }
            catch (Exception)
            {
            }
            return false;
        }





        /// <summary>
        /// Both hosts are added on load, so a message requested before this point finds no host and
        /// yields false.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();
                AddAndInitializeDialogHost1();
            }
            catch (Exception)
            {
            }
        }

        private async void BtnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The WinForms OpenFileDialog is disposed by the using block; several files may be
                // picked, and each must exist.
                using (OpenFileDialog od = new OpenFileDialog())
                {
                    od.CheckFileExists = true;
                    od.Multiselect = true;
                    // Filter entries come in description|pattern pairs: the first pair lists
                    // supportedExtensions, and the rest are fixed MP3, WAV and m4a entries.
                    // Whatever is picked, AddPath still accepts only .mp3, .m4a and .wav.
                    od.Filter = "All Song Files (" + string.Join(", ", supportedExtensions) + ") | " + string.Join("; ", supportedExtensions) + "|" + "MP3 (*.mp3)|*.mp3|" + "WAV (*.WAV)|*.WAV" + "|m4a (*.m4a)|*.m4a";

                    if (od.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // isFile true stores each picked file with IsFile 1.
                        await AddPath(null, od.FileNames.ToList(), true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void GridDragDrop_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // When the drop carries no file list, GetData returns null and the exception from
                // the loop is swallowed.
                string[] fileList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, false);

                foreach (var i in fileList)
                {
                    Logger.Log("GridDragDrop_Drop", i);
                    if (System.IO.Directory.Exists(i))
                    {
                        // The task is discarded rather than awaited, so each dropped item runs its
                        // own AddPath, and the calls can interleave at their awaited dialogs.
                        // Anything that is not an existing folder, including a missing path, is
                        // passed as a file.
                        _ = AddPath(i, null, false);
                    }
                    else
                    {
                        _ = AddPath(i, null, true);
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}
