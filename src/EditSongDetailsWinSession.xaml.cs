/*
 * Backs a WPF dialog for editing one song's details, opened either for a library song or for a
 * saved version of one. The constructor takes a JSON snapshot of the chosen item and keeps its
 * path. InitializeSettings then wires the window: it makes itself the binding context, applies
 * licence-based visibility, fills the combo boxes, loads album titles and the item's fields into
 * the controls, and asynchronously copies the source audio into two WAV files in the app's temp
 * folder. Playback controls stay in their initial state until those copies finish. For a library
 * song the player is also opened on the original file.
 */
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using Newtonsoft.Json;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using static MusicApp.Models.MusicFileData;
using MusicApp.Models.Recording;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using Formatting = System.Xml.Formatting;
using MusicApp.Models.MediaPlayer;
using System.Threading;
using MusicApp.Models.VersionModel;
using SessionModel = MusicApp.Models.SessionModel;

namespace MusicApp
{
    public partial class EditSongDetailsWinSession : Window
    {

        private string CurrentPosition = string.Empty;
        /// <summary>
        /// Filled in the constructor with a JSON snapshot of the song or version as it was when the
        /// dialog opened.
        /// </summary>
        private string metadataJson = "";
        private string originalFilePath = "";
        private string recordedFilePath = "";
        #region Declaration Properties

        /// <summary>
        /// App-wide singletons: the album list feeds RefreshAlbumList and the configuration drives
        /// the licence checks in ShowProVersionUIIfNotRegistered.
        /// </summary>
        private AlbumManager albumManager = AlbumManager.GetInstance;
        private Configuration config = Configuration.GetInstance;
        private bool _IsRecording = false;
        private bool _IsLisning = false;
        private bool _IsStartover = false;
        private bool _IsAppendAudio = false;
        private bool _IsPaused = false;
        private bool _IsSplitAudio = false;
        private bool _IsDontSplitAudio = false;
        private bool _IsClose = false;
        private bool _isBtnForward = false;
        private int _SelectedTab = 0;
        private bool _shouldApplyMerge = false;
        private bool _ShowLyrics;
        private bool _ShowVersion;

        private CloudManager cloudManager = CloudManager.GetInstance;
        public ICloudDrive cloudDrive { get; private set; }

        /// <summary>
        /// Opened at the end of InitializeSettings, and only for a library song, with _MMDevice as
        /// the output device.
        /// </summary>
        private MusicPlayer _musicPlayer = new MusicPlayer();
        private AudioMeterModel meter = new AudioMeterModel();
        private bool IsDragging = false;
        private bool IsPlaying = false;
        private TimeSpan recCounter = TimeSpan.Zero;
        private int RecSecCounter = 0;
        private int StartTimeInSec = 0;
        private List<string> _OutputDevice;

        private string _OriginalSongPath;
        private MediaPlayer _mediaPlayer = new MediaPlayer();
        private bool closing = false;

        private MusicFileData _Song;
        private bool _suppressPopup = true;

        private bool _IsVersionSave = false;
        private MusicFileData _SelectedSong;

        #endregion

        private VersionData _SelectedVersionSong;
        private MainWindow _MainWin;
        private System.Timers.Timer _RecordingTimer;
        public ObservableCollection<string> _Albums;

        #region Recording

        private List<CSCore.CoreAudioAPI.MMDevice> InputDevices;
        private CSCore.SoundIn.WasapiCapture soundIn;
        private CSCore.CoreAudioAPI.MMDevice _MMDevice;
        private IWaveSource convertedSource;
        private WaveWriter waveWriter;
        private System.Timers.Timer _SongPlayTimer;

        #endregion



        private TabItem _tabUserPage;
        public event Action<string> SongViewOptionsChanged;
        /// <summary>
        /// Bound list of session PRO entries; the setter only replaces the reference held in
        /// _sessionProDetails.
        /// </summary>
        public ObservableCollection<string> sessionProDetails
        {
            get => _sessionProDetails;
            set
            {
                _sessionProDetails = value;
            }
        }

        public ObservableCollection<string> signedOneStopDetails
        {
            get => _signedOneStopDetails;
            set
            {
                _signedOneStopDetails = value;
            }
        }

        /// <summary>
        /// Returns null when the application's main window is not a MainWindow, because of the as
        /// cast.
        /// </summary>
        private MainWindow getMainWin()
        {
            return System.Windows.Application.Current.MainWindow as MainWindow;
        }

        private PlayerWin _playerWin;
        public EditSongDetailsWinSession(MusicFileData selectedSong = null, bool showLyrics = false, PlayerWin playerWin = null, bool IsVersion = false, VersionData versionSong = null)
        {
            _ShowLyrics = showLyrics;

            _ShowVersion = IsVersion;

            // selectedSong wins when given. Otherwise versionSong is required: its FilePath is
            // read at once, and a null there throws before the window is built.
            if (selectedSong != null)
            {
                _OriginalSongPath = selectedSong.FilePath;
                _Song = selectedSong;
                metadataJson = JsonConvert.SerializeObject(selectedSong);
            }         
            else
            {
                _OriginalSongPath = versionSong.FilePath;
                _SelectedVersionSong = versionSong;
                metadataJson = JsonConvert.SerializeObject(versionSong);
            }
            
            InitializeComponent();
            
            // Runs before _mediaPlayerManager and _playerWin are assigned below, so setup code
            // before its first await sees them unset.
            InitializeSettings();

            // The manager keys items by FilePath and stores the play state on the item as an int
            // flag: 1 while playing, 0 otherwise.
            _mediaPlayerManager = new MediaPlayerManager<VersionData>(item => item.FilePath, (item, isPlaying) => item.IsPlaying = isPlaying ? 1 : 0);

            _playerWin = playerWin;

        }


        
        private bool _VersionEdit = false;
        /// <summary>
        /// async void, so the constructor does not wait. Everything up to the first await runs
        /// during construction, and the WAV copies and player opening finish later on the UI
        /// thread. An exception at any step, including inside the awaited copies, is caught here
        /// and skips all remaining steps.
        /// </summary>
        private async void InitializeSettings()
        {
            try
            {
                // Bindings in the XAML resolve against this window's public members.
                DataContext = this;
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                this.Owner = _MainWin;
                _SelectedSong = new MusicFileData();
                _Albums = new ObservableCollection<string>();
                // Shows the main window's GridShade while this dialog is up. If the main window is
                // not a MainWindow, this throws and the rest of the setup is skipped.
                _MainWin.GridShade.Visibility = Visibility.Visible;
                ShowProVersionUIIfNotRegistered();
                CmbMic.SelectionChanged += CmbMic_SelectionChanged;
                CmbSpeaker.SelectionChanged += CmbSpeaker_SelectionChanged;
                _SongPlayTimer = new System.Timers.Timer();
                _SongPlayTimer.Elapsed += this._SongPlayTimer_Elapsed;
                // 1000 ms with AutoReset, so once started Elapsed repeats every second; as a
                // System.Timers.Timer it raises Elapsed on a thread-pool thread, not the UI
                // thread.
                _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                _SongPlayTimer.AutoReset = true;
                // Each window gets its own copy of the Utility lists, so changes made through
                // these collections do not reach the shared lists.
                _sessionProDetails = new ObservableCollection<string>(Utility.sessionProDetails);
                _signedOneStopDetails = new ObservableCollection<string>(Utility.signedOneStopDetails); 
                InputDevices = new List<CSCore.CoreAudioAPI.MMDevice>();
                _OutputDevice = new List<string>();
                // Combo sources must be set before LoadSongDetails, which selects items by stored
                // index and by text.
                InitializeComboboxes();
                UpdateRecordingSection(IsRecordingEnabled: true);
                RefreshAlbumList();
                LoadSongDetails();
                
                // Playback buttons are held with all three flags false until the temp WAV copies
                // exist, then switched with the first flag true.
                PlaybackBtnController(false, false, false);
                if (_Song != null)
                {
                    // Both temp files are rebuilt from the same source. For an MP3, each is a
                    // fresh decode, so tmpRecording.wav and tmpRecordingDuplicate.wav start
                    // identical.
                    var folderPath = AppInfo.AppDataTempDirPath;
                    var wavFilePath = Path.Combine(folderPath, "tmpRecording.wav");
                    var originalDuplicateFilePath = Path.Combine(folderPath, "tmpRecordingDuplicate.wav");

                    await ConvertMp3AndCopyFile(_Song.FilePath, wavFilePath);
                    await ConvertMp3AndCopyFile(_Song.FilePath, originalDuplicateFilePath);

                    // The player opens the original file, not the temp WAV copies.
                    _musicPlayer.Open(_OriginalSongPath, _MMDevice);
                    PlaybackBtnController(true, false, false);
                }

                // The constructor sets only one of _Song and _SelectedVersionSong, so just one of
                // these branches runs; a version gets the same two temp copies but no player is
                // opened.
                if (_SelectedVersionSong != null)
                {
                    var folderPath = AppInfo.AppDataTempDirPath;
                    var wavFilePath = Path.Combine(folderPath, "tmpRecording.wav");
                    var originalDuplicateFilePath = Path.Combine(folderPath, "tmpRecordingDuplicate.wav");
                    await ConvertMp3AndCopyFile(_SelectedVersionSong.FilePath, wavFilePath);
                    await ConvertMp3AndCopyFile(_SelectedVersionSong.FilePath, originalDuplicateFilePath);

                    PlaybackBtnController(true, false, false);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Decodes an MP3 to a WAV beside the input, e.g. song.mp3 gives song.wav in the same
        /// folder, then copies that WAV over outputFilePath. Other files are copied unchanged with
        /// overwrite. The extension test ignores case, so .MP3 is decoded too.
        /// </summary>
        private async Task ConvertAndCopyFile(string inputFilePath, string outputFilePath)
        {
            if (Path.GetExtension(inputFilePath).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                var wavFilePath = Path.ChangeExtension(inputFilePath, ".wav");

                using (var reader = new Mp3FileReader(inputFilePath))
                using (var writer = new WaveFileWriter(wavFilePath, reader.WaveFormat))
                {
                    await reader.CopyToAsync(writer);  // Async read and write operations
                }

                File.Copy(wavFilePath, outputFilePath, true);  // IOException might be raised by File.Copy if there's a problem
            }
            else
            {
                File.Copy(inputFilePath, outputFilePath, true);  // IOException might be raised by File.Copy if there's a problem
            }
        }

        /// <summary>
        /// Unlike ConvertAndCopyFile, the MP3 is decoded straight to outputFilePath with its
        /// extension set to .wav, so nothing is written beside the input; for the .wav temp names
        /// used above the path is unchanged. Any other file, such as M4A or WAV, is copied byte for
        /// byte with overwrite, keeping its original encoding under the output name.
        /// </summary>
        private async Task ConvertMp3AndCopyFile(string inputFilePath, string outputFilePath)
        {
            if (Path.GetExtension(inputFilePath).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                var wavFilePath = Path.ChangeExtension(outputFilePath, ".wav");
                using (var reader = new Mp3FileReader(inputFilePath))
                using (var writer = new WaveFileWriter(wavFilePath, reader.WaveFormat))
                {
                    await reader.CopyToAsync(writer);
                }
            }
            else
            {
                File.Copy(inputFilePath, outputFilePath, true); 
            }
        }

        /// <summary>
        /// Three cases. Unregistered shows every upgrade banner and hides the rich editor.
        /// Registered with licence type 4, 5 or 7 hides all banners and shows the editor, ISRC,
        /// pitch and co-writer grids. Any other registered licence hides only the Pro and import
        /// banners and shows co-writers, leaving the other controls as the XAML defines them.
        /// </summary>
        private void ShowProVersionUIIfNotRegistered()
        {
            try
            {
                if (!config.IsRegistered)
                {
                    GridUpgradeToPro.Visibility = Visibility.Visible;
                    GridUpgradeToProImport.Visibility = Visibility.Visible;
                    GridUpgradeToProPlus.Visibility = Visibility.Visible;
                    GridUpgradeToProPlusForSession.Visibility = Visibility.Visible;
                    GridUpgradeToProPlusRichEditor.Visibility = Visibility.Visible;
                    RichTextEditor.Visibility = Visibility.Hidden;

                    // The margin is changed only in the unregistered case; the other cases keep
                    // the XAML margin.
                    RichTextBorder.Margin = new Thickness(20, 10, 20, 10);
                    RichTextBorder.Visibility = Visibility.Visible;

                }
                else if (config.IsRegistered && (config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7))
                {
                    GridUpgradeToPro.Visibility = Visibility.Hidden;
                    GridUpgradeToProImport.Visibility = Visibility.Hidden;
                    GridUpgradeToProPlus.Visibility = Visibility.Hidden;
                    GridUpgradeToProPlusForSession.Visibility = Visibility.Hidden;
                    GridUpgradeToProPlusRichEditor.Visibility = Visibility.Hidden;
                    RichTextEditor.Visibility = Visibility.Visible;
                    RichTextBorder.Visibility = Visibility.Visible;
                    ISRCGrid.Visibility = Visibility.Visible;
                    PitchGrid.Visibility = Visibility.Visible;
                    CowritersGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    GridUpgradeToPro.Visibility = Visibility.Hidden;
                    GridUpgradeToProImport.Visibility = Visibility.Hidden;
                    GridUpgradeToProPlus.Visibility = Visibility.Visible;
                    GridUpgradeToProPlusForSession.Visibility = Visibility.Visible;
                    CowritersGrid.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {

            }
        }



        /// <summary>
        /// Rebuilds _Albums from scratch in title order. Duplicate titles stay as separate entries,
        /// and an empty album list leaves it empty.
        /// </summary>
        public void RefreshAlbumList()
        {
            try
            {
                _Albums.Clear();
                if (albumManager.Albums.Count > 0)
                {
                    foreach (var album in albumManager.Albums.OrderBy(i => i.AlbumTitle))
                    {
                        _Albums.Add(album.AlbumTitle);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies the stored fields of whichever item the constructor kept into the controls; the
        /// version branch fills fewer fields and leaves ISRC, moods and co-writers untouched. Any
        /// exception, such as a missing file when its length is read, is shown in an error box and
        /// the remaining fields stay unset.
        /// </summary>
        private void LoadSongDetails()
        {
            try
            {

                if (_Song != null)
                {
                    var data = _Song;
                    TxtSongTitle.Text = data.FileName;
                    TxtISRC.Text = data.ISRC;

                    // The imported date wins over the recorded date. With neither, the label keeps
                    // its existing text and the value shows a dash.
                    if (data.DateImported != null)
                    {
                        LblSongDate.Content = "Imported Date : ";
                        TxtSongDate.Content = data.DateImported.Value.ToString();
                    }
                    else if (data.DateRecorded != null)
                    {
                        LblSongDate.Content = "Recorded Date : ";
                        TxtSongDate.Content = data.DateRecorded.Value.ToString();
                    }
                    else
                        TxtSongDate.Content = "-";

                    // A style not found in Utility.Styles shows as Blank.
                    bool isValidStyle = Utility.Styles.Contains(data.Style);
                    CmbStyle.Text = isValidStyle ? data.Style : "Blank";


                    // Stored values are used directly as item positions in the lists set by
                    // InitializeComboboxes.
                    CmbTempo.SelectedIndex = data.Tempo;
                    CmbMood1.SelectedIndex = data.Mood1;
                    CmbMood2.SelectedIndex = data.Mood2;

                    txtCowriters.Text = data.Cowriters;

                    if (!string.IsNullOrEmpty(data.Lyrics))
                    {
                        LoadLyricsIntoRichTextBox(TxtLyrics, data.Lyrics); // Display formatted text
                    }
                    // Rating goes through Utility.GetRatingValue rather than being used as an
                    // index directly.
                    CmbRating.SelectedIndex = Utility.GetRatingValue(data.Rating);
                    CmbCompleteStatus.SelectedIndex = data.CompletedStatus;
                    CmbRecordStatus.SelectedIndex = data.RecordingStatus;
                    CmbCopyrightStatus.SelectedIndex = data.CopyrightStatus;
                    CmbRecordStatus.SelectedIndex = data.RecordingStatus;
                    CmbRegProStatus.SelectedIndex = data.RegisteredWithPro;
                    TxtComments.Text = data.Comments;

                    if (!string.IsNullOrEmpty(data.FilePath))
                    {
                        FileInfo file = new FileInfo(data.FilePath);
                        TxtExistingSongFilePath.Text = data.FilePath;
                        // Length, size and format all come from the file on disk. FileInfo.Length
                        // throws when the file is missing, which lands in the catch below.
                        TxtCurrentLength.Text = GetSongLength(file.Extension, data.FilePath);
                        TxtCurrentFileSize.Text = Utility.ToFileSizeString(file.Length);
                        TxtCurrentFileFormat.Text = file.Extension.ToString();
                    }
                }
                else
                {
                    var data = _SelectedVersionSong;
                    TxtSongTitle.Text = data.FileName;

                    if (data.DateImported != null)
                    {
                        LblSongDate.Content = "Imported Date : ";
                        TxtSongDate.Content = data.DateImported.Value.ToString();
                    }
                    else if (data.DateRecorded != null)
                    {
                        LblSongDate.Content = "Recorded Date : ";
                        TxtSongDate.Content = data.DateRecorded.Value.ToString();
                    }
                    else
                        TxtSongDate.Content = "-";

                    bool isValidStyle = Utility.Styles.Contains(data.Style);
                    CmbStyle.Text = isValidStyle ? data.Style : "Blank";

                    CmbTempo.SelectedIndex = data.Tempo;
                    if (!string.IsNullOrEmpty(data.Lyrics))
                    {
                        LoadLyricsIntoRichTextBox(TxtLyrics, data.Lyrics); // Display formatted text
                    }
                    CmbRating.SelectedIndex = Utility.GetRatingValue(data.Rating);
                    CmbCompleteStatus.SelectedIndex = data.CompletedStatus;
                    CmbRecordStatus.SelectedIndex = data.RecordingStatus;
                    CmbCopyrightStatus.SelectedIndex = data.CopyrightStatus;
                    CmbRecordStatus.SelectedIndex = data.RecordingStatus;
                    CmbRegProStatus.SelectedIndex = data.RegisteredWithPro;
                    TxtComments.Text = data.Comments;

                    if (!string.IsNullOrEmpty(data.FilePath))
                    {
                        FileInfo file = new FileInfo(data.FilePath);
                        TxtExistingSongFilePath.Text = data.FilePath;
                        TxtCurrentLength.Text = GetSongLength(file.Extension, data.FilePath);
                        TxtCurrentFileSize.Text = Utility.ToFileSizeString(file.Length);
                        TxtCurrentFileFormat.Text = file.Extension.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }



        }

        /// <summary>
        /// Returns HH:mm:ss built from the Hours, Minutes and Seconds components, so fractions are
        /// dropped and days are not shown: 3 min 7.6 s gives 00:03:07. The extension test ignores
        /// case. Unknown extensions, an empty path or a read failure all return 00:00:00.
        /// </summary>
        private string GetSongLength(string extention, string filePath)
        {
            string totalLength = "00:00:00";
            try
            {

                if (!string.IsNullOrEmpty(filePath))
                {
                    if (extention.ToUpper() == ".MP3")
                    {
                        using (var reader = new Mp3FileReader(filePath))
                        {
                            var TotalSeconds = reader.TotalTime;
                            totalLength = TotalSeconds.Hours.ToString("00") + ":" + TotalSeconds.Minutes.ToString("00") + ":" + TotalSeconds.Seconds.ToString("00");
                        }
                    }
                    else if (extention.ToUpper() == ".WAV")
                    {
                        using (var reader = new CueWaveFileReader(filePath))
                        {
                            var TotalSeconds = reader.TotalTime;
                            totalLength = TotalSeconds.Hours.ToString("00") + ":" + TotalSeconds.Minutes.ToString("00") + ":" + TotalSeconds.Seconds.ToString("00");
                        }
                    }
                    else if (extention.ToUpper() == ".M4A")
                    {
                        // Media Foundation is started for the M4A reader and shut down after the
                        // reader is disposed.
                        NAudio.MediaFoundation.MediaFoundationApi.Startup();
                        using (var reader = new MediaFoundationReader(filePath))
                        {
                            var TotalSeconds = reader.TotalTime;
                            totalLength = TotalSeconds.Hours.ToString("00") + ":" + TotalSeconds.Minutes.ToString("00") + ":" + TotalSeconds.Seconds.ToString("00");
                        }
                        NAudio.MediaFoundation.MediaFoundationApi.Shutdown();

                    }
                }
            }
            catch (Exception ex)
            {

            }
            return totalLength;
        }



        private void UpdateRecordingSection(bool IsRecordingEnabled)
        {
        }
        #region Comboboxes

        private int previousTabIndex;
        private List<VersionData> originalVersionList;
        private List<VersionData> currentVersionList;
        private ObservableCollection<SessionModel.SessionDetails> _sessionDetails;
        public ObservableCollection<string> _sessionProDetails;
        public ObservableCollection<string> _signedOneStopDetails;
        bool _isComboBoxInitialized = false;
        private readonly MediaPlayerManager<VersionData> _mediaPlayerManager;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isSelectionMade;
        /// <summary>
        /// Sets each combo's item list first, then the PRO and one-stop lists, then the title
        /// fields.
        /// </summary>
        private void InitializeComboboxes()
        {
            try
            {
                CmbStyle.ItemsSource = Utility.Styles;
                CmbRating.ItemsSource = Utility.Ratings;
                CmbTempo.ItemsSource = Utility.Tempos;
                CmbMood1.ItemsSource = Utility.Moods;
                CmbMood2.ItemsSource = Utility.Moods;
                // Only the first four completion statuses are offered.
                CmbCompleteStatus.ItemsSource = Utility.SongCompletedStatus.Take(4).ToList();
                CmbRecordStatus.ItemsSource = Utility.RecordStatus;
                CmbCopyrightStatus.ItemsSource = Utility.CopyrightStatus;
                CmbRegProStatus.ItemsSource = Utility.RegisteredWithProStatus;
                tabledropdown();
                LoadSongData();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Assigns each backing collection to its property, which stores the same reference back.
        /// </summary>
        private void tabledropdown()
        {
            try
            {
                sessionProDetails = _sessionProDetails;
                signedOneStopDetails = _signedOneStopDetails;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills the title box and originalSong with the library song's file name. For a version
        /// song both are left as they are here.
        /// </summary>
        private void LoadSongData()
        {
            try
            {
                if (_Song != null)
                {
                    TxtSongTitle.Text = _Song.FileName;
                    originalSong.Text = _Song.FileName;
                }
            }
            catch (Exception ex)
            {

            }
        }


        #endregion
        #region XAML Events


        /// <summary>
        /// Closing by the title button follows the same path as Cancel.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnCancel_Click(sender, e);
            }
            catch (Exception ex)
            {
                
            }
        }

        #endregion
    }
}
