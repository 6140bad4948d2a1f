/*
 * A WPF control that shows cloud-drive sync progress and lets the user stop it. The constructor
 * takes the pause event and cancellation source from the CloudManager singleton. UpdateStatus
 * receives status snapshots and moves the layout from an indeterminate scanning bar, to a
 * percentage bar with counters, to a completed state with a check mark. ResetLayout puts back the
 * starting state. The Cancel button holds the shared event reset while a yes/no dialog is open,
 * then cancels or resumes. Both buttons report to the host through ControlHandler.
 */
using MaterialDesignThemes.Wpf;
using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp.Views.CloudViews
{
    public partial class CloudDriveSyncControl : UserControl, INotifyPropertyChanged
    {
        #region Public events/properties

        /// <summary>
        /// Raised with true when OK is clicked, and with false after the cancel dialog closes,
        /// whichever answer was given.
        /// </summary>
        public event EventHandler<bool> ControlHandler;
        private MainWindow _MainWin;
        /// <summary>
        /// Same instance the CloudManager holds; this control resets it while the cancel prompt is
        /// open and sets it again if the user declines.
        /// </summary>
        private ManualResetEventSlim _PauseResetEvent;
        /// <summary>
        /// Captured once in the constructor, so it keeps whatever source CloudManager held at that
        /// moment.
        /// </summary>
        private CancellationTokenSource _Cts;
        public int currentFile;
        public int TotalFiles;
        private double pctComplete;
        private int currentProgress;

        public double PctComplete
        {
            get => pctComplete;
            set
            {
                // Raising PropertyChanged only on a real change spares the bound progress bar
                // needless refreshes.
                if (pctComplete != value)
                {
                    pctComplete = value;
                    OnPropertyChanged("PctComplete");
                }
            }
        }

        #endregion Public properties

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string prop)
        {
            try
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            catch (Exception) { }
        }

        #endregion INotifyPropertyChanged

        #region Constructor

        private Configuration config = Configuration.GetInstance;
        private CloudManager cloudManager = CloudManager.GetInstance;
        public CloudDriveSyncControl()
        {
            try
            {
                InitializeComponent();
                // Bindings in the XAML, such as the one to PctComplete, resolve against this
                // control itself.
                DataContext = this;
                _MainWin = Application.Current.MainWindow as MainWindow;
                _PauseResetEvent = cloudManager._PauseResetEvent;
                _Cts = cloudManager._cts;
            }
            catch (Exception) { }
        }

        #endregion Constructor

        #region Public members

        /// <summary>
        /// Returns the control to its starting look: the scanning bar spins until UpdateStatus gets
        /// a Syncing status with at least one song.
        /// </summary>
        public void ResetLayout()
        {
            try
            {
                ProgressBarScanning.Visibility = Visibility.Visible;
                ProgressBarScanning.IsIndeterminate = true;
                ImgCheck.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Visible;
                PctComplete = 0;
                TxtWinTitle.Text = "Initializing";
                TxtFilePath.Text = "Please wait..";
                TxtFilesScanned.Text = "";
                BtnCancel.Visibility = Visibility.Visible;
                BtnOk.Visibility = Visibility.Hidden;
            }
            catch (Exception) { }
        }

        #endregion Public members

        #region Private methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAndInitializeDialogHost();
            }
            catch (Exception)
            {
            }
        }

        private void AddAndInitializeDialogHost()
        {
            try
            {
                DialogHost winDialogHost = new DialogHost();
                // This identifier must match the one passed to DialogHost.Show in
                // ShowDialogMessage, which finds the host by name.
                winDialogHost.Identifier = "WinDialogHost13";
                RootGrid.Children.Add(winDialogHost);
            }
            catch (Exception)
            {

            }
        }

        private async Task<Object> ShowDialogMessage(YesNoMsgBox msgBox)
        {
            try
            {
                // Resolves with the value the dialog closes with; any exception yields false,
                // which the cancel handler treats as "No".
                return await DialogHost.Show(msgBox, "WinDialogHost13");
            }
            catch
            {
                return false;
            }
        }

        private void UpdateCounters(int currentFile, int totalFile, bool isUploading)
        {
            try
            {
                Logger.Log("UpdateCounters", isUploading ? "Uploading" : "Downloading");
                string syncStr = "Syncing";
                // Picks the singular for one song: 1 gives "1 song" and 5 gives "5 songs", so the
                // line reads "Syncing 3 of 5 songs to cloud drive."
                string numSongsStr = totalFile.ToString() + " " + (totalFile == 1 ? "song" : "songs");
                string toFromCloud = isUploading ? "to" : "from";
                TxtFilesScanned.Text = $"{syncStr} {currentFile} of {numSongsStr} {toFromCloud} cloud drive.";
            }
            catch (Exception) { }
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion private methods
        public void UpdateStatus(CloudManagerSyncStatus syncStatus)
        {
            try
            {
                // Only Syncing statuses with a positive total move the progress, which keeps the
                // division below away from zero; statuses other than these two leave the layout
                // unchanged.
                if(syncStatus.SyncStatus == AutoSyncStateOptions.Syncing && syncStatus.TotalSongs > 0)
                {
                    if (ProgressBarScanning.IsVisible)
                    {
                        ProgressBarScanning.Visibility = Visibility.Hidden;
                        ProgressBarScanning.IsIndeterminate = false;
                    }

                    if (syncStatus.TotalSongs > 0)
                    {
                        currentProgress = syncStatus.CurrentSong;
                        TotalFiles = syncStatus.TotalSongs;
                        // For example, song 3 of 12 gives 3 / 12 * 100 = 25.
                        PctComplete = (double)currentProgress / (double)TotalFiles * 100;
                        TxtFilePath.Text = syncStatus.SongTitle;
                        UpdateCounters(currentProgress, TotalFiles, syncStatus.IsUploading);
                        TxtWinTitle.Text = "Syncing";
                    }
                }
                else if (syncStatus.SyncStatus == AutoSyncStateOptions.SyncCompleted)
                {
                    // The completed state hides both bars and swaps Cancel for OK, so the host is
                    // notified only through BtnOk_Click.
                    TxtWinTitle.Text = "Sync Completed";
                    TxtFilesScanned.Text = "All songs have synced successfully.";
                    TxtFilePath.Text = "";
                    ProgressBar.Visibility = Visibility.Hidden;
                    ProgressBarScanning.Visibility = Visibility.Hidden;
                    ProgressBarScanning.IsIndeterminate = false;
                    ImgCheck.Visibility = Visibility.Visible;
                    BtnCancel.Visibility = Visibility.Hidden;
                    BtnOk.Visibility = Visibility.Visible;
                }
            }
            catch (Exception) { }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControlHandler?.Invoke(this, true);
            }
            catch (Exception) { }
        }

        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool res = false;
                // Resetting first means anything waiting on the shared event blocks while the user
                // decides.
                _PauseResetEvent.Reset();
                string message = "Auto sync is running. It will just take few moments to complete." + Environment.NewLine + Environment.NewLine + "Are you sure you want to cancel auto sync progress?";
                res = (bool)await ShowDialogMessage(new YesNoMsgBox("Cancel Auto sync!", message, true, true, false, false, false, false));
                if (res)
                {
                    if(_Cts != null)
                    {
                        // Cancels the source shared with CloudManager, so the running sync sees
                        // the request on that token.
                        _Cts.Cancel();
                    }
                }
                else
                {
                    // Setting the event releases waiters so the sync carries on after "No".
                    _PauseResetEvent.Set();
                }
                ControlHandler?.Invoke(this, false);
            }

            catch (Exception) { }
        }
    }
}
