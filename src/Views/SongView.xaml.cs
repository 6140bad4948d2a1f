using MaterialDesignThemes.Wpf;
using Microsoft.Identity.Client;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.ContactDetails;
using MusicApp.Models.PitchesModel;
using MusicApp.Models.SessionModel;
using MusicApp.Models.VersionModel;
using MusicApp.Views.NagViews;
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
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for SongView.xaml
    /// </summary>
    public partial class SongView : Page
    {


        /// <summary>
        /// Path of the song being deleted. BtnDeleteFile_Click stores it before the database rows
        /// are removed, and PrepareCloudDriveTodeleteSong reads it afterwards, so the two must run
        /// in that order.
        /// </summary>
        string deletepath = string.Empty;

        private Models.Configuration config = Models.Configuration.GetInstance;
        private AlbumManager albumManager = AlbumManager.GetInstance;
        private CloudManager cloudManager = CloudManager.GetInstance;

        private AlbumInfo _Albumslist;

        /// <summary>
        /// Backing lists for the table and pitch grid combo boxes. The page is its own DataContext
        /// and the cells bind through DataContext.&lt;PropertyName&gt;, so these collections must
        /// exist before the grids render. The properties raise no change notification, so a
        /// collection swapped in later is not seen by cells already bound.
        /// </summary>
        public ObservableCollection<string> _Albums;

        public ObservableCollection<string> _styles;


        public ObservableCollection<string> _tempos;

        public ObservableCollection<string> _ratings;

        
        public ObservableCollection<string> _complates;

        public ObservableCollection<string> _songResponse;
        public ObservableCollection<string> _songFollowupDetails;
        public ObservableCollection<string> _otherDetails;

        public ObservableCollection<string> _recordings;
        public ObservableCollection<string> _copyrights;
        public ObservableCollection<string> _pros;



        /// <summary>
        /// Bound from XAML as DataContext.Styles. Renaming any of these properties breaks the cell
        /// binding without a compile error.
        /// </summary>
        public ObservableCollection<string> Styles
        {
            get
            {
                return _styles;
            }
            set
            {
                _styles = value;
            }
        }


        public ObservableCollection<string> Tempos
        {
            get
            {
                return _tempos;
            }
            set
            {
                _tempos = value;
            }
        }


        public ObservableCollection<string> Ratings
        {
            get
            {
                return _ratings;
            }
            set
            {
                _ratings = value;
            }
        }
        /// <summary>
        /// Complates is the exact spelling the Completed column binds to; the property name and the
        /// XAML path must stay identical.
        /// </summary>
        public ObservableCollection<string> Complates
        {
            get
            {
                return _complates;
            }
            set
            {
                _complates = value;
            }
        }

       
        /// <summary>
        /// songResponse, songFollowupDetails and otherDetails are bound by these exact names from
        /// the pitch grid columns.
        /// </summary>
        public ObservableCollection<string> songResponse
        {
            get
            {
                return _songResponse;
            }
            set
            {
                _songResponse = value;
            }
        }
        public ObservableCollection<string> songFollowupDetails
        {
            get
            {
                return _songFollowupDetails;
            }
            set
            {
                _songFollowupDetails = value;
            }
        }

        public ObservableCollection<string> otherDetails
        {
            get
            {
                return _otherDetails;
            }
            set
            {
                _otherDetails = value;
            }
        }

        public ObservableCollection<string> Recordings
        {
            get
            {
                return _recordings;
            }
            set
            {
                _recordings = value;
            }
        }
        public ObservableCollection<string> Copyrights
        {
            get
            {
                return _copyrights;
            }
            set
            {
                _copyrights = value;
            }
        }
        public ObservableCollection<string> Pros
        {
            get
            {
                return _pros;
            }
            set
            {
                _pros = value;
            }
        }




        public ObservableCollection<MusicFileData> _DisplayList;

        MainWindow _MainWin;

        List<string> _ScanDir;

        /// <summary>
        /// Loaded fires each time the page is navigated back into view; this flag keeps the dialog
        /// hosts and first-run checks from being set up twice.
        /// </summary>
        public bool HasLoaded = false;

        MusicFileData _SelectedSong;

        bool ShowingSelectionMode = false;
        private string lastSelectedFilter = "";
        /// <summary>
        /// Number of enabled songs currently shown, written by UpdateCounter.
        /// BtnAdvSearchApply_Click closes the search panel only when this is nonzero.
        /// </summary>
        private int _Searchcount = 0;
        /// <summary>
        /// Saved together with lastSelectedFilter so PerformSortingWithLastFilter can restore the
        /// Descending tick after the list is rebuilt.
        /// </summary>
        private bool isDescending = false;
        /// <summary>
        /// Player used only by the scan preview; the main player belongs to
        /// MainWindow.MusicPlayControl.
        /// </summary>
        private MediaPlayer _mediaPlayer = new MediaPlayer();
        private MusicApp.Converters.ZipConverter _zipConverter;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Starts true so the first TextChanged in a pitch name cell is ignored. It is set true
        /// again just before a suggestion is written into a cell, so that write does not reopen the
        /// popup. One flag is shared by every name cell in the grid.
        /// </summary>
        private bool _suppressPopup = true;

        /// <summary>
        /// Adds the host that ShowDialogMessage targets by the identifier "WinDialogHost2".
        /// DialogHost.Show with an identifier needs a loaded host of that name, so this must run
        /// before the first message; Page_Loaded calls it once.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost dh = new DialogHost();
                dh.Identifier = "WinDialogHost2";
                RootGrid.Children.Add(dh);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same as above for "WinDialogHost28", the host ShowDialogMessage2 uses for the
        /// Yes/No/Cancel save prompt.
        /// </summary>
        private void AddAndInitializeDialogHost1()
        {
            try
            {
                DialogHost dh = new DialogHost();
                dh.Identifier = "WinDialogHost28";
                RootGrid.Children.Add(dh);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Free-version check. It reloads config._Songs from the database; then, if no songs or
        /// more than 20 are enabled, it asks the user to pick. Example: 25 enabled songs open the
        /// picker, while exactly 20 do not. After the picker is accepted, the enabled flags are
        /// saved first, then the list is rebuilt and the scan runs.
        /// </summary>
        public async Task ShowSelectVersionSongsWindow()
        {
            try
            {
                var haspro = config.IsRegistered;
                int count = config._Songs.Count;
                if (!haspro && config._Songs.Count > 0)
                {
                    var musicFileslist = config._SqliteManager.GetDataFrommusictable();
                    config._Songs.Clear();
                    foreach (var song in musicFileslist) {
                        config._Songs.Add(song);
                    }
                    int selectedsongs = config._Songs.Count(i => i.IsEnabled == true);
                    if (selectedsongs == 0 || selectedsongs > 20)
                    {
                        _MainWin.GridShade.Visibility = Visibility.Visible;
                        FreeVersion.SelectLimitedSongs win = new FreeVersion.SelectLimitedSongs(false);
                        if(win.ShowDialog().Value == true)
                        {
                            await config.SaveIsEnabledStatusInDB();
                            await UpdateDisplaySongList();
                            await ScanForSongs();
                        }
                        _MainWin.GridShade.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Reloads the style lists into both the preview and search combos. ItemsSource is cleared
        /// first because assigning the same list instance again would not make the combo re-read
        /// it.
        /// </summary>
        public void RefreshGenre()
        {
            try
            {
                List<string> styleslist = Utility.Styles;
                if(styleslist.Count > 0)
                {
                    // InitializeAdvSearchComboboxes replaces CmbAdvStyle.ItemsSource right after
                    // this with a copy whose first entry is "Any".
                    CmbAdvStyle.Text = "Any";
                }
                CmbStyle.ItemsSource = null;
                CmbStyle.ItemsSource = styleslist;
                
                CmbAdvStyle.ItemsSource = null;
                CmbAdvStyle.ItemsSource = styleslist;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Marks the first displayed song whose FilePath equals the song the main player reports as
        /// playing, and makes it _SelectedSong so the Stop buttons act on it. Matching is by path,
        /// not SongId.
        /// </summary>
        private void SetPlayingStatusOfSong()
        {
            try
            {
                if (_DisplayList.Count > 0)
                {
                    MusicFileData playingSong = null;
                    if (_MainWin.MusicPlayControl._Songs.Count > 0)
                    {
                        playingSong = _MainWin.MusicPlayControl._Songs.FirstOrDefault(i => i.IsPlaying == 1);
                    }
                    foreach (var song in _DisplayList)
                    {
                        if(playingSong != null)
                        {
                            if(song.FilePath == playingSong.FilePath)
                            {
                                song.IsPlaying = 1;
                                _SelectedSong = song;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        //Scan Window
        public async Task ScanForSongs(bool useFileNameAsTitle = false,bool shouldShowMsgAtClose = true)
        {
            // A valid app database opens the database-based scan window; otherwise the folder scan
            // runs over every configured scan folder. useFileNameAsTitle only reaches the folder
            // scan. Both windows are modal, so the counter is updated after they close.
            try
            {
                _ScanDir = new List<string>();
                _ScanDir.AddRange(config.ScanFolderPath.Select(i => i.DirectoryName));
                if(CheckIfThereIsLocalSongsDB()){
                    var win = new ScanMusicDbWin(shouldShowMsgAtClose)
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    win.ShowDialog();

                }
                else
                {
                    var win = new ScanMusicWin(_ScanDir, true, useFileNameAsTitle)
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    win.ShowDialog();
                }
                UpdateCounter();
            }
            catch (Exception e)
            {
            }
        }
        internal void ResetUI()
        {
            try
            {
                BtnPreviewPaneHide_Click(null, null);
                
            }
            catch (Exception)
            {
            }
        }
        //check if the local songs database exists and is valid
        private bool CheckIfThereIsLocalSongsDB()
        {
            // False when the database file is missing, when the validity check fails, or when it
            // throws.
            bool result = false;
            try
            {
                if(File.Exists(AppInfo.AppDbFilePath))
                {
                    result = config._SqliteManager.CheckIfValidDatabase();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        public SongView()
        {
            // IntitializeSettings is async and not awaited. Everything up to its GetPitchesDetails
            // await runs inside the constructor, and the pitch grid is filled later.
            InitializeComponent();
            IntitializeSettings();
        }

        private async Task IntitializeSettings()
        {
            try
            {
                // The grid combo boxes bind to DataContext.<list> on the Page, so the page must be
                // its own DataContext.
                this.DataContext = this;
                _DisplayList = new ObservableCollection<MusicFileData>();
                _Albums = new ObservableCollection<string>();
                _styles = new ObservableCollection<string>(Utility.Styles);
                _tempos = new ObservableCollection<string>(Utility.Tempos);
                _ratings = new ObservableCollection<string>(Utility.Ratingsinnumber);
                // Only the first four completion statuses are offered in the table and the preview
                // pane; the later entries exist only as advanced-search filters.
                _complates = new ObservableCollection<string>(Utility.SongCompletedStatus.Take(4).ToList());
                _songResponse = new ObservableCollection<string>(Utility.songResponse);
                _songFollowupDetails = new ObservableCollection<string>(Utility.songFollowupDetails);
                _otherDetails = new ObservableCollection<string>(Utility.otherDetails);
                _recordings = new ObservableCollection<string>(Utility.RecordStatus);
                _copyrights = new ObservableCollection<string>(Utility.CopyrightStatus);
                _pros = new ObservableCollection<string>(Utility.RegisteredWithProStatus);
                _Albumslist = new AlbumInfo();
                _MainWin = Application.Current.MainWindow as MainWindow;
                UpdateListView(config._CurrentView);
                PreviewSongDetails.Visibility = Visibility.Collapsed;
                GridActionBar.Visibility = Visibility.Collapsed;
                InitializeComboboxes();
                InitializeAdvSearchComboboxes();
                ShowProVersionUIIfNotRegistered();
                // All three song views share one collection, so filling _DisplayList updates the
                // tiles, the lyrics list and the table together until a sort handler rebinds one
                // of them.
                ListThumbnails.ItemsSource = _DisplayList;
                ListDetails.ItemsSource = _DisplayList;
                TableDetails.ItemsSource = _DisplayList;
                pitchesDetails.ItemsSource = await config._SqliteManager.GetPitchesDetails();
            }
            catch (Exception)
            {
            }
        }

        private void ShowProVersionUIIfNotRegistered()
        {
            try
            {
                if (config.IsRegistered)
                {
                    scanPanel.Visibility = Visibility.Visible;
                    CoWritersGrid.Visibility = Visibility.Visible;
                    CoWritersText.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }

        private void InitializeAdvSearchComboboxes()
        {
            try
            {
                RefreshGenre();
                List<string> styles = Utility.Styles.ToList();
                styles[0] = "Any";
                List<string> tempos = Utility.Tempos.ToList();
                tempos[0] = "Any";
                List<string> moods = Utility.Moods.ToList();
                moods[0] = "Any";
                List<string> completeStatus = Utility.SongCompletedStatus.ToList();
                completeStatus[0] = "Any";
                List<string> recordStatus = Utility.RecordStatus.ToList();
                recordStatus[0] = "Any";
                List<string> copyrightStatus = Utility.CopyrightStatus.ToList();
                copyrightStatus.Insert(0, "Any");
                List<string> proStatus = Utility.RegisteredWithProStatus.ToList();
                proStatus.Insert(0, "Any");
                CmbAdvStyle.ItemsSource = styles;
                RatingAdvStyle.Value = 0;
                CmbAdvTempo.ItemsSource = tempos;
                CmbAdvMood1.ItemsSource = moods;
                // Both mood filters share one list, and either filter matches a song's Mood1 or
                // Mood2.
                CmbAdvMood2.ItemsSource = moods;
                CmbAdvCompleteStatus.ItemsSource = completeStatus;
                CmbAdvRecordStatus.ItemsSource = recordStatus;
                CmbAdvCopyrightStatus.ItemsSource = copyrightStatus;
                CmbAdvRegProStatus.ItemsSource = proStatus;
                CmbAdvStyle.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Preview pane combos use the Utility lists unchanged, so a combo's SelectedIndex equals
        /// the stored index. ShowSongDetails and BtnPreviewPaneSaveHide_Click rely on this, except
        /// for Rating, which goes through GetRatingValue in both directions.
        /// </summary>
        private void InitializeComboboxes()
        {
            try
            {
                RefreshGenre();
                CmbRating.ItemsSource = Utility.Ratings;
                CmbTempo.ItemsSource = Utility.Tempos;
                CmbMood1.ItemsSource = Utility.Moods;
                CmbMood2.ItemsSource = Utility.Moods;
                CmbCompleteStatus.ItemsSource = Utility.SongCompletedStatus.Take(4).ToList();
                CmbRecordStatus.ItemsSource = Utility.RecordStatus;
                CmbCopyrightStatus.ItemsSource = Utility.CopyrightStatus;
                CmbRegProStatus.ItemsSource = Utility.RegisteredWithProStatus;
                CmbAlbums.ItemsSource = _Albums;
                // Subscribed once here; calling this method again would attach the handler a
                // second time.
                CmbAlbums.SelectionChanged += CmbAlbums_SelectionChanged;
                tabledropdown();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reassigns the instances created in IntitializeSettings. No notification is raised, so
        /// this does not refresh cells that are already bound.
        /// </summary>
        private void tabledropdown()
        {
            try
            {
                Styles = _styles;
                Tempos = _tempos;
                Ratings = _ratings;
                Complates = _complates;
                Recordings = _recordings;
                Copyrights = _copyrights;
                songResponse = _songResponse;
                songFollowupDetails = _songFollowupDetails;
                otherDetails = _otherDetails;
                Pros = _pros;
            }
            catch (Exception)
            {
            }
        }

        private void CmbAlbums_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the album titles in place, so CmbAlbums, which is bound to this same
        /// collection, updates through the ObservableCollection events.
        /// </summary>
        public void RefreshAlbumList()
        {
            try
            {
                _Albums.Clear();
                if (albumManager.Albums.Count > 0)
                {
                    foreach (AlbumInfo album in albumManager.Albums)
                    {
                        _Albums.Add(album.AlbumTitle);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works in two modes. With isAlbumSongLoad and a non-empty id list, it shows the enabled
        /// database rows in that album, sorted by numeric name first. Otherwise it starts from the
        /// enabled songs in config._Songs and finishes by reloading and re-sorting. Each shown song
        /// also has its version flag written to the database, one update per song.
        /// </summary>
        public async Task UpdateDisplaySongList(bool isAlbumSongLoad = false, List<int> selectedAlbumsong = null)
        {
            try
            {
                IEnumerable<MusicFileData> songs = null;
                IEnumerable<VersionData> versionSongs = null;
                List<MusicFileData> allSongs = config._SqliteManager.GetDataFrommusictable();
                if (isAlbumSongLoad && selectedAlbumsong != null && selectedAlbumsong.Count > 0)
                {
                    // Names that parse as integers sort numerically, and everything else follows
                    // by text. Example: "10", "2", "Intro" come out as 2, 10, Intro.
                    songs = allSongs.Where(x => x.IsEnabled && selectedAlbumsong.Contains(x.SongId))
                                    .OrderBy(x => int.TryParse(x.FileName, out int number) ? number : int.MaxValue)
                                    .ThenBy(x => x.FileName)
                                    .ToList();
                }
                else
                {
                    songs = config._Songs.Where(x => x.IsEnabled);
                }
                // Versions are loaded once per refresh, so the per-song check below runs in
                // memory.
                versionSongs = config._SqliteManager.GetAllVersionmusictable();
                _DisplayList.Clear();
                if (songs.Any())
                {
                    foreach (var item in songs)
                    {
                        // The album flag is recomputed only for saved songs (SongId > 0) and only
                        // when at least one album exists; otherwise the loaded value stays.
                        if (item.SongId > 0 && albumManager.Albums.Count > 0)
                        {
                            item.AssociatedWithAlbum = albumManager.Albums.Any(i => i.TaggedSongs.Contains(item.SongId));
                        }
                        bool hasVersions = versionSongs != null && versionSongs.Any(x => x.MusicID == item.SongId);
                        config._SqliteManager.UpdateOnlyAssociatedWithVersion(item, hasVersions);
                        _DisplayList.Add(item);
                    }
                }
                await UpdateCounter();
                // The normal path returns here because ShowAllSongs refills the list from
                // config._Songs and PerformSortingWithLastFilter rebinds the views itself. Only
                // the album path needs the explicit rebinding below.
                if (!isAlbumSongLoad)
                {
                    await ShowAllSongs();
                    PerformSortingWithLastFilter();
                    return;
                }
                ListThumbnails.ItemsSource = _DisplayList;
                ListDetails.ItemsSource = _DisplayList;
                TableDetails.ItemsSource = _DisplayList;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on every navigation to this page. The view choice and the pro-only controls are
        /// refreshed each time; the dialog hosts, the free-version check and the initial sort by
        /// name happen only on the first load.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPlayingStatusOfSong();
                ShowProVersionUIIfNotRegistered();
                if (config._redirectTopitches)
                {
                    UpdateListView(SongViewOptions.pitchesView);
                }
                else
                {
                    UpdateListView(SongViewOptions.TilesView);
                }
                if (!HasLoaded)
                {
                    HasLoaded = true;
                    // Not awaited. Its picker is a modal window rather than a DialogHost, so it
                    // does not need the hosts added below.
                    ShowSelectVersionSongsWindow();
                    AddAndInitializeDialogHost();
                    AddAndInitializeDialogHost1();
                    UpdateCounter();
                    ShowAllSongs();
                    // Forces the name sort on first load, which also records "SongName" as the
                    // last filter.
                    MenuSongName_Click(sender, e);
                }
            }
            catch (Exception)
            {
            }
        }
      

        //UI Events
        #region UI Events
        private void DataThumbView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void DataThumbView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void Null_Handler(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // Marking the request handled stops the enclosing ScrollViewer from jumping to the
                // element that asked to be brought into view.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
        private void treeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Swallows the left and right arrows so they do not act on the tree.
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        private void GridViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        private void ListThumbnails_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        

        private void ImgSearchLocation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
      
        
        private void DtPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        
        //Clear file details from lists
        public void ClearList()
        {
            // Clears both the visible list and config._Songs, which other views also read.
            if (_DisplayList != null)
            {
                _DisplayList.Clear();
            }
            if (config._Songs != null)
            {
                config._Songs.Clear();
            }
        }
      
        public void ToggleFilterSection() { }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
        }
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
        }
        
        private void ChkHideDetails_Click(object sender, RoutedEventArgs e)
        {

        }
      
        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        { 
            try
            {
                if (GridAdvancedSearch.Visibility == Visibility.Visible)
                {
                    GridAdvancedSearch.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridAdvancedSearch.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnLyrics_Click(object sender, RoutedEventArgs e)
        {

        }
        
        private void BtnCircle_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// rescan
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReScan_Click(object sender, RoutedEventArgs e)
        {
            // ScanForSongs handles its own exceptions and is started without await.
            try
            {
                 ScanForSongs();
            }
            catch (Exception)
            {
            }
        }
        private async void BtnEditSongDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.ClearTmpFolder();
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData selectedItem = selectedButton.DataContext as MusicFileData;
                        if (selectedItem != null)
                        {
                            // The database row is found by FileName, and its SongId is copied onto
                            // the displayed item so the editor gets the stored id. With duplicate
                            // names the first row wins; with no match, dbsong is null and the
                            // exception handler ends the click before any window opens.
                            var dbsong = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.FileName == selectedItem.FileName);
                            int id = dbsong.SongId;
                            selectedItem.SongId = id;
                            EditSongDetailsWinSession win = new EditSongDetailsWinSession(selectedItem)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            // The editor can ask for the pitches view by raising "LoadPitches".
                            win.SongViewOptionsChanged += UpdateSongViewOptions;
                            win.ShowDialog();
                            // After the modal editor closes, the edited song is reselected and
                            // scrolled into view in whichever list is active.
                            if(config._CurrentView == SongViewOptions.TilesView)
                            {
                                ListThumbnails.SelectedItem = selectedItem;
                                ListThumbnails.ScrollIntoView(selectedItem);
                            }
                            else if (config._CurrentView == SongViewOptions.LyricsView)
                            {
                                ListDetails.SelectedItem = selectedItem;
                                ListDetails.ScrollIntoView(selectedItem);
                            }
                            else if (config._CurrentView == SongViewOptions.TableView)
                            {
                                TableDetails.SelectedItem = selectedItem;
                                TableDetails.ScrollIntoView(selectedItem);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateSongViewOptions(string newOption)
        {
            if (newOption == "LoadPitches")
            {
                UpdateListView(SongViewOptions.pitchesView);
            }

        }

        public async Task RefreshContent()
        {
            // PerformSortingWithLastFilter is async void and is not awaited, so both sorts run;
            // the awaited PerformSorting applies the menu state as it is at that point.
            PerformSortingWithLastFilter();
            await PerformSorting();
        }

        private void BtnSongDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Album titles are refreshed so the preview's album combo shows albums created
                // since it was last opened.
                RefreshAlbumList();
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData selectedItem = selectedButton.DataContext as MusicFileData;
                        if (selectedItem != null)
                        {
                            // ShowPlayerOutWindow creates a window only when
                            // config.sidePreviewpopup is null, and otherwise just brings the old
                            // one forward. The open preview is therefore closed first, so the
                            // newly chosen song is shown.
                            if(config.sidePreviewpopup != null)
                            {
                                config.sidePreviewpopup.btnClose_Click(sender, e);
                            }
                            ShowPlayerOutWindow(selectedItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click can land on any element inside a cell, so the code walks up the visual
            // tree to the cell.
            var source = e.OriginalSource as DependencyObject;

            while (source != null && !(source is DataGridCell))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            var cell = source as DataGridCell;
            // Only the column currently displayed first opens the preview. DisplayIndex follows
            // column reordering, so moving a column changes which one responds.
            if (cell != null && cell.Column.DisplayIndex == 0)
            {
                var row = FindVisualParent2<DataGridRow>(cell);
                if (row != null)
                {
                    MusicFileData selectedItem = row.DataContext as MusicFileData;
                    if (selectedItem != null)
                    {
                        if (config.sidePreviewpopup != null)
                        {
                            config.sidePreviewpopup.btnClose_Click(sender, e);
                        }
                        ShowPlayerOutWindow(selectedItem);
                    }
                }
            }
        }

        private T FindVisualParent2<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                var temp = obj as T;
                if (temp != null)
                    return temp;

                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        public void ShowPlayerOutWindow(MusicFileData song)
        {
            // config.songid is recorded only when a new preview window is created, not when an
            // existing one is brought forward.
            config.lyricstab = true;
            if (config.sidePreviewpopup == null)
            {
                config.songid = song.SongId;
                SidePreviewpopup win = new SidePreviewpopup(song);
                config.sidePreviewpopup = win;
                win.Show();
            }
            else
            {
                config.sidePreviewpopup.BringToFront();
            }
        }

        public void ShowSongDetails(MusicFileData song)
        {
            try
            {
                _SelectedSong = song;
                PTxtSongTitle.Text = song.FileName;
                // A style not found in Utility.Styles is displayed as "Blank" rather than leaving
                // the combo empty.
                bool styleExists = Utility.Styles.Contains(song.Style);
                CmbStyle.Text = styleExists ? song.Style :"Blank" ;
                CmbTempo.SelectedIndex = song.Tempo;
                CmbMood1.SelectedIndex = song.Mood1;
                CmbMood2.SelectedIndex = song.Mood2;

                // Stored ratings are values, not indexes. GetRatingValue converts the value to the
                // combo position, and BtnPreviewPaneSaveHide_Click converts it back.
                CmbRating.SelectedIndex = Utility.GetRatingValue(song.Rating);

                CmbCompleteStatus.SelectedIndex = song.CompletedStatus;
                CmbRecordStatus.SelectedIndex = song.RecordingStatus;
                CmbCopyrightStatus.SelectedIndex = song.CopyrightStatus;
                CmbRecordStatus.SelectedIndex = song.RecordingStatus;
                CmbRegProStatus.SelectedIndex = song.RegisteredWithPro;
                PTxtComments.Text = song.Comments;
                PreviewSongDetails.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }
        private void BtnClosePreviewPane_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PreviewSongDetails.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        private async void BtnPreviewPaneHide_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with Yes (save and close), No (close) or Cancel (leave the pane
            // open); false comes back when it cannot be shown, and closes. This needs the
            // "WinDialogHost28" host. ResetUI calls this with null arguments, so the prompt appears
            // there too.
            string message = "Want to save your changes?";
            object choice = await ShowDialogMessage2(new YesNoCancelMsgBox("Save Changes", message,true,true,false,false));
            if (choice is bool confirmed)
            {
                if (!confirmed)
                {
                    BtnClosePreviewPane_Click(sender, e);
                }
            }
            else if (choice is MessageBoxResult choice1)
            {
                if(choice1 == MessageBoxResult.Yes)
                {
                    BtnPreviewPaneSaveHide_Click(sender, e);
                }
                else if (choice1 == MessageBoxResult.No) {
                    
                    BtnClosePreviewPane_Click(sender, e);
                }
            }
        }
        private void BtnPLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(_SelectedSong != null)
                {
                    var win = new EditSongDetailsWin(_SelectedSong, true)
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }
        public async void BtnAddRecordSong_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.ClearTmpFolder();
                AddNewSongWave win = new AddNewSongWave();
                win.Owner = _MainWin;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The free limit counts database rows; at 20 or more, no song can be added.
                int count = config._SqliteManager.GetDataFrommusictable().Count();
                if (!config.IsRegistered && count >= 20)
                {
                    TrialExpiredWarningWin twin = new TrialExpiredWarningWin(false, IsSongLimit: true);
                    twin.ShowDialog();
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (win.ShowDialog().Value == true)
                    {
                        if (win.hasValidSongFile)
                        {
                            // The upload runs only after the dialog is accepted with a usable
                            // audio file, and it is started without await.
                            if (cloudManager.cloudDrive == null)
                                await cloudManager.InitializeDrive();
                            cloudManager.ValidateAndUploadSongs(false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the drive client from the connected cloud option; with none, it returns false
        /// without doing anything. Otherwise it authenticates, downloads, then uploads, in that
        /// order, and returns true only if all three finish.
        /// </summary>
        public async Task<bool> PrepareCloudDriveToUploadNewSong() {
            bool res = false;
            try
            {
                var songs = config._Songs;
                ICloudDrive _DriveManager = null;
                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    _DriveManager = new GoogleDriveManager();
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    _DriveManager = new DropBoxManager();
                }
                else
                {
                    _DriveManager = null;
                }
                if (_DriveManager != null)
                {
                    // Dispatcher.Invoke returns the Task from the async lambda, so awaiting it
                    // waits for the whole download and upload sequence, not just the start of the
                    // lambda.
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        UploadSongView mv = new UploadSongView(songs, _DriveManager);
                        await _DriveManager.AuthenticateDrive();
                        await mv.StartDownload();
                        await mv.StartUpload();
                        res = true;
                    });
                }
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns true when already registered, or when the user completes both the purchase
        /// window and the activation window with a positive result; closing either returns false.
        /// </summary>
        private bool ShowBuyLicenseNag()
        {
            bool retFlag = false;
            try
            {
                if (!config.IsRegistered)
                {
                    var winnag = new BuyLicenseWin();
                    if (winnag.ShowDialog().Value)
                    {
                        var winlic = new ActivationWin();
                        if (winlic.ShowDialog().Value)
                        {
                            retFlag = true;
                        }
                    }
                }
                else
                {
                    retFlag = true;
                }
            }
            catch (Exception)
            {
            }
            return retFlag;
        }
        /// <summary>
        /// Unregistered with fewer than 20 free songs: opens activation and returns true. At 20 or
        /// more: shows ActivateNowWin and returns false. Registered: returns true.
        /// </summary>
        private bool ShowFreewareNags()
        {
            bool retFlag = false;
            try
            {
                if (!config.IsRegistered)
                {
                    if (config.FreeSongCount < 20)
                    {
                        //only activate
                        retFlag = true;
                        _MainWin.BtnActivateLicense_Click(null, null);
                    }
                    else
                    {
                        var activatenow = new ActivateNowWin();
                        activatenow.ShowDialog();

                    }
                }
                else
                {
                    retFlag = true;
                }
            }
            catch (Exception)
            {
            }
            return retFlag;
        }
        private async void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData selectedItem = selectedButton.DataContext as MusicFileData;

                        if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.FilePath))
                        {
                            //is downloaded already
                            if (!string.IsNullOrEmpty(selectedItem.FilePath) && File.Exists(selectedItem.FilePath))
                            {
                                //open the folder
                                Utility.BrowseFileAndSelect(selectedItem.FilePath);
                            }
                        }
                        else
                        {
                            string message = "No audio file!";
                            await ShowDialogMessage(new YesNoMsgBox("SongwritersdB", message,false,false,false,false,false,false));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order of steps: remember the path, close playback, confirm, then delete the database
        /// rows (song, then each version), the cloud copy and finally the local file and in-memory
        /// lists. A song with no local file is removed from the drive by its cloud file id.
        /// </summary>
        private async void BtnDeleteFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData song = selectedButton.DataContext as MusicFileData;
                        if (song != null)
                        {
                            // Must be set before PrepareCloudDriveTodeleteSong runs, because that
                            // method reads this field instead of taking a parameter.
                            deletepath = song.FilePath;
                            // Playback is closed before the confirmation is shown, even if the
                            // user then cancels.
                            _MainWin.MusicPlayControl.Closesong(sender, e);

                            List<MusicFileData> songslist = new List<MusicFileData>();
                            songslist.Add(song);
                            List<VersionData> songDetails = config._SqliteManager.GetDataFromVersionmusictable(song.SongId);

                            var hasVersionSongs = false;
                            if (songDetails.Count > 0)
                            {
                                hasVersionSongs = true;
                            }
                            DeleteSongWin dsWin = new DeleteSongWin(songslist, hasVersionSongs);
                            bool? dialogResult = dsWin.ShowDialog();
                            // A dialog closed without a result counts as No.
                            bool deleteSong = dialogResult.GetValueOrDefault();
                            if (deleteSong)
                            {

                                await config._SqliteManager.DeleteSongDetailsAsync(song.SongId);
                                foreach (var version in songDetails)
                                {
                                    await config._SqliteManager.DeleteVersionSongDetailsAsync(version.VersionSongId);
                                }

                                if (song.FilePath == null || song.FilePath == string.Empty)
                                {
                                    if (song.CloudFileId != null){
                                        GoogleDriveManager driveManager = new GoogleDriveManager();
                                        await driveManager.DeleteFile(song.CloudFileId);
                                    }
                                }
                                await PrepareCloudDriveTodeleteSong();
                                await DeleteSong(song);
                                PerformSortingWithLastFilter();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Untags the song from every album and removes it from the in-memory lists. For a song
        /// with a local path, the file is sent to the Recycle Bin only after config.RemoveFileData
        /// succeeds, and only then does the method return true. A song without a path always
        /// returns false.
        /// </summary>
        private async Task<bool> DeleteSong(MusicFileData song)
        {
            bool retResult = false;
            try
            {
                if (!string.IsNullOrEmpty(song.FilePath))
                {
                    albumManager.UntagSongFromAllAlbums(song);
                    //now remove file first from album then from local list final delete file
                    if (config.RemoveFileData(song))
                    {
                        // SendToRecycleBin keeps the file recoverable; OnlyErrorDialogs shows the
                        // Windows error dialog only if the delete fails.
                        if (File.Exists(song.FilePath))
                        {
                            //actually delete the file here
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(song.FilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }
                        retResult = true;
                    }
                }
                else
                {
                    albumManager.UntagSongFromAllAlbums(song);
                    config.RemoveFileData(song);
                }

            }
            catch (Exception)
            {
            }
            return retResult;
        }

        /// <summary>
        /// Deletes the cloud copy matching deletepath on the connected drive. Returns false when no
        /// drive is connected or when any step throws.
        /// </summary>
        public async Task<bool> PrepareCloudDriveTodeleteSong()
        {
            bool res = false;
            try
            {
                ICloudDrive _DriveManager = null;

                if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    _DriveManager = new GoogleDriveManager();
                }
                else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    _DriveManager = new DropBoxManager();
                }
                else
                {
                    _DriveManager = null;
                }
                if (_DriveManager != null)
                {
                    UploadSongView DeleteSongView = new UploadSongView(config._Songs, _DriveManager);
                    await _DriveManager.AuthenticateDrive();
                    await DeleteSongView.Deletesongincloud(deletepath.ToString()); // delete song from cloud
                    res = true;
                }
            }
            catch (Exception)
            {
            }
            return res;
        }

        //dialog host popup
        private void ClosedDialogHandler(object sender, DialogOpenedEventArgs eventArgs)
        {

        }
        private void TxtSearchSong_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TxtAdvSearchSong uses this handler too, but the clear button follows only
            // TxtSearchSong.Text.
            try
            {
                if (!string.IsNullOrEmpty(TxtSearchSong.Text))
                {
                    BtnClearSearch.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnClearSearch.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores every enabled song from config._Songs in its stored order; the current
                // sort is not reapplied.
                TxtSearchSong.Text = "";
                var songs = config._Songs.Where(x => x.IsEnabled);
                if (songs != null) {
                    _DisplayList.Clear();
                    foreach (var song in songs)
                    {
                        _DisplayList.Add(song);
                    }
                }
                
                    

                UpdateCounter();
                BtnClearSearch.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        
        private void BtnTilesView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateListView(SongViewOptions.TilesView);
            }
            catch (Exception)
            {
            }
        }
        private void BtnListView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateListView(SongViewOptions.LyricsView);
            }
            catch (Exception)
            {
            }
        }
        private void BtnTableViewView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateListView(SongViewOptions.TableView);
            }
            catch (Exception)
            {
            }
        }

        private void BtnPitchesView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateListView(SongViewOptions.pitchesView);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Switches which of the four views is visible and records the choice in
        /// config._CurrentView. The active button gets the dark border (#FF748694) and the rest the
        /// light one (#FFDEDEDE). The pitches view hides the status bar and reloads pitch rows from
        /// the database each time it is shown. Outside the tiles view, scanPanel is Hidden rather
        /// than Collapsed, so it keeps its space in the status bar.
        /// </summary>
        public async Task UpdateListView(SongViewOptions data)
        {
            try
            {
                if (data == SongViewOptions.TilesView)
                {
                    config._CurrentView = SongViewOptions.TilesView;
                    BtnTilesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF748694");
                    BtnListView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtnTableView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtlPitchesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    ListThumbnails.Visibility = Visibility.Visible;
                    ListDetails.Visibility = Visibility.Collapsed;
                    ChkOnlyLyrics.Visibility = Visibility.Collapsed;
                    TableDetails.Visibility = Visibility.Collapsed;
                    pitchesDetails.Visibility = Visibility.Collapsed;
                    pitchesDetailsGrid.Visibility = Visibility.Collapsed;
                    statusBar.Visibility = Visibility.Visible;
                    scanPanel.Visibility = Visibility.Visible;


                }
                else if (data == SongViewOptions.LyricsView)
                {
                    config._CurrentView = SongViewOptions.LyricsView;
                    BtnListView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF748694");
                    BtnTilesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtnTableView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtlPitchesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    ListThumbnails.Visibility = Visibility.Collapsed;
                    TableDetails.Visibility = Visibility.Collapsed;
                    ListDetails.Visibility = Visibility.Visible;
                    ChkOnlyLyrics.Visibility = Visibility.Visible;
                    pitchesDetails.Visibility = Visibility.Collapsed;
                    pitchesDetailsGrid.Visibility = Visibility.Collapsed;
                    statusBar.Visibility = Visibility.Visible;
                    scanPanel.Visibility = Visibility.Hidden;
                }
                else if (data == SongViewOptions.TableView)
                {
                    config._CurrentView = SongViewOptions.TableView;
                    BtnTableView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF748694");
                    BtnListView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtnTilesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtlPitchesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    ListThumbnails.Visibility = Visibility.Collapsed;
                    ListDetails.Visibility = Visibility.Collapsed;
                    ChkOnlyLyrics.Visibility = Visibility.Collapsed;
                    TableDetails.Visibility = Visibility.Visible;
                    pitchesDetails.Visibility = Visibility.Collapsed;
                    pitchesDetailsGrid.Visibility = Visibility.Collapsed;
                    statusBar.Visibility = Visibility.Visible;
                    scanPanel.Visibility = Visibility.Hidden;
                }
                else if (data == SongViewOptions.pitchesView)
                {
                    BtlPitchesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF748694");
                    BtnTilesView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtnListView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    BtnTableView.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDEDEDE");
                    config._CurrentView = SongViewOptions.pitchesView;
                    ListThumbnails.Visibility = Visibility.Collapsed;
                    ListDetails.Visibility = Visibility.Collapsed;
                    ChkOnlyLyrics.Visibility = Visibility.Collapsed;
                    TableDetails.Visibility = Visibility.Collapsed;
                    pitchesDetails.Visibility = Visibility.Visible;
                    pitchesDetailsGrid.Visibility = Visibility.Visible;
                    statusBar.Visibility = Visibility.Collapsed;
                    scanPanel.Visibility = Visibility.Hidden;
                    pitchesDetails.ItemsSource = await config._SqliteManager.GetPitchesDetails();
                }
                // Every switch reapplies the lyrics-only flag, re-sorts with the saved filter,
                // then clears the advanced search. The null sender keeps BtnResetAdvSearch_Click
                // from reloading the list.
                ChkOnlyLyrics_Click(null, null);
                PerformSortingWithLastFilter();
                BtnResetAdvSearch_Click(null, null);
            }
            catch (Exception)
            {
            }
        }
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_MainWin != null)
                {
                    _MainWin?.SwitchToView(NavOptions.SettingsView);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Called with null arguments from UpdateListView, so it reads the checkbox directly.
        /// HideTitle is set only on enabled displayed songs.
        /// </summary>
        private void ChkOnlyLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var songs = _DisplayList.Where(x => x.IsEnabled);
                
                if (songs != null)
                {
                    
                    foreach (var song in songs)
                    {
                        if (ChkOnlyLyrics.IsChecked == true)
                        {
                            song.HideTitle = 1;
                        }
                        else
                        {
                            song.HideTitle = 0;
                        }
                    }
                        
                }
                
            }
            catch (Exception)
            {
            }
        }
        private void BtnUnTagAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(_SelectedSong != null)
                {
                    var win = new TagAlbumsWin()
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }
        private void btnAdvSearchClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The main and advanced search boxes are copied into each other when the panel
                // opens and closes, so both hold the same text.
                TxtSearchSong.Text = TxtAdvSearchSong.Text;
                GridAdvancedSearch.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        private void BtnAdvancedSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TxtAdvSearchSong.Text = TxtSearchSong.Text;
                GridAdvancedSearch.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Filters config._Songs with the advanced-search settings. When search text is given it is
        /// a hard gate: the song must match in at least one ticked field. Co-writer text and
        /// sessions found for that name can only include a song. Every other criterion set away
        /// from "Any" must match, or the song is excluded. A song for which no criterion matched is
        /// left out.
        /// </summary>
        private void BtnAdvSearchApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string searchText = TxtAdvSearchSong.Text.ToLower();
                string cowriters = txtCowriters.Text.ToLower();
                // Sessions recorded under the co-writer name. Any song with a matching session
                // passes even if its Cowriters text does not contain the name.
                List<SessionDetails> sessionDetails = config._SqliteManager.SessionDetailsByName(cowriters);

                // Deferred query: the predicate runs only when it is enumerated below, after
                // _DisplayList has been cleared.
                var filteredSongs = config._Songs.Where(i =>
                {
                    bool shouldShow = false;
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        //song title is empty do not filter that song
                        if (string.IsNullOrEmpty(i.FileName))
                        {
                            return false;
                        }
                        if (ChkSearchTitle.IsChecked == true && i.FileName.ToLower().Contains(searchText))
                        {
                            shouldShow = true;
                        }
                        if (ChkSearchComments.IsChecked == true && !string.IsNullOrEmpty(i.Comments) && i.Comments.ToLower().Contains(searchText))
                        {
                            shouldShow = true;
                        }
                        if (ChkSearchLyrics.IsChecked == true && !string.IsNullOrEmpty(i.Lyrics) && i.Lyrics.ToLower().Contains(searchText))
                        {
                            shouldShow = true;
                        }
                        if (!shouldShow)
                        {
                            return shouldShow;
                        }
                    }
                    if (!string.IsNullOrEmpty(cowriters) && !string.IsNullOrEmpty(i.Cowriters) && i.Cowriters.ToLower().Contains(cowriters))
                    {
                        shouldShow = true;
                    }
                    if (sessionDetails != null)
                    {
                        foreach (var session in sessionDetails)
                        {
                            if (session.MusicId == i.SongId)
                            {
                                shouldShow = true;
                            }
                        }
                    }
                    if (CmbAdvStyle.SelectedIndex > 0)
                    {
                        // Style is compared as exact text, case included.
                        if (i.Style== CmbAdvStyle.Text)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvTempo.SelectedIndex > 0)
                    {
                        if (Utility.GetTempoIndex(CmbAdvTempo.Text) == i.Tempo)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvMood1.SelectedIndex > 0)
                    {
                        int moodindex = Utility.GetMoodIndex(CmbAdvMood1.Text);
                        // Mood filters match either mood slot. Example: a song with Mood1 = 3 and
                        // Mood2 = 5 passes a mood filter whose index is 5.
                        if (moodindex == i.Mood1 || moodindex == i.Mood2)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvMood2.SelectedIndex > 0)
                    {
                        int moodindex = Utility.GetMoodIndex(CmbAdvMood2.Text);
                        if (moodindex == i.Mood1 || moodindex == i.Mood2)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (RatingAdvStyle.Value > 0)
                    {
                        // The star count must equal the stored Rating exactly; there is no
                        // minimum-rating match.
                        if (RatingAdvStyle.Value == i.Rating)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvCompleteStatus.SelectedIndex > 0)
                    {
                        int completeSongindex = Utility.GetCompleteStatusIndex(CmbAdvCompleteStatus.Text);
                        // Three entries are groups rather than single statuses. "Title only" means
                        // no Status flag, no file and no lyrics; "Music Or Lyrics" means
                        // CompletedStatus 1 or 2; "All incomplete" means CompletedStatus 0. Any
                        // other choice compares its index with CompletedStatus.
                        if (completeSongindex == Utility.GetCompleteStatusIndex("Title only"))
                        {
                            if (!i.Status && string.IsNullOrEmpty(i.FilePath) && string.IsNullOrEmpty(i.Lyrics))
                            {
                                shouldShow = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (completeSongindex == Utility.GetCompleteStatusIndex("Music Or Lyrics"))
                        {
                            if (i.CompletedStatus == 1 || i.CompletedStatus == 2)
                            {
                                shouldShow = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (completeSongindex == Utility.GetCompleteStatusIndex("All incomplete"))
                        {
                            if (i.CompletedStatus == 0)
                            {
                                shouldShow = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (completeSongindex == i.CompletedStatus)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;

                        }
                    }
                    if (CmbAdvRecordStatus.SelectedIndex > 0)
                    {
                        if (Utility.GetRecordStatusIndex(CmbAdvRecordStatus.Text) == i.RecordingStatus)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvCopyrightStatus.SelectedIndex > 0)
                    {
                        // The choice is converted from its text, because this combo has "Any"
                        // inserted in front of the Utility entries.
                        if (Utility.GetCopyrightStatusIndex(CmbAdvCopyrightStatus.Text) == i.CopyrightStatus)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (CmbAdvRegProStatus.SelectedIndex > 0)
                    {
                        if (Utility.GetRegisteredWithProStatusIndex(CmbAdvRegProStatus.Text) == i.RegisteredWithPro)
                        {
                            shouldShow = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return shouldShow;
                });
                _DisplayList.Clear();
                if (filteredSongs != null)
                {
                    // Only enabled songs are shown, one entry per SongId. If config._Songs holds
                    // the same id twice, the first is kept.
                    foreach (var song in filteredSongs.Where(x => x.IsEnabled).GroupBy(x => x.SongId).Select(g => g.First()).ToList())
                    {
                        _DisplayList.Add(song);
                    }
                }

                UpdateCounter();
                // With no results the panel stays open so the filters can be changed.
                if (_Searchcount != 0)
                {
                    btnAdvSearchClose_Click(sender, e);
                }

            }
            catch (Exception) { }
        }

        public void BtnResetAdvSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns every filter to "Any" or its default, clears both search boxes, ticks
                // only the Title field, and sorts by name.
                CmbAdvStyle.SelectedIndex = 0;
                CmbAdvTempo.SelectedIndex = 0;
                CmbAdvMood1.SelectedIndex = 0;
                CmbAdvMood2.SelectedIndex = 0;
                RatingAdvStyle.Value = 0;
                CmbAdvCompleteStatus.SelectedIndex = 0;
                CmbAdvCopyrightStatus.SelectedIndex = 0;
                CmbAdvRecordStatus.SelectedIndex = 0;
               
                ChkOnlyLyrics.IsChecked = false;
                ChkSearchLyrics.IsChecked = false;
                ChkSearchComments.IsChecked = false;
                txtCowriters.Text = "";
                ChkSearchTitle.IsChecked = true;
                TxtAdvSearchSong.Text = "";
                TxtSearchSong.Text = "";
                // MenuSongName_Click is not awaited, but the sort still replaces _DisplayList
                // before this call returns. PerformSorting's only awaited call, UpdateCounter,
                // contains no await, so the loop below works on the re-sorted collection.
                MenuSongName_Click(sender, e);
                var data = config._SqliteManager.GetDataFrommusictable();
                // Refreshes the lyrics preview line of the shown songs from their stored lyrics.
                foreach (var song in data) {
                    
                    var songs = _DisplayList.FirstOrDefault(x => x.SongId == song.SongId);
                    if (songs != null) {
                        songs.LyricsTitle = Utility.GetLyricsTitle(song.Lyrics);
                    }
                }
                  
                
                // Only the two reset buttons reload the list; callers that pass a null sender only
                // reset the filters.
                if (sender is Button selectedButton)
                {
                    if (selectedButton.Name == "BtnResetSearch" || selectedButton.Name == "BtnResetAdvSearch")
                    {
                        UpdateDisplaySongList();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// After a 0.2 s pause, selects the displayed song with the same FilePath and shows its
        /// details. If the song is not in the current list, for example because a search hides it,
        /// the user is asked to change the search instead.
        /// </summary>
        public async void SelectSong(MusicFileData item)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(0.2));
                if (_DisplayList != null)
                {
                    var song = _DisplayList.FirstOrDefault(i => i.FilePath == item.FilePath);
                    if (song != null)
                    {
                        if (config._CurrentView == SongViewOptions.TilesView)
                        {
                            ListThumbnails.SelectedItem = song;
                            ListThumbnails.ScrollIntoView(item);
                        }
                        else if (config._CurrentView == SongViewOptions.LyricsView)
                        {
                            ListDetails.SelectedItem = song;
                            ListDetails.ScrollIntoView(item);
                        }
                        else if (config._CurrentView == SongViewOptions.TableView)
                        {
                            TableDetails.SelectedItem = song;
                            TableDetails.ScrollIntoView(item);
                        }
                        ShowSongDetails(song);
                        return;
                    }
                }
                string message = "Please update search settings to show details of selected song.";
                await DialogHost.Show(new YesNoMsgBox("Invalid Song File", message,false, false,false,false,false,false));
            }
            catch (Exception)
            {
            }
        }
        private async void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData selectedItem = selectedButton.DataContext as MusicFileData;
                        if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.FilePath))
                        {
                            // Stops both the current song and any scan preview, so only one source
                            // plays.
                            BtnStop_Click(sender, e);
                            BtnScanStop_Click(sender, e);
                            _SelectedSong = selectedItem;
                            selectedItem.IsPlaying = 1;
                            // Marks playback as started from the song list rather than from an
                            // album.
                            config.Albumbplay = false;
                            // The player is popped out first, so the list goes to the bar
                            // that plays it.
                            _MainWin.BtnPopOut_Click(sender, e);
                            _MainWin.MusicPlayControl.UpdateSongList(_DisplayList);
                            // If the player refuses the song, the playing flag is cleared again so
                            // the row does not show as playing.
                            if (!_MainWin.MusicPlayControl.PlaySong(selectedItem))
                            {
                                selectedItem.IsPlaying = 0;
                            }
                        }
                        else
                        {
                            string message = "No audio file!";
                            await ShowDialogMessage(new YesNoMsgBox("SongwritersdB", message, false, false, false, false, false, false));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns false instead of throwing when the host is missing or the dialog fails.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                //make sure to create child element dialog host elements before showing this or it will crash
                return await DialogHost.Show(msgBox, "WinDialogHost2");
            }
            catch (Exception)
            {
            }
            return false;
        }
        private async Task<object> ShowDialogMessage2(YesNoCancelMsgBox msgBox)
        {
            try
            {
                //make sure to create child element dialog host elements before showing this or it will crash
                return await DialogHost.Show(msgBox, "WinDialogHost28");
            }
            catch (Exception)
            {
            }
            return false;
        }
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing when no song has been played or selected from this page.
                if (_SelectedSong != null)
                {
                    _SelectedSong.IsPlaying = 0;
                    _MainWin.MusicPlayControl.StopSong(false);
                    _MainWin.MusicPlayControl.Closesong(sender, e);

                }
            }
            catch (Exception)
            {
            }
        }
        private async void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order: license, a connected drive, a working drive session, then
                // whether the song has been synced. Each failure shows a message and stops.
                if (ShowBuyLicenseNag())
                {
                    if (config.ConnectedCloudDrive == CloudDriveOptions.None)
                    {
                        string title = "Share Song";
                        string message = "You are not connected to any Cloud Drive currently." + Environment.NewLine + "Please go to the Cloud Drive section and log in to use the share feature." + Environment.NewLine + "After connecting to the drive, please sync it manually to enable sharing.";
                        await DialogHost.Show(new YesNoMsgBox(title, message, true));
                        return;
                    }
                    else
                    {
                        if (cloudManager.cloudDrive == null)
                        {
                            if (!await cloudManager.InitializeDrive())
                            {
                                string title = "Unable to connect";
                                string message = "Unable to connect with " + Utility.GetCloudDriveName(config.ConnectedCloudDrive) + "." + Environment.NewLine + "Please go to Cloud Drive section and login to use share feature.";
                                await DialogHost.Show(new YesNoMsgBox(title, message, true));
                                return;
                            }
                        }
                    }
                    if (sender != null && sender is Button)
                    {
                        Button selectedButton = sender as Button;
                        if (selectedButton != null)
                        {
                            MusicFileData selectedItem = selectedButton.DataContext as MusicFileData;
                            if (selectedItem != null)
                            {
                                // Re-read from the database by SongId so CloudFileId reflects the
                                // latest sync. A song with a local file but no cloud id must be
                                // synced first; a song with no local file skips this check.
                                MusicFileData song = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.SongId == selectedItem.SongId);
                                if (!string.IsNullOrEmpty(song.FilePath) && string.IsNullOrEmpty(song.CloudFileId))
                                {
                                    string title = "Share Song";
                                    string message = "Before sharing a song, you need to Sync Manually on Cloud Drive page. Would you like to do this now?";
                                    bool? dialogResult = (bool)await DialogHost.Show(new YesNoMsgBox(title, message, true, true));
                                    bool syncSong = dialogResult.GetValueOrDefault();
                                    if (syncSong)
                                    {
                                        _MainWin.SwitchToView(NavOptions.CloudView);
                                    }
                                    return;
                                }
                                // The shade stays over the main window for as long as the modal
                                // share window is open.
                                _MainWin.GridShade.Visibility = Visibility.Visible;
                                var win = new ShareSongWin(selectedItem)
                                {
                                    Owner = _MainWin,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                };
                                win.ShowDialog();
                                _MainWin.GridShade.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private async void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The free limit counts database rows; at 20 or more, no folder can be added.
                int count = config._SqliteManager.GetDataFrommusictable().Count();
                if (!config.IsRegistered && count>=20)
                {
                    TrialExpiredWarningWin twin = new TrialExpiredWarningWin(false, IsSongLimit: true);
                    twin.ShowDialog();
                    _MainWin.GridShade.Visibility = Visibility.Collapsed;
                }
                else
                {
                    WelcomeWin fwin = new WelcomeWin(true);
                    if (fwin.ShowDialog().Value)
                    {
                        // preferFilename is true only when the checkbox is explicitly ticked.
                        bool preferFilename = fwin.ChkPreferFileName.IsChecked != null && fwin.ChkPreferFileName.IsChecked.Value ? true : false;
                        List<string> newSelectedFoldersToBeScanned = fwin._OnlyAddedNewFolders.Select(i => i.DirectoryName).ToList();

                        var shouldToBeRemoved = new List<string>();
                        foreach (var item in newSelectedFoldersToBeScanned)
                        {
                            string fileName = System.IO.Path.GetFileName(item);
                            if (!config._allUniqueSongs.Contains(fileName))
                            {
                                //If the item is not present in config._allUniqueSongs, it means it's a newly added song.
                                //Therefore, it needs to be removed from the newItemsToBeScanned list to prevent it from being scanned again.
                                shouldToBeRemoved.Add(item);
                            }
                        }
                        foreach (var item in shouldToBeRemoved)
                        {
                            newSelectedFoldersToBeScanned.Remove(item);
                        }
                        ScanMusicWin win = new ScanMusicWin(newSelectedFoldersToBeScanned, true, preferFilename)
                        {
                            Owner = _MainWin,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        win.ShowDialog();
                        BtnResetAdvSearch_Click(sender, e);
                    }
                    // The wizard uses config.ScanFolderPath as its working list; the favourite scan
                    // folders are read back from the database.
                    config.GetSettings();
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnSongLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.ClearTmpFolder();
                if (sender != null && sender is Button)
                {
                    Button selectedButton = sender as Button;
                    if (selectedButton != null)
                    {
                        MusicFileData song = selectedButton.DataContext as MusicFileData;
                        if (song != null)
                        {
                            // Lyrics are reloaded from the database by FileName, so the viewer
                            // shows the saved text, and they are written back onto the displayed
                            // item. If no row has that name, the lookup is null and the handler
                            // ends in the catch without opening the viewer.
                            List<MusicFileData> songsfrommusictable = config._SqliteManager.GetDataFrommusictable();
                            song.Lyrics = songsfrommusictable.FirstOrDefault(x => x.FileName == song.FileName).Lyrics;
                            MusicApp.Views.ViewLyrics.ViewSongLyrics win = new MusicApp.Views.ViewLyrics.ViewSongLyrics(song);
                            _MainWin.btnPlayer_Click2(sender, e);
                            // Non-modal, so several lyric windows can be open at once.
                            win.Show();
                        }



                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sort menu items are checkable, so clicking a ticked item would untick it; each handler
        /// forces the tick back on before sorting and clears the other sort-key ticks, since
        /// PerformSorting tests the keys in a fixed order: Recorded On, Last Edited, Song Name,
        /// Date Imported.
        /// </summary>
        private async void MenuDateImported_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuDateImported.IsChecked = true;
                MenuRecordedOn.IsChecked = MenuLastEdited.IsChecked = MenuSongName.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        }
        private async void MenuRecordedOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuRecordedOn.IsChecked = true;
                MenuLastEdited.IsChecked = MenuSongName.IsChecked = MenuDateImported.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        }
        private async void MenuLastEdited_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuLastEdited.IsChecked = true;
                MenuRecordedOn.IsChecked = MenuSongName.IsChecked = MenuDateImported.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        }
        public async void MenuSongName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuSongName.IsChecked = true;
                MenuRecordedOn.IsChecked = MenuLastEdited.IsChecked = MenuDateImported.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Direction depends only on MenuDescending, so Ascending clears it; PerformSorting does
        /// not read the Ascending tick itself.
        /// </summary>
        private async void MenuAscending_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuAscending.IsChecked = true;
                MenuDescending.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        }
        private async void MenuDescending_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuDescending.IsChecked = true;
                MenuAscending.IsChecked = false;
                await PerformSorting();
            }
            catch (Exception)
            {
            }
        } 
        /// <summary>
        /// Re-ticks the saved sort key and direction, then sorts again. With no saved key yet, it
        /// resets the advanced search instead, which sorts by name and saves "SongName".
        /// </summary>
        private async void PerformSortingWithLastFilter()
        {
            if (!string.IsNullOrEmpty(lastSelectedFilter))
            {
                switch (lastSelectedFilter)
                {
                    case "RecordedOn":
                        MenuRecordedOn.IsChecked = true;
                        break;
                    case "LastEdited":
                        MenuLastEdited.IsChecked = true;
                        break;
                    case "SongName":
                        MenuSongName.IsChecked = true;
                        break;
                    case "DateImported":
                        MenuDateImported.IsChecked = true;
                        break;
                }
                MenuDescending.IsChecked = isDescending;
                await PerformSorting();
            }
            else
            {
                BtnResetAdvSearch_Click(null, null);
            }
        }
        /// <summary>
        /// Rebuilds the list from every database row, so any search or filter in effect is dropped.
        /// Date sorts drop songs that have no value for that date; the name sort keeps all of them.
        /// Names compare as text with the default culture comparer, so "10" sorts before "2".
        /// </summary>
        public async Task PerformSorting()
        {
            try
            {
                List<MusicFileData> songs1 = config._SqliteManager.GetDataFrommusictable();
                var existingSongIds = _DisplayList.Select(x => x.SongId).ToHashSet();
                // _DisplayList becomes a new collection here. The views still point at the old one
                // until they are rebound below, and any code holding the previous reference no
                // longer sees changes.
                _DisplayList = new ObservableCollection<MusicFileData>(songs1);
                var songs = _DisplayList;
                IEnumerable<MusicFileData> songs2 = null;
                
                    if (MenuDescending.IsChecked)
                    {
                    isDescending = true;
                    if (MenuRecordedOn.IsChecked)
                        {
                            songs2 = songs.Where(i => i.DateRecorded.HasValue).OrderByDescending(i => i.DateRecorded).ToList();
                            lastSelectedFilter = "RecordedOn";
                        }
                        else if (MenuLastEdited.IsChecked)
                        {
                            songs2 = songs.Where(i => i.LastEdited.HasValue).OrderByDescending(i => i.LastEdited).ToList();
                            lastSelectedFilter = "LastEdited";
                        }
                        else if (MenuSongName.IsChecked)
                        {
                            songs2 = songs.OrderByDescending(i => i.FileName).ToList();
                            lastSelectedFilter = "SongName";
                        }
                        else if (MenuDateImported.IsChecked)
                        {
                            songs2 = songs.Where(i => i.DateImported.HasValue).OrderByDescending(i => i.DateImported).ToList();
                            lastSelectedFilter = "DateImported";
                        }
                    }
                    else
                    {
                        isDescending = false;
                        if (MenuRecordedOn.IsChecked)
                        {
                            songs2 = songs.Where(i => i.DateRecorded.HasValue).OrderBy(i => i.DateRecorded).ToList();
                            lastSelectedFilter = "RecordedOn";
                        }
                        else if (MenuLastEdited.IsChecked)
                        {
                            songs2 = songs.Where(i => i.LastEdited.HasValue).OrderBy(i => i.LastEdited).ToList();
                            lastSelectedFilter = "LastEdited";
                        }
                        else if (MenuSongName.IsChecked)
                        {
                            songs2 = songs.OrderBy(i => i.FileName).ToList();
                            lastSelectedFilter = "SongName";
                        }
                        else if (MenuDateImported.IsChecked)
                        {
                            songs2 = songs.Where(i => i.DateImported.HasValue).OrderBy(i => i.DateImported).ToList();
                            lastSelectedFilter = "DateImported";
                        }
                    }
                
                
                    List<MusicFileData> list = songs2.ToList();
                
                    _DisplayList.Clear();
                    foreach (var song in list)
                    {
                    var lyricstitle = list.FirstOrDefault(x => x.SongId == song.SongId);
                    if (lyricstitle != null)
                    {
                        // LyricsTitle is the preview line derived from the song's lyrics.
                        song.LyricsTitle = Utility.GetLyricsTitle(song.Lyrics);
                    }
                    _DisplayList.Add(song);
                    }

                // Clearing ItemsSource before assigning it again makes each view drop the old
                // collection and bind to the new one. The pitch grid is also reloaded from the
                // database here.
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Reset the ItemsSource
                    ListThumbnails.ItemsSource = null;
                    ListDetails.ItemsSource = null;
                    TableDetails.ItemsSource = null;

                    // Set the ItemsSource again
                    ListThumbnails.ItemsSource = _DisplayList;
                    ListDetails.ItemsSource = _DisplayList;
                    TableDetails.ItemsSource = _DisplayList;
                    pitchesDetails.ItemsSource = await config._SqliteManager.GetPitchesDetails();


                });

                // The main player receives the same collection that the views now show.
                _MainWin.MusicPlayControl.UpdateSongList(_DisplayList);
                await UpdateCounter();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Orders every database row by Rating, ignoring filters, and refills _DisplayList in
        /// place, so the current bindings stay valid. Only RatingAscending is read; in every other
        /// case it sorts high to low. It does not change lastSelectedFilter, so the next
        /// PerformSortingWithLastFilter returns to the previous key.
        /// </summary>
        public async Task RatingShort()
        {
            try
            {
                List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();
                IEnumerable<MusicFileData> songs2 = null;
                if (RatingAscending.IsChecked)
                {
                    songs2 = songs.OrderBy(i => i.Rating).ToList();
                }
                else
                {
                    songs2 = songs.OrderByDescending(i => i.Rating).ToList();
                }
                List<MusicFileData> list = songs2.ToList();
                _DisplayList.Clear();
                foreach (var song in list)
                {
                    _DisplayList.Add(song);
                }
                _MainWin.MusicPlayControl.UpdateSongList(_DisplayList);
                await UpdateCounter();
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        private async void BtnTagUntagAlbumMain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_DisplayList != null)
                {
                    // Works only on the ticked songs of the current list.
                    var songs = _DisplayList.Where(i => i.IsChecked).ToList();
                    if (songs.Count() > 0)
                    {
                        TagMultipleSongAlbumsWin win = new TagMultipleSongAlbumsWin(songs)
                        {
                            Owner = _MainWin,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        bool? saved = win.ShowDialog();
                        if (saved.Value)
                        {
                            if (songs != null)
                            {
                                foreach (var item in songs)
                                {
                                    item.IsChecked = false;
                                }
                            }
                            
                            string message = "Successfully updated album association with selected songs.";
                            await DialogHost.Show(new YesNoMsgBox("Tag Album", message,false,false, true, false,false,false));
                            // BtnShowSelection_Click toggles the mode rather than switching it
                            // off.
                            BtnShowSelection_Click(sender, e);
                        }
                    }
                    else
                    {
                        string message = "Please select at least one song to tag to an album.";
                        await DialogHost.Show(new YesNoMsgBox("Tag Album", message, false, false, false, false, false, false));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnTagUntagAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_SelectedSong != null)
                {
                    var win = new TagAlbumsWin(_SelectedSong)
                    {
                        Owner = _MainWin,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnShowSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_DisplayList != null)
                {
                    // Toggles the mode and pushes it to every row; the row checkboxes bind their
                    // visibility to IsSelectionMode.
                    ShowingSelectionMode = !ShowingSelectionMode;
                    ShowHideActionBar();
                    foreach (var song in _DisplayList)
                    {
                        song.IsSelectionMode = ShowingSelectionMode;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void ShowHideActionBar()
        {
            try
            {
                if (ShowingSelectionMode)
                {
                    GridActionBar.Visibility = Visibility.Visible;
                }
                else
                {
                    ShowingSelectionMode = false;
                    foreach (var song in _DisplayList)
                    {
                        song.IsSelectionMode = ShowingSelectionMode;
                    }
                    GridActionBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Set on mouse-down in a grid combo, so SelectionChanged saves only selections the user
        /// makes, not those applied by bindings when rows load or are recycled.
        /// </summary>
        bool isComboBoxClicked = false;

        /// <summary>
        /// Drag start point, and the transform offset at that moment, used to turn later mouse
        /// positions into a new offset.
        /// </summary>
        private Point m_start;
        private Vector m_startOffset;

        private void PreviewSongDetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GridMoveArrows.Visibility = Visibility.Visible;
                m_start = e.GetPosition(this);
                m_startOffset = new Vector(PreviewSongDetailsRenderTransform.X, PreviewSongDetailsRenderTransform.Y);
                PreviewSongDetails.CaptureMouse();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Horizontal drag only. proposedRightX is the page width minus the card width plus the
        /// offset, and a move is kept only if that value stays between 20 and its resting value.
        /// Example: a page 1000 px wide and a card 350 px wide give proposedRightX between 20 and
        /// 650, so X stays between -630 and 0. Moves outside that range are ignored, not clamped.
        /// </summary>
        private void PreviewSongDetails_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (PreviewSongDetails.IsMouseCaptured)
                {
                    var curr = e.GetPosition(this);
                    var diff = Point.Subtract(curr, m_start);
                    var proposedX = m_startOffset.X + diff.X;
                    var proposedRightX = this.ActualWidth - PreviewSongDetails.Width + proposedX;

                    if (proposedRightX > 20 && proposedRightX < this.ActualWidth - PreviewSongDetails.Width)
                    {
                        PreviewSongDetailsRenderTransform.X = proposedX;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void PreviewSongDetails_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GridMoveArrows.Visibility = Visibility.Collapsed;
                PreviewSongDetails.ReleaseMouseCapture();
            }
            catch (Exception)
            {
            }
        }

        private async void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItems = _DisplayList;
                var songsToDelete = _DisplayList.Where(i => i.IsChecked).ToList();
                // The version warning is shown if any ticked song has versions.
                bool showVersionsWarning = false;
                int count = 0;
                foreach(var song in songsToDelete)
                {
                    if(config._SqliteManager.GetDataFromVersionmusictable(song.SongId).Count > 0)
                    {
                        count++;
                    }
                }
                if(count > 0)
                {
                    showVersionsWarning = true;
                }
                if (songsToDelete.Count > 0)
                {
                    // Playback closes before the dialog, even if the user cancels. This handler
                    // changes no data itself; after a true result it only re-sorts and leaves
                    // selection mode.
                    _MainWin.MusicPlayControl.Closesong(sender, e);
                    DeleteSongWin dsWin = new DeleteSongWin(songsToDelete, showVersionsWarning);
                    bool? dialogResult = dsWin.ShowDialog();
                    if (dialogResult.Value)
                    {
                        PerformSortingWithLastFilter();
                        ShowingSelectionMode = false;
                        ShowHideActionBar();
                    }
                }
                else
                {
                    string message = "Please select at least one song to perform delete.";
                    await DialogHost.Show(new YesNoMsgBox("Delete Song!", message,false,false,false,false,false,false));
                }
            }
            catch (Exception)
            {

            }
        }
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the Title, Comments and Lyrics ticks from the advanced panel, so unticking
                // Title there also affects this box. Each song is added at most once, on its first
                // matching field.
                string searchText = TxtSearchSong.Text;
                BtnClearSearch.Visibility = Visibility.Visible;
                BtnAdvClearSearch.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(searchText))
                {
                    var showInList = new List<MusicFileData>();
                    string search1 = searchText.ToLower();
                    var songs1 = config._Songs.Where(x => x.IsEnabled).ToList();
                    foreach (var song in songs1)
                    {
                        if (ChkSearchTitle.IsChecked == true && song.FileName.ToLower().Contains(search1))
                        {
                            showInList.Add(song);
                        }
                        else if (ChkSearchComments.IsChecked == true && !string.IsNullOrEmpty(song.Comments) && song.Comments.ToLower().Contains(search1))
                        {
                            showInList.Add(song);
                        }
                        else if (ChkSearchLyrics.IsChecked == true && !string.IsNullOrEmpty(song.Lyrics) && song.Lyrics.ToLower().Contains(search1))
                        {
                            showInList.Add(song);
                        }
                    }
                    _DisplayList.Clear();
                    foreach (var song in showInList)
                    {
                        _DisplayList.Add(song);
                    }
                }
                else
                {
                    // With empty text, every song in config._Songs is shown.
                    var filteredSongs = config._Songs;
                    if (filteredSongs != null)
                    {
                        _DisplayList.Clear();
                        foreach (var song in filteredSongs)
                        {
                            _DisplayList.Add(song);
                        }
                    }
                        
                    BtnClearSearch.Visibility = Visibility.Collapsed;
                    BtnAdvClearSearch.Visibility = Visibility.Collapsed;
                }
                UpdateCounter();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Copies config._Songs into the display list as it is, without sorting or the enabled
        /// filter.
        /// </summary>
        private async Task ShowAllSongs()
        {
            try
            {

                var filteredSongs = config._Songs;
                if (filteredSongs != null)
                {
                    _DisplayList.Clear();
                    foreach (var song in filteredSongs)
                    {
                        _DisplayList.Add(song);
                    }
                        

                }

                UpdateCounter();


            }
            catch (Exception)
            {
            }
        }
        private async Task checkVersionSongs()
        {
            try
            {
                List<VersionData> songs2 = config._SqliteManager.GetAllVersionmusictable();

                foreach (var s in songs2)
                {

                }

            }
            catch (Exception)
            {
            }
        }
        //update status text when records are changed
        private async Task UpdateCounter()
        {
            // Example: 3 enabled songs shown out of 12 database rows gives "Showing 3 songs from
            // 12 songs in this system". The second plural follows config._Songs.Count, not the
            // database total. With nothing shown, selection and tagging are disabled and the "No
            // songs found" panel appears.
            try
            {
                bool noSongFound = true;
                var songs1 = config._SqliteManager.GetDataFrommusictable().OrderBy(x => x.FileName);
                int count = _DisplayList.Where(x => x.IsEnabled).Count();
                int totalsongs = songs1.Count();
                if (count > 0)
                {
                    noSongFound = false;
                }
                _Searchcount = count;
                string title = count == 1 ? "song" : "songs";
                string title1 = config._Songs.Count == 1 ? "song" : "songs";

                TxtStatus.Text = $"Showing {count} {title} from {totalsongs} {title1} in this system";
                if (noSongFound)
                {
                    BtnShowSelection.IsEnabled = false;
                    BtnTagUntagAlbumMain.IsEnabled = false;
                    GridNoSongFound.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnShowSelection.IsEnabled = true;
                    BtnTagUntagAlbumMain.IsEnabled = true;
                    GridNoSongFound.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        private void TxtSearchSong_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter runs the same search as the button; that handler does not use its
                // arguments.
                if (e.Key == Key.Return)
                {
                    BtnSearch_Click(null,null);
                }
            }
            catch (Exception)
            {
            }
        }
        private void BtnClearAdvRating_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RatingAdvStyle.Value = 0;
            }
            catch (Exception)
            {
            }
        }

        private void BtnHideActionBar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowingSelectionMode = false;
                ShowHideActionBar();
            }
            catch (Exception)
            {
            }
        }

        private void BtnResetSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears every tick but stays in selection mode.
                if (_DisplayList != null)
                {
                    ShowingSelectionMode = true;
                    foreach (var song in _DisplayList)
                    {
                        song.IsChecked = false;
                        song.IsSelectionMode = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Saves the preview pane edits. If the title changed and the song has a local file, the
        /// file is moved to AppSongDir under the new name with ".mp3" added. Example: typed "Demo"
        /// is compared as typed with the stored name; if that is "Old", the file moves to
        /// AppSongDir\Demo.mp3, while FileName is saved as "Demo". If File.Move throws, for example
        /// because the target already exists, nothing is saved and the pane stays open.
        /// </summary>
        private async void BtnPreviewPaneSaveHide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_SelectedSong != null)
                {
                    var musicFileslist = config._SqliteManager.GetDataFrommusictable().FirstOrDefault(x => x.SongId == _SelectedSong.SongId);
                    string songname = PTxtSongTitle.Text;
                    if (!songname.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    { 
                        songname += ".mp3";
                    }
                    string destinationFilePath = string.Empty;
                    if (musicFileslist.FileName != PTxtSongTitle.Text && !String.IsNullOrEmpty(musicFileslist.FilePath))
                    {
                        destinationFilePath = AppInfo.AppSongDir + "\\" + songname;
                        string exsistfile = musicFileslist.FilePath;
                        File.Move(exsistfile, destinationFilePath);
                        ICloudDrive _DriveManager = null;
                        if (config.ConnectedCloudDrive == CloudDriveOptions.GoogleDrive)
                        {
                            _DriveManager = new GoogleDriveManager();
                        }
                        else if (config.ConnectedCloudDrive == CloudDriveOptions.DropBox)
                        {
                            _DriveManager = new DropBoxManager();
                        }
                        else
                        {
                            _DriveManager = null;

                        }
                        if (_DriveManager != null)
                        {
                            // The cloud copy under the old path is deleted and CloudFileId
                            // cleared, so the share check treats the song as not yet synced.
                            UploadSongView DeleteSongView = new UploadSongView(config._Songs, _DriveManager);
                            await _DriveManager.AuthenticateDrive();
                            await DeleteSongView.Deletesongincloud(exsistfile);
                            _SelectedSong.CloudFileId = null;
                        }
                    }
                    else
                    {
                        destinationFilePath = musicFileslist.FilePath;
                    }
                    // updatedSong is the same object as _SelectedSong, so the displayed item
                    // changes even if the database update fails.
                    var updatedSong = _SelectedSong;
                    updatedSong.FileName = PTxtSongTitle.Text;
                    updatedSong.CloudFileId = _SelectedSong.CloudFileId;
                    updatedSong.FilePath = destinationFilePath;
                    updatedSong.Style = CmbStyle.Text;
                    updatedSong.Tempo = CmbTempo.SelectedIndex;
                    updatedSong.Mood1 = CmbMood1.SelectedIndex;
                    updatedSong.Mood2 = CmbMood2.SelectedIndex;
                    updatedSong.Rating = Utility.GetRatingValue(CmbRating.SelectedIndex);
                    updatedSong.CompletedStatus = CmbCompleteStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.CopyrightStatus = CmbCopyrightStatus.SelectedIndex;
                    updatedSong.RecordingStatus = CmbRecordStatus.SelectedIndex;
                    updatedSong.RegisteredWithPro = CmbRegProStatus.SelectedIndex;
                    // "..." is treated as placeholder text and saved as empty.
                    updatedSong.Comments = PTxtComments.Text != "..." ? PTxtComments.Text : "";
                    updatedSong.LastEdited = DateTime.Now;
                    

                    // On success, config._Songs is reloaded from the database before the display
                    // list is rebuilt from it.
                    if (config._SqliteManager.UpdateSongDetails(updatedSong))
                    {
                        var refreshlist = config._SqliteManager.GetDataFrommusictable();
                        config._Songs.Clear();
                        foreach (var song in refreshlist)
                        {
                            config._Songs.Add(song);
                        }
                        await UpdateDisplaySongList();
                        string title = "Song Details Updated";
                        string message = "Song details updated successfully.";
                        await DialogHost.Show(new YesNoMsgBox(title, message, false, false, true, false, false, false));
                    }
                }
                BtnClosePreviewPane_Click(sender, e);
            }
            catch (Exception)
            {

            }
        }

        private void BtnShowAllSongs_Click(object sender, RoutedEventArgs e)
        { 
            try
            {
                BtnResetAdvSearch_Click(sender, e);
            }
            catch (Exception)
            {
            }
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_DisplayList.Count > 0)
                {
                    foreach(var song in _DisplayList)
                    {
                        song.IsChecked = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isComboBoxClicked = true;
        }

        /// <summary>
        /// The column header text decides which field is written. Headers must match the case
        /// labels in dropdownvalues and SaveIntData exactly, for example "Follow-up needed?".
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isComboBoxClicked)
            {

                ComboBox comboBox = sender as ComboBox;
                object selectedValue = comboBox.SelectedItem;

                var cell = this.FindVisualParent<DataGridCell>(comboBox);
                if (cell == null)
                    return;

                // Get the header text of the column
                var column = cell.Column;
                if (column == null || column.Header == null)
                    return;

                string headerName = column.Header.ToString();

                // Get the song id from the row's DataContext
                int songId = GetSongIdFromDataContext(sender);

                if (selectedValue != null)
                {
                    SaveIntData(selectedValue.ToString(), songId, headerName);
                }

                isComboBoxClicked = false;
            }
        }

        private T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                T parent = obj as T;
                if (parent != null)
                    return parent;
                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// The song id comes from a MusicFileData row (table view) or a PitchesDetails row
        /// (pitches view, its MusicId); any other DataContext throws InvalidOperationException.
        /// </summary>
        private int GetSongIdFromDataContext(object sender)
        {
            if (sender is FrameworkElement row && row.DataContext is MusicFileData song)
            {
                return song.SongId;
            }
            if (sender is FrameworkElement fe && fe.DataContext is PitchesDetails item)
            {
                return item.MusicId;
            }
            throw new InvalidOperationException("Unable to retrieve SongId from DataContext");
        }

        /// <summary>
        /// Converts displayed text to the stored integer for the given column. Style is not
        /// converted (SaveIntData stores its text), and unknown headers give 0. Rating text is
        /// parsed as a number first, so non-numeric text throws FormatException.
        /// </summary>
        private int dropdownvalues(string data, string headerName)
        {
            int valuetobestored = 0;
            switch (headerName)
            {
                case "Tempo":
                    valuetobestored = Utility.GetTempoIndex(data);
                    return valuetobestored;

                case "Rating":
                    valuetobestored = Utility.GetRatingValuefortables(Convert.ToInt16(data));
                    return valuetobestored;

                case "Completed":
                    valuetobestored = Utility.GetCompleteStatusIndex(data);
                    return valuetobestored;

                case "Recording":
                    valuetobestored = Utility.GetRecordStatusIndex(data);
                    return valuetobestored;

                case "Copyright":
                    valuetobestored = Utility.GetCopyrightStatusIndex(data);
                    return valuetobestored;

                case "PRO":
                    valuetobestored = Utility.GetRegisteredWithProStatusIndex(data);
                    return valuetobestored;

                case "Response":
                    valuetobestored = Utility.GetRegisteredWithResponse(data);
                    return valuetobestored;

                case "Follow-up needed?":
                    valuetobestored = Utility.GetRegisteredWithFollowupDetails(data);
                    return valuetobestored;

                case "M/F/Duo/Band":
                    valuetobestored = Utility.GetRegisteredWithotherDetails(data);
                    return valuetobestored;

            }

            return 0;
        }

        /// <summary>
        /// Looks up the music-table row by id and writes the one changed field; an unknown id
        /// changes nothing.
        /// </summary>
        private async void SaveIntData(string data, int id, string headerName)
        {
            MusicFileData song = config._SqliteManager.GetDataForIdFromMusicTable(id);

            
            if (song != null)
            {

                int value = dropdownvalues(data, headerName);

                switch (headerName)
                {
                    case "Tempo":
                        song.Tempo = value;
                        break;
                    case "Style":
                        song.Style = data;
                        break;
                    case "Rating":
                        song.Rating = value;
                        break;
                    case "Completed":
                        song.CompletedStatus =value;
                        break;
                    case "Recording":
                        song.RecordingStatus = value;
                        break;
                    case "Copyright":
                        song.CopyrightStatus = value;
                        break;
                    case "PRO":
                        song.RegisteredWithPro = value;
                        break;

                    case "Response":
                        song.songResponse = value;
                        break;
                    case "Follow-up needed?":
                        song.songFollowupDetails = value;
                        break;
                    case "M/F/Duo/Band":
                        song.otherDetails = value;
                        break;
                }

                config._SqliteManager.UpdateDataInDB(song);
            }

        }

        private void RatingAscending_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forced ticked for the same reason as the sort menu items; RatingShort is not
                // awaited.
                RatingAscending.IsChecked = true;
                RatingDescending.IsChecked = false;

                RatingShort();
            }
            catch (Exception)
            {
            }
        }

        private void RatingDescending_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RatingDescending.IsChecked = true;
                RatingAscending.IsChecked = false;
                RatingShort();
            }
            catch (Exception)
            {
            }
        }

        private void ButtonVersion_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void versionDetails_CLick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Utility.ClearTmpFolder();
                if (sender != null && sender is Border)
                {
                    Border border = sender as Border;
                    if (border != null)
                    {
                        MusicFileData song = border.DataContext as MusicFileData;
                        if (song != null)
                        {
                            List<MusicFileData> songsfrommusictable = config._SqliteManager.GetDataFrommusictable();
                            EditSongDetailsWinSession win = new EditSongDetailsWinSession(song, false, null, true)
                            {
                                Owner = _MainWin,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            // Non-modal, so the grid stays usable while the version window is
                            // open.
                            win.Show();
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnPitches_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateButtonAlignment();
        }
        private void UpdateButtonAlignment()
        {
        }

        /// <summary>
        /// Sets today's date when the editor loads. Because the binding updates on PropertyChanged,
        /// this overwrites DateSent as soon as a Date Sent cell enters edit mode.
        /// </summary>
        private void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            var datePicker = sender as DatePicker;
            if (datePicker != null)
            {
                datePicker.SelectedDate = DateTime.Now;
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Writes only the pitch rows that differ from their database copy. Text fields are
        /// compared trimmed and case-insensitively, so a change only in case or surrounding spaces
        /// is not saved. New names in Sent To or Referred By are added as contacts. Does nothing
        /// unless pitchesDetails.ItemsSource is a sequence of PitchesDetails.
        /// </summary>
        private async void BtnSavePitcesDetais_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataGrid1 = pitchesDetails.ItemsSource as IEnumerable<PitchesDetails>;
                if (dataGrid1 == null) return;

                foreach (var dbItem in dataGrid1)
                {
                    // Each row is fetched by PitcheId; rows without a stored copy are skipped.
                    var dbSongData = config._SqliteManager.GetPitchesDetailsById(dbItem.PitcheId);
                    if (dbSongData != null &&
                        (dbItem.DateSent != dbSongData.DateSent ||
                         dbItem.songResponse != dbSongData.songResponse ||
                         dbItem.songFollowupDetails != dbSongData.songFollowupDetails ||
                         dbItem.otherDetails != dbSongData.otherDetails ||
                         !StringEquals(dbItem.SentTo, dbSongData.SentTo) ||
                         !StringEquals(dbItem.ReferredBy, dbSongData.ReferredBy) ||
                         !StringEquals(dbItem.Notes, dbSongData.Notes))
                        )
                    {
                        config._SqliteManager.UpdatePitchesDataInDB(dbItem);

                        // Contacts are checked only when a name field changed, so saving other
                        // edits does not touch the contact table.
                        if (!StringEquals(dbItem.SentTo, dbSongData.SentTo) || !StringEquals(dbItem.ReferredBy, dbSongData.ReferredBy))
                        {
                            CheckContactDetailsAndUpdate(dbItem.SentTo, dbItem.ReferredBy);
                        }
                    }
                }
                await UpdateDisplaySongList();
                await ShowDialogMessage(new YesNoMsgBox("Pitch Details Updated", "Pitch details updated successfully.", false, false, true, false, false, false));

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Example: " abc " equals "ABC"; null equals null but not "".
        /// </summary>
        private bool StringEquals(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// The contact list is read once, before both names are checked. Names are split on single
        /// spaces: the first word becomes FirstName, the second LastName, and any further words are
        /// dropped. Example: "A B C" gives FirstName "A" and LastName "B". Blank names, and names
        /// already present ignoring case, are skipped.
        /// </summary>
        private void CheckContactDetailsAndUpdate(string sentToName, string referredByName)
        {
            try
            {
                List<ContactDetailsModel> allContacts = config._SqliteManager.GetAllContacts();

                void AddContactIfNotExists(string fullName)
                {
                    if (string.IsNullOrWhiteSpace(fullName))
                    {
                        return;
                    }

                    if (allContacts.Any(c => c.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase)))
                    {
                        return;
                    }

                    string[] parts = fullName.Split(' ');
                    ContactDetailsModel model = new ContactDetailsModel()
                    {
                        FirstName = parts.Length > 0 ? parts[0] : string.Empty,
                        LastName = parts.Length > 1 ? parts[1] : string.Empty,
                        Email = string.Empty,
                        CreatedDate = DateTime.Now,
                        UpdatedDate = DateTime.Now
                    };

                    config._SqliteManager.InsertContact(model);
                }

                AddContactIfNotExists(sentToName);
                AddContactIfNotExists(referredByName);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sorts two pitch columns by hand, replacing pitchesDetails.ItemsSource with its own pitch
        /// rows in the new order. Other columns use the grid's default sort.
        /// Each click flips the direction recorded on the column, and e.Handled stops the default
        /// sort from also running.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                if (e.Column.SortMemberPath == "songFollowupDetails")
                {
                    List<PitchesDetails> songs = (pitchesDetails.ItemsSource as IEnumerable<PitchesDetails>).ToList();

                    // Toggle sort direction
                    ListSortDirection direction = ListSortDirection.Ascending;
                    if (e.Column.SortDirection.HasValue && e.Column.SortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }

                    // Perform sorting based on the selected direction
                    IEnumerable<PitchesDetails> sortedData = null;
                    if (direction == ListSortDirection.Ascending)
                    {
                        sortedData = songs.OrderByDescending(x => x.songFollowupDetails);
                    }
                    else
                    {
                        sortedData = songs.OrderBy(x => x.songFollowupDetails);
                    }

                    // Update the DataGrid
                    pitchesDetails.ItemsSource = sortedData.ToList();
                    e.Column.SortDirection = direction;
                    e.Handled = true;
                }
                else if (e.Column.SortMemberPath == "songTitle")
                {
                    List<PitchesDetails> songs = (pitchesDetails.ItemsSource as IEnumerable<PitchesDetails>).ToList();

                    // Toggle sort direction
                    ListSortDirection direction = ListSortDirection.Ascending;
                    if (e.Column.SortDirection.HasValue && e.Column.SortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }

                    // Perform sorting based on the selected direction
                    IEnumerable<PitchesDetails> sortedData = null;
                    if (direction == ListSortDirection.Ascending)
                    {
                        sortedData = songs.OrderByDescending(x => x.FileName);
                    }
                    else
                    {
                        sortedData = songs.OrderBy(x => x.FileName);
                    }

                    // Update the DataGrid
                    pitchesDetails.ItemsSource = sortedData.ToList();
                    e.Column.SortDirection = direction;
                    e.Handled = true;
                }

            }
            catch (Exception)
            {

            }


        }
        /// <summary>
        /// Applies the default order, follow-up then title, to the default view of the collection
        /// present at load time. A collection assigned later gets its own view without these sort
        /// descriptions.
        /// </summary>
        private void pitchesDetails_Loaded(object sender, RoutedEventArgs e)
        {
            // Specify sorting parameters (e.g., first column ascending, second column descending)
            var sortColumns = new List<(string SortMemberPath, ListSortDirection Direction)>
            {
                ("songFollowupDetails", ListSortDirection.Ascending),
                ("songTitle", ListSortDirection.Ascending)
            };

            // Sort the data
            SortData(sortColumns);
        }
        private void SortData(List<(string SortMemberPath, ListSortDirection Direction)> sortColumns)
        {
            // Get the default view of the DataGrid's ItemsSource
            ICollectionView view = CollectionViewSource.GetDefaultView(pitchesDetails.ItemsSource);

            // Clear existing sorting
            view.SortDescriptions.Clear();

            // Add sorting descriptions for each specified column
            foreach (var sort in sortColumns)
            {
                view.SortDescriptions.Add(new SortDescription(sort.SortMemberPath, sort.Direction));
            }

            // Refresh the view to apply sorting
            view.Refresh();
        }

        /// <summary>
        /// Same pattern for Title and Rating. The table is bound to a fresh list of every database
        /// row, detached from _DisplayList, so searches that change _DisplayList do not show in the
        /// table until a PerformSorting call rebinds it. Other columns use the default sort.
        /// </summary>
        private void TableDetails_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                if (e.Column.SortMemberPath == "FileName")
                {
                    List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();

                    // Toggle sort direction
                    ListSortDirection direction = ListSortDirection.Ascending;
                    if (e.Column.SortDirection.HasValue && e.Column.SortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }

                    // Perform sorting based on the selected direction
                    IEnumerable<MusicFileData> sortedData = null;
                    if (direction == ListSortDirection.Ascending)
                    {
                        sortedData = songs.OrderByDescending(x => x.FileName);
                    }
                    else
                    {
                        sortedData = songs.OrderBy(x => x.FileName);
                    }

                    // Update the DataGrid
                    TableDetails.ItemsSource = sortedData.ToList();
                    e.Column.SortDirection = direction;
                    e.Handled = true;
                }
                else if (e.Column.SortMemberPath == "Rating")
                {
                    List<MusicFileData> songs = config._SqliteManager.GetDataFrommusictable();

                    // Toggle sort direction
                    ListSortDirection direction = ListSortDirection.Ascending;
                    if (e.Column.SortDirection.HasValue && e.Column.SortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }

                    // Perform sorting based on the selected direction
                    IEnumerable<MusicFileData> sortedData = null;
                    if (direction == ListSortDirection.Ascending)
                    {
                        sortedData = songs.OrderByDescending(x => x.Rating);
                    }
                    else
                    {
                        sortedData = songs.OrderBy(x => x.Rating);
                    }

                    // Update the DataGrid
                    TableDetails.ItemsSource = sortedData.ToList();
                    e.Column.SortDirection = direction;
                    e.Handled = true;
                }

            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Only arms the scan; playback starts when a song title is clicked. Does nothing when the
        /// list is empty.
        /// </summary>
        private void BtnScan_Click(object sender, RoutedEventArgs e)
        {
            if (_DisplayList == null || _DisplayList.Count == 0)
                return;

            _isScanning = true;
            _isPaused = false;
            UpdateScanControls();
        }

        bool _isScanning = false;
        bool _isPaused = false;
        int _currentSongIndex;
        DispatcherTimer _timer;



        /// <summary>
        /// Stops the timer and the preview player, clears every scanning marker, and returns to the
        /// first song with the Stop button disabled.
        /// </summary>
        private void StopAndResetScan()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        
            if (_mediaPlayer != null && _mediaPlayer.CanPause)
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Close();
            }
        
            if (_DisplayList != null)
            {
                foreach (var item in _DisplayList)
                {
                    item.IsSongScaning = 0;
                }
            }
        
            _currentSongIndex = 0;
            _isPaused = false;
            _isScanning = false;
            UpdateScanControls(true);
        }
        /// <summary>
        /// Advances one song per tick, every 10 s; passing the last song stops and resets the scan.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            _currentSongIndex++;
            if (_currentSongIndex >= _DisplayList.Count)
            {
                // End of the list, stop the scanning
                StopAndResetScan();
            }
            else
            {
                PlaySong(_DisplayList[_currentSongIndex]);
            }
        }
        /// <summary>
        /// Scrolls only the tile view, marks exactly one song as scanning, and plays it from the
        /// start. A missing file is still marked, and the timer moves on after the usual interval.
        /// </summary>
        private void PlaySong(MusicFileData song)
        {
            try
            {
                // Scroll to the song and select it
                if (song != null)
                {
                    ListThumbnails.ScrollIntoView(song);
                    ListThumbnails.SelectedItem = song;
                }

                // Reset IsSongScanning for all songs
                foreach (var item in _DisplayList)
                {
                    if (item != song)
                    {
                        item.IsSongScaning = 0;
                    }
                }

                // Set the current song's IsSongScanning to 1
                song.IsSongScaning = 1;
                if (File.Exists(song.FilePath))
                {
                    _mediaPlayer.Open(new Uri(song.FilePath, UriKind.Absolute));
                    _mediaPlayer.Play();
                }
            }
            catch (Exception)
            {

            }

        }
        private void BtnScanStop_Click(object sender, RoutedEventArgs e)
        {
            StopAndResetScan();
        }
        /// <summary>
        /// Pausing stops the timer and the player but keeps the index. Playback resumes only when a
        /// title is clicked, which restarts from that song.
        /// </summary>
        private void BtnScanPause_Click(object sender, RoutedEventArgs e)
        {
            if (!_isScanning)
                return;

            if (_timer != null)
            {
                _timer.Stop();
            }

            _mediaPlayer.Pause();

            _isPaused = true;
            _isScanning = false;
            UpdateScanControls();
        }

        /// <summary>
        /// Button states: while scanning, Pause and an enabled Stop are shown; when paused or
        /// stopped, Scan is shown. Stop stays visible throughout but is enabled only while scanning
        /// or paused.
        /// </summary>
        void UpdateScanControls(bool stopClicked = false)
        {
            if (stopClicked)
            {
                BtnScan.Visibility = Visibility.Visible;
                BtnDetailsPause.Visibility = Visibility.Collapsed;
                BtnDetailsStop.Visibility = Visibility.Visible;
                BtnDetailsStop.IsEnabled = false;
            }
            else
            {
                if (_isScanning)
                {
                    BtnScan.Visibility = Visibility.Collapsed;
                    BtnDetailsPause.Visibility = Visibility.Visible;
                    BtnDetailsStop.Visibility = Visibility.Visible;
                    BtnDetailsStop.IsEnabled = true;
                }
                else if (_isPaused)
                {
                    BtnScan.Visibility = Visibility.Visible;
                    BtnDetailsPause.Visibility = Visibility.Collapsed;
                    BtnDetailsStop.Visibility = Visibility.Visible;
                    BtnDetailsStop.IsEnabled = true;
                }
                else // stopped
                {
                    BtnScan.Visibility = Visibility.Visible;
                    BtnDetailsPause.Visibility = Visibility.Collapsed;
                    BtnDetailsStop.Visibility = Visibility.Visible;
                    BtnDetailsStop.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Title clicks act only when a scan is armed or paused. The timer is created once with a
        /// 10 s interval and reused afterwards.
        /// </summary>
        private void BtnTitleClickToScan_Clik(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_isPaused || _isScanning)
                {
                    if (sender is Border stackPanel)
                    {
                        if (stackPanel.DataContext is MusicFileData clickedSong)
                        {
                            // Find the index of the clicked song in the display list
                            _currentSongIndex = _DisplayList.IndexOf(clickedSong);
                            // Initialize the DispatcherTimer
                            if (_timer == null)
                            {
                                _timer = new DispatcherTimer();
                                _timer.Interval = TimeSpan.FromSeconds(10); // Set the interval to 10 seconds
                                _timer.Tick += Timer_Tick; // Attach the Tick event handler
                            }

                            // Start scanning from the clicked song
                            PlaySong(_DisplayList[_currentSongIndex]);

                            // Start or continue the scanning
                            _timer.Start();
                            _isScanning = true;
                            UpdateScanControls();
                        }
                    }
                }
            }
            catch (Exception c)
            {
                c.ToString();
            }
        }
        /// <summary>
        /// Suggests contacts for the name after the last comma. Example: "A, B, Jo" looks up "Jo".
        /// Blank input or a trailing comma closes the popup.
        /// </summary>
        private void txtCowriters_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string input = txtCowriters.Text;
            if (string.IsNullOrWhiteSpace(input))
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
                return;
            }

            // Get the current name being typed (after the last comma)
            string currentName = input.Split(',').Last().Trim();
            if (string.IsNullOrWhiteSpace(currentName))
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
                return;
            }

            List<ContactDetailsModel> suggestions = config._SqliteManager.FindContactsByName(currentName);

            if (suggestions != null && suggestions.Any())
            {
                lbSuggestions.ItemsSource = suggestions;
                lbSuggestions.DisplayMemberPath = "FullName";
                popupSuggestions.IsOpen = true;
            }
            else
            {
                lbSuggestions.ItemsSource = null;
                popupSuggestions.IsOpen = false;
            }
        }

        /// <summary>
        /// Replaces the last name with the chosen contact and rejoins the names with ", ", dropping
        /// empty entries. Example: "A, , Jo" with "Jo X" chosen becomes "A, Jo X".
        /// </summary>
        private void lbSuggestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (lbSuggestions.SelectedItem is ContactDetailsModel selectedContact)
            {
                // Get the parts of the TextBox value
                var namesList = txtCowriters.Text.Split(',').Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p)).ToList();

                if (namesList.Count > 0)
                {
                    // Replace the last name with the selected contact's full name
                    namesList[namesList.Count - 1] = selectedContact.FullName;
                }
                else
                {
                    namesList.Add(selectedContact.FullName); // If no existing names, add the selected contact
                }

                // Update the TextBox with the selected name
                txtCowriters.Text = string.Join(", ", namesList);

                // Move the caret to the end of the text in the TextBox
                txtCowriters.CaretIndex = txtCowriters.Text.Length;

                // Close the suggestion popup
                popupSuggestions.IsOpen = false;
            }
        }

        /// <summary>
        /// Suggestion popup for the pitch name cells. Changes while the box is not focused are
        /// ignored, so text set by bindings as rows load does not open it. The popup and list are
        /// found by name inside the cell template.
        /// </summary>
        private async void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressPopup)
            {
                _suppressPopup = false;
                return;
            }

            var textBox = sender as TextBox;
            if (textBox == null) return;


            // Check if the TextBox is currently focused
            if (textBox.IsFocused == false)
            {
                return;
            }

            var parentGrid = (Grid)VisualTreeHelper.GetParent(textBox);
            var popup = parentGrid.FindName("popupSessionSuggestions") as Popup;
            var listBox = parentGrid.FindName("lbSessionSuggestions") as ListBox;
            string input = textBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(input))
            {
                popup.IsOpen = false;
                return;
            }

            // Cancel previous API call if still running
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // Wait briefly for user to finish typing (debounce)
                await Task.Delay(400, token);

                // Query logic moved to Task.Run
                var dbSuggestions = await Task.Run(() => config._SqliteManager.FindContactByName(input), token);
                var combinedSuggestions = new List<object>();

                if (dbSuggestions != null)
                {
                    combinedSuggestions.AddRange(dbSuggestions);
                }

                if (combinedSuggestions.Any())
                {
                    listBox.ItemsSource = combinedSuggestions;
                    listBox.DisplayMemberPath = "FullName"; // same for both types
                    // PlacementTarget is set here, and the selection handlers use it to know which
                    // cell to write to. They therefore work only on a popup opened by this method.
                    popup.PlacementTarget = textBox;
                    popup.Width = textBox.ActualWidth;
                    popup.IsOpen = true;

                    // select first by default
                    listBox.SelectedIndex = 0;
                }
                else
                {
                    popup.IsOpen = false;
                }
            }
            catch (TaskCanceledException)
            {
                // Ignore if user typed again before finishing
            }
        }


        /// <summary>
        /// Writes the clicked suggestion into the cell that opened the popup. The suppress flag
        /// keeps the resulting TextChanged from reopening the popup.
        /// </summary>
        private async void lbSessionSuggestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null || listBox.SelectedItem == null)
                return;

            var popup = listBox.Tag as Popup;
            if (popup == null)
                return;

            string name = string.Empty;

            if (listBox.SelectedItem is ContactDetailsModel contact)
            {
                // The written name is FirstName and LastName joined by a space, not FullName.
                name = contact.FirstName + " " + contact.LastName;
            }
            else
            {
                name = listBox.SelectedItem.ToString();
            }

            if (popup.PlacementTarget is TextBox targetTextBox)
            {
                // set flag before updating text
                _suppressPopup = true;

                targetTextBox.Text = name;
                // Pushes the text to the row item at once.
                targetTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            popup.IsOpen = false;
        }

        private async void lbSessionSuggestions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
                return;

            var popup = listBox.Tag as Popup;
            if (popup == null)
                return;

            switch (e.Key)
            {
                case Key.Return:
                    if (listBox.SelectedItem == null)
                        return;

                    string name = string.Empty;

                    if (listBox.SelectedItem is ContactDetailsModel contact)
                    {
                        name = contact.FirstName + " " + contact.LastName;
                    }
                    else
                    {
                        name = listBox.SelectedItem.ToString();
                    }
                    if (popup.PlacementTarget is TextBox targetTextBox)
                    {
                        // set flag before updating text
                        _suppressPopup = true;

                        targetTextBox.Text = name;
                        targetTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    }

                    popup.IsOpen = false;
                    e.Handled = true; // prevent newline from Enter
                    break;

                case Key.Escape:
                    popup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void txtSendToName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            var parentGrid = (Grid)VisualTreeHelper.GetParent(textBox);
            var popup = parentGrid.FindName("popupSessionSuggestions") as Popup;
            var listBox = parentGrid.FindName("lbSessionSuggestions") as ListBox;
            // Down arrow moves focus into an open list and selects the first entry, so Enter and
            // Escape reach the list handler.
            if (popup.IsOpen && e.Key == Key.Down && listBox.Items.Count > 0)
            {
                listBox.Focus();
                listBox.SelectedIndex = 0;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter applies the highlighted contact; Escape closes the list and returns focus to the
        /// co-writer box.
        /// </summary>
        private void lbSuggestions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Select item
                if (lbSuggestions.SelectedItem is ContactDetailsModel selected)
                {
                    ApplySelectedSuggestion(selected.FullName);
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Close dropdown
                popupSuggestions.IsOpen = false;

                // Move focus back to TextBox
                txtCowriters.Focus();
            }
        }

        /// <summary>
        /// Same replacement rule as the mouse handler, and focus is returned to the co-writer box.
        /// </summary>
        private void ApplySelectedSuggestion(string fullName)
        {
            // Get the parts of the TextBox value
            var namesList = txtCowriters.Text.Split(',')
                                             .Select(p => p.Trim())
                                             .Where(p => !string.IsNullOrEmpty(p))
                                             .ToList();

            if (namesList.Count > 0)
            {
                // Replace the last name with the selected suggestion
                namesList[namesList.Count - 1] = fullName;
            }
            else
            {
                // If no existing names, just add this one
                namesList.Add(fullName);
            }

            // Update the TextBox
            txtCowriters.Text = string.Join(", ", namesList);

            // Move the caret to the end
            txtCowriters.CaretIndex = txtCowriters.Text.Length;

            // Close the popup
            popupSuggestions.IsOpen = false;

            // Keep focus in the TextBox (so Enter doesn't trigger click behavior)
            txtCowriters.Focus();
        }

        #endregion
    }
}
