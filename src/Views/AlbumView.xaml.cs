/*
 * Shows the stored albums in one list and the songs tagged to the selected album in a second list,
 * and lets the user add, edit, delete, play, sort and rearrange both. RefreshAlbums rebuilds
 * _Albums from the AlbumManager singleton in SortIndex order. RefreshSongs then rebuilds _Songs by
 * looking up the selected album's TaggedSongs ids in the SQLite music table, keeping the tag
 * order. Reordering comes from the title-sort menus, from drag-and-drop with a save/reject bar,
 * and from a rearrange mode (left-click to pick items, right-click to place them); the saving
 * paths write SortIndex values and push the song order through ChangeSongOrder before SaveAlbums.
 * Playback goes through MainWindow.MusicPlayControl, while integer IsPlaying flags on albums and
 * songs record what was started. Nearly every handler wraps its body in a try with an empty catch,
 * so a failure ends the handler silently wherever it happened.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.DraggableListItems;
using MusicApp.Views.NagViews;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Path = System.IO.Path;

using Border = System.Windows.Controls.Border;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for AlbumView.xaml
    /// </summary>
    public partial class AlbumView : Page
    {
        /// <summary>
        /// The application's main window, taken in InitializeSettings; it owns the dialogs opened
        /// here, does view switching and holds the shared MusicPlayControl that plays songs and
        /// albums.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Bound once to ListAlbums. Its order is the order on screen, which
        /// BtnSaveCustomSorting_Click and the album right-click handler turn into SortIndex values.
        /// </summary>
        private ObservableCollection<AlbumInfo> _Albums;
        /// <summary>
        /// Bound once to ListSongs. It holds the selected album's songs in display order, and that
        /// same order is sent to the player and to ChangeSongOrder.
        /// </summary>
        private ObservableCollection<MusicFileData> _Songs;
        private int TotalFiles;
        /// <summary>
        /// Each manager wraps one list view and raises ProcessDrop, which dragMgr_ProcessDrop
        /// handles. The drop handlers read its IsDragInProgress so they leave an in-list reorder to
        /// the manager.
        /// </summary>
        private ListViewDragDropManager<AlbumInfo> _AlbumListDragManager;
        private ListViewDragDropManager<MusicFileData> _SongListDragManager;
        /// <summary>
        /// Songs are read through config._SqliteManager, not through this field.
        /// </summary>
        public SqliteManager _SqliteManager;
        /// <summary>
        /// Both fields hold process-wide instances from GetInstance. config carries the
        /// registration and licence state, and albumManager owns the album list and saves it.
        /// </summary>
        private Configuration config = Configuration.GetInstance;
        private AlbumManager albumManager = AlbumManager.GetInstance;


        /// <summary>
        /// Set by the DragEnter handlers. The next Drop uses it to show the save/reject bar once
        /// and then clears it, and UpdateCustomSortUI(false) clears it as well.
        /// </summary>
        private bool shouldShowSaveCustomSortOrderSection;
        /// <summary>
        /// Songs picked in rearrange mode by left-click, in the order they were clicked. Each entry
        /// has IsSelected set to true while it is listed, and the right-click handler uses the list
        /// and then clears it.
        /// </summary>
        private List<MusicFileData> selectedSongList = new List<MusicFileData>();
        /// <summary>
        /// Albums picked in rearrange mode, the album version of selectedSongList; entries carry
        /// IsSelect set to true.
        /// </summary>
        private List<AlbumInfo> selectedAlbumList = new List<AlbumInfo>();

        #region scrolling
        /// <summary>
        /// Height of the band at the top and at the bottom of the song list in which a drag that
        /// enters the list scrolls it by one step (see OnListViewDragEnter).
        /// </summary>
        private const int ScrollThreshold = 50;
        #endregion

        #region Constructor
        public AlbumView()
        {
            // Must run first so the named controls from the XAML exist before InitializeSettings
            // binds and wires them.
            InitializeComponent();            
            InitializeSettings();
        }  

        /// <summary>
        /// Builds the two collections, registers the page on the main window's AlbumView property,
        /// binds the lists, and attaches the drag-manager and drag/drop handlers. Hiding the save
        /// bar at the end also resets the pending-drag flag.
        /// </summary>
        private async void InitializeSettings()
        {
            try
            {
                // The as-cast gives null if the main window is of another type. The assignment two
                // lines down then throws, and the catch leaves the lists unbound and the drag
                // handlers unattached.
                _MainWin = Application.Current.MainWindow as MainWindow;
                _Albums = new ObservableCollection<AlbumInfo>();
                _Songs = new ObservableCollection<MusicFileData>();
                _MainWin.AlbumView = this;

                // The lists are bound once. Every later refresh or sort clears and refills these
                // same collection instances instead of replacing them, so the bindings stay live.
                ListAlbums.ItemsSource = _Albums;
                ListSongs.ItemsSource = _Songs;

                // Dragging stuff everything here
                _AlbumListDragManager = new ListViewDragDropManager<AlbumInfo>(ListAlbums);
                // Both managers share one generic handler; T is inferred as AlbumInfo or
                // MusicFileData from each manager's event.
                _AlbumListDragManager.ProcessDrop += dragMgr_ProcessDrop;
                _SongListDragManager = new ListViewDragDropManager<MusicFileData>(ListSongs);
                _SongListDragManager.ProcessDrop += dragMgr_ProcessDrop;
                // The album list also gets its own DragEnter/Drop handlers. These run alongside
                // the manager only to decide when the save/reject bar appears.
                ListAlbums.DragEnter += ListAlbums_DragEnter;
                ListAlbums.Drop += ListAlbums_Drop;
                

                // songs listview
                ListSongs.DragEnter += OnListViewDragEnter;
                // The song list's Drop handler also shows the save bar and removes a song dropped
                // in from another source.
                ListSongs.Drop += OnListViewDrop;

                // now update other settings
                UpdateCustomSortUI(false);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Raised only through OnPropertyChanged below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Module Initialization

        /// <summary>
        /// Opens the add-album dialog only if the free-album limit allows it. The albums are
        /// reloaded only when the dialog returns true, so a cancelled dialog leaves the list as it
        /// is.
        /// </summary>
        private void BtnAddAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ShowFreeAlbumLimitCompletedNags())
                {
                    // Owning the dialog with the main window and centring it on that window keeps
                    // it on top of the app.
                    AddAlbumWin w = new AddAlbumWin() { Owner = _MainWin, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    if (w.ShowDialog() == true)
                    {
                        RefreshAlbums();
                    }
                }               
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns true when another album may be added. Registered users always pass. For
        /// unregistered users the albums are counted without "Home Page Songs", and at 5 or more a
        /// TrialExpiredWarningWin is shown and false is returned. If an exception occurs, results
        /// keeps its starting value of false.
        /// </summary>
        private bool ShowFreeAlbumLimitCompletedNags()
        {
            bool results = false;
            try
            {
                if (!config.IsRegistered)
                {
                    // Example: "Home Page Songs" plus four user albums gives a count of 4, so
                    // adding is allowed; once a fifth user album exists the count is 5 and the
                    // warning appears.
                    if (albumManager.Albums.Where(a => a.AlbumTitle != "Home Page Songs").Count() >= 5)
                    {
                        var w = new TrialExpiredWarningWin(false);
                        w.ShowDialog();
                        results = false;
                    }
                    else
                    {
                        results = true;
                    }
                }
                else
                {
                    results = true;
                }
            }
            catch (Exception)
            { }
            return results;
        }

        /// <summary>
        /// Rebuilds the album list from albumManager in SortIndex order and selects the first
        /// album. The song list is only cleared here, not refilled; RefreshSongs fills it later
        /// from the selection.
        /// </summary>
        public void RefreshAlbums()
        {
            try
            {
                // Songs are cleared too, so songs of the previous album never stay on screen next
                // to a reloaded album list.
                _Albums.Clear();
                _Songs.Clear();
                // A new empty list replaces the old selection, because the rebuilt album list
                // starts outside any rearrange selection.
                selectedAlbumList = new List<AlbumInfo>();

                if (albumManager.Albums.Count > 0)
                {
                    // The null-conditional reads make a missing config count as false. Only
                    // registered users with licence type 4 or 5 get the redirect button on every
                    // album row.
                    var shouldShowMusicRedirectBtn = config?.IsRegistered == true && (config?.Licence_Type == 4 || config?.Licence_Type == 5);
                    // Albums are added in ascending SortIndex order. Both the 0-based and the
                    // 1-based numbering written elsewhere in this class therefore give the same
                    // on-screen order.
                    foreach (AlbumInfo item in albumManager.Albums.OrderBy(i => i.SortIndex))
                    {
                        item.IsMusicRedirectVisible = shouldShowMusicRedirectBtn;
                        _Albums.Add(item);
                    }
                    ListAlbums.SelectedIndex = 0;
                }
                // Runs even when no albums exist, so the "no albums" placeholder shows after the
                // last album is deleted.
                UpdateAlbumStatus();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows the empty-state grid exactly when _Albums is empty and hides it otherwise.
        /// </summary>
        private void UpdateAlbumStatus()
        {
            try
            {
                if (_Albums.Count > 0)
                {
                    GridNoAlbumsFound.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridNoAlbumsFound.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            { }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The named dialog host is added before anything else, because ShowDialogMessage
                // targets it by its identifier.
                AddAndInitializeDialogHost();
                RefreshAlbums();
                // RefreshAlbums already selects index 0 when albums exist. The songs are loaded
                // here explicitly because RefreshAlbums only clears them.
                if (ListAlbums.Items.Count > 0)
                {
                    ListAlbums.SelectedIndex = 0;
                    RefreshSongs();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Refills _Songs for the album at ListAlbums.SelectedIndex, or shows the "no songs"
        /// placeholder. It then writes the resulting list to a text file through
        /// ExportSongsToTextFile. If albums exist but nothing is selected, indexing with -1 throws
        /// and the catch ends the method with _Songs already cleared.
        /// </summary>
        public async void RefreshSongs()
        {
            try
            {
                if (ListAlbums.Items.Count > 0)
                {
                    _Songs.Clear();
                    // The rearrange selection is reset because the songs it pointed at are no
                    // longer listed.
                    selectedSongList = new List<MusicFileData>();
                    //
                    // filter songs
                    //
                    MusicApp.Models.AlbumInfo selectedAlbum = _Albums[ListAlbums.SelectedIndex];
                    // TotalSongCount decides whether the table is queried at all. A count of 0
                    // goes straight to the placeholder.
                    if (selectedAlbum.TotalSongCount > 0)
                    {
                        NoSongFoundMsg(false);
                        // GetDataFrommusictable is called once. The Where filter is lazy, so each
                        // FirstOrDefault below runs through the filtered rows again from the
                        // start.
                        var songs = config._SqliteManager.GetDataFrommusictable().Where(i => selectedAlbum.TaggedSongs.Contains(i.SongId));
                        if (songs != null)
                        {
                            // Walking TaggedSongs instead of the query result keeps the album's
                            // own song order. Example: TaggedSongs [7, 3, 9] with id 9 missing
                            // from the table gives _Songs [song 7, song 3]; id 9 is skipped and
                            // nothing is reported.
                            foreach (int song in selectedAlbum.TaggedSongs)
                            {
                                var it = songs.FirstOrDefault(i => i.SongId == song);
                                if (it != null) {
                                    _Songs.Add(it);
                                    Console.WriteLine(it);
                                }
                            }

                            // Every tagged id can be missing from the table even though
                            // TotalSongCount is above zero. In that case nothing was added and the
                            // placeholder is shown.
                            if (_Songs.Count == 0)
                            {
                                NoSongFoundMsg(true);
                            }
                        }
                    }
                    else
                    {
                        NoSongFoundMsg(true);
                    }
                }
                else
                {
                    NoSongFoundMsg(true);
                }

                // Convert obList to a list of MusicFileData objects
                List<MusicApp.Models.MusicFileData> songList = _Songs.ToList();



                // Specify the path to the output text file
                string filePath = @"C:\Users\songuser\Downloads\SongList.txt";

                // Call the ExportSongsToTextFile method
                ExportSongsToTextFile(songList, filePath);
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// Writes one tab-separated header line and then one line per song with its id, FileName
        /// and Artist, in list order. StreamWriter created from a path replaces any existing file.
        /// Failures such as a missing folder throw to the caller, and in RefreshSongs the catch
        /// absorbs them after _Songs is already filled.
        /// </summary>
        public void ExportSongsToTextFile(List<MusicApp.Models.MusicFileData> songList, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // Write column headers
                writer.WriteLine("Song ID\tTitle\tArtist\tAlbum\tDuration");

                // Iterate over each song
                foreach (MusicApp.Models.MusicFileData song in songList)
                {
                    // Build a line for the current song
                    string line = $"{song.SongId}\t{song.FileName}\t{song.Artist}";

                    // Write the line to the text file
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Shows either the placeholder grid or the song list, never both, so the two visibilities
        /// always change together.
        /// </summary>
        private void NoSongFoundMsg(bool shouldShow)
        {
            try
            {
                if (shouldShow)
                {
                    GridNoSongsFound.Visibility = Visibility.Visible;
                    ListSongs.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridNoSongsFound.Visibility = Visibility.Collapsed;
                    ListSongs.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Deletes the album whose row button was clicked, after a confirmation shown through
        /// DialogHost.Show. "Home Page Songs" is refused with a message and never deleted. The
        /// confirmation result is cast to bool, so a dialog closed without a bool result throws
        /// into the catch and nothing is deleted.
        /// </summary>
        private async void BtnDeleteAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (sender != null)
                {
                    var selectedAlbum = button.DataContext as AlbumInfo;
                    string text;
                    // The title string is the only thing that marks the protected album here; an
                    // album renamed to this title is refused as well.
                    if (selectedAlbum.AlbumTitle == "Home Page Songs")
                    {
                        text = $"This album can not be delete!";

                        await DialogHost.Show(new YesNoMsgBox("Delete Album", text, false));
                        return;
                    }

                    text = "Are you sure you would like to delete this album?" + Environment.NewLine +
                        "Note: This will un-tag all songs of this album.";

                    var shouldDelete = (bool)await DialogHost.Show(new YesNoMsgBox("Delete Album", text, false, true));
                    if (shouldDelete && selectedAlbum != null)
                    {
                        // IsPlaying is an integer flag, with 1 meaning started from this page. The
                        // player list is reset before the delete so the player does not keep songs
                        // of the removed album queued.
                        if (selectedAlbum.IsPlaying == 1)
                        {
                            // then this album is already playing. So we should reset the player
                            _MainWin.MusicPlayControl.ResetPlayerList();
                        }
                        // The delete is awaited before the reload, so RefreshAlbums sees the album
                        // list without this album.
                        await albumManager.DeleteAlbum(selectedAlbum);
                        RefreshAlbums();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens AddAlbumWin in edit mode for the row's album. The albums are reloaded whatever the
        /// dialog returns, so edits saved by the dialog show even if it does not report true.
        /// </summary>
        private void BtnEditAlbum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (sender != null)
                {
                    var selectedAlbum = button.DataContext as AlbumInfo;
                    if (selectedAlbum != null)
                    {
                        AddAlbumWin w = new AddAlbumWin(selectedAlbum, true) { Owner = _MainWin, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        w.ShowDialog();
                        RefreshAlbums();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Selects and scrolls to the album matching the given one by AlbumTitle after a 0.2 second
        /// wait. Matching by title instead of by reference still finds the album after
        /// RefreshAlbums, and the first album with that title wins. A null item throws inside the
        /// lambda and the catch makes the call do nothing.
        /// </summary>
        public async void SelectAlbum(AlbumInfo item)
        {
            try 
            {
                await Task.Delay(TimeSpan.FromSeconds(0.2));
                if (_Albums != null)
                {
                    var foundItem = _Albums.FirstOrDefault(i => i.AlbumTitle == item.AlbumTitle);
                    if (foundItem != null) {
                        ListAlbums.SelectedItem = foundItem;
                        ListAlbums.ScrollIntoView(item);
                    }
                }
            }
            catch (Exception) 
            { }
        }

        /// <summary>
        /// Switches the main window to the songs view. With no main window the null-conditional
        /// call does nothing.
        /// </summary>
        private void BtnGoToSongs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin?.SwitchToView(NavOptions.SongsView);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the player-out window for the song on the clicked row. An open side preview popup
        /// is closed first through its own close handler, which receives this click's sender and
        /// arguments.
        /// </summary>
        private void BtnGoToSongDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(sender != null && sender is Button)
                {
                    var button = sender as Button;
                    if(button != null)
                    {
                        var clickedSong = button.DataContext as MusicFileData;
                        if(clickedSong != null)
                        {
                            if (config.sidePreviewpopup != null)
                            {
                                config.sidePreviewpopup.btnClose_Click(sender, e);
                            }
                            // A new SongView is created only to call ShowPlayerOutWindow for the
                            // clicked song.
                            var s = new SongView();
                            s.ShowPlayerOutWindow(clickedSong);
                        }
                    }
                }
            }
            catch(Exception)
            { }
        }


        /// <summary>
        /// Plays the clicked song inside the context of the displayed album. Whatever is playing is
        /// stopped first, the song is flagged as playing, and the whole current _Songs list is
        /// handed to the player before PlaySong.
        /// </summary>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(sender != null && sender is Button)
                {
                    var button = sender as Button;
                    if (button != null)
                    {
                        var clickedSong = button.DataContext as MusicFileData;
                        if (clickedSong != null)
                        {
                            // Stopping first calls StopSong and Closesong, so two songs never play
                            // over each other.
                            BtnStop_Click(sender, e); // Stop any other song that is playing
                            clickedSong.IsPlaying = 1;
                            // The list must be handed to the player before PlaySong, so the player
                            // works from this album's songs and not from an earlier list.
                            _MainWin.MusicPlayControl.UpdateSongList(_Songs);
                            var songPlayed = _MainWin.MusicPlayControl.PlaySong(clickedSong);
                            // The flag is set before the call and set back to 0 when PlaySong
                            // reports failure, so a song that did not start is not shown as
                            // playing.
                            if (!songPlayed)
                            {
                                clickedSong.IsPlaying = 0;
                            }                            
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Handles the end of playback the same way as the Stop button, passing a null sender and
        /// null arguments.
        /// </summary>
        private void _CurrentSongWaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            BtnStop_Click(null, null);
        }

        /// <summary>
        /// Stops the current song through the player and then closes it with Closesong, passing the
        /// original sender and arguments on to it.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MainWin.MusicPlayControl.StopSong(false);
                _MainWin.MusicPlayControl.Closesong(sender, e);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Plays every displayed song of the album whose row button was clicked. All album flags
        /// are cleared and playback stopped first, then the row is selected, flagged as playing and
        /// marked in config as album playback.
        /// </summary>
        private void BtnAlbumPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StopOtherAlbumsIfPlaying();
                Button button = sender as Button;
                if (sender != null)
                {
                    var selectedAlbum = button.DataContext as AlbumInfo;
                    if (selectedAlbum != null)
                    {
                        //
                        // Select the album
                        //
                        var index = ListAlbums.Items.IndexOf(selectedAlbum);
                        // IndexOf returns -1 when the album is not in the list, and setting -1
                        // clears the selection.
                        ListAlbums.SelectedIndex = index;
                        
                        // Albums with no songs are selected but not played, and their flag stays
                        // 0.
                        if (selectedAlbum.TotalSongCount > 0)
                        {
                            //
                            // start playing now
                            //
                            selectedAlbum.IsPlaying = 1;
                            config.Albumbplay = true; // it is an album

                            // The ids come from _Songs, the songs RefreshSongs last put on screen,
                            // in display order.
                            var songIds = _Songs.Select(i => i.SongId).ToList();
                            var isPlaying =_MainWin.MusicPlayControl.PlayAlbum(songIds);
                            // Like single-song play, the album flag goes back to 0 when the player
                            // reports that it did not start.
                            if (!isPlaying)
                            {
                                selectedAlbum.IsPlaying = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sets IsPlaying to 0 on every album in albumManager and stops the player, so that at most
        /// one album is flagged when a new one starts.
        /// </summary>
        private void StopOtherAlbumsIfPlaying()
        {
            try
            {
                if (albumManager.Albums.Count > 0)
                {
                    foreach (var album in albumManager.Albums)
                    {
                        album.IsPlaying = 0;                       
                    }
                }

                _MainWin.MusicPlayControl.StopSong(false);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Stops playback. A button sender stops only that row's album and also closes the song. A
        /// null sender clears the flag on every album and only stops, which lets other code call it
        /// as BtnAlbumStop_Click(null, null).
        /// </summary>
        public void BtnAlbumStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (sender != null)
                {
                    var selectedAlbum = button.DataContext as AlbumInfo;
                    if (selectedAlbum != null)
                    {
                        selectedAlbum.IsPlaying = 0;
                        _MainWin.MusicPlayControl.StopSong(false);
                        _MainWin.MusicPlayControl.Closesong(sender, e);
                    }
                }
                else
                {
                    if (albumManager.Albums.Count > 0)
                    {
                        foreach (var album in albumManager.Albums)
                        {
                            album.IsPlaying = 0;
                        }
                    }

                    _MainWin.MusicPlayControl.StopSong(false);

                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Removes the row's song from the album currently selected in ListAlbums, not from an
        /// album taken from the row. Saving and reloading the songs happen only when UntagSong
        /// returns true, so a song that was not tagged causes no save.
        /// </summary>
        private async void BtnUntagSong_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                var button = sender as Button;
                if (button != null)
                {
                    var selectedAlbum = ListAlbums.SelectedItem as AlbumInfo;
                    var untagSong = button.DataContext as MusicFileData;
                    if (selectedAlbum != null && untagSong != null)
                    {
                        var items = albumManager.UntagSong(selectedAlbum, untagSong);
                        if (items)
                        {
                            await albumManager.SaveAlbums();
                            RefreshSongs();
                        }
                    }
                }
            }
        }
        #endregion

        #region Sorting
        // this sorting by using songs title
        private void MenuAscending_Click(object sender, RoutedEventArgs e)
        {
            // Both menu entries sort the displayed songs by FileName, not by a title field.
            PerformSongsSorting(true);
        }

        private void MenuDescending_Click(object sender, RoutedEventArgs e)
        {
            PerformSongsSorting(false);
        }

        /// <summary>
        /// Sorts _Songs by FileName using the default string comparison and stores the new order
        /// for the selected album. Example: "b.mp3", "a.mp3", "c.mp3" ascending becomes a, b, c,
        /// and the ids go to ChangeSongOrder in that order. With no album selected the index -1
        /// throws and nothing changes.
        /// </summary>
        private async void PerformSongsSorting(bool isAscending)
        {
            try
            {
                AlbumInfo theAlbum = _Albums[ListAlbums.SelectedIndex];
                if (theAlbum != null)
                {
                    List<MusicFileData> list = null;
                    if (_Songs != null)
                    {
                        if (isAscending)
                        {
                            // ToList copies the sorted result before _Songs is cleared. The lazy
                            // OrderBy reads _Songs, so clearing first would leave it nothing to
                            // sort.
                            list = _Songs.OrderBy(i => i.FileName).ToList();
                        }
                        else
                        {
                            list = _Songs.OrderByDescending(i => i.FileName).ToList();
                        }
                        _Songs.Clear();
                        foreach (var item in list)
                        {
                            _Songs.Add(item);
                        }
                        // An album without tagged songs is only re-sorted on screen and nothing is
                        // saved.
                        if (theAlbum.TaggedSongs.Count > 0)
                        {
                            // The albums are saved only when ChangeSongOrder reports a change.
                            if (albumManager.ChangeSongOrder(theAlbum, list.Select(i => i.SongId)))
                            {
                                await albumManager.SaveAlbums();
                            }
                            list.Clear();
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reorders only the displayed albums by AlbumTitle. SortIndex is not touched and nothing
        /// is saved. The new order lasts until RefreshAlbums restores SortIndex order, unless a
        /// save handler turns the display order into SortIndex first.
        /// </summary>
        private void PerformAlbumsSorting(bool sortByAscending)
        {
            try
            {
                IEnumerable<AlbumInfo> orderedAlbums = null;
                if (_Albums != null)
                {
                    if (sortByAscending)
                    {
                        orderedAlbums = _Albums.OrderBy(i => i.AlbumTitle);
                    }
                    else
                    {
                        orderedAlbums = _Albums.OrderByDescending(i => i.AlbumTitle);
                    }

                    // The sorted query is copied before Clear, because OrderBy reads _Albums
                    // lazily and would otherwise see an empty collection.
                    var list = orderedAlbums.ToList();
                    _Albums.Clear();
                    foreach (var item in list)
                    {
                        _Albums.Add(item);
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void MenuAlbumAscending_Click(object sender, RoutedEventArgs e)
        {
            PerformAlbumsSorting(true);
        }

        private void MenuAlbumDescending_Click(object sender, RoutedEventArgs e)
        {
            PerformAlbumsSorting(false);
        }
        #endregion

        #region Sorting Logics UI
        /// <summary>
        /// Handles a drop from either drag manager by exchanging the items at the old and new
        /// positions. The two Move calls are ordered after taking the smaller and larger index, so
        /// the direction of the drag does not matter.
        /// </summary>
        private void dragMgr_ProcessDrop<T>(object sender, ProcessDropEventArgs<T> e) where T : class
        {
            try
            {
                // Example: [A, B, C, D] with OldIndex 1 and NewIndex 3 gives oldIndex 1 and
                // newIndex 3. Move(1, 3) makes [A, C, D, B] and Move(2, 1) makes [A, D, C, B], so
                // B and D have swapped while C stays in place.
                var newIndex = Math.Max(e.OldIndex, e.NewIndex);
                var oldIndex = Math.Min(e.OldIndex, e.NewIndex);
                //
                // perform the drop animation
                //
                if (oldIndex < 0)
                {
                    // A negative OldIndex marks an item from outside the list. Max picks NewIndex,
                    // and the item is inserted there.
                    e.ItemsSource.Insert(newIndex, e.DataItem);
                }
                else
                {
                    // If either slot holds null, nothing moves and Effects is left as it was.
                    if (e.ItemsSource[oldIndex] == null || e.ItemsSource[newIndex] == null)
                    {
                        return;
                    }
                    e.ItemsSource.Move(oldIndex, newIndex);
                    e.ItemsSource.Move(newIndex - 1, oldIndex);
                }
                // Reporting Move tells the drag source that the item was moved and not copied.
                e.Effects = DragDropEffects.Move;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs when a drag enters the song list. It allows a move, scrolls one step when the
        /// cursor enters within ScrollThreshold of the top or bottom edge, and notes that a reorder
        /// is under way so the next drop shows the save bar. DragEnter fires once per entry, so
        /// there is one step per entry and no continuous scrolling.
        /// </summary>
        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.Move;
                var mousePosition = e.GetPosition(sender as ListView);
                // Example: with ActualHeight 400, entering at Y below 50 scrolls up and entering
                // at Y above 350 scrolls down.
                if (mousePosition.Y < ScrollThreshold)
                {
                    ScrollListView(sender as ListView, -1);
                }
                else if (mousePosition.Y > (sender as ListView).ActualHeight - ScrollThreshold)
                {
                    ScrollListView(sender as ListView, 1);
                }

                if (!shouldShowSaveCustomSortOrderSection)
                {
                    shouldShowSaveCustomSortOrderSection = true;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Moves the list's ScrollViewer by direction in the viewer's own units: whole items when
        /// it scrolls logically, pixels otherwise. If no ScrollViewer is found in the template,
        /// nothing happens.
        /// </summary>
        private void ScrollListView(ListView listView, int direction)
        {
            try
            {
                var scrollViewer = FindVisualChild<ScrollViewer>(listView);
                if (scrollViewer != null)
                {
                    var offset = scrollViewer.VerticalOffset;
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + direction);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its own children are
        /// searched, and the first element of type T found is returned, or null if there is none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles a drop on the song list. A pending reorder shows the save/reject bar and clears
        /// the flag. When the drop belongs to the song manager's own drag, the handler returns and
        /// leaves the move to dragMgr_ProcessDrop. When the sender is not ListSongs, the dragged
        /// song is removed from the song collection and the bar is shown.
        /// </summary>
        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            try
            {
                // This runs before the Effects check, so even a refused drop shows the bar after a
                // drag has entered.
                if (shouldShowSaveCustomSortOrderSection)
                {
                    UpdateCustomSortUI(true);
                    shouldShowSaveCustomSortOrderSection = false;
                }

                if (e.Effects == DragDropEffects.None)
                {
                    return;
                }

                var musicFileData = e.Data.GetData(typeof(MusicFileData)) as MusicFileData;
                if (sender == ListSongs)
                {
                    if (_SongListDragManager.IsDragInProgress == true)
                    {
                        return;
                    }
                }
                else
                {
                    (ListSongs.ItemsSource as ObservableCollection<MusicFileData>).Remove(musicFileData);
                    UpdateCustomSortUI(true);
                }
            }
            catch (Exception)
            { }
        }
        
        /// <summary>
        /// The album version of OnListViewDrop. It shows the save bar after a drag, returns during
        /// the album manager's own drag, and removes the dropped AlbumInfo when the sender is not
        /// ListAlbums.
        /// </summary>
        private void ListAlbums_Drop(object sender, DragEventArgs e)
        {
            try {
                if (shouldShowSaveCustomSortOrderSection)
                {
                    UpdateCustomSortUI(true);
                    shouldShowSaveCustomSortOrderSection = false;
                }

                if (e.Effects == DragDropEffects.None)
                {
                    return;
                }

                var albumInfo = e.Data.GetData(typeof(AlbumInfo)) as AlbumInfo;
                if (sender == ListAlbums)
                {
                    if (_AlbumListDragManager.IsDragInProgress == true)
                    {
                        return;
                    }
                }
                else
                {
                    (ListAlbums.ItemsSource as ObservableCollection<AlbumInfo>).Remove(albumInfo);
                    UpdateCustomSortUI(true);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Allows a move and notes a pending reorder, so the next album drop shows the save bar.
        /// </summary>
        private void ListAlbums_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.Move;
                if (!shouldShowSaveCustomSortOrderSection)
                {
                    shouldShowSaveCustomSortOrderSection = true;
                }
            }
            catch (Exception)
            { }
        }
        
        private void MenuCustomSortSong_Click(object sender, RoutedEventArgs e)
        {
            // not in use currently
        }

        private void MenuAlbumCustom_Click(object sender, RoutedEventArgs e)
        {
            // not in use currently
        }

        /// <summary>
        /// Saves the on-screen order. Each album gets its display position as SortIndex (0, 1, 2
        /// …), and the displayed song order is pushed only into the selected album.
        /// ChangeSongOrder's result is not checked and SaveAlbums always runs, after which the bar
        /// is hidden.
        /// </summary>
        private async void BtnSaveCustomSorting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < _Albums.Count; i++)
                {
                    AlbumInfo album = _Albums[i];
                    album.SortIndex = i;

                    // Only the selected album's songs are in _Songs, so writing them into any
                    // other album would give it the wrong songs.
                    if (i == ListAlbums.SelectedIndex) // to ensure that sort of the song is aving only for the oalbum in which sorting was done
                    {
                        if (album != null && album.TotalSongCount > 0)
                        {
                            var songs = _Songs.Select(o => o.SongId);
                            albumManager.ChangeSongOrder(album, songs);
                        }
                    }
                }

                Logger.Log("BtnSaveCustomSorting_Click", "Saving albms order");
                await albumManager.SaveAlbums();
                UpdateCustomSortUI(false);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The save/reject bar is the GridOptions row, 40 units high when shown and 0 when hidden.
        /// Hiding it also clears the pending-drag flag, so a later drop does not show it again by
        /// itself.
        /// </summary>
        private void UpdateCustomSortUI(bool shouldShowUI)
        {
            try
            {
                if (shouldShowUI)
                {
                    GridOptions.Height = new GridLength(40);
                }
                else
                {
                    shouldShowSaveCustomSortOrderSection = false;
                    GridOptions.Height = new GridLength(0);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Throws away unsaved reordering by reloading the albums from albumManager and selecting
        /// the same album again.
        /// </summary>
        private void BtnRejectChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // refreshing by clicking on the previously selected album
                var lastSelectedAlbum = _Albums[ListAlbums.SelectedIndex];
                // The album instance is read before the reload. RefreshAlbums adds albumManager's
                // own instances, so the same reference is found again by IndexOf unless the
                // manager's list has changed.
                UpdateCustomSortUI(false);
                RefreshAlbums();
                var newIndex = _Albums.IndexOf(lastSelectedAlbum);

                // If the album is no longer there, IndexOf gives -1, and RefreshSongs then throws
                // on index -1 into its catch with the songs cleared.
                ListAlbums.SelectedIndex = newIndex;
                RefreshSongs();
            }
            catch (Exception)
            { }
        }
        #endregion    
        
        /// <summary>
        /// In song rearrange mode, a left-click adds the song to selectedSongList or removes it
        /// again, changing IsSelected to match. Newly picked rows run StartScaleAnimation on their
        /// "SecondGridBorder". The event is not marked handled, so normal selection and dragging
        /// still happen after this preview.
        /// </summary>
        private void ListSongs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // the purpose is to select songs that are to be rearenged (customized) 
            Point mousePosition = e.GetPosition(ListSongs);
            // The hit test runs outside the try. Clicks on empty space or on non-item parts give
            // null and are ignored.
            object clickedItem = GetClickedListViewItem(mousePosition);

            try
            {
                // Check if the click occurred on a list view item
                if (clickedItem != null)
                {
                    var clickedSong = clickedItem as MusicFileData;

                    if (clickedSong != null)
                    {
                        // if custom rearange button is selected then proceed
                        if (rearangeChkSong.IsChecked == true)
                        {
                            // Clicking a picked song again unpicks it, so a song is never in the
                            // list twice.
                            if (selectedSongList.Contains(clickedSong))
                            {
                                selectedSongList.Remove(clickedSong);
                                clickedSong.IsSelected = false;
                            }
                            else
                            {
                                selectedSongList.Add(clickedSong);
                                clickedSong.IsSelected = true;

                                // The container can be null for a virtualized row; the animation
                                // is then skipped but the song is still picked.
                                ListViewItem item = ListSongs.ItemContainerGenerator.ContainerFromItem(clickedItem) as ListViewItem;
                                if(item != null)
                                {
                                    Border border = FindVisualChild<Border>(item, "SecondGridBorder");
                                    if(border != null)
                                    {
                                        StartScaleAnimation(border);
                                    }
                                }
                            }
                            ListSongs.SelectedItem = clickedItem;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Gives the element a new ScaleTransform with its origin at the top-left corner and runs
        /// the same two-second ease-in-out animation on X and Y. Any RenderTransform the element
        /// already had is replaced.
        /// </summary>
        private void StartScaleAnimation(UIElement element)
        {
            try
            {
                ScaleTransform scaleTransform = new ScaleTransform(1, 1); // Start with scale 1
                element.RenderTransformOrigin = new Point(0.0, 0.0);
                element.RenderTransform = scaleTransform;

                DoubleAnimation animation = new DoubleAnimation
                {
                    From = 1.0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(2),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
                };

                scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Fades the element's opacity from 0 to 1 over one second with ease-in-out. BeginAnimation
        /// replaces any opacity animation already running on it.
        /// </summary>
        private void StartBorderAnimation(UIElement element1)
        {
            try
            {
                DoubleAnimation animation1 = new DoubleAnimation
                {
                    From = 0.0,
                    To = 1.0,
                    Duration = TimeSpan.FromSeconds(1),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
                };
                element1.BeginAnimation(UIElement.OpacityProperty, animation1);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Depth-first search for a descendant that is of type T and has the given Name, returning
        /// the first match or null. A child that is not a FrameworkElement is skipped together with
        /// its whole subtree. An exception returns whatever had been found, which is null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent, string childName) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            try
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                    if (child != null)
                    {
                        if (child is T && child.Name == childName)
                        {
                            foundChild = (T)child;
                            break;
                        }
                        else
                        {
                            foundChild = FindVisualChild<T>(child, childName);
                            if (foundChild != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return foundChild;
        }

        // Method to retrieve the clicked list view item based on the mouse position
        private object GetClickedListViewItem(Point mousePosition)
        {
            // Hit-tests ListSongs at the point and climbs visual parents until it reaches a
            // ListViewItem, then returns that item's DataContext (the song). A hit outside any
            // item climbs to the root and returns null.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(ListSongs, mousePosition);
            try
            {
                if (hitTestResult != null)
                {
                    DependencyObject dependencyObject = hitTestResult.VisualHit;
                    while (dependencyObject != null && !(dependencyObject is ListViewItem))
                    {
                        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                    }

                    if (dependencyObject != null)
                    {
                        return (dependencyObject as ListViewItem).DataContext;
                    }
                }
            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Places the songs picked by left-click relative to the right-clicked song. The new order
        /// is then saved with the album SortIndex values, and the rearrange selection is cleared.
        /// Nothing happens when no songs are picked, when the click misses every item, or when the
        /// clicked song is itself picked.
        /// </summary>
        private async void ListSongs_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            /// to prcoess the song rearragnement
        
            try
            {
                if (selectedSongList != null && selectedSongList.Count > 0)
                {
                    Point mousePosition = e.GetPosition(ListSongs);
                    object clickedItem = GetClickedListViewItem(mousePosition);
                    List<MusicFileData> _concurrentList = null;
                    List<MusicFileData> _targetList = null;
                    List<int> _concurrentSongIds = new List<int>();
                    

                    if (clickedItem != null)
                    {
                        ListSongs.SelectedItem = clickedItem;

                        var clickedSong = clickedItem as MusicFileData;
                        if (!selectedSongList.Contains(clickedSong))
                        {
                            if (clickedSong != null)
                            {
                                // A working copy of the displayed songs. _targetList is the picked
                                // list itself, in the order the songs were clicked.
                                _concurrentList = _Songs.ToList();
                                _targetList = selectedSongList;

                                // Find index of the clicked song in the list
                                int indexOfClickedSong = _concurrentList.IndexOf(clickedSong);

                                // With two songs and one picked, the two entries trade places,
                                // whichever one is picked.
                                if(_concurrentList.Count == 2 && _targetList.Count == 1)
                                {
                                    // then swap the position of the songs
                                    var song1 = _concurrentList[0];
                                    var song2 = _concurrentList[1];
                                    if(song1 == _targetList[0])
                                    {
                                        _concurrentList[0] = song2;
                                        _concurrentList[1] = song1;
                                    }
                                    else if(song2 == _targetList[0])
                                    {
                                        _concurrentList[0] = song2;
                                        _concurrentList[1] = song1;
                                    }
                                }
                                else if (selectedSongList.Count == 1) // to chcek of the list only contains 1 song
                                {
                                    // Both isAtEnd and indexOfClickedSong come from the list
                                    // before removal. Example: [A, B, C, D, E], pick B, click D
                                    // (index 3): removing B gives [A, C, D, E], and inserting at 3
                                    // gives [A, C, D, B, E], so B lands after D. Picking D and
                                    // clicking B (index 1) gives [A, D, B, C, E], so D lands
                                    // before B.
                                    bool isAtEnd = indexOfClickedSong == (_concurrentList.Count - 1);

                                    foreach(var song in _targetList) // clear the songs from their intensional positions
                                    {
                                        if (_concurrentList.Contains(song))
                                        {
                                            // List.Remove removes only the first equal entry,
                                            // which is enough because a song appears once in
                                            // _Songs.
                                            _concurrentList.Remove(song);
                                        }
                                    }

                                    if(isAtEnd)
                                    {
                                        // When the clicked song was last, the picked song is
                                        // appended after it.
                                        _concurrentList.AddRange(_targetList);
                                    }
                                    else
                                    {
                                        // Insert song before the clicked song

                                        _concurrentList.InsertRange(indexOfClickedSong, _targetList);
                                    }
                                }
                                else // for if the list contains more than 1 item
                                {
                                    // remove the old plle position of the song
                                    // remove the songs form the concurrent list
                                    foreach (var song in _targetList) // clear the songs from their intensional positions
                                    {
                                        // Every picked song is removed first and the clicked
                                        // song's index is looked up again, because the removals
                                        // shift positions.
                                        if (_concurrentList.Contains(song))
                                        {
                                            _concurrentList.Remove(song);
                                        }
                                    }

                                    // again find the indesx of the songd in which we have to paste the song
                                    int indexOfClickedSong2 = _concurrentList.IndexOf(clickedSong);

                                    if (indexOfClickedSong2 >= 0)
                                    {
                                        bool isAtEnd = indexOfClickedSong2 == (_concurrentList.Count - 1); // is that the item is at the end of the list?

                                        // Several picked songs go right after the clicked song in
                                        // click order. Example: [A, B, C, D, E], pick E then A,
                                        // click C: after removal [B, C, D], C is at 1, and
                                        // inserting at 2 gives [B, C, E, A, D].
                                        if (_targetList.Count > 1)
                                        {

                                            if (isAtEnd)
                                            {
                                                _concurrentList.AddRange(_targetList);
                                            }
                                            else
                                            {
                                                // Insert song before the clicked song

                                                _concurrentList.InsertRange(indexOfClickedSong2 + 1, _targetList);
                                            }
                                        }
                                        else
                                        {
                                            if (isAtEnd)
                                            {
                                                // then past above the targeted song
                                                _concurrentList.InsertRange(indexOfClickedSong2, _targetList);
                                            }
                                            else
                                            {
                                                _concurrentList.InsertRange(indexOfClickedSong2 + 1, _targetList);
                                            }
                                        }
                                    }
                                }
                            }

                            // now update the list on UI
                            _Songs.Clear();

                            // update sorting indexes of the songs
                            for (int index = 0; index < _concurrentList.Count; index++)
                            {
                                // _Songs is refilled from the working copy, so the screen shows
                                // the new order before it is saved.
                                var song = _concurrentList[index];
                                _Songs.Add(song);
                                _concurrentSongIds.Add(song.SongId);
                            }

                            // The same save as BtnSaveCustomSorting_Click: albums get 0-based
                            // SortIndex values, and only the selected album takes the new song
                            // order.
                            for (int i = 0; i < _Albums.Count; i++)
                            {
                                AlbumInfo album = _Albums[i];
                                album.SortIndex = i;

                                if (i == ListAlbums.SelectedIndex) // to ensure that sort of the song is aving only for the oalbum in which sorting was done
                                {
                                    if (album != null && album.TotalSongCount > 0)
                                    {
                                        var songs = _Songs.Select(o => o.SongId);
                                        albumManager.ChangeSongOrder(album, songs);
                                    }
                                }
                            }

                            Logger.Log("BtnSaveCustomSorting_Click", "Saving albums order");
                            await albumManager.SaveAlbums();
                            UpdateCustomSortUI(false);

                            // The highlight flags are turned off before the list is emptied. After
                            // the clear they could no longer be reached.
                            foreach (var s in selectedSongList)
                            {
                                s.IsSelected = false;
                            }

                            //
                            // now clear the new selecttion
                            //

                            selectedSongList.Clear();
                            selectedSongList = new List<MusicFileData>();
                        }
                    }
                }
            }
            catch (Exception)
            { }      
        }


        /// <summary>
        /// In album rearrange mode, a left-click picks or unpicks the album (IsSelect) and animates
        /// the "AlbumSecondGridBorder" of newly picked rows. Every click on an album then schedules
        /// RefreshSongs.
        /// </summary>
        private void ListAlbums_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // this function is used to select albums to select albums for rearagning

            Point mousePosition = e.GetPosition(ListAlbums);
            object clickedItem = GetClickedAlbumListViewItem(mousePosition);

            if (clickedItem != null)
            {
                var clickedAlbum = clickedItem as AlbumInfo;
                if (clickedAlbum != null)
                {
                    // check of album rearrange is active
                    if (rearangeChk.IsChecked == true)
                    {
                        if (selectedAlbumList.Contains(clickedAlbum))
                        {
                            selectedAlbumList.Remove(clickedAlbum);
                            clickedAlbum.IsSelect = false;
                        }
                        else
                        {
                            selectedAlbumList.Add(clickedAlbum);
                            clickedAlbum.IsSelect = true;

                            // The container may be null for a virtualized row, and then the
                            // animation is simply skipped.
                            ListViewItem item = ListAlbums.ItemContainerGenerator.ContainerFromItem(clickedItem) as ListViewItem;
                            if (item != null)
                            {
                                Border border = FindVisualChild<Border>(item, "AlbumSecondGridBorder");
                                if (border != null)
                                {
                                    StartScaleAnimation(border);
                                }
                            }
                        }                         
                    }
                    // show songs
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The preview event arrives before the ListViewItem changes the selection.
                        // Queuing RefreshSongs at Background priority makes it run after that,
                        // when SelectedIndex already points at the clicked album.
                        RefreshSongs();
                    }), DispatcherPriority.Background);
                }
            }
        }

        // Method to retrieve the clicked list view item based on the mouse position
        private object GetClickedAlbumListViewItem(Point mousePosition)
        {
            // Same hit test and parent climb as GetClickedListViewItem, but against ListAlbums,
            // returning the row's album or null.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(ListAlbums, mousePosition);
            try
            {
                if (hitTestResult != null)
                {
                    DependencyObject dependencyObject = hitTestResult.VisualHit;
                    while (dependencyObject != null && !(dependencyObject is ListViewItem))
                    {
                        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                    }

                    if (dependencyObject != null)
                    {
                        return (dependencyObject as ListViewItem).DataContext;
                    }
                }
            }
            catch (Exception)
            { }

            return null;
        }

        /// <summary>
        /// Album version of the song placement. It uses the same rules (swap for two albums,
        /// before/after by original index for one picked album, after the target in click order for
        /// several) and then numbers the albums from 1. The album data is deleted and re-added in
        /// that order, SaveAlbums runs, and the album selection is cleared.
        /// </summary>
        private async void ListAlbum_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Basically we select the dropped item and store its index, then we select the target item
            // we store that index as well, and now we proceed with the arangement
            // when all the songs deselct the selected items

            try
            {
                if (selectedAlbumList != null && selectedAlbumList.Count > 0)
                {
                    Point mousePosition = e.GetPosition(ListAlbums);
                    object clickedItem = GetClickedAlbumListViewItem(mousePosition);
                    List<AlbumInfo> _concurrentList = null;
                    List<AlbumInfo> _targetList = null;

                    if (clickedItem != null)
                    {
                        // The right-clicked album becomes selected even when no reordering
                        // follows.
                        ListAlbums.SelectedItem = clickedItem;

                        var clickedAlbum = clickedItem as AlbumInfo;
                        if (!selectedAlbumList.Contains(clickedAlbum))
                        {
                            if (clickedAlbum != null)
                            {
                                _concurrentList = _Albums.ToList();
                                _targetList = selectedAlbumList;

                                // Find index of the clicked song in the list
                                int indexOfClickedAlbum = _concurrentList.IndexOf(clickedAlbum);

                                // With two albums and one picked, they swap, whichever one is
                                // picked.
                                if (_concurrentList.Count == 2 && selectedAlbumList.Count == 1)
                                {
                                    // then swap the position of the songs
                                    var album1 = _concurrentList[0];
                                    var album2 = _concurrentList[1];
                                    if (album1 == _targetList[0])
                                    {
                                        _concurrentList[0] = album2;
                                        _concurrentList[1] = album1;
                                    }
                                    else if (album2 == _targetList[0])
                                    {
                                        _concurrentList[0] = album2;
                                        _concurrentList[1] = album1;
                                    }
                                }
                                else if (selectedAlbumList.Count == 1) // to chcek of the list only contains 1 song
                                {
                                    // isAtEnd and indexOfClickedAlbum are taken before the picked
                                    // albums are removed, exactly as in the song version.
                                    bool isAtEnd = indexOfClickedAlbum == (_concurrentList.Count - 1);

                                    foreach (var song in _targetList) // clear the songs from their intensional positions
                                    {
                                        if (_concurrentList.Contains(song))
                                        {
                                            _concurrentList.Remove(song);
                                        }
                                    }

                                    if (isAtEnd)
                                    {
                                        _concurrentList.AddRange(_targetList);
                                    }
                                    else
                                    {
                                        // Insert song before the clicked song

                                        _concurrentList.InsertRange(indexOfClickedAlbum, _targetList);
                                    }
                                }
                                else // for if the list contains more than 1 item
                                {
                                    // remove the old plle position of the song
                                    // remove the songs form the concurrent list
                                    foreach (var song in _targetList) // clear the songs from their intensional positions
                                    {
                                        if (_concurrentList.Contains(song))
                                        {
                                            _concurrentList.Remove(song);
                                        }
                                    }

                                    // again find the indesx of the songd in which we have to paste the song
                                    int indexOfClickedAlbum2 = _concurrentList.IndexOf(clickedAlbum);

                                    // Removing the picked albums shifts positions, so the clicked
                                    // album's index is looked up again before inserting.
                                    if (indexOfClickedAlbum2 >= 0)
                                    {
                                        bool isAtEnd = indexOfClickedAlbum2 == (_concurrentList.Count - 1); // is that the item is at the end of the list?

                                        if (_targetList.Count > 1)
                                        {

                                            if (isAtEnd)
                                            {
                                                _concurrentList.AddRange(_targetList);
                                            }
                                            else
                                            {
                                                // Insert song before the clicked song

                                                _concurrentList.InsertRange(indexOfClickedAlbum2 + 1, _targetList);
                                            }
                                        }
                                        else
                                        {
                                            if (isAtEnd)
                                            {
                                                // then past above the targeted song
                                                _concurrentList.InsertRange(indexOfClickedAlbum2, _targetList);
                                            }
                                            else
                                            {
                                                _concurrentList.InsertRange(indexOfClickedAlbum2 + 1, _targetList);
                                            }
                                        }
                                    }
                                }
                            }

                            // now update the list on UI
                            _Albums.Clear();

                            List<int> _concurrentAlbumIds = new List<int>();
                            // update sorting indexes of the songs
                            int sortIndex = 1;
                            // SortIndex starts at 1 here, while BtnSaveCustomSorting_Click starts
                            // at 0; RefreshAlbums only compares the values, so both give the same
                            // order.
                            foreach (var song in _concurrentList)
                            {
                                song.SortIndex = sortIndex;
                                _Albums.Add(song);
                                _concurrentAlbumIds.Add(song.AlbumId);
                                sortIndex++;
                            }

                            // now delete the old album sorted data and ad new correct data

                            if(await albumManager.DeleteAlbumData()) // this deletes all the album data
                            {
                                // The album data is re-added only if DeleteAlbumData reports
                                // success, and in _Albums order, so the stored order matches the
                                // numbering just written.
                                foreach (var album in _Albums)
                                {
                                    if(album != null)
                                    {
                                        albumManager.AddAlbumData(album);
                                    }
                                }
                            }
                        }

                        // to perform saving anyway
                        await albumManager.SaveAlbums();
                        UpdateCustomSortUI(false);

                        // The highlight flags are cleared before the list is reset, for the same
                        // reason as in the song handler.
                        foreach(var song in selectedAlbumList)
                        {
                            song.IsSelect = false;
                        }

                        //
                        // now clear the new selecttion
                        //

                        selectedAlbumList.Clear();
                        selectedAlbumList = new List<AlbumInfo>();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Turning album rearrange mode off drops every picked album and its highlight, so an old
        /// pick cannot be used after the mode is turned on again.
        /// </summary>
        private void rearangeChk_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var song in selectedAlbumList)
                {
                    song.IsSelect = false;
                }
                selectedAlbumList.Clear();
                selectedAlbumList = new List<AlbumInfo>();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Turning song rearrange mode off clears every pick and IsSelected flag in the same way.
        /// </summary>
        private void rearangeChkSong_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var song in selectedSongList)
                {
                    song.IsSelected = false;
                }
                selectedSongList.Clear();
                selectedSongList = new List<MusicFileData>();
            }
            catch (Exception)
            { }
        }

        

        // uplaoding image 

        private async void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click on an album's border lets the user choose a new cover image. This is
            // offered only to registered users with licence type 4, 5 or 7; other users and other
            // buttons get no reaction.
            if (config.IsRegistered)
            {
                if(config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                {
                    if (e.ChangedButton == MouseButton.Right)
                    {


                        if (sender is Border border)
                        {
                            int albumId = 0;

                            // Because the else branch returns, selectedAlbum is definitely
                            // assigned for the code after this if.
                            if (border.DataContext is AlbumInfo selectedAlbum)
                            {
                                albumId = selectedAlbum.AlbumId;
                                string title = selectedAlbum.AlbumTitle;
                            }
                            else
                            {
                                MessageBox.Show("Selected item is not a valid album.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                return; // Exit the method
                            }
                            // Open a file dialog
                            var openFileDialog = new Microsoft.Win32.OpenFileDialog
                            {
                                Filter = "Image Files|*.png;*.jpg",
                                Title = "Select an Image"
                            };

                            // ShowDialog returns true only when a file was chosen. Both outcomes
                            // end with RefreshAlbums.
                            if (openFileDialog.ShowDialog() == true)
                            {
                                try
                                {
                                    // Convert image to Base64 asynchronously
                                    string base64Image = await ConvertImageToBase64(openFileDialog.FileName);

                                    // The cover is saved with the album: SaveAlbums gives the rows new ids, so
                                    // the stored row can't be found by the shown album's id.
                                    selectedAlbum.ImageUrl = base64Image;
                                    // The cover is stored as a Base64 string in ImageUrl. A false
                                    // result from SaveAlbums is turned into an exception, so the
                                    // same message box reports it as a read or conversion error.
                                    bool success = await albumManager.SaveAlbums();

                                    if (!success)
                                        throw new Exception("Failed to update database.");

                                    // Refresh albums asynchronously (off the main thread)
                                    RefreshAlbumsAndCleanup();
                                }
                                catch (Exception ex)
                                {
                                    // The error is shown, but the change to ImageUrl is not
                                    // undone.
                                    MessageBox.Show($"Error processing the file: {ex.Message}",
                                                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                // Reloads at once. RefreshAlbumsAndCleanup was started without
                                // await, so it can reload again later when GetAlbums completes.
                                RefreshAlbums();
                            }
                            else
                            {
                                RefreshAlbums();
                            }
                        }
                    }
                }
            }
           
        }

        // Asynchronous method to convert an image to Base64
        private async Task<string> ConvertImageToBase64(string filePath)
        {
            // Reads the whole file into a buffer sized to its length and returns it as Base64,
            // which grows by four characters per three bytes. For example, a 300,000-byte JPEG
            // becomes a 400,000-character string. The file is opened read-only and closed before
            // the conversion.
            byte[] imageBytes;
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                imageBytes = new byte[fileStream.Length];
                await fileStream.ReadAsync(imageBytes, 0, (int)fileStream.Length);
            }
            return Convert.ToBase64String(imageBytes);
        }

        // Asynchronous method to refresh albums and perform cleanup
        private async Task RefreshAlbumsAndCleanup()
        {
            // Run the GetAlbums method off the main thread
            bool isCompleted = await Task.Run(() => albumManager.GetAlbums());

            // GetAlbums runs on a pool thread. The await resumes on the context it started from,
            // which is the UI context here, so RefreshAlbums can update the controls. The list is
            // rebuilt only when GetAlbums returns true.
            if (isCompleted == true)
            {
                RefreshAlbums();
            }
        }

        /// <summary>
        /// Shows a non-empty album's songs in the songs view, or tells the user the album is empty
        /// through the named dialog host.
        /// </summary>
        private async void BtnLoadAlbum_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            try
            {
                if(btn != null && btn.DataContext is AlbumInfo) 
                { 
                    AlbumInfo selectedAlbum = (AlbumInfo)btn.DataContext;

                    if (selectedAlbum.TaggedSongs.Count > 0)
                    {
                        _MainWin?.SwitchToView(NavOptions.SongsView);
                        // The 200 ms pause runs between switching views and handing over the song
                        // ids. SongView is read through null-conditionals, so if it is null the
                        // ids are dropped.
                        await Task.Delay(200);

                        _MainWin?.SongView?.UpdateDisplaySongList(true, selectedAlbum.TaggedSongs);
                    }
                    else
                    {
                        await ShowDialogMessage(new YesNoMsgBox("Album Empty!", "This album has no tagged songs."));
                    }
                }
            }
            catch(Exception)
            { }
        }
        #region Dialog
        /// <summary>
        /// Adds a DialogHost with the identifier "WinDialogHost33" to RootGrid. ShowDialogMessage
        /// opens its dialogs by that identifier.
        /// </summary>
        private void AddAndInitializeDialogHost()
        {
            try {

                var dialogHost = new DialogHost();
                dialogHost.Identifier = "WinDialogHost33";
                RootGrid.Children.Add(dialogHost);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows the message box in the named host and returns the dialog's result. If showing
        /// fails, for example because no host with that identifier is loaded, it returns false.
        /// </summary>
        private async Task<object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                return await DialogHost.Show(msgBox, "WinDialogHost33");
            }
            catch (Exception)
            { }
            return false;
        }
        #endregion
    }
}
