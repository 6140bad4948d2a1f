/*
 * Shows download progress for an application update and then installs it. The constructor that
 * takes an Updater subscribes to its progress event only when the update is not forced, and it
 * always subscribes to the completion event. Window_Loaded hides the window for forced updates and
 * starts DownloadAppUpdate. On completion, the handler copies the downloaded zip to the user's
 * Downloads folder and extracts it into the app data directory. It then runs setup.exe from the
 * subdirectory whose name sorts last and shuts the application down. Cancel signals a token that
 * the completion handler checks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using MusicApp.Models;

namespace MusicApp
{
    public partial class UpdateWin : Window
    {
        private CancellationTokenSource _tokenSource;
        private CancellationToken _cancelToken;
        private Updater _updater;
        private MainWindow mainWin;
        private Configuration config = Configuration.GetInstance;

        public UpdateWin()
        {
            InitializeComponent();
            InitializeSettings();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and InitializeSettings before the event
        /// subscriptions are made.
        /// </summary>
        public UpdateWin(ref Updater appUpdater) : this()
        {
            try
            {
                _updater = appUpdater;
                if (!_updater.ForceUpdate)
                {
                    _updater.DownloadProgressHandler += _appUpdater_DownloadProgressHandler;
                }
                _updater.AsyncCompletedEventArgsHandler += _appUpdater_AsyncCompletedEventArgsHandler;
            }
            catch (Exception)
            {
            }
        }

        private void InitializeSettings()
        {
            try
            {
                mainWin = Application.Current.MainWindow as MainWindow;
                Owner = mainWin;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DataContext = this;
                // The window takes the main window's width and is centred on it.
                Width = mainWin.Width;
                _tokenSource = new CancellationTokenSource();
                // The token is captured once here. BtnCancel_Click later replaces the source but
                // not this token, so the completion handler still sees the cancellation.
                _cancelToken = _tokenSource.Token;
            }
            catch (Exception)
            {
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_updater.ForceUpdate)
                {
                    Visibility = Visibility.Collapsed;
                }
                await _updater.DownloadAppUpdate(false);
            }
            catch (Exception)
            {
            }
        }

        private void _appUpdater_DownloadProgressHandler(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // ProgressPercentage drives the bar, and the byte counts are formatted for the
                // status text.
                DownloadProgressBar.Value = e.ProgressPercentage;
                TxtStatus.Text = "Downloading Update:  " + Utility.ToFileSizeString(e.BytesReceived) + " of " + Utility.ToFileSizeString(e.TotalBytesToReceive);
            }
            catch (Exception)
            {
            }
        }

        private void _appUpdater_AsyncCompletedEventArgsHandler(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                try
                {
                    // Any of four conditions stops the install: no event args, a cancelled
                    // download, a download error, or a cancel request from the user.
                    if (e == null || e.Cancelled || e.Error != null || _cancelToken.IsCancellationRequested)
                    {
                        Console.WriteLine("Update download did not complete.");
                        return;
                    }

                    string packagePath = AppInfo.AppDataDirPath + "\\IxnoNor.zip";
                    string downloadsCopyPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads\\IxnoNor.zip";
                    // Passing true overwrites any copy already in Downloads.
                    File.Copy(packagePath, downloadsCopyPath, true);

                    // Path.Combine with a single argument returns that path unchanged.
                    string extractDir = Path.Combine(AppInfo.AppDataDirPath);
                    string appExtractDir = Path.Combine(extractDir, "IxnoNor");
                    // A folder left by an earlier extraction is deleted first, because
                    // ExtractToDirectory throws when a file it would write already exists.
                    if (Directory.Exists(appExtractDir))
                    {
                        Directory.Delete(appExtractDir, true);
                    }
                    // The zip is expected to create the subfolder checked above. If it does not,
                    // GetDirectories below throws and the inner catch ends the handler.
                    ZipFile.ExtractToDirectory(packagePath, extractDir);

                    // Folder names are compared as strings in descending order, so of "1.5" and
                    // "2.0" the folder "2.0" is chosen.
                    string latestVersionDir = Directory.GetDirectories(appExtractDir)
                        .OrderByDescending(dir => dir)
                        .FirstOrDefault();

                    if (string.IsNullOrEmpty(latestVersionDir))
                    {
                        Console.WriteLine("No version directories found in IxnoNor.");
                        return;
                    }

                    string setupPath = Path.Combine(latestVersionDir, "setup.exe");
                    if (File.Exists(setupPath))
                    {
                        System.Diagnostics.Process.Start(setupPath);
                        // The application exits with code 0 right after the installer starts.
                        Application.Current.Shutdown(0);
                    }
                    else
                    {
                        Console.WriteLine("Extracted setup.exe not found.");
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After cancelling, a fresh source is created before the window closes.
                _tokenSource.Cancel();
                _tokenSource = new CancellationTokenSource();
                CloseWin();
            }
            catch (Exception)
            {
            }
        }

        private void CloseWin()
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
