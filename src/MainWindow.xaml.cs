using System;
using System.Windows;
using MusicApp.Models;
using MusicApp.Views;
using MusicApp.Views.AboutWinViews;
using MusicApp.Views.CloudViews;
using MusicApp.Views.FeedbackWinView;
using MusicApp.Views.FourteenTrialReminder;
using MusicApp.Views.NagViews;
using MusicApp.Views.SettingsViews;

namespace MusicApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. The shell: section pages in AppFrameMain, the play
    /// bar, the licence state and the shade raised behind modal windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// The bar in this window; MusicPlayControl points at PlayerWin's bar while it is out.
        /// </summary>
        readonly MusicPlayBarControl EmbeddedPlayControl;

        /// <summary>
        /// Set before SwitchToView(SettingsView) when an update is pending; SettingsUpdateView reads
        /// and clears it.
        /// </summary>
        public bool CheckForAppUpdate { get; set; }

        /// <summary>
        /// True while a sync started from the cloud pages runs.
        /// </summary>
        public bool isUserOnSyncedManuallyFromStatusPage { get; set; }

        /// <summary>
        /// The Songs page; set to null to have it rebuilt on the next visit.
        /// </summary>
        public SongView SongView { get; set; }
        /// <summary>
        /// The Albums page; AlbumView's constructor registers itself here.
        /// </summary>
        public AlbumView AlbumView { get; set; }
        public GeneralSettingsView GeneralSettingsView { get; set; }
        public SettingsDbBackupView SettingsDbBackupView { get; set; }
        public ActiveUserList ActiveUserList { get; set; }
        public CloudSettings CloudStatusView { get; set; }

        public MainWindow()
        {
            // Set first, so the pages and controls built below find the shell, also when the
            // sign-in window opened before it.
            Application.Current.MainWindow = this;
            InitializeComponent();
            EmbeddedPlayControl = MusicPlayControl;
            config.MainWin = this;
            InitializeSettings();
            SwitchToView(NavOptions.HomeView);
        }

        public void InitializeSettings()
        {
            try
            {
                UpdateLicenseDetails();
                MusicPlayControl.LoadSoundOutDevice();
            }
            catch (Exception)
            {
            }
        }

        private bool IsTrialLicence => config.Licence_Type == AppInfo.trial || config.Licence_Type == AppInfo.proplustrial;

        public void UpdateLicenseDetails()
        {
            try
            {
                TxtLicenseStatus.Text = config.IsRegistered ? (IsTrialLicence ? "Trial licence" : "Licensed") : "Free version";
                BtnActivateLicense.Visibility = config.IsRegistered && !IsTrialLicence ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a section in AppFrameMain. It returns after the page is created, so the page
        /// holders (SongView, AlbumView) are set for the caller.
        /// </summary>
        public void SwitchToView(NavOptions view)
        {
            try
            {
                switch (view)
                {
                    case NavOptions.HomeView:
                        AppFrameMain.Navigate(new HomeView());
                        break;
                    case NavOptions.SongsView:
                        if (SongView == null)
                            SongView = new SongView();
                        AppFrameMain.Navigate(SongView);
                        break;
                    case NavOptions.AlbumView:
                        AppFrameMain.Navigate(new AlbumView());
                        break;
                    case NavOptions.CloudView:
                        if (config.ConnectedCloudDrive != CloudDriveOptions.None && config.IsRegistered)
                            AppFrameMain.Navigate(new CloudSettings());
                        else
                            AppFrameMain.Navigate(new CloudDriveLoginView());
                        break;
                    case NavOptions.SettingsView:
                        AppFrameMain.Navigate(new SettingsView());
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnHome_Click(object sender, RoutedEventArgs e) => SwitchToView(NavOptions.HomeView);
        private void BtnSongs_Click(object sender, RoutedEventArgs e) => SwitchToView(NavOptions.SongsView);
        private void BtnAlbums_Click(object sender, RoutedEventArgs e) => SwitchToView(NavOptions.AlbumView);
        private void BtnCloud_Click(object sender, RoutedEventArgs e) => SwitchToView(NavOptions.CloudView);
        private void BtnSettings_Click(object sender, RoutedEventArgs e) => SwitchToView(NavOptions.SettingsView);
        private void BtnAbout_Click(object sender, RoutedEventArgs e) => AppFrameMain.Navigate(new AboutView());
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => AppFrameMain.Navigate(new HelpnSupportView());

        private void BtnFeedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new FeedbackView { Owner = this }.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the licence activation; sender and e may be null.
        /// </summary>
        public void BtnActivateLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new ActivationWin().ShowDialog();
                UpdateLicenseDetails();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the auto-sync state; callers may be on a background thread.
        /// </summary>
        public void UpdateSyncState(AutoSyncStateOptions state)
        {
            Dispatcher.BeginInvoke(new Action(() => AutoSyncControl.UpdateState(state)));
        }

        public void ShowCloudInProgress(bool showAnimation)
        {
            Dispatcher.BeginInvoke(new Action(() => ProgressCloud.Visibility = showAnimation ? Visibility.Visible : Visibility.Collapsed));
        }

        /// <summary>
        /// Called after songs arrive from the cloud drive: says so and refreshes Home when it is
        /// open. The caller has already refreshed the Songs page's list.
        /// </summary>
        public void NotifyUserForNewSongsAndRefreshSongsView()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    TxtCloudNotice.Text = "New songs were downloaded from your cloud drive.";
                    TxtCloudNotice.Visibility = Visibility.Visible;
                    if (AppFrameMain.Content is HomeView)
                        SwitchToView(NavOptions.HomeView);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Pops the play bar out into PlayerWin, whose constructor hands its bar to MusicPlayControl,
        /// or raises the window already out.
        /// </summary>
        public void BtnPopOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (config.playerWin == null)
                {
                    MusicPlayControl.StopSong(true);
                    PlayerWin playerWin = new PlayerWin();
                    config.playerWin = playerWin;
                    config.hasPlayerWindowPopedOut = true;
                    playerWin.Closed += (s, args) =>
                    {
                        MusicPlayControl = EmbeddedPlayControl;
                        MusicPlayControl.UpdateSliderVolume((int)SliderVolume.Value, SliderVolume.Value);
                    };
                    playerWin.Show();
                }
                else
                {
                    config.playerWin.BringToFront();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the player, as the lyrics window does before it opens.
        /// </summary>
        public void btnPlayer_Click2(object sender, RoutedEventArgs e)
        {
            BtnPopOut_Click(sender, e);
        }

        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (MusicPlayControl != null)
                MusicPlayControl.UpdateSliderVolume((int)e.NewValue, e.NewValue);
        }

        public async void ShowMsgToSelectAudioOutputDevice()
        {
            await ShowMsgToSelectAudioDevice("No speaker selected", "Please select an audio output device in Settings.");
        }

        public async void ShowMsgToSelectAudioInputDevice()
        {
            await ShowMsgToSelectAudioDevice("No microphone selected", "Please select an audio input device in Settings.");
        }

        private async System.Threading.Tasks.Task ShowMsgToSelectAudioDevice(string title, string msg)
        {
            try
            {
                if ((bool)await MaterialDesignThemes.Wpf.DialogHost.Show(new YesNoMsgBox(title, msg + " Open Settings now?", true, true)))
                    SwitchToView(NavOptions.SettingsView);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A trial licence whose days, as the server reports them at load, have run out is offered
        /// one extension request (TrialLicence_Count counts them); after that the trial-ended
        /// notice is shown, which drops the licence.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await new HttpCom().ValidateSubscription();
                UpdateLicenseDetails();
                if (config.IsRegistered && IsTrialLicence && int.TryParse(config.LicenseRemainingDays, out int daysLeft) && daysLeft <= 0)
                {
                    if (config.TrialLicence_Count == 0)
                        new TrialReminder { Owner = this }.ShowDialog();
                    else
                        new TrialExpiredWarningWin(true, config.LicenseCreatedDate).ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The pop-out player and side preview are not owned by this window.
            Application.Current.Shutdown();
        }
    }
}
