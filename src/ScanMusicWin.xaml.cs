/*
 * Runs a song import inside a modal window owned by the main window: once loaded, it counts the
 * supported audio files under the chosen folders and then scans them. Each file the scan reports
 * is copied into the app's song folder, unless a copy of the same size or a matching path already
 * exists. The copied files collect in _FilesList. After the scan that list is deduplicated by
 * path, added to config._Songs, exported to Excel, shown in the song view and inserted into
 * SQLite. _PauseResetEvent and Cts are handed to the search engine so the Stop button can pause
 * the scan while it asks the user and cancel it on confirmation.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Converters;
using MusicApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;
using MenuItem = System.Windows.Controls.MenuItem;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for ScanMusicWin.xaml
    /// </summary>
    public partial class ScanMusicWin : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// _ScanPath is created in InitializeSettings, so the parameterized constructor can only
        /// add to it because this() has already run. TotalFiles is the engine's file count and the
        /// denominator for progress.
        /// </summary>
        List<string> _ScanPath; string[] _SerachPatterns; bool _IsAppand, _UseFileNameAsTitle, _ShouldShowMsgAtClose; public int TotalFiles;
        bool _ShowExistingImgMsg; double pctComplete; MainWindow _MainWin;
        /// <summary>
        /// Both are built in InitializeSettings and given to the search engine, and Dispose
        /// disposes and nulls them. BtnStop_Click resets the event while it waits for the user's
        /// answer.
        /// </summary>
        ManualResetEventSlim _PauseResetEvent; CancellationTokenSource _Cts;
        /// <summary>
        /// _FilesList holds only the files ProgressFindFiles actually copied, while currentProgress
        /// counts every non-null report, whether copied or skipped.
        /// </summary>
        List<MusicFileData> _FilesList; int currentProgress;
        /// <summary>
        /// Raises PropertyChanged only when the value really changes; with DataContext set to this
        /// window, the notification lets bound controls refresh.
        /// </summary>
        public double PctComplete
        {
            get { return pctComplete; }
            set
            {
                if (pctComplete != value)
                {
                    pctComplete = value;
                    OnPropertyChanged();
                }
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills prop with the calling member's name, so the PctComplete setter
        /// raises the event for "PctComplete" without passing it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public CancellationTokenSource Cts
        {
            get { return _Cts; }
            set { _Cts = value; }
        }

        /// <summary>
        /// Shared singleton supplying the in-memory song list _Songs, the database manager used for
        /// the row count and UpdateSongId.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        SaveToExcel _saveToExcel = new SaveToExcel();

        Base64Converter _Base64Converter = new Base64Converter();

        #region ***** CONSTRUCTOR *****
        /// <summary>
        /// Constructor
        /// </summary>
        public ScanMusicWin()
        {
            InitializeComponent();
            // InitializeSettings must run before the parameterized constructor body, which adds to
            // the _ScanPath list created there.
            InitializeSettings();
            DataContext = this;
        }

        /// <summary>
        ///  Parameterized Constructor
        /// </summary>
        /// <param name="ScanPath">Contais list of file path that need to be scanned</param>
        /// <param name="IsAppand">Whether it is new file path or used to append in existing list of file paths</param>
        public ScanMusicWin(List<string> ScanPath, bool IsAppand = false, bool useFileNameAsTitle = false) : this()
        {
            try
            {
                // A null ScanPath, or a _ScanPath left null by a failed InitializeSettings, throws
                // here; the exception is caught, leaving the window with no folders and both flags
                // false.
                foreach (string _folder in ScanPath)
                {
                    _ScanPath.Add(_folder);
                }

                _IsAppand = IsAppand;
                _UseFileNameAsTitle = useFileNameAsTitle;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion ***** CONSTRUCTOR *****

        #region ***** PRIVATE FUNCTIONS *****

        /// <summary>
        /// Function to initialize rewuired class object and setup few settings
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                // If the main window is not a MainWindow, _MainWin is null and the GridShade line
                // throws, so the fields below are never created.
                _MainWin = Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // Shades the main window while this window is open; Window_Closing collapses it
                // again.
                _MainWin.GridShade.Visibility = Visibility.Visible;
                // Created signalled, so the search is not held until BtnStop_Click resets it.
                _PauseResetEvent = new ManualResetEventSlim(true);
                Cts = new CancellationTokenSource();
                _FilesList = new List<MusicFileData>();
                _ScanPath = new List<string>();
            }
            catch (Exception ex)
            {
            }
        }

        #region ***** CLICK EVENTS *****

        /// <summary>
        /// Close the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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

        /// <summary>
        /// Window closing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                _MainWin.GridShade.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Once window is loaded, the start the scanning
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stores the table's row count in config.oldcount before any row from this scan is
                // inserted.
                config.oldcount = config._SqliteManager.GetDataFrommusictable().Count;
                // The dialog host must exist before CloseAndShowMsg calls ShowDialogMessage, which
                // finds it by the same identifier.
                AddAndInitializeDialogHost();

                // The bar stays indeterminate while the engine counts files, because no total
                // exists yet for PctComplete.
                ProgressBarScanning.Visibility = Visibility.Visible;
                ProgressBarScanning.IsIndeterminate = true;

                //Search song files from given folders in background thread
                FileSearchEngine engine = new FileSearchEngine(Cts.Token, _PauseResetEvent);
                _SerachPatterns = LibUtility.GetAllSupportedAudioExtensions(false).ToArray();
                TotalFiles = await engine.GetFileCount(_ScanPath, _SerachPatterns);

                if (TotalFiles > 0)
                {
                    ProgressBarScanning.IsIndeterminate = false;
                    ProgressBarScanning.Visibility = Visibility.Collapsed;

                    // Progress<T> created here on the UI thread posts each reported file back to
                    // ProgressFindFiles on that thread, so the callback can update controls and
                    // _FilesList without locking.
                    var progressIndicator = new Progress<MusicFileData>(ProgressFindFiles);
                    await engine.ScanFolderAll(_ScanPath, progressIndicator);

                    if (_FilesList.Count > 0)
                    {
                        // Keeps the first entry per FilePath. For example, two reports that ended
                        // with the same destination path leave one song; these are the copied
                        // paths set in ProgressFindFiles.
                        _FilesList = _FilesList.GroupBy(x => x.FilePath).Select(y => y.First()).ToList();

                        // If the main window has no song view, nothing is added, exported or
                        // saved, though the files are already copied into the song folder.
                        var songView = _MainWin.SongView;

                        if (songView != null)
                        {
                            foreach (MusicFileData _Obj in _FilesList)
                            {
                                // FileName holds the title read from the file's tag. When the
                                // file name is preferred, or the tag has no title, the title
                                // comes from the path, e.g. C:\Lib\Song(1).mp3 gives "Song(1)".
                                if (_UseFileNameAsTitle || string.IsNullOrEmpty(_Obj.FileName))
                                {
                                    string filename = System.IO.Path.GetFileNameWithoutExtension(_Obj.FilePath);
                                    _Obj.FileName = filename;
                                }

                                // Each song is marked enabled before it joins the shared list;
                                // IsEnabled is later written to the database as 1.
                                _Obj.IsEnabled = true;
                                config._Songs.Add(_Obj);
                            }

                            // The Excel export, the display refresh and the database save all read
                            // the same deduplicated _FilesList, so Dispose, which clears it, has
                            // to come after SaveDataToDB.
                            _saveToExcel.SavenewToExcel(_FilesList);

                            songView.UpdateDisplaySongList(false, null);

                            SaveDataToDB();
                            config.UpdateSongId();
                        }

                        // Dispose clears and nulls the lists, the event and the token source, and
                        // then the window closes.
                        Dispose();
                    }
                    else
                    {
                        // Reached when nothing was copied, for example when every reported file
                        // already had a copy of the same size in the song folder.
                        CloseAndShowMsg();
                        Dispose();
                    }
                }
                else
                {
                    // Reached when the engine counted no supported files under the folders.
                    CloseAndShowMsg();
                    Dispose();
                }

                this.Close();
            }
            catch (Exception ex)
            {
                // Any failure in the flow only releases resources; the Close call above is
                // skipped, so the window stays open.
                Dispose();
            }
        }

        /// <summary>
        /// Null and empty input both return an empty string, so missing tag fields are written as
        /// empty text rather than database NULL. Any other text goes through the converter's
        /// ToBase64.
        /// </summary>
        string Encrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            else
            {
                return _Base64Converter.ToBase64(input);
            }
        }

        /// <summary>
        /// The inverse of Encrypt: null or empty gives an empty string, and anything else goes
        /// through FromBase64.
        /// </summary>
        string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            else
            {
                return _Base64Converter.FromBase64(input);
            }
        }

        /// <summary>
        /// Inserts every song in _FilesList on its own connection inside one transaction. On any
        /// exception the catch skips Commit, and disposing the uncommitted transaction rolls it
        /// back, so the batch leaves no rows and the user is told.
        /// </summary>
        private void SaveDataToDB()
        {
            SqliteManager mrg = null;
            try
            {
                // Opens a new manager on the app database file rather than using
                // config._SqliteManager, and makes sure the table exists before inserting.
                mrg = new SqliteManager(AppInfo.AppDbFilePath);
                mrg.OpenConnection();
                mrg.CreateTblMusicFileDataIfNotAvailable();
                using (var cmd = new SQLiteCommand(mrg.con))
                {
                    using (var transaction = mrg.con.BeginTransaction())
                    {
                        foreach (MusicFileData _Obj in _FilesList)
                        {
                            string enFilename = Encrypt(_Obj.FileName);
                            // Only the file-name part of the copied path is stored. For example,
                            // D:\Songs\Song(1).mp3 is saved as Song(1).mp3 before encoding.
                            string path = System.IO.Path.GetFileName(_Obj.FilePath);
                            string enFilePath = Encrypt(path);
                            string enLyrics = Encrypt(_Obj.Lyrics);
                            string enComments = Encrypt(_Obj.Comments);
                            // Style is percent-decoded before encoding, so Hip%20Hop becomes Hip
                            // Hop. A null Style makes UnescapeDataString throw, which skips Commit
                            // for the whole batch.
                            string enStyle = Encrypt(Uri.UnescapeDataString(_Obj.Style));

                            // The command is reused for every song, so the previous song's
                            // parameters are cleared before the new ones are added.
                            cmd.Parameters.Clear();
                            cmd.CommandText = "INSERT INTO tbl_MusicFilesData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Mood1, Mood2, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateImported, IsEnabled) VALUES(@FileName, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo, @Mood1, @Mood2, @Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateImported, @IsEnabled);";
                            cmd.Parameters.AddWithValue("@FileName", enFilename);
                            cmd.Parameters.AddWithValue("@FilePath", enFilePath);
                            cmd.Parameters.AddWithValue("@CloudFileId", "");
                            cmd.Parameters.AddWithValue("@MetaYear", _Obj.MetaYear);
                            cmd.Parameters.AddWithValue("@Lyrics", enLyrics);
                            cmd.Parameters.AddWithValue("@Comments", enComments);
                            cmd.Parameters.AddWithValue("@Style", enStyle);
                            cmd.Parameters.AddWithValue("@Tempo", _Obj.Tempo);
                            cmd.Parameters.AddWithValue("@Mood1", _Obj.Mood1);
                            cmd.Parameters.AddWithValue("@Mood2", _Obj.Mood2);
                            cmd.Parameters.AddWithValue("@Rating", _Obj.Rating);
                            cmd.Parameters.AddWithValue("@CompletedStatus", _Obj.CompletedStatus);
                            cmd.Parameters.AddWithValue("@RecordingStatus", _Obj.RecordingStatus);
                            cmd.Parameters.AddWithValue("@CopyrightStatus", "");
                            cmd.Parameters.AddWithValue("@RegisteredWithPro", "");
                            cmd.Parameters.AddWithValue("@DateImported", Utility.SetDateInUnixTimeStamp(_Obj.DateImported));
                            // Convert.ToInt16 maps true to 1 and false to 0.
                            cmd.Parameters.AddWithValue("@IsEnabled", Convert.ToInt16(_Obj.IsEnabled));
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(_MainWin, "The scanned songs could not be saved to the database: " + ex.Message, "Scan not saved");
            }
            finally
            {
                // The connection is closed whether or not the batch committed; mrg stays null only
                // if the SqliteManager constructor threw.
                if (mrg != null)
                    mrg.CloseConnection();
            }
        }

        /// <summary>
        /// Function to assign group to particular music based upon user search
        /// </summary>
        /// <param name="sourceData">Selected group of music</param>
        /// <param name="GroupIndex"></param>
        private void AddGroupInfo(ref List<SearchData> sourceData, int GroupIndex)
        {
            // Sets GroupTitle on every item to the index as text, so GroupIndex 3 gives "3".
            foreach (var item in sourceData)
            {
                item.GroupTitle = GroupIndex.ToString();
            }
        }

        /// <summary>
        /// Close window after search is cancelled or completed
        /// </summary>
        private async void CloseAndShowMsg()
        {
            try
            {
                // The window closes before any dialog is awaited, and the message appears only
                // when _ShouldShowMsgAtClose is true.
                this.Close();

                if (_ShouldShowMsgAtClose)
                {
                    string Msg = "No song files were found in the selected folders. Please try scanning for different folders to scan for songs.";

                    // The already-added text replaces the no-songs text when ProgressFindFiles
                    // skipped a file as a duplicate.
                    if (_ShowExistingImgMsg)
                    {
                        Msg = "One or more songs were already added to IxnoNor. Please try scanning for different folders to scan for songs.";
                    }

                    // Being async void, this method is not awaited by Window_Loaded, which goes on
                    // to Dispose and Close straight after the first await here.
                    await ShowDialogMessage(new YesNoMsgBox("No songs found", Msg, false, false));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// To display status of completion
        /// </summary>
        /// <param name="obj"></param>
        private void ProgressFindFiles(MusicFileData obj)
        {
            try
            {
                // Null reports are ignored and do not advance currentProgress.
                if (obj == null)
                {
                    return;
                }

                currentProgress++;

                // For example, 25 reports out of 200 files gives 12.5. TotalFiles is above zero
                // here, because scanning only starts when the count is positive.
                PctComplete = ((double)currentProgress / TotalFiles * 100);

                TxtFilePath.Text = obj.FilePath;

                // Builds a pattern such as "*.mp3"; only search patterns written as "*" plus the
                // extension can match, in any letter case.
                string ext = "*" + Path.GetExtension(obj.FilePath).ToLower();

                if (_SerachPatterns.Any(i => i.ToLower() == ext.ToLower()))
                {
                    FileInfo _FileInfo = new FileInfo(obj.FilePath);

                    string _FileName = System.IO.Path.GetFileNameWithoutExtension(_FileInfo.Name);
                    string _FileExten = _FileInfo.Extension;

                    // Every accepted song is copied into the app's song folder under its own name,
                    // or under a numbered name.
                    string _FilePath = AppInfo.AppSongDir;

                    string newFilePath = System.IO.Path.Combine(_FilePath, _FileInfo.Name);

                    string newFileName = string.Empty;

                    //Song already exists then copy with different name
                    if (File.Exists(newFilePath))
                    {
                        // A destination file of the same byte length counts as the same song, so
                        // nothing is copied and the duplicate-message flag is set.
                        FileInfo _FileInfoDest = new FileInfo(newFilePath);
                        if (_FileInfoDest.Length == _FileInfo.Length)
                        {
                            _ShowExistingImgMsg = true;
                            return;
                        }

                        // Otherwise the first free numbered name is taken: with Song.mp3 present
                        // the copy becomes Song(1).mp3, or Song(2).mp3 if that one exists too.
                        int _count = 1;
                        string TempfileName = _FileName;

                        while (File.Exists(newFilePath))
                        {
                            newFileName = string.Format("{0}({1}){2}", _FileName, _count, _FileExten);
                            newFilePath = System.IO.Path.Combine(_FilePath, newFileName);
                            _count++;
                        }
                    }

                    //if song already exist in DB
                    bool isDataExists = config._Songs.Any(i => i.FilePath == newFilePath);
                    if (isDataExists)
                    {
                        _ShowExistingImgMsg = true;
                        return;
                    }

                    // File.Copy does not overwrite; if it throws, the catch drops this file and
                    // the counters are not refreshed for it.
                    File.Copy(obj.FilePath, newFilePath);
                    // From here FilePath points at the copy, which is the path used for
                    // deduplication, the title fallback and the database.
                    obj.FilePath = newFilePath;
                    obj.DateRecorded = null;

                    _FilesList.Add(obj);
                }

                // Reached for copied files and for files whose extension matched no pattern; the
                // duplicate returns above skip it.
                UpdateCounters();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Function to update number of song files found
        /// </summary>
        private void UpdateCounters()
        {
            try
            {
                int _ImgCounter = 0;

                if (_FilesList != null)
                {
                    // The found count is the number of copied songs, while the scanned count is
                    // every report so far, for example "Songs: 40/200".
                    _ImgCounter = _FilesList.Count;
                }

                TxtTotalImages.Text = _ImgCounter.ToString() + " " + (_ImgCounter == 1 ? "Song Found" : "Songs Found");
                TxtFilesScanned.Text = string.Format("Songs: {0}/{1}", currentProgress, TotalFiles);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Stop scanning in progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resetting first holds the engine while the blocking MessageBox waits; answering
                // No sets the event again so the scan goes on.
                _PauseResetEvent.Reset();

                //Close Dialog box
                if (MessageBox.Show(_MainWin, "Scanning is in progress. It will just take few moments to complete." + Environment.NewLine + Environment.NewLine + "Are you sure you want to cancel this scan?", "Scan in progress", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Cancellation travels through the token the engine was built with; the event
                    // stays reset in this branch.
                    if (Cts != null)
                        Cts.Cancel();
                }
                else
                {
                    _PauseResetEvent.Set();
                }
            }
            catch (OperationCanceledException ex)
            {

            }
            catch (ObjectDisposedException ex)
            {

            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        /// <summary>
        /// Release the unused resources
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Each field is null-checked and then nulled, so a repeated call finds nothing
                // left to release.
                if (_PauseResetEvent != null)
                {
                    _PauseResetEvent.Dispose();
                }

                if (Cts != null)
                {
                    Cts.Dispose();
                }

                if (_FilesList != null)
                {
                    _FilesList.Clear();
                }

                if (_ScanPath != null)
                {
                    _ScanPath.Clear();
                }

                _PauseResetEvent = null;
                Cts = null;
                _FilesList = null;
                _ScanPath = null;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// To support material dialog
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                // The identifier must match the one ShowDialogMessage passes to DialogHost.Show;
                // adding the host to RootGrid places it in this window's visual tree.
                DialogHost dialogHostControl = new DialogHost()
                {
                    Identifier = "WinDialogHost10"
                };

                RootGrid.Children.Add(dialogHostControl);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Used to ehance visibility of main window once this dialog closed
        /// </summary>
        /// <param name="msgBox">Controls to add in messagebox</param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                // Returns the value the dialog closes with. On any failure, such as no host with
                // that identifier being found, it returns false instead.
                object result = await DialogHost.Show(msgBox, "WinDialogHost10");
                return result;
            }
            catch (Exception)
            {

            }
            return false;
        }

        #endregion

    }
}
