using CSCore;
using CSCore.CoreAudioAPI;
using CSCore.Streams;
using Google.Apis.Drive.v3;
using Microsoft.Identity.Client;
using MusicApp.Models;
using MusicApp.Models.Recording;
using Newtonsoft.Json;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Windows.Media.Animation;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reactive.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using CSCore.Codecs.WAV;
using CSCore.Codecs;
using NAudio.CoreAudioApi;
using HtmlAgilityPack;
using System.Web;
using CSCore.SoundIn;

namespace MusicApp
{
    public partial class AddNewSongWave : Window
    {

        private System.Timers.Timer _RecordingTimer;
        private MusicApp.Models.AlbumManager albumManager = MusicApp.Models.AlbumManager.GetInstance;// Object for album managing.
        private MusicApp.Models.Configuration config = MusicApp.Models.Configuration.GetInstance;
        private MusicApp.Models.MusicFileData _Song = new MusicApp.Models.MusicFileData();
        public ObservableCollection<string> _Albums;
        private MainWindow _MainWin;
        private MusicApp.Models.MusicPlayer _musicPlayer = new MusicApp.Models.MusicPlayer();
        private MusicApp.Models.Recording.AudioMeterModel meter = new MusicApp.Models.Recording.AudioMeterModel();
        private int StartTimeInSec;
        private List<CSCore.CoreAudioAPI.MMDevice> InputDevices;
        private CSCore.SoundIn.WasapiCapture soundIn;
        private MusicFileData _SelectedSong;
        private bool _IsRecording = false;
        private bool _IsLisning = false;
        private bool _IsAppendAudio = false;
        private bool _IsStartover = false;
        private bool _IsPaused = false;
        private bool _IsSplitAudio = false;
        private bool _IsDontSplitAudio = false;
        private readonly object _fileLock = new object();
        private TimeSpan _pausedTime = TimeSpan.Zero;
        private bool _IsClose = false;
        private bool _isBtnForward;
        public bool hasValidSongFile = false;//If record new song then used to upload to onedrive only new song and if has add existing song then detects and upload all song as zip or using rar extensions
        private CSCore.CoreAudioAPI.MMDevice _MMDevice;
        private System.Timers.Timer _SongPlayTimer;//This time is used to play audio file.
        private List<string> _OutputDevice;
        private System.Collections.Generic.List<float> samples;
        private double _appendStartSeconds = -1;  // Store original recording length for consistent marker placement
        private DispatcherTimer _playheadTimer;
        private DispatcherTimer _smoothPlayheadTimer; // For smooth playback synchronization
        private DateTime _playbackStartTime; // Track when playback started for time calculation
        private double _durationInSeconds;
        private List<byte[]> initialBuffers = new List<byte[]>();
        private bool _skipLeadingSilence = false;
        private IWaveSource convertedSource;
        private WaveWriter waveWriter;
        private SoundInSource soundInSource;
        private string currentOutputFilePath;
        private bool isDraggingPlayhead = false;
        private bool isMouseDown = false;
        private Point mouseDownPosition = new Point(0, 0);
        private const double DragThreshold = 5.0; // pixels - differentiate click from drag
        private bool _isDraggingStartMarker = false;
        private bool _isDraggingEndMarker = false;
        private bool _canUndo = false;
        private string _undoBackupPath => System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "undo_backup.wav");
        // --- Redo (stores the pre-undo audio so user can revert an accidental undo) ---
        private bool _canRedo = false;
        private string _redoBackupPath => System.IO.Path.Combine(AppInfo.AppDataTempDirPath, "redo_backup.wav");
        private bool _undoHadFile = false;  // tracks whether _undoBackupPath was populated
        private bool _redoHadFile = false;  // tracks whether _redoBackupPath was populated
        private double _recordedAudioDurationSeconds = 0;  // Actual duration of recorded audio
        private bool _isDraggingInsertMarker = false;
        private const double MarkerDragThreshold = 10.0; // pixels
        private const float InsertSilenceThreshold = 0.05f;

        // Punch In/Out state variables
        private bool isPunchInOutMode = false;
        private bool isPunchInOutRecording = false;
        private bool isWaitingForPunchInStart = false;
        
        // Insert mode variables
        private bool isInsertMode = false;
        private bool isInsertModeRecording = false;
        private bool isWaitingForInsertStart = false;
        private int _insertBuffersToSkip = 0; // Number of initial audio buffers to skip for insert mode

        private const int InsertInitialBufferSkipCount = 4;

        // When true, suppress the next Canvas MouseLeftButtonUp which would clear the marker
        private bool _suppressNextMouseLeftButtonUp = false;

        private double _startMarkerPositionSeconds = -1; // Position in seconds (-1 = not set/cleared)
        private double _endMarkerPositionSeconds = -1;   // Position in seconds (-1 = not set/cleared)
        private double _insertStartPositionSeconds = -1; // Insert mode position in seconds (-1 = not set/cleared)
        private double _savedInsertPositionSeconds = -1; // Saved insert position for reset after abort

        private bool IsDragging = false;
        private bool IsPlaying = false;
        private bool isPlayWithBtn = false;
        private TimeSpan recCounter = TimeSpan.Zero;
        private string CurrentPosition = string.Empty;

        private bool closing = false;
        private int RecSecCounter = 0;
        private bool _isPlayerMuted;

        private bool isSelecting;
        private double selectionStartTime;
        private double selectionEndTime;
        private System.Windows.Shapes.Rectangle selectionRectangle;

        /// <summary>
        /// For record new song option in the new song win, fetch the mainwindow toconvert to as file song.
        /// </summary>
        private MainWindow getMainWin()
        {
            return System.Windows.Application.Current.MainWindow as MainWindow;
        }

        private double _lastWaveformX = 0;                 // original based pixel position
        private double _visualOffsetSeconds = 0;           

        public AddNewSongWave()
        {
            InitializeComponent();
            InitializeSettings();
            if (config._redirectToLyrics)
            {
                var tab = MainWinTab.Items[1] as TabItem;
                if (tab != null)
                    tab.IsSelected = true;
                config._redirectToLyrics = false;
            }
            if (!config.IsRegistered)
            {
                RichTextEditorPanel.Visibility = Visibility.Collapsed;
                AddLyricsPanel.Visibility = Visibility.Visible;
                RhypeBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                AddLyricsPanel.Visibility = Visibility.Visible;
                if(config.Licence_Type == 4 || config.Licence_Type == 5 || config.Licence_Type == 7)
                {
                    RichTextEditorPanel.Visibility = Visibility.Visible;
                    AddLyricsPanel.Visibility = Visibility.Collapsed;
                    
                }
            }
            this.KeyDown += AddNewSoneWave_KeyDown;
        }
        private void InitializeSettings()
        {
            try
            {
                _MainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                Owner = _MainWin;
                _MainWin.GridShade.Visibility = Visibility.Visible;
                var GridLocalSong = (Border)FindName("addexesistingsong");
                if (GridLocalSong != null)
                    GridLocalSong.Visibility = Visibility.Collapsed;
                CmbMic.SelectionChanged += CmbMic_SelectionChanged;
                CmbSpeaker.SelectionChanged += CmbSpeaker_SelectionChanged;

                _SongPlayTimer = new System.Timers.Timer();// This timer will globalize the TotalRecordedTime and holds every 1000 millisec it will add a sec to globalTimer.
                _SongPlayTimer.Elapsed += _SongPlayTimer_Elapsed;//It globaly assigned every 1000 millisec.
                _SongPlayTimer.Interval = TimeSpan.FromSeconds(1.0).TotalMilliseconds;
                _SongPlayTimer.AutoReset = true;

                InputDevices = new List<CSCore.CoreAudioAPI.MMDevice>();
                _OutputDevice = new List<string>();
                _Albums = new ObservableCollection<string>();

                PlaybackBtnController(false, false, false);

                InitializeComboboxes();

                UpdateRecordingSection(RecordingSectionOptions.SaveDetailsOnly);
                DateTime now = DateTime.Now;
                TxtSongTitle.Text = "Rec_" + now.ToString("dd") + "_" + now.ToString("MMM") + "_" + now.ToString("yy") + "_" + now.ToString("HH") + "_" + now.ToString("mm") + "_" + now.ToString("ss");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Get the waveform data of the selected file.
        /// </summary>
        /// <param name="audioFilePath">File name and path where it is saved.</param>
        private List<float> GetWaveformSamples(string audioFilePath)
        {
            List<float> tempSamples = new List<float>();

            using (var audioFileReader = new AudioFileReader(audioFilePath))
            {
                // The float buffer holds SampleRate * (BitsPerSample / 8) samples per read, so its
                // real length in time depends on channel count and bit depth rather than being
                // exactly one second; for 44100 Hz 16-bit audio that is 88200 floats.
                var bytesPerBitSize = (audioFileReader.WaveFormat.BitsPerSample / 8);
                // 1 second of the audio file via 1 second buffer
                var buffer = new float[audioFileReader.WaveFormat.SampleRate * bytesPerBitSize];
                var byteRead = 0;

                while ((byteRead = audioFileReader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Steps by the channel count so only the first channel of each interleaved
                    // frame is kept; a stereo file yields one magnitude per frame, which halves
                    // the list length relative to the raw sample count.
                    for (var sampleIndex = 0; sampleIndex < byteRead; sampleIndex += audioFileReader.WaveFormat.Channels)
                    {
                        // Magnitudes are stored as absolute values because the waveform is drawn
                        // as a bar centred on the mid-line, so sign is never needed.
                        tempSamples.Add(Math.Abs(buffer[sampleIndex]));
                    }
                }
            }

            // -------- DETECT LEADING SILENCE (AMPLITUDE BASED) --------
            // Authentic, no visual offset - waveform displays actual audio
            _visualOffsetSeconds = 0;
            
            if (tempSamples.Count > 0)
            {
                double silenceThreshold = 0.0025;

                // The scan limit assumes 44100 entries per second of audio, so it covers about two
                // seconds only for a 44.1 kHz source; other rates or the per-channel reduction
                // change how much time it actually spans.
                int scanRange = Math.Min(tempSamples.Count, 44100 * 2); // scan first 2 sec
                int silenceSampleCount = 0;

                // Counts only the unbroken run of quiet entries from the start; the first entry at
                // or above the threshold ends the scan, so silence later in the file is never
                // counted.
                for (int i = 0; i < scanRange; i++)
                {
                    if (tempSamples[i] < silenceThreshold)
                        silenceSampleCount++;
                    else
                        break;
                }

                // Only track offset internally for accurate marker positions (not for visualization)
                // Do NOT add empty space to UI - waveform should represent actual audio
                if (silenceSampleCount > 0 && _durationInSeconds > 0)
                {
                    // Scales the silent fraction of the list to seconds, e.g. 4410 silent entries
                    // out of 441000 over a 10 s file gives 0.1 s; Math.Max guards the division
                    // even though Count is already non-zero here.
                    _visualOffsetSeconds = (_durationInSeconds * silenceSampleCount) / Math.Max(1, tempSamples.Count);
                }
            }

            return tempSamples;
        }


        /// <summary>
        /// Draw the waveform according to the file selected on the main window
        /// </summary>
        /// <param name="samples">music wave data</param>
        /// <param name="durationInSeconds">Music length</param>
        private void DrawWaveform(List<float> samples, double durationInSeconds)
        {
            // Handle empty/null samples - show marker position at 0
            if (samples == null || samples.Count == 0)
            {
                WaveformCanvas.Children.Clear();
                if (!WaveformCanvas.Children.Contains(PlayheadLine))
                {
                    WaveformCanvas.Children.Add(PlayheadLine);
                }
                return;
            }

            // Clearing removes the playhead and markers too, which is why each one is re-added
            // below after the bars.
            WaveformCanvas.Children.Clear();

            double pixelsPerSecond = 50.0;
            
            // Get viewport width, but ensure it's at least 300 pixels to prevent fitting everything in 1 second
            double viewportWidth = WaveformScrollViewer.ViewportWidth;
            if (viewportWidth <= 0)
                viewportWidth = WaveformScrollViewer.ActualWidth;
            if (viewportWidth <= 0)
                viewportWidth = 300;  // Default fallback

            // Calculate width based on duration and pixels per second
            // Ensure minimum width is at least the viewport width to enable scrolling for any length audio
            double canvasWidth = Math.Max(durationInSeconds * pixelsPerSecond, viewportWidth);
            WaveformCanvas.Width = canvasWidth;

            double height = WaveformCanvas.ActualHeight;
            if (height <= 0)
                height = 74; // Default height

            int totalSamples = samples.Count;
            // Rounds up so the number of bars never exceeds the canvas width in pixels, e.g.
            // 100000 samples on 300 px gives 334 samples per bar and about 300 bars.
            int samplesPerPixel = (int)Math.Ceiling(totalSamples / canvasWidth);
            if (samplesPerPixel < 1)
                samplesPerPixel = 1;

            var gradient = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            gradient.GradientStops.Add(new GradientStop(Colors.LightBlue, 0.0));
            gradient.GradientStops.Add(new GradientStop(Colors.DarkBlue, 1.0));

            // Only the first sample of each group is drawn, not the group's peak, so short loud
            // spikes between drawn samples can be missed.
            for (int i = 0; i < totalSamples; i += samplesPerPixel)
            {
                float sample = samples[i];
                // The x position is proportional to the sample index over the whole list, so the
                // last bar lands just short of canvasWidth regardless of samplesPerPixel.
                double x = (i / (double)totalSamples) * canvasWidth;
                double scaleY = WaveformScaleTransform.ScaleY;
                // Bar height is at most 80% of the canvas height for a full-scale sample at ScaleY
                // 1, leaving a margin above and below; a larger ScaleY can push bars past the
                // edges.
                double barHeight = sample * height * 0.8 * scaleY;

                var line = new Line
                {
                    X1 = x,
                    Y1 = (height / 2) - (barHeight / 2),
                    X2 = x,
                    Y2 = (height / 2) + (barHeight / 2),
                    Stroke = gradient,
                    StrokeThickness = 1.5,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                WaveformCanvas.Children.Add(line);
            }

            if (!WaveformCanvas.Children.Contains(PlayheadLine))
            {
                WaveformCanvas.Children.Add(PlayheadLine);
            }

            // Add start position marker to canvas
            if (!WaveformCanvas.Children.Contains(StartPositionMarker))
            {
                WaveformCanvas.Children.Add(StartPositionMarker);
            }
            
            // Update start marker position if it was set
            UpdateStartMarkerPosition();
            
            // Add end position marker to canvas
            if (!WaveformCanvas.Children.Contains(EndPositionMarker))
            {
                WaveformCanvas.Children.Add(EndPositionMarker);
            }
            
            // Update end marker position if it was set
            UpdateEndMarkerPosition();

            // Add insert position marker to canvas
            if (!WaveformCanvas.Children.Contains(InsertPositionMarker))
            {
                WaveformCanvas.Children.Add(InsertPositionMarker);
            }
            
            // Update insert marker position if it was set
            UpdateInsertMarkerPosition();
        }

        /// <summary>
        /// Update start marker position on waveform
        /// Scales position relative to current waveform duration to handle variable recording lengths
        /// </summary>
        private void UpdateStartMarkerPosition()
        {
            try
            {
                // A negative position is the "not set" value; in that case the marker, its tip and
                // the time label are all hidden and the label is reset to dashes.
                if (StartPositionMarker == null || _startMarkerPositionSeconds < 0)
                {
                    StartPositionMarker.Visibility = Visibility.Hidden;
                    if (StartMarkerTip != null)
                        StartMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtStartPosition != null)
                    {
                        TxtStartPosition.Visibility = Visibility.Hidden;
                        TxtStartPosition.Text = "Start: --:--:--";
                    }
                    return;
                }

                // With authentic rendering, waveform starts at 0 (no visual offset)
                double effectiveWaveformDurationSeconds = GetEffectiveDurationSeconds();

                if (effectiveWaveformDurationSeconds <= 0)
                {
                    StartPositionMarker.Visibility = Visibility.Hidden;
                    if (StartMarkerTip != null)
                        StartMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtStartPosition != null)
                    {
                        TxtStartPosition.Visibility = Visibility.Hidden;
                        TxtStartPosition.Text = "Start: --:--:--";
                    }
                    return;
                }

                double canvasWidth = WaveformCanvas.ActualWidth;
                // When the canvas has not been laid out yet nothing is moved or shown, leaving the
                // marker in its previous state until the next update.
                if (canvasWidth > 0)
                {
                    // Calculate pixel position from seconds based on CURRENT waveform scale
                    double pixelsPerSecond = canvasWidth / effectiveWaveformDurationSeconds;
                    // Pixel position is seconds times width over duration, e.g. 3 s on a 600 px
                    // canvas covering 12 s lands at 150 px.
                    double xPos = _startMarkerPositionSeconds * pixelsPerSecond;
                    
                    // Clamp to canvas bounds
                    xPos = Math.Max(0, Math.Min(xPos, canvasWidth));
                    
                    StartPositionMarker.X1 = xPos;
                    StartPositionMarker.X2 = xPos;
                    StartPositionMarker.Visibility = Visibility.Visible;

                    // Position tip icon to left of start marker (document-style)
                    if (StartMarkerTip != null && MarkerTipsCanvas != null)
                    {
                        double tipWidth = 18;
                        // The tip lives on a separate overlay canvas that does not scroll, so the
                        // scroll offset is subtracted to keep it above the marker line; centring
                        // uses half the 18 px tip width.
                        double viewOffset = WaveformScrollViewer.HorizontalOffset;
                        double xView = xPos - viewOffset;
                        Canvas.SetLeft(StartMarkerTip, xView - tipWidth / 2);
                        Canvas.SetTop(StartMarkerTip, 0); // Fixed at top
                        StartMarkerTip.Visibility = Visibility.Visible;
                        MarkerTipsCanvas.Width = WaveformCanvas.ActualWidth;
                    }
                    
                    if (TxtStartPosition != null)
                    {
                        TimeSpan startTime = TimeSpan.FromSeconds(_startMarkerPositionSeconds);
                        // Only whole hours, minutes and seconds are shown, so fractions of a
                        // second are dropped in the label though the stored position keeps them.
                        TxtStartPosition.Text = $"Start: {startTime.Hours:D2}:{startTime.Minutes:D2}:{startTime.Seconds:D2}";
                        TxtStartPosition.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Silently handle any marker update errors
            }
        }

        /// <summary>
        /// Update end marker position on waveform
        /// Scales position relative to current waveform duration to handle variable recording lengths
        /// </summary>
        private void UpdateEndMarkerPosition()
        {
            try
            {
                // Same "not set" rule as the start marker: a negative position hides the line, tip
                // and label.
                if (EndPositionMarker == null || _endMarkerPositionSeconds < 0)
                {
                    EndPositionMarker.Visibility = Visibility.Hidden;
                    if (EndMarkerTip != null)
                        EndMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtEndPosition != null)
                    {
                        TxtEndPosition.Visibility = Visibility.Hidden;
                        TxtEndPosition.Text = "End: --:--:--";
                    }
                    return;
                }

                // With authentic rendering, waveform starts at 0 (no visual offset)
                double effectiveWaveformDurationSeconds = GetEffectiveDurationSeconds();

                if (effectiveWaveformDurationSeconds <= 0)
                {
                    EndPositionMarker.Visibility = Visibility.Hidden;
                    if (EndMarkerTip != null)
                        EndMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtEndPosition != null)
                    {
                        TxtEndPosition.Visibility = Visibility.Hidden;
                        TxtEndPosition.Text = "End: --:--:--";
                    }
                    return;
                }

                double canvasWidth = WaveformCanvas.ActualWidth;
                if (canvasWidth > 0)
                {
                    // Calculate pixel position from seconds based on CURRENT waveform scale
                    double pixelsPerSecond = canvasWidth / effectiveWaveformDurationSeconds;
                    // Same seconds-to-pixels scale as the start marker, so both markers stay
                    // aligned on the same timeline.
                    double xPos = _endMarkerPositionSeconds * pixelsPerSecond;
                    
                    // Clamp to canvas bounds
                    xPos = Math.Max(0, Math.Min(xPos, canvasWidth));
                    
                    EndPositionMarker.X1 = xPos;
                    EndPositionMarker.X2 = xPos;
                    EndPositionMarker.Visibility = Visibility.Visible;

                    // Position tip icon to left of end marker (document-style)
                    if (EndMarkerTip != null && MarkerTipsCanvas != null)
                    {
                        double tipWidth = 18;
                        double viewOffset = WaveformScrollViewer.HorizontalOffset;
                        double xView = xPos - viewOffset;
                        Canvas.SetLeft(EndMarkerTip, xView - tipWidth / 2);
                        Canvas.SetTop(EndMarkerTip, 0); // Fixed at top
                        EndMarkerTip.Visibility = Visibility.Visible;
                        MarkerTipsCanvas.Width = WaveformCanvas.ActualWidth;
                    }
                    
                    if (TxtEndPosition != null)
                    {
                        TimeSpan endTime = TimeSpan.FromSeconds(_endMarkerPositionSeconds);
                        TxtEndPosition.Text = $"End: {endTime.Hours:D2}:{endTime.Minutes:D2}:{endTime.Seconds:D2}";
                        TxtEndPosition.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Silently handle any marker update errors
            }
        }

        /// <summary>
        /// Converts a canvas x coordinate to seconds on the current timeline, clamping x to the
        /// canvas so the result stays within 0 and the effective duration; it returns 0 when there
        /// is no duration or layout width yet.
        /// </summary>
        private double SecondsFromCanvasX(double canvasX)
        {
            double effectiveDurationSeconds = GetEffectiveDurationSeconds();
            if (effectiveDurationSeconds <= 0 || WaveformCanvas == null || WaveformCanvas.ActualWidth <= 0)
                return 0;

            double clampedX = Math.Max(0, Math.Min(WaveformCanvas.ActualWidth, canvasX));
            // E.g. x = 150 on a 600 px canvas spanning 12 s gives 3 s.
            return (clampedX / WaveformCanvas.ActualWidth) * effectiveDurationSeconds;
        }

        private void StartMarkerTip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the tip toggles the marker: a visible marker is cleared, otherwise a new
            // one is placed at the click's x on the waveform canvas.
            try
            {
                if (StartPositionMarker.Visibility == Visibility.Visible)
                {
                    // Remove existing start marker
                    _startMarkerPositionSeconds = -1;
                    UpdateStartMarkerPosition();
                }
                else
                {
                    // Set new start marker at clicked position on canvas
                    Point cp = e.GetPosition(WaveformCanvas);
                    // Unlike SetStartMarker this path does not keep the start marker at or before
                    // the end marker.
                    _startMarkerPositionSeconds = SecondsFromCanvasX(cp.X);
                    UpdateStartMarkerPosition();
                }

                // Marks the click handled so the canvas handlers do not also act on it.
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                // Silently handle click errors
            }
        }

        private void EndMarkerTip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (EndPositionMarker.Visibility == Visibility.Visible)
                {
                    // Remove existing end marker
                    _endMarkerPositionSeconds = -1;
                    UpdateEndMarkerPosition();
                }
                else
                {
                    // Set new end marker at clicked position on canvas
                    Point cp = e.GetPosition(WaveformCanvas);
                    // This path does not keep the end marker at or after the start marker, unlike
                    // SetEndMarker.
                    _endMarkerPositionSeconds = SecondsFromCanvasX(cp.X);
                    UpdateEndMarkerPosition();
                }

                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                // Silently handle click errors
            }
        }

        private void InsertMarkerTip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (InsertPositionMarker.Visibility == Visibility.Visible)
                {
                    // Remove existing insert marker
                    _insertStartPositionSeconds = -1;
                    _savedInsertPositionSeconds = -1;
                    UpdateInsertMarkerPosition();
                }
                else
                {
                    // Set new insert marker at clicked position on canvas
                    Point cp = e.GetPosition(WaveformCanvas);
                    _insertStartPositionSeconds = SecondsFromCanvasX(cp.X);
                    UpdateInsertMarkerPosition();
                }

                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                // Silently handle click errors
            }
        }

        /// <summary>
        /// Check if mouse position is near a marker line
        /// </summary>
        private bool IsNearMarker(Point mousePos, Line marker)
        {
            // Hidden or absent markers can never be grabbed for dragging.
            if (marker == null || marker.Visibility != Visibility.Visible)
                return false;

            double markerPos = marker.X1;
            // A pointer within 10 px either side of the line counts as near it.
            return Math.Abs(mousePos.X - markerPos) <= MarkerDragThreshold;
        }

        /// <summary>
        /// Handle double-click on waveform to set start marker, or Shift+double-click to set end marker
        /// </summary>
        private void WaveformCanvas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Ignored until a recording or file has a known duration, so markers cannot be
                // placed on an empty waveform.
                if (_durationInSeconds <= 0) return;

                Point clickPos = e.GetPosition(WaveformCanvas);
                
                // Use original waveform duration (original audio) rather than SliderSong.Maximum
                // This ensures markers are placed relative to the actual recorded audio timeline
                double effectiveWaveformDurationSeconds = Math.Max(0.001, GetEffectiveDurationSeconds());

                // Calculate time position from click (0 to 1)
                double clickRatio = clickPos.X / Math.Max(1, WaveformCanvas.ActualWidth);
                clickRatio = Math.Max(0, Math.Min(1, clickRatio));

                // Convert ratio to time in seconds (relative to scaled waveform duration)
                double timeInSeconds = effectiveWaveformDurationSeconds * clickRatio;
                
                // Determine if Shift is pressed - if so, set end marker; otherwise set start marker
                bool isShiftPressed = (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || 
                                      System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift));
                
                if (isShiftPressed)
                {
                    // Shift+double-click: set end marker
                    SetEndMarker(timeInSeconds);
                }
                else
                {
                    // Normal double-click: set start marker
                    SetStartMarker(timeInSeconds);
                }
            }
            catch (Exception ex)
            {
                // Silently handle double-click errors
            }
        }

        /// <summary>
        /// Set start marker at a specific time position
        /// </summary>
        /// <param name="timeInSeconds">
        /// Time position relative to the waveform timeline, clamped to the effective duration.
        /// </param>
        private void SetStartMarker(double timeInSeconds)
        {
            try
            {
                // Scale the position relative to current waveform duration
                // This prevents incorrect positioning when audio lengths vary
                double effectiveWaveformDurationSeconds = Math.Max(0.001, GetEffectiveDurationSeconds());
                // Clamped to 0..duration; then pushed back to the end marker if it would pass it,
                // so start never exceeds end when both are set.
                _startMarkerPositionSeconds = Math.Max(0, Math.Min(effectiveWaveformDurationSeconds, timeInSeconds));
                
                // If end marker exists, ensure start marker is not after it
                if (_endMarkerPositionSeconds >= 0 && _startMarkerPositionSeconds > _endMarkerPositionSeconds)
                {
                    _startMarkerPositionSeconds = _endMarkerPositionSeconds;
                }
                
                UpdateStartMarkerPosition();
            }
            catch (Exception ex)
            {
                // Silently handle marker update errors
            }
        }

        /// <summary>
        /// Set end marker at a specific time position
        /// </summary>
        private void SetEndMarker(double timeInSeconds)
        {
            try
            {
                // Scale the position relative to current waveform duration
                // This prevents incorrect positioning when audio lengths vary
                double effectiveWaveformDurationSeconds = Math.Max(0.001, GetEffectiveDurationSeconds());
                // Clamped to 0..duration, then raised to the start marker if needed, so end is
                // never before start when both are set.
                _endMarkerPositionSeconds = Math.Max(0, Math.Min(effectiveWaveformDurationSeconds, timeInSeconds));
                
                // If start marker exists, ensure end marker is not before it
                if (_startMarkerPositionSeconds >= 0 && _endMarkerPositionSeconds < _startMarkerPositionSeconds)
                {
                    _endMarkerPositionSeconds = _startMarkerPositionSeconds;
                }
                
                UpdateEndMarkerPosition();
            }
            catch (Exception ex)
            {
                // Silently handle marker update errors
            }
        }

        /// <summary>
        /// Set insert marking marker at a specific time position
        /// </summary>
        private void SetInsertMarker(double timeInSeconds)
        {
            try
            {
                // Scale the position relative to current waveform duration
                double effectiveWaveformDurationSeconds = Math.Max(0.001, GetEffectiveDurationSeconds());

                // Clamped to the timeline; there is no ordering rule against the start or end
                // markers.
                _insertStartPositionSeconds = Math.Max(0, Math.Min(effectiveWaveformDurationSeconds, timeInSeconds));

                UpdateInsertMarkerPosition();

                // Remember this as the insert position to survive abort
                _savedInsertPositionSeconds = _insertStartPositionSeconds;
            }
            catch (Exception ex)
            {
                // Silently handle marker update errors
            }
        }

        /// <summary>
        /// Update insert marking marker position on waveform
        /// </summary>
        private void UpdateInsertMarkerPosition()
        {
            try
            {
                if (InsertPositionMarker == null || _insertStartPositionSeconds < 0)
                {
                    // Null-checked separately here, unlike the start and end variants, so a
                    // missing marker does not reach the Visibility assignment.
                    if (InsertPositionMarker != null)
                        InsertPositionMarker.Visibility = Visibility.Hidden;
                    if (InsertMarkerTip != null)
                        InsertMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtInsertPosition != null)
                    {
                        TxtInsertPosition.Visibility = Visibility.Hidden;
                        TxtInsertPosition.Text = "Insert: --:--:--";
                    }
                    return;
                }

                double effectiveWaveformDurationSeconds = GetEffectiveDurationSeconds();
                // With authentic rendering, waveform starts at 0 (no visual offset)

                if (effectiveWaveformDurationSeconds <= 0)
                {
                    if (InsertPositionMarker != null)
                        InsertPositionMarker.Visibility = Visibility.Hidden;
                    if (InsertMarkerTip != null)
                        InsertMarkerTip.Visibility = Visibility.Hidden;
                    if (TxtInsertPosition != null)
                    {
                        TxtInsertPosition.Visibility = Visibility.Hidden;
                        TxtInsertPosition.Text = "Insert: --:--:--";
                    }
                    return;
                }

                // Use Canvas.Width - which is set in DrawWaveform to the waveform content width
                // This is the actual scaled width needed for the content to display
                // ActualWidth may be smaller than Width if content is wider than viewport!
                double canvasWidth = WaveformCanvas.Width;
                
                // Fallback only if Width is not set (shouldn't happen after DrawWaveform)
                if (double.IsNaN(canvasWidth) || canvasWidth <= 0)
                    canvasWidth = WaveformCanvas.ActualWidth;

                if (canvasWidth > 0)
                {
                    double pixelsPerSecond = canvasWidth / effectiveWaveformDurationSeconds;
                    // With the Width used here the insert marker can sit at a different x than
                    // start and end markers for the same seconds when Width and ActualWidth
                    // differ.
                    double xPos = _insertStartPositionSeconds * pixelsPerSecond;

                    // Clamp to canvas bounds using actual waveform content width
                    xPos = Math.Max(0, Math.Min(canvasWidth, xPos));

                    InsertPositionMarker.X1 = xPos;
                    InsertPositionMarker.X2 = xPos;
                    InsertPositionMarker.Visibility = Visibility.Visible;

                    // Show the tip icon overlay at the top of the waveform (document-style)
                    if (InsertMarkerTip != null && MarkerTipsCanvas != null)
                    {
                        double tipWidth = 18; // square/circle approx for icon visibility
                        // Convert waveform content coordinate to visible screen coordinate
                        double viewOffsetX = WaveformScrollViewer.HorizontalOffset;
                        double xPosView = xPos - viewOffsetX;

                        // Position tip icon to left of insert marker (document-style)
                        Canvas.SetLeft(InsertMarkerTip, xPosView - tipWidth / 2);
                        Canvas.SetTop(InsertMarkerTip, 0); // Fixed at top
                        InsertMarkerTip.Visibility = Visibility.Visible;

                        // Ensure the tips canvas matches current scroll viewport + waveform width
                        MarkerTipsCanvas.Width = WaveformCanvas.ActualWidth;
                    }

                    TimeSpan insertTime = TimeSpan.FromSeconds(_insertStartPositionSeconds);
                    if (TxtInsertPosition != null)
                    {
                        TxtInsertPosition.Text = $"Insert: {insertTime.Hours:D2}:{insertTime.Minutes:D2}:{insertTime.Seconds:D2}";
                        TxtInsertPosition.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Silently handle any marker update errors
            }
        }

        /// <summary>
        /// Updating the record and existing song section if the user selects to record a
        /// new song or using existing song.
        /// </summary>
        /// <param name="recordingOptions">Saving option</param>
        private void UpdateRecordingSection(RecordingSectionOptions recordingOptions)
        {
            try
            {
                // Each option sets the whole group of controls, so switching between them always
                // leaves a consistent state; playback controls are disabled in all three branches.
                if (recordingOptions == RecordingSectionOptions.RecordSong)
                {
                    RadioRecordSong.IsChecked = true;
                    RadioWithoutSongFile.IsChecked = false;

                    GridRecord.IsEnabled = true;
                    GridRecord.Opacity = 1;
                    SplitCheckBox.IsEnabled = true;
                    PunchInOutCheckBox.IsEnabled = true;
                    RadioWithoutSongFile.IsEnabled = true;
                    // The no-song-file radio stays enabled but dimmed while not chosen, and at
                    // full opacity only when it is the selected option.
                    RadioWithoutSongFile.Opacity = 0.6;
                    TxtCurrentPosition.IsEnabled = false;
                    SliderSong.IsEnabled = false;
                    TxtTotalLength.IsEnabled = false;
                    BtnPlay.IsEnabled = false;
                    BtnBackward.IsEnabled = false;
                    BtnForward.IsEnabled = false;
                }
                else if (recordingOptions == RecordingSectionOptions.AddExistingSong)
                {
                    RadioRecordSong.IsChecked = false;
                    RadioWithoutSongFile.IsChecked = false;

                    GridRecord.IsEnabled = false;
                    GridRecord.Opacity = 0.6;
                    SplitCheckBox.IsEnabled = false;
                    PunchInOutCheckBox.IsEnabled = false;
                    RadioWithoutSongFile.IsEnabled = true;
                    RadioWithoutSongFile.Opacity = 0.6;
                    TxtCurrentPosition.IsEnabled = false;
                    SliderSong.IsEnabled = false;
                    TxtTotalLength.IsEnabled = false;
                    BtnPlay.IsEnabled = false;
                    BtnBackward.IsEnabled = false;
                    BtnForward.IsEnabled = false;
                }
                else
                {
                    RadioRecordSong.IsChecked = false;
                    RadioWithoutSongFile.IsChecked = true;

                    GridRecord.IsEnabled = false;
                    GridRecord.Opacity = 0.6;
                    SplitCheckBox.IsEnabled = false;
                    PunchInOutCheckBox.IsEnabled = false;
                    RadioWithoutSongFile.IsEnabled = true;
                    RadioWithoutSongFile.Opacity = 1;
                    TxtCurrentPosition.IsEnabled = false;
                    SliderSong.IsEnabled = false;
                    TxtTotalLength.IsEnabled = false;
                    BtnPlay.IsEnabled = false;
                    BtnBackward.IsEnabled = false;
                    BtnForward.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
