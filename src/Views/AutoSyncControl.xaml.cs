/*
 * Shows the state of automatic cloud sync inside a WPF user control. UpdateState turns a state
 * value into an icon kind, an icon brush, a status line and a detail line. It first resets shared
 * defaults so that each state only sets what differs. The fallback state reads the last sync time
 * from the shared Configuration instance. Showing the grid stops the progress bar's indeterminate
 * animation, and every handler swallows exceptions.
 */
using MusicApp.Models;
using MusicApp.Models.CloudDrives;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MusicApp.Views
{
    /// <summary>
    /// Interaction logic for AutoSyncControl.xaml
    /// </summary>
    public partial class AutoSyncControl : UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow; the "as" cast leaves this null, rather than
        /// throwing, when the main window is not a MainWindow.
        /// </summary>
        private MainWindow _MainWin;
        /// <summary>
        /// Singleton settings; only LastSyncDt is read here, in the fallback branch of UpdateState.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        CloudManager cloudManager = CloudManager.GetInstance;
        public AutoSyncControl()
        {
            InitializeComponent();
            InitializeSettings();
        }

        private void InitializeSettings()
        {
            try
            {
                _MainWin = Application.Current.MainWindow as MainWindow;
            }
            catch (Exception)
            {
            }
        }
        private void BtnAutoSyncClose_Click(object sender, RoutedEventArgs e)
        {
        }
        public void UpdateState(AutoSyncStateOptions autoSyncState)
        {
            // Any exception while updating the elements is swallowed, so the display can be left
            // half-updated.
            try
            {
                // Defaults are reset on every call so that a spinner or alert brush from an
                // earlier state does not carry over. Only Syncing turns the spinner back on, and
                // only FailedOrAttentionRequired changes the brush.
                SyncProgress.IsIndeterminate = false;
                SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Cloud;
                SyncIcon.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF49366F");
                if (autoSyncState == AutoSyncStateOptions.NotSynced)
                {
                    SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloudCheck;
                    TxtSyncStatus.Text = "'Auto Sync' not performed yet";
                    TxtNotifyAfterComplete.Text = "SongwritersdB can automatically sync songs to cloud drive.";
                }
                else if (autoSyncState == AutoSyncStateOptions.Syncing)
                {
                    SyncProgress.IsIndeterminate = true;
                    SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloudSync;
                    TxtSyncStatus.Text = "'Auto Sync' is running";
                    TxtNotifyAfterComplete.Text = "SongwritersdB will sync its songs with your cloud drive.";
                }
                else if (autoSyncState == AutoSyncStateOptions.FailedOrAttentionRequired)
                {
                    SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloudAlert;
                    SyncIcon.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFA400");
                    TxtSyncStatus.Text = "'Auto Sync' failed to sync";
                    TxtNotifyAfterComplete.Text = "Unable to sync songs with your cloud drive. Please check from 'Cloud Drive tab'.";
                }
                else if (autoSyncState == AutoSyncStateOptions.SyncCompleted)
                {
                    SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloudCheck;
                    TxtSyncStatus.Text = "'Auto Sync' completed";
                    TxtNotifyAfterComplete.Text = "All songs are up to date with connected cloud drive.";
                }
                else
                {
                    // Reached for any state value not matched above.
                    SyncIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloudCheck;
                    TxtSyncStatus.Text = "SongwritersdB is up to date.";
                    if (config.LastSyncDt != null)
                    {
                        // The nullable value is cast only after the null check. The format gives a
                        // two-digit day, the full month name, the year and a 12-hour clock time.
                        string dtLastSync = ((DateTime)config.LastSyncDt).ToString("dd MMMM yyyy, hh:mm");
                        TxtNotifyAfterComplete.Text = "Last sync on: " + dtLastSync;
                    }
                    else
                    {
                        TxtNotifyAfterComplete.Text = "Sync not performed yet.";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Becoming visible stops the spinner even while a sync is running, until
                // UpdateState is called again. Being hidden leaves the spinner unchanged.
                if (GridMain.IsVisible)
                {
                    SyncProgress.IsIndeterminate = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
