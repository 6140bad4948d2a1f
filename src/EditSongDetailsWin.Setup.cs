/*
 * Sets up the song-detail editing window for either a library song or a saved version of one. The
 * constructor records which item is being edited and keeps a JSON snapshot of it, then starts
 * InitializeSettings. InitializeSettings wires up devices, timers, albums, licence-dependent
 * panels and song details, then copies the audio into two fixed WAV files in the app temp folder,
 * converting MP3 first. RefreshAlbumList fills the bindable album-title collection from the shared
 * AlbumManager, and ShowProVersionUIIfNotRegistered shows or hides editor and upgrade panels by
 * registration and licence type.
 */
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.CoreAudioAPI;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using MusicApp.Models.MediaPlayer;
using MusicApp.Models.Recording;
using MusicApp.Models.VersionModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using File = System.IO.File;
using Image = System.Windows.Controls.Image;
using MediaPlayer = System.Windows.Media.MediaPlayer;
using Path = System.IO.Path;
using RichTextBox = System.Windows.Controls.RichTextBox;
using Timer = System.Timers.Timer;
using VersionModel = MusicApp.Models.VersionModel;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for EditSongDetailsWin.xaml
    /// </summary>
    public partial class EditSongDetailsWin : Window
    {
        #region Declaration..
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

        private bool _ShowLyrics = false;
        private bool _ShowVersion = false;

        private bool IsDragging;
        private bool IsPlaying = false;
        private bool closing = false;

        private int RecSecCounter;
        private int StartTimeInSec;

        /// <summary>
        /// Created empty in InitializeSettings, so it is null until that method has run.
        /// </summary>
        private List<string> _OutputDevice = null;

        private string _OriginalSongPath;
        /// <summary>
        /// Only one of _Song and _SelectedVersionSong is set by the constructor, and
        /// InitializeSettings picks its temp-copy branch by which one is non-null.
        /// </summary>
        private MusicFileData _Song;
        private bool _IsVersionSave = false;
        private MusicFileData _SelectedSong;
        private VersionModel.VersionData _SelectedVersionSong;

        private MainWindow _MainWin;

        private Timer _RecordingTimer;

        public ObservableCollection<string> _Albums;
        public ICloudDrive cloudDrive { get; private set; }

        /// <summary>
        /// The as cast gives null rather than throwing when the application's main window is not a
        /// MainWindow.
        /// </summary>
        private MainWindow getMainWin()
        {
            return Application.Current.MainWindow as MainWindow;
        }

        private List<MMDevice> InputDevices = null;
        private CSCore.SoundIn.WasapiCapture soundIn = null;
        private MMDevice _MMDevice = null;
        private IWaveSource convertedSource = null;
        private WaveWriter waveWriter = null;
        /// <summary>
        /// A System.Timers.Timer, so its Elapsed handler runs on a thread-pool thread rather than
        /// the UI thread.
        /// </summary>
        private Timer _SongPlayTimer;
        private TabItem _tabUserPage;

        PlayerWin _playerWin;

        private bool _VersionEdit;
        private int previousTabIndex;
        private List<VersionModel.VersionData> originalVersionList;
        private List<VersionModel.VersionData> currentVersionList;
        private bool _suppressTextChanged;
        /// <summary>
        /// Readonly, so it can only be assigned in the constructor, which happens after the
        /// synchronous part of InitializeSettings has already run.
        /// </summary>
        private readonly MediaPlayerManager<VersionModel.VersionData> _mediaPlayerManager;
        private CancellationTokenSource _cancellationTokenSource;

        public event Action<string> SongViewOptionsChanged;
        string CurrentPosition = string.Empty;

        #endregion

        #region Constructor..

        /// <summary>
        /// JSON snapshot of the song or version exactly as passed to the constructor, taken before
        /// any editing in this window.
        /// </summary>
        string metadataJson = "";
        private string originalFilePath = "";
        private string recordedFilePath = "";
        private AlbumManager albumManager = AlbumManager.GetInstance;
        private Configuration config = Configuration.GetInstance;
        private CloudManager cloudManager = CloudManager.GetInstance;
        private MusicPlayer _musicPlayer = new MusicPlayer();
        private AudioMeterModel meter = new AudioMeterModel();
        private TimeSpan recCounter = TimeSpan.Zero;
        private MediaPlayer _mediaPlayer = new MediaPlayer();

        /// <summary>
        /// At least one of selectedSong and versionSong must be non-null; if selectedSong is null,
        /// versionSong.FilePath is read directly and a null versionSong throws here.
        /// </summary>
        public EditSongDetailsWin(MusicFileData selectedSong = null, bool showLyrics = false, PlayerWin playerWin = null, bool IsVersion = false, VersionModel.VersionData versionSong = null)
        {
            _ShowLyrics = showLyrics;
            _ShowVersion = IsVersion;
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

            // InitializeSettings is async void, so it runs up to its first await before the
            // constructor continues, and the MP3 conversion and file copies finish later with no
            // task to await.
            InitializeComponent();
            InitializeSettings();
            // The manager identifies each version by its FilePath and records playback state on
            // the item as 1 for playing and 0 for stopped.
            _mediaPlayerManager = new MediaPlayerManager<VersionModel.VersionData>(
                             item => item.FilePath,
                             (item, isPlaying) => item.IsPlaying = isPlaying ? 1 : 0);
            _playerWin = playerWin;
        }
        #endregion
        #region Settings..ss

        private async void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                _SelectedSong = new MusicFileData();
                _Albums = new ObservableCollection<string>();
                _MainWin.GridShade.Visibility = Visibility.Visible;

                ShowProVersionUIIfNotRegistered();

                CmbMic.SelectionChanged += CmbMic_SelectionChanged;
                CmbSpeaker.SelectionChanged += CmbSpeaker_SelectionChanged;

                _SongPlayTimer = new Timer();
                _SongPlayTimer.Elapsed += _SongPlayTimer_Elapsed;
                // One-second ticks that repeat because AutoReset is true; the timer is configured
                // here but not started.
                _SongPlayTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                _SongPlayTimer.AutoReset = true;

                InputDevices = new List<MMDevice>();
                _OutputDevice = new List<string>();

                InitializeComboboxes();
                UpdateRecordingSection(true);
                RefreshAlbumList();
                LoadSongDetails();

                // Playback buttons start disabled and are enabled only after the temp copies
                // exist.
                PlaybackBtnController(false, false, false);

                if (_Song != null)
                {
                    var tempDir = AppInfo.AppDataTempDirPath;

                    // Both branches write the same two fixed names, so opening another song
                    // overwrites the previous temp copies.
                    var tempRecordingPath = Path.Combine(tempDir, "tmpRecording.wav");
                    var duplicateFilePath = Path.Combine(tempDir, "tmpRecordingDuplicate.wav");

                    // Only convert MP3, skip conversion for WAV/FLAC
                    await ConvertMp3AndCopyFile(_Song.FilePath, tempRecordingPath);
                    await ConvertMp3AndCopyFile(_Song.FilePath, duplicateFilePath);

                    // Playback uses the untouched original file, not the temp copy, on whatever
                    // device _MMDevice holds at this point; the version branch below opens no file
                    // in _musicPlayer.
                    _musicPlayer.Open(_OriginalSongPath, _MMDevice);
                    PlaybackBtnController(true, false, false);
                }
                else if (_SelectedVersionSong != null)
                {
                    var tempDir = AppInfo.AppDataTempDirPath;

                    var tempRecordingPath = Path.Combine(tempDir, "tmpRecording.wav");
                    var duplicateFilePath = Path.Combine(tempDir, "tmpRecordingDuplicate.wav");

                    // Only convert MP3, skip conversion for WAV/FLAC
                    await ConvertMp3AndCopyFile(_SelectedVersionSong.FilePath, tempRecordingPath);
                    await ConvertMp3AndCopyFile(_SelectedVersionSong.FilePath, duplicateFilePath);


                    PlaybackBtnController(true, false, false);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// For MP3 input the WAV is written beside the source file, using its name with a .wav
        /// extension, and that file is then copied over outputFilePath; any other extension is
        /// copied unchanged.
        /// </summary>
        private async Task ConvertAndCopyFile(string inputFilePath, string outputFilePath)
        {
            // Determine file extension
            string fileExtension = System.IO.Path.GetExtension(inputFilePath);

            if (fileExtension.Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                // Convert MP3 to WAV
                string wavFilePath = System.IO.Path.ChangeExtension(inputFilePath, ".wav");

                using (var reader = new NAudio.Wave.Mp3FileReader(inputFilePath))
                using (var writer = new NAudio.Wave.WaveFileWriter(wavFilePath, reader.WaveFormat))
                {
                    // Streams the decoded PCM from the MP3 reader into the WAV writer, whose
                    // header takes the reader's WaveFormat.
                    await reader.CopyToAsync(writer);
                }

                // Copy the converted WAV file to the output path
                File.Copy(wavFilePath, outputFilePath, true);
            }
            else
            {
                // Copy non-MP3 files directly (assuming WAV or FLAC)
                File.Copy(inputFilePath, outputFilePath, true);
            }
        }

        /// <summary>
        /// Unlike ConvertAndCopyFile, the MP3 branch writes straight to outputFilePath with its
        /// extension changed to .wav, so for the .wav targets used in InitializeSettings it writes
        /// the target itself and leaves nothing beside the source.
        /// </summary>
        private async Task ConvertMp3AndCopyFile(string inputFilePath, string outputFilePath)
        {
            // Lower-casing makes a file such as Song.MP3 take the conversion branch.
            string extension = System.IO.Path.GetExtension(inputFilePath).ToLower();

            if (extension == ".mp3")
            {
                string wavFile = System.IO.Path.ChangeExtension(outputFilePath, ".wav");

                using (var reader = new NAudio.Wave.Mp3FileReader(inputFilePath))
                using (var writer = new NAudio.Wave.WaveFileWriter(wavFile, reader.WaveFormat))
                {
                    await reader.CopyToAsync(writer);
                }
            }
            else
            {
                // File.Copy with overwrite true replaces an existing temp file from an earlier
                // session instead of throwing.
                File.Copy(inputFilePath, outputFilePath, true);
            }
        }

        /// <summary>
        /// Three outcomes: unregistered shows all four upgrade panels and hides the editor;
        /// registered Plus, Pro or Studio hides them and shows the editor, ISRC and pitch grids;
        /// any other registered licence shows only the Plus upgrade panel.
        /// </summary>
        private void ShowProVersionUIIfNotRegistered()
        {
            try
            {
                if (!config.IsRegistered)
                {
                    // Show panels - user is NOT registered
                    GridUpgradeToPro.Visibility = Visibility.Visible;
                    GridUpgradeToProImport.Visibility = Visibility.Visible;
                    GridUpgradeToProPlus.Visibility = Visibility.Visible;
                    GridUpgradeToProPlusRichEditor.Visibility = Visibility.Visible;

                    // Block RichTextEditor editing for unregistered users
                    RichTextEditor.Visibility = Visibility.Collapsed;
                    // With the editor collapsed, the border keeps 20 units of horizontal and 10 of
                    // vertical margin while staying visible.
                    RichTextBorder.Margin = new Thickness(20, 10, 20, 10);
                    RichTextBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    // User is registered - check license type
                    if (config.IsRegistered &&
                        (config.Licence_Type == (int)LicenceTypes.Plus ||
                         config.Licence_Type == (int)LicenceTypes.Pro ||
                         config.Licence_Type == (int)LicenceTypes.Studio))
                    {
                        // Hide upgrade messages for Plus/Pro/Studio users
                        GridUpgradeToPro.Visibility = Visibility.Collapsed;
                        GridUpgradeToProImport.Visibility = Visibility.Collapsed;
                        GridUpgradeToProPlus.Visibility = Visibility.Collapsed;
                        GridUpgradeToProPlusRichEditor.Visibility = Visibility.Collapsed;

                        // Ensure RichTextEditor is enabled for Plus/Pro/Studio users
                        RichTextEditor.Visibility = Visibility.Visible;
                        RichTextBorder.Visibility = Visibility.Visible;
                        ISRCGrid.Visibility = Visibility.Visible;
                        PitchGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Registered but different license type - show appropriate upgrade message
                        GridUpgradeToPro.Visibility = Visibility.Collapsed;
                        GridUpgradeToProImport.Visibility = Visibility.Collapsed;
                        GridUpgradeToProPlus.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Public so it can be called again after albums change; the list is rebuilt from scratch
        /// on each call, so repeated calls never accumulate entries.
        /// </summary>
        public void RefreshAlbumList()
        {
            try
            {
                // Throws if called before InitializeSettings has created _Albums; the exception is
                // swallowed and the list stays as it was.
                _Albums.Clear();
                if (albumManager.Albums.Count > 0)
                {
                    // Sorted by AlbumTitle; titles shared by more than one album each appear, for
                    // example two albums titled Live give two Live entries.
                    foreach (var item in albumManager.Albums.OrderBy(i => i.AlbumTitle))
                    {
                        _Albums.Add(item.AlbumTitle);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

    }
}
