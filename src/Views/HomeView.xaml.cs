/*
 * Code-behind for the home page: on load it clears leftover update files, runs the first-start
 * wizard and seeding, loads albums and songs once per run, and fills the album strip, the
 * recent-songs list and the sticky note. It then shows licence nags and checks for a newer
 * version. The page shows data from the shared Configuration and AlbumManager singletons through
 * four ObservableCollections bound to its lists, so refreshing means clearing and refilling them
 * in place. Play and stop buttons pass the clicked song to the main window's player, and the
 * search box matches songs and albums already held in memory.
 */
using MusicApp.Models;
using MusicApp.Models.APIModels;
using MusicApp.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : Page
    {
        /// <summary>
        /// Singleton shared with the rest of the app; the in-memory song list (_Songs), the SQLite
        /// manager and the session flags read below all live on it.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Shared album store; RefreshAlbumList and the search read its Albums list, which is
        /// filled once per run by GetAlbums in Page_Loaded.
        /// </summary>
        AlbumManager albumManager = AlbumManager.GetInstance;
        /// <summary>
        /// Main window, taken from Application.Current; used to reach the music player and to
        /// switch views.
        /// </summary>
        private MainWindow _MainWin;

        private int TotalFiles, AlbumTotalFiles;
        /// <summary>
        /// Search hits shown in ListSearchHome: songs first, then albums, rebuilt on each
        /// keystroke.
        /// </summary>
        private ObservableCollection<HomeSearchModel> _SearchResult;
        /// <summary>
        /// Up to nine albums shown on the home page; RefreshTopSongList reads this list, so it must
        /// be filled first.
        /// </summary>
        private ObservableCollection<AlbumInfo> _Albums;
        private ObservableCollection<ToDoListInfo> _ToDoListInfo;
        /// <summary>
        /// Songs shown in ListRecentSongs; also handed to the player as its play queue when a song
        /// is started from this page.
        /// </summary>
        private ObservableCollection<MusicFileData> _Songs;

        /// <summary>
        /// HTTP client used only for the version check in Page_Loaded.
        /// </summary>
        readonly HttpCom _client = new HttpCom();
        /// <summary>
        /// Constuctor
        /// </summary>
        public HomeView()
        {
            // Named XAML elements must exist before InitializeSettings touches them.
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// initialize view 
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                // Cached here too, but Page_Loaded fetches it again before it uses it.
                _MainWin = Application.Current.MainWindow as MainWindow;

                // The greeting panel is shown only when an email is stored; a null email leaves it
                // in its XAML default state.
                if (config.UserEmail != null)
                {
                    userDetailsStack.Visibility = Visibility.Visible;
                    TxtUserEmail.Text = "Hi, " + config.UserEmail;
                }


                // The collections are created before RefreshTopSongList, which reads _Albums and
                // writes _Songs. At this point _Albums is still empty, so only the home-page-album
                // path of that method can run.
                _SearchResult = new ObservableCollection<HomeSearchModel>();
                _Songs = new ObservableCollection<MusicFileData>();
                _Albums = new ObservableCollection<AlbumInfo>();
                _ToDoListInfo = new ObservableCollection<ToDoListInfo>();

                RefreshTopSongList();


                // Binding the same collection instances lets later Clear/Add calls update the
                // lists without rebinding.
                ListSearchHome.ItemsSource = _SearchResult;
                ListAlbums.ItemsSource = _Albums;
                ListRecentSongs.ItemsSource = _Songs;
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// load list of available input devices.
        /// used for SongWave
        /// </summary>
        private void LoadInputDevices()
        {
            try
            {
                // Clears the stored input-device list before probing again.
                if (config._InputDevice != null)
                    config._InputDevice.Clear();


                var selectedMic = config.DefaultMic;

                // Lists only active capture devices through CoreAudio; the enumerator is disposed
                // when the block ends.
                using (var enumerator = CSCore.CoreAudioAPI.MMDeviceEnumerator.EnumerateDevices(CSCore.CoreAudioAPI.DataFlow.Capture, CSCore.CoreAudioAPI.DeviceState.Active))
                {
                    if (!enumerator.Any())
                    {
                        // With no active microphone the list is emptied again and DefaultMic keeps
                        // its old value.
                        LogWriter.Log("LoadInputDevices", "No devices found.");
                        config._InputDevice.Clear();
                        return;
                    }

                    // Only the first device is used: it becomes DefaultMic and the loop stops at
                    // once.
                    foreach (var device in enumerator)
                    {
                        config.DefaultMic = device.FriendlyName;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// load list of available output devices.
        /// used for SongWave
        /// </summary>
        private void LoadOutputDevices()
        {
            try
            {
                // Same pattern as LoadInputDevices, but for active render (playback) devices.
                using (var enumerator = CSCore.CoreAudioAPI.MMDeviceEnumerator.EnumerateDevices(CSCore.CoreAudioAPI.DataFlow.Render, CSCore.CoreAudioAPI.DeviceState.Active))
                {
                    if (!enumerator.Any())
                    {
                        LogWriter.Log("LoadOutputDevices", "No devices found.");
                        config._OutputDevice.Clear();
                        return;
                    }

                    foreach (var device in enumerator)
                    {
                        // The first active output device becomes DefaultSpeaker; later devices are
                        // ignored.
                        config.DefaultSpeaker = device.FriendlyName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Play file action method
        /// </summary>
        private void BtnDetailsPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a Button whose DataContext is a MusicFileData row starts playback; any
                // other sender does nothing.
                if (sender != null && sender is Button)
                {
                    Button btn = sender as Button;

                    if (btn != null)
                    {
                        MusicFileData musicFileData = btn.DataContext as MusicFileData;
                        if (musicFileData != null)
                        {
                            // Stop any previous playing song along with it`s color state
                            BtnStop_Click(sender, e);

                            // change selected song state to playing
                            musicFileData.IsPlaying = 1;

                            // update current playing list to play from
                            _MainWin.MusicPlayControl.UpdateSongList(_Songs);

                            // play current song
                            _MainWin.MusicPlayControl.PlaySong(musicFileData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A method to call when the page is loaded.
        /// Cleans up leftover update files, runs first start setup,
        /// loads albums, songs and notes and checks for updates.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // prompt user to select preferences on first start
            try
            {
                // Leftover update download and its extracted folder in the app data directory are
                // removed on every load, before anything else runs.
                var zipPath = AppInfo.AppDataDirPath + "\\IxnoNor.zip";
                var extractedZipDirToDelete = Path.Combine(AppInfo.AppDataDirPath, "IxnoNor");


                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                if (Directory.Exists(extractedZipDirToDelete))
                {
                    // Recursive delete removes the extracted folder together with everything
                    // inside it.
                    Directory.Delete(extractedZipDirToDelete, true);
                }

                // Stays false unless the first-start wizard runs and its "prefer file name" box is
                // checked; it is passed to the song scan below.
                bool useFileNameAsTitle = false;

                // First-start path: modal wizard, reload settings, clear the flag, save, then seed
                // default songs. Saving before seeding means the wizard is not shown again on the
                // next start.
                if (config.IsFirstStart)
                {
                    WelcomeWin aWin = new WelcomeWin();
                    aWin.ShowDialog();
                    // The wizard uses config.ScanFolderPath as its working list; the favourite scan
                    // folders are read back from the database before the save below.
                    config.GetSettings();

                    // GetValueOrDefault turns an unset (null) checkbox into false.
                    useFileNameAsTitle = aWin.ChkPreferFileName.IsChecked.GetValueOrDefault() ? true : false;
                    config.IsFirstStart = false;
                    config.SaveSettings();


                    Seed seedInstance = new Seed();
                    // Seeding is awaited so the default songs are in place before the album load
                    // and scan below.
                    await seedInstance.SeedData(AppInfo.DefaultSongsPath);
                }

                // Process-wide guard on the shared config: albums are loaded and the song folder
                // scanned only the first time the page loads, not each time the user navigates
                // back.
                if (!config.IsAlreadyRunning)
                {
                    config.IsAlreadyRunning = true;

                    await albumManager.GetAlbums();

                    // Fetched again here because this path needs MainWindow.SongView; the value
                    // cached by InitializeSettings is replaced.
                    _MainWin = Application.Current.MainWindow as MainWindow;

                    // A new SongView is created and stored on the main window, then asked to scan
                    // for songs with the wizard's title preference.
                    _MainWin.SongView = new SongView();
                    _MainWin.SongView?.ScanForSongs(useFileNameAsTitle, false);
                }


                // Order matters: RefreshTopSongList picks songs from the albums that
                // RefreshAlbumList has just put into _Albums.
                RefreshAlbumList();
                RefreshTopSongList();

                LoadToDoList();


                if (!config.IsRegistered) // if user is not already registered
                {
                    // Short pause so the page can finish drawing before the modal licence window
                    // opens.
                    await Task.Delay(TimeSpan.FromSeconds(0.5));
                    ShowFreewareNags();
                }

                // The version check runs once per process; programrunning is set only after the
                // check and any prompt.
                if (!config.programrunning)
                {
                    // DeviceType 0 is sent with the current app version; the reply's versioncheak
                    // flag decides whether the update prompt is shown.
                    Versioncontrol versionInfo = await _client.CheakVersion(new InputVersioncontrol
                    {
                        DeviceType = 0,
                        Version = config.AppVersion.ToString()
                    });

                    if (versionInfo.versioncheak == false)
                    {
                        // When versioncheak is false, the server-supplied message, link and
                        // '#'-separated change notes go to the update dialog.
                        ShowMsgToUpdateProgram(versionInfo.deviceList.message, versionInfo.deviceList.winLink, versionInfo.deviceList.versionDesc);
                    }

                    config.programrunning = true;
                }
            }
            catch (Exception exp)
            {

            }

        }
        #region NEW UI BINDINGS

        /// <summary>
        /// Refresh album list from list of all albums
        /// </summary>
        public void RefreshAlbumList()
        {
            try
            {
                // Stores the full album count, though at most nine are displayed.
                AlbumTotalFiles = albumManager.Albums.Count;


                // With no albums the old contents of _Albums are kept; UpdateAlbumStatus then
                // decides whether the empty-state panel shows.
                if (AlbumTotalFiles > 0)
                {
                    // fetch first 9 albums
                    List<AlbumInfo> output = albumManager.Albums.Take(9).ToList();

                    if (output.Count > 0)
                    {
                        // Cleared only once there is something to show, so the bound list is never
                        // left empty between Clear and Add.
                        _Albums.Clear();

                        // display fetched albums
                        foreach (var albumInfoItem in output)
                        {
                            _Albums.Add(albumInfoItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Runs after the try block, so the empty-state panel is updated even if loading threw.
            UpdateAlbumStatus();
        }

        /// <summary>
        /// refresh song lists from songs within albums
        /// </summary>
        private void RefreshTopSongList()
        {
            try
            {
                // Starts as null and is not set later in this method, so the IsPlaying checks
                // below only match when it is non-null.
                MusicFileData currentSelectedItem = null;
                // first get total number of albums to add
                AlbumTotalFiles = albumManager.Albums.Count;

                // With eight or nine albums on show, songs come from the newest album by
                // CreatedOnDt; otherwise the fixed home-page album is used. Albums with no
                // CreatedOnDt sort last in this descending order.
                if (_Albums.Count > 7)
                {
                    // placeholder for current selected album
                    AlbumInfo newAlbumInfo = _Albums.OrderByDescending(x => x.CreatedOnDt).FirstOrDefault();

                    if (newAlbumInfo.TaggedSongs.Any())
                    {
                        var taggedSongIds = newAlbumInfo.TaggedSongs;
                        // Songs come from the shared list in that list's own order, limited to
                        // enabled songs whose SongId is tagged on the album.
                        List<MusicFileData> localData = config._Songs.Where(s => taggedSongIds.Contains(s.SongId) && s.IsEnabled).ToList();

                        if (localData.Any())
                        {
                            _Songs.Clear();

                            foreach (var record in localData)
                            {
                                if (currentSelectedItem != null && record.FilePath == currentSelectedItem.FilePath)
                                {
                                    record.IsPlaying = 1;
                                }

                                // add song to local list
                                _Songs.Add(record);
                            }

                            // Early return after a successful fill, so the fallback to the
                            // home-page album below is skipped.
                            UpdateSongStatus();
                            return;
                        }
                    }
                }

                // Fallback: the album with this exact title. If no album has that title, the
                // lookup yields null, the next line throws, and the catch leaves _Songs unchanged
                // before UpdateSongStatus runs.
                AlbumInfo albumInfo = _Albums.FirstOrDefault(x => x.AlbumTitle == "Home Page Songs");

                if (albumInfo.TaggedSongs.Any())
                {
                    var taggedSongIds = albumInfo.TaggedSongs;
                    List<MusicFileData> localData = new List<MusicFileData>();

                    // Songs are added in the album's tagged order. An id with no match in
                    // config._Songs is skipped.
                    foreach (var taggedSongId in taggedSongIds)
                    {
                        // Linear search of the shared list for each tagged id; the first match
                        // wins. Unlike the branch above, disabled songs are not filtered out.
                        MusicFileData songs = config._Songs.FirstOrDefault(x => x.SongId == taggedSongId);

                        if (songs != null)
                            localData.Add(songs);
                    }

                    if (localData.Any())
                    {
                        // _Songs is cleared only when at least one tagged id resolved, so an album
                        // whose ids all miss leaves the previous list on screen.
                        _Songs.Clear();

                        foreach (var record in localData)
                        {
                            if (currentSelectedItem != null && record.FilePath == currentSelectedItem.FilePath)
                            {
                                record.IsPlaying = 1;
                            }

                            // add song to local list
                            _Songs.Add(record);
                        }

                        UpdateSongStatus();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Reached on the fallback path, when nothing was found or something threw; it sets the
            // empty-state panel from whatever _Songs now holds.
            UpdateSongStatus();
        }

        /// <summary>
        /// Load to-do list
        /// </summary>
        private void LoadToDoList()
        {
            try
            {
                // The saved to-do items come from SQLite. Joining them with "\n" lets the single
                // text box show them as one note, one item per line.
                List<string> todoList = config._SqliteManager.LoadToDoList();
                if (todoList != null && todoList.Count > 0)
                {
                    // we are concatinating all notes, separated by new line
                    txtStickyNote.Text = string.Join("\n", todoList);
                }
                else
                {
                    // A null or empty result clears the box, so text from an earlier load does not
                    // stay.
                    txtStickyNote.Text = "";
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the update prompt text and, if the user agrees, checks the updater and shows the
        /// update window modally.
        /// </summary>
        public async void ShowMsgToUpdateProgram(string message, string url, string versionDesc)
        {
            try
            {
                // Change notes arrive as one '#'-separated string; empty pieces are dropped. For
                // example "Faster scan# New theme#" gives two entries: "Faster scan" and " New
                // theme".
                List<string> versionDescList = new List<string>(versionDesc.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries));
                string finalDesc = "A new version of IxnoNor is available. Do you wish to update to the latest version of IxnoNor?" + Environment.NewLine
                    + Environment.NewLine + "Note: This will close apps in order to install newer version." + Environment.NewLine + Environment.NewLine;


                foreach (var item in versionDescList)
                {
                    // Each entry is trimmed and becomes a bullet followed by a blank line, so "
                    // New theme" is shown as "• New theme".
                    finalDesc += "• " + item.Trim() + Environment.NewLine + Environment.NewLine;
                }



                // The dialog's result is cast straight to bool; true means the user chose to
                // update.
                var result = await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox(message, finalDesc, false, true, true, false, false, false));

                if ((bool)result)
                {
                    Updater appUpdater = new Updater();
                    // A second, local check decides whether an update can actually be installed;
                    // if none is available, nothing more happens.
                    Updater.UpdateInfo updateInfo = await appUpdater.CheckForUpdate();


                    if (updateInfo.HasAppUpdateAvailable)
                    {
                        UpdateWin updateWin = new UpdateWin(ref appUpdater);
                        // The shade covers the page while the modal update window is open and is
                        // hidden again when it closes.
                        GridShade.Visibility = Visibility.Visible;
                        updateWin.ShowDialog();
                        GridShade.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// show view with no recent songs or albums if
        /// no songs added yet.
        /// </summary>
        private void UpdateSongStatus()
        {
            try
            {
                // Shows the "no songs" panel only when _Songs is empty.
                if (_Songs.Count() > 0)
                {
                    GridNoSongFound.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridNoSongFound.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// show view with no albums if
        /// no albums created yet.
        /// </summary>
        private void UpdateAlbumStatus()
        {
            try
            {
                // Shows the "no albums" panel only when _Albums is empty.
                if (_Albums.Count > 0)
                {
                    GridNoAlbumsFound.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridNoAlbumsFound.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Get total saved files count
        /// </summary>
        /// <returns>Total saved files count</returns>
        private int GetFilesCountFromDb()
        {
            // Stays 0 when the query returns nothing usable or throws.
            int TotalFiles = 0;

            try
            {
                using (var records = config._SqliteManager.ExecuteQuery("SELECT COUNT(*) FROM tbl_MusicFilesData"))
                {
                    // Accepts only a first row with exactly one column, as a COUNT(*) result has.
                    if (records != null && records.Rows != null && records.Rows.Count > 0 && records.Rows[0].ItemArray != null &&
                        records.Rows[0].ItemArray.Length == 1)
                    {
                        // rows start at 0 btw
                        TotalFiles = Convert.ToInt16(records.Rows[0].ItemArray[0]);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return TotalFiles;
        }

        /// <summary>
        /// Fetch files data from database and return them through code
        /// behind. The files data will be returned as list of MusicData
        /// </summary>
        /// <returns></returns>
        private Task<List<MusicFileData>> GetFilesFromDb()
        {
            // Runs on a thread-pool thread, so the caller must await it before touching the UI
            // with the result.
            return Task.Run(() =>
            {
                List<MusicFileData> localData = new List<MusicFileData>();
                SqliteManager sqliteManager = config._SqliteManager;

                try
                {
                    // Only the first 20 rows are read, in the database's default order.
                    string sql = "SELECT * FROM tbl_MusicFilesData LIMIT 20 OFFSET 0;";

                    using (var records = sqliteManager.ExecuteQuery(sql))
                    {
                        if (records != null && records.Rows.Count > 0)
                        {
                            foreach (DataRow record in records.Rows)
                            {
                                // Each row has its own try/catch, so one row with a bad value (for
                                // example a non-numeric MetaYear) is skipped while the others are
                                // still loaded.
                                try
                                {
                                    DateTime? tmpDateImported = Utility.FilterDataRowDate(record["DateImported"]);
                                    DateTime? tmpDateRecorded = Utility.FilterDataRowDate(record["DateRecorded"]);
                                    DateTime? lastEdited = Utility.FilterDataRowDate(record["LastEditedDate"]);

                                    MusicFileData musicData = new MusicFileData
                                    {
                                        FileName = Uri.UnescapeDataString(record["FileName"].ToString()),
                                        FilePath = Models.AppInfo.AppSongDir + "\\" + Uri.UnescapeDataString(record["FilePath"].ToString()),
                                        SongFileType = Utility.GetSongFileType(Models.AppInfo.AppSongDir + "\\" + Uri.UnescapeDataString(record["FilePath"].ToString())),
                                        CloudFileId = record["CloudFileId"].ToString(),
                                        MetaYear = Convert.ToInt32(record["MetaYear"]),
                                        Lyrics = Uri.UnescapeDataString(record["Lyrics"].ToString()),
                                        Comments = Uri.UnescapeDataString(record["Comments"].ToString()),
                                        Style = Uri.UnescapeDataString(record["Style"].ToString()),
                                        Tempo = Convert.ToInt32(record["Tempo"]),
                                        Rating = Convert.ToInt32(record["Rating"]),
                                        CompletedStatus = Convert.ToInt32(record["CompletedStatus"]),
                                        RecordingStatus = Convert.ToInt32(record["RecordingStatus"]),
                                        CopyrightStatus = Convert.ToInt32(record["CopyrightStatus"]),
                                        RegisteredWithPro = Convert.ToInt32(record["RegisteredWithPro"]),
                                        DateImported = tmpDateImported,
                                        DateRecorded = tmpDateRecorded,
                                        LastEdited = lastEdited
                                    };

                                    // A lyrics title is derived only when lyrics are present;
                                    // otherwise LyricsTitle keeps its default.
                                    if (!string.IsNullOrEmpty(musicData.Lyrics))
                                    {
                                        musicData.LyricsTitle = Utility.GetLyricsTitle(musicData.Lyrics);
                                    }

                                    // add song to local list
                                    localData.Add(musicData);
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                return localData;
            });
        }

        /// <summary>
        /// Get total saved albums count
        /// </summary>
        /// <returns>Total saved albums count</returns>
        private int GetAlbumsCountFromDb()
        {
            // Same COUNT(*) pattern as GetFilesCountFromDb, against the album table.
            int TotalFiles = 0;

            try
            {
                using (var records = config._SqliteManager.ExecuteQuery("SELECT COUNT(*) FROM tbl_AlbumData"))
                {
                    if (records != null && records.Rows != null && records.Rows.Count > 0 && records.Rows[0].ItemArray != null &&
                        records.Rows[0].ItemArray.Length == 1)
                    {
                        // rows start at 0 btw
                        TotalFiles = Convert.ToInt16(records.Rows[0].ItemArray[0]);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return TotalFiles;
        }

        /// <summary>
        /// Fetch albums data from database
        /// </summary>
        /// <returns>list of albums informtion</returns>
        private Task<List<AlbumInfo>> GetAlbumsFromDb()
        {
            // Thread-pool work like GetFilesFromDb, also limited to the first 20 rows.
            return Task.Run(() =>
            {
                List<AlbumInfo> localData = new List<AlbumInfo>();
                SqliteManager sqliteManager = config._SqliteManager;

                try
                {
                    string sql = "SELECT * FROM tbl_AlbumData LIMIT 20 OFFSET 0;";

                    using (var records = sqliteManager.ExecuteQuery(sql))
                    {
                        if (records != null && records.Rows.Count > 0)
                        {
                            foreach (DataRow record in records.Rows)
                            {
                                try
                                {
                                    DateTime? CreatedOnDt = null, UpdatedOnDt = null;
                                    string tmpCreatedDt = record["CreatedOnDt"].ToString();
                                    string tmpUpdatedOnDt = record["UpdatedOnDt"].ToString();

                                    // Empty date text stays null. Text that DateTime.Parse cannot
                                    // read throws, and the inner catch skips that album.
                                    if (!String.IsNullOrEmpty(tmpCreatedDt))
                                        CreatedOnDt = DateTime.Parse(tmpCreatedDt);

                                    if (!string.IsNullOrEmpty(tmpUpdatedOnDt))
                                        UpdatedOnDt = DateTime.Parse(tmpUpdatedOnDt);

                                    // Only title, description, year and the two dates are filled
                                    // from the row; other AlbumInfo members keep their defaults.
                                    AlbumInfo alubmInfo = new AlbumInfo
                                    {
                                        AlbumTitle = record["AlbumTitle"].ToString(),
                                        Description = record["Description"].ToString(),
                                        Year = Convert.ToInt32(record["Year"]),
                                        CreatedOnDt = CreatedOnDt,
                                        UpdatedOnDt = UpdatedOnDt,
                                    };

                                    // add album to local list
                                    localData.Add(alubmInfo);
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                return localData;
            });
        }

        #endregion Database

        #region Button Actions

        private void BtnReScan_Click(object sender, RoutedEventArgs e)
        {

        }

        // Song details button
        private void BtnDetailsSongDetails_Click(object sender, RoutedEventArgs e)
        {
        }

        // Go To Songs Button
        private void BtnExploreSongs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The null-conditional makes this do nothing if the main window was never cached.
                _MainWin?.SwitchToView(NavOptions.SongsView);
            }
            catch (Exception exp)
            {
            }
        }

        // Record Songs Button
        private async void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Recording dialog owned by the main window and centred on it; the lists are
                // refreshed only when it returns true.
                AddNewSongWave aWave = new AddNewSongWave();
                aWave.Owner = _MainWin;
                aWave.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // ShowDialog().Value reads the nullable result directly.
                if (aWave.ShowDialog().Value)
                {
                    // bug fix for new items not showing in main songs pane
                    RefreshTopSongList();
                    // After a new recording the home list is refreshed and the app moves to the
                    // songs view.
                    _MainWin.SwitchToView(NavOptions.SongsView);
                }
            }
            catch (Exception exp)
            {
            }
        }

        /// <summary>
        /// Track amount of free songs saved in localDB
        /// </summary>
        /// <returns></returns>
        private bool ShowFreewareNags()
        {
            // Returns true when the user is registered or is still under the free limit, and false
            // when the activate-now window was shown.
            bool hasUserRegisteredAlready = false;

            try
            {
                if (config.IsRegistered == false)
                {
                    // Under 20 free songs the buy-licence window is shown and true is returned; at
                    // 20 or more the activate window is shown instead. For example, a count of 19
                    // opens BuyLicenseWin, while 20 opens ActivateNowWin and returns false.
                    if (config.FreeSongCount < 20)
                    {
                        hasUserRegisteredAlready = true;

                        NagViews.BuyLicenseWin buyTrialWin = new NagViews.BuyLicenseWin();
                        buyTrialWin.ShowDialog();
                    }
                    else
                    {
                        NagViews.ActivateNowWin aWin = new NagViews.ActivateNowWin();
                        aWin.ShowDialog();
                    }
                }
                else
                {
                    // Registered users see no nag window.
                    hasUserRegisteredAlready = true;
                }
            }
            catch (Exception exp)
            {
            }

            return hasUserRegisteredAlready;
        }

        /// <summary>
        /// Text changed event handler
        /// </summary>
        private void TxtSearchSong_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        #endregion

        private void BtnClearSearch_Click(object sender, RoutedEventArgs e)
        {
        }

        #region NewUIActions

        private void BtnBrowseSongs_Click(object sender, RoutedEventArgs e)
        {
            // Same action as the explore button: switch to the songs view.
            BtnExploreSongs_Click(sender, e);
        }

        private void BtnBrowseAlbums_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin?.SwitchToView(NavOptions.AlbumView);
            }
            catch (Exception exp)
            {

            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string searchText = TxtSearch.Text;
                // The clear button becomes visible on every text change, including when the box
                // has just been emptied.
                BtnClearSearch.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(searchText))
                {
                    // Searching starts at three characters. "ab" collapses the panel to 36 and
                    // clears the results, while "abc" opens the panel to 200 and searches.
                    if (searchText.Length >= 3)
                    {
                        GridAdvancedSearch.Height = 200;
                        // Both sides are lower-cased, so the substring match ignores case; songs
                        // match on FileName and albums on AlbumTitle.
                        string tmpSearchText = searchText.ToLower();

                        var songResults = config._Songs.Where(i => i.FileName.ToLower().Contains(tmpSearchText));
                        var albumResults = albumManager.Albums.Where(i => i.AlbumTitle.ToLower().Contains(tmpSearchText));

                        // Results are rebuilt from scratch on each change. The Where queries above
                        // are lazy and only run in the loops below.
                        _SearchResult.Clear();

                        if (songResults != null)
                        {
                            foreach (var record in songResults)
                            {
                                HomeSearchModel homeSearch = new HomeSearchModel()
                                {
                                    Title = record.FileName,
                                    Description = record.LyricsTitle,
                                    IsAlbum = 0
                                };

                                _SearchResult.Add(homeSearch);
                            }
                        }

                        if (albumResults != null)
                        {
                            foreach (var record in albumResults)
                            {
                                HomeSearchModel homeSearch = new HomeSearchModel()
                                {
                                    Title = record.AlbumTitle,
                                    IsAlbum = 1,
                                };

                                // The label is "song" only for exactly one song. For example, 1
                                // gives "Songs: 1 song", and an album with no tagged songs gives
                                // "Songs: 0 songs".
                                string tmpSong = " songs";
                                // Stays 0 when TaggedSongs is null, which gives "Songs: 0 songs".
                                int totalCount = 0;

                                if (record.TaggedSongs != null)
                                {
                                    totalCount = record.TaggedSongs.Count();
                                    tmpSong = totalCount == 1 ? " song" : " songs";
                                }

                                // For example, an album with three tagged songs is described as
                                // "Songs: 3 songs".
                                homeSearch.Description = $"Songs: {totalCount.ToString()}" + tmpSong;
                                _SearchResult.Add(homeSearch);
                            }
                        }

                    }
                    else
                    {
                        // Below three characters the results are cleared and the panel shrinks
                        // back to one row.
                        _SearchResult.Clear();
                        GridAdvancedSearch.Height = 36;
                    }
                }
                else
                {
                    _SearchResult.Clear();
                    GridAdvancedSearch.Height = 36;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the search clears the results and shrinks the panel; the search text
                // itself is not cleared here.
                _SearchResult.Clear();
                GridAdvancedSearch.Height = 35;
                return;
            }
            catch (Exception ex)
            {
            }
        }

        private void BtnNavigateSearchItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    Button btn = sender as Button;

                    if (btn != null)
                    {
                        HomeSearchModel searchResult = btn.DataContext as HomeSearchModel;

                        if (searchResult != null)
                        {
                            // IsAlbum is 1 for album hits and 0 for song hits. Each opens its
                            // general view, not the chosen item.
                            if (searchResult.IsAlbum == 1)
                            {
                                _MainWin.SwitchToView(NavOptions.AlbumView);
                            }
                            else
                            {
                                _MainWin.SwitchToView(NavOptions.SongsView);
                            }
                        }
                    }
                }

                // The results are cleared whatever was clicked, including when the sender had no
                // search result as its context.
                _SearchResult.Clear();
                GridAdvancedSearch.Height = 35;
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MusicFileData playlistContext = null;
                // Only the first ten songs of the shared list are checked when clearing a stale
                // highlight.
                var savedSongs = config._Songs.Take(10);

                if (savedSongs != null)
                {
                    // Finds the song the player marks as playing, if its queue holds any enabled
                    // song.
                    if (_MainWin.MusicPlayControl._Songs.Where(x => x.IsEnabled).ToList().Count > 0)
                    {
                        playlistContext = _MainWin.MusicPlayControl._Songs.FirstOrDefault(i => i.IsPlaying == 1);
                    }

                    foreach (var record in savedSongs.OrderByDescending(x => x.SongId))
                    {
                        // disable highlight
                        if (playlistContext != null && record.FilePath == playlistContext.FilePath)
                        {
                            record.IsPlaying = 0;
                        }
                    }
                }

                if (sender != null && sender is Button)
                {
                    Button btn = sender as Button;
                    if (btn != null)
                    {
                        MusicFileData musicFileData = btn.DataContext as MusicFileData;
                        if (musicFileData != null)
                        {
                            // stop previous song playing
                            BtnStop_Click(sender, e);

                            // enable highlight
                            musicFileData.IsPlaying = 1;

                            // update current playing list to play from
                            _MainWin.MusicPlayControl.UpdateSongList(_Songs);

                            // play current song
                            bool bol = _MainWin.MusicPlayControl.PlaySong(musicFileData);

                            // If PlaySong reports failure, the highlight set just above is removed
                            // again.
                            if (!bol)
                            {
                                musicFileData.IsPlaying = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void stopCorrentSong()
        {

        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops playback only when the sender is a Button bound to a song; other senders
                // do nothing.
                if (sender != null && sender is Button)
                {
                    Button btn = sender as Button;

                    if (btn != null)
                    {
                        MusicFileData musicFileData = btn.DataContext as MusicFileData;
                        if (musicFileData != null)
                        {
                            // stop song if currently playing
                            // set keepMemoryAllocated to false
                            _MainWin.MusicPlayControl.StopSong(false);
                            musicFileData.IsPlaying = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion NewUIActions

        /// <summary>
        /// Signout user from the app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LinkSignout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = "Are you sure you wish to signout from IxnoNor.";
                // Playback of the dialog result goes through a bool cast; true confirms sign-out.
                var result = await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox("Signout!", message, false, true));

                if ((bool)result)
                {
                    // remove user id
                    config.UserFullName = "";
                    config.UserEmail = "";
                    config.UserId = "";
                    config.Token = "";
                    config.SaveSettings();

                    config.RemoveCurrentLicenseData();

                    // Restarting makes the app start again from the cleared settings.
                    Utility.RestartApp();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnLyric_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets a shared flag on the config before opening the same dialog that
                // BtnRecord_Click uses.
                config._redirectToLyrics = true;

                AddNewSongWave aWin = new AddNewSongWave();
                aWin.Owner = _MainWin;
                aWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // As with recording, the list is refreshed and the view switched only when the
                // dialog returns true.
                if (aWin.ShowDialog().Value)
                {
                    // bug fix for new items not showing in main songs pane
                    RefreshTopSongList();
                    _MainWin.SwitchToView(NavOptions.SongsView);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sticky note lost focus event handler
        /// </summary>
        private void txtStickyNote_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // save data
                string currentText = txtStickyNote.Text.Trim();

                // After a successful save the note is reloaded from the database, so the box shows
                // the items joined by newlines.
                if (config._SqliteManager.SaveOrUpdateToDoItem(currentText))
                {
                    LoadToDoList();
                }
                else if (String.IsNullOrWhiteSpace(currentText))
                {
                    txtStickyNote.Text = "";
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Grid gridItem = sender as Grid;

                if (gridItem != null)
                {
                    // Only album tiles react: the grid's DataContext must be an AlbumInfo.
                    AlbumInfo albumInfo = gridItem.DataContext as AlbumInfo;
                    if (albumInfo != null)
                    {
                        // The album view is shown first and then asked to select the clicked
                        // album. The null-conditionals skip the selection if the window or its
                        // AlbumView is not set.
                        _MainWin.SwitchToView(NavOptions.AlbumView);
                        _MainWin?.AlbumView?.SelectAlbum(albumInfo);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
