/*
 * Runs the application's start sequence. A database from an older version is restored and
 * rewritten if its version check fails. The database is then either built fresh or loaded. Default
 * playback and recording devices are chosen, and finally either the sign-in window or the main
 * window is shown. All steps share the Configuration singleton, which holds the connection,
 * settings and loaded data. The hasImportedData flag carries the import result into the database
 * step.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CSCore.CoreAudioAPI;
using MusicApp.Models;

namespace MusicApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared singleton holding the database connection, settings, songs and genres; every
        /// method here reads or writes it, so the order of the startup calls matters.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        /// <summary>
        /// Set only when a restore brought back songs, albums or genres and the database file was
        /// deleted and reopened; it stops SetDefaultAndRestoreIfRequired from building fresh
        /// defaults and triggers the restart in PerformImportIfRequired.
        /// </summary>
        private bool hasImportedData;
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // An older database is imported first, and the start waits for it; a successful
            // import sets hasImportedData.
            await PerformImportIfRequired();
            // Runs after the import, so hasImportedData and any rewritten database file are
            // already in place.
            SetDefaultAndRestoreIfRequired();
            // The database step catches its own errors and does not rethrow, so the device steps
            // and LaunchApp still run after a failed initialization.
            updateOuputDevice();
            updateInputDevice();
            LaunchApp();
        }

        private void LaunchApp()
        {
            try 
            {
                // With no signed-in user the sign-in window opens instead; LoginView opens the
                // main window after a sign-in.
                if (string.IsNullOrEmpty(config.UserEmail) || string.IsNullOrEmpty(config.Token))
                {
                    new LoginWindow().Show();
                    return;
                }
                // Registered as Application.MainWindow only on this path; the sign-in path returns
                // before it.
                MainWindow objMainWindow = new MainWindow();
                App.Current.MainWindow = objMainWindow;
                objMainWindow.Show();
            }
            catch (Exception ex)
            {
                LogWriter.Log("LaunchApp", ex.ToString());
                MessageBox.Show("The application failed to start: " + ex.Message,
                    "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Ends the app once the error has been logged and shown.
                Shutdown();
            }
        }

        private void updateOuputDevice()
        {
            // Lists only active playback (Render) endpoints; the using block disposes the
            // collection.
            using (MMDeviceCollection devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Render, DeviceState.Active))
            {
                if (devices.Count == 0)
                {
                    LogWriter.Log("LoadOutputDevices", "No devices found.");
                    // Cleared in memory only; SaveSettings is not called on this path.
                    config.DefaultSpeaker = null;
                    return;
                }
                else
                {
                    // A stored name is kept without checking it against the active list; only a
                    // null or empty name is replaced.
                    if (config.DefaultSpeaker == null || config.DefaultSpeaker == String.Empty)
                    {
                        // Takes the first device in enumeration order, and only then saves.
                        foreach (MMDevice device in devices)
                        {
                            config.DefaultSpeaker = device.FriendlyName;
                            break;
                        }
                        config.SaveSettings();
                    }
                }
            }
        }

        private void updateInputDevice()
        {
            // Same steps as updateOuputDevice, for active recording (Capture) endpoints and
            // DefaultMic.
            using (MMDeviceCollection devices = MMDeviceEnumerator.EnumerateDevices(DataFlow.Capture, DeviceState.Active))
            {
                if (devices.Any() == false)
                {
                    LogWriter.Log("LoadInputDevices", "No devices found.");
                    config.DefaultMic = null;
                    return;
                }
                else
                {
                    if (config.DefaultMic == null || config.DefaultMic == String.Empty)
                    {
                        foreach (MMDevice device in devices)
                        {
                            config.DefaultMic = device.FriendlyName;
                            break;
                        }
                        config.SaveSettings();
                    }
                }
            }
        }

        private void SetDefaultAndRestoreIfRequired()
        {
            try
            {
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "SongwritersdB", "installation_log.txt");
                    
                // CreateDirectory does nothing if the folder exists, so this is safe to run on
                // every start.
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                                                        
                // Each step below is logged before it runs, so after a failure the last line in
                // installation_log.txt names the step that threw.
                File.AppendAllText(logPath, $"[{DateTime.Now}] Starting database initialization\n");
                File.AppendAllText(logPath, $"Database path: {AppInfo.AppDbFilePath}\n");
                
                if (!File.Exists(AppInfo.AppDbFilePath))
                {
                    File.AppendAllText(logPath, $"[{DateTime.Now}] Database file doesn't exist\n");

                    // With no file, the import flag decides: imported data is kept and only the
                    // first-start flag is saved, otherwise defaults are set and a new database is
                    // built.
                    if (!hasImportedData)
                    {
                        File.AppendAllText(logPath, $"[{DateTime.Now}] No imported data detected - creating fresh database\n");
                        
                        // Fresh-install defaults: updates on, autoplay, auto-sync and backup off,
                        // with a 30-minute sync interval stored for later use.
                        config.IsFirstStart = true;
                        config.AutoAppUpdate = true;
                        config.SongAutoPlay = false;
                        config.IsAutoSyncEnabled = false;
                        config.AutoSyncDurationInMins = 30; 
                        config.IsDbBackupOn = false;

                        File.AppendAllText(logPath, $"[{DateTime.Now}] Initializing database...\n");
                        // InitializeDB runs before OpenConnection only in this branch; the other
                        // branches just open.
                        config.InitializeDB();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Opening connection...\n");
                        config.OpenConnection();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Saving settings...\n");
                        config.SaveSettings();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Setting license data...\n");
                        config.SetLicenseData();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Setting default genre...\n");
                        config.SetDefaultGenre();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Creating tables...\n");
                        config._SqliteManager.CreateTblAlbumDataIfNotAvailable();
                        config._SqliteManager.CreateTblMusicFileDataIfNotAvailable();
                        config._SqliteManager.CreateTblTodoListInfoIfNotAvailable();
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Database initialization completed successfully\n");
                    }
                    else
                    {
                        File.AppendAllText(logPath, $"[{DateTime.Now}] Imported data detected - using existing data\n");
                        config.OpenConnection();
                        config.IsFirstStart = true;
                        config.SaveSettings();
                    }
                }
                else
                {
                    File.AppendAllText(logPath, $"[{DateTime.Now}] Existing database found\n");
                    config.OpenConnection();
                    // Loads settings, license, time zone and genres into config from the existing
                    // file.
                    config.GetSettings();
                    config.GetLicenseSettings();
                    config.GetTimeZoneData();
                    config.GetGenre();
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // SQLite errors log only their message; the general handler below adds the stack
                // trace, and neither rethrows.
                string errorLogPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "SongwritersdB", "error_log.txt");
                    
                File.AppendAllText(errorLogPath, $"[{DateTime.Now}] SQLite ERROR: {ex.Message}\n");
                MessageBox.Show("SQLite failed: " + ex.Message);
            }
            catch (Exception ex)
            {
                    string errorLogPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "SongwritersdB", "error_log.txt");
                        
                    string detailedError = $"[{DateTime.Now}] ERROR: {ex.Message}\nStackTrace: {ex.StackTrace}\n";
                    File.AppendAllText(errorLogPath, detailedError);
                    
                    MessageBox.Show("An error occurred while initializing the database. Please check the log file at " + errorLogPath,
                        "Initialization Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Does nothing unless a database file exists and fails HasCurrentDbVersion; otherwise it
        /// restores through ImportWin and writes the results into a new file.
        /// </summary>
        private async Task PerformImportIfRequired()
        {
            // Any exception here is discarded and startup moves on to the database step, with
            // hasImportedData as far as it got.
            try
            {
                if (File.Exists(AppInfo.AppDbFilePath))
                {
                    config.OpenConnection();
                    config.HasCurrentDbVersion();

                    if (config.HasCurrentDbVersion() == false)
                    {
                        ImportWin importWin = new ImportWin();
                        if (await importWin.PerformRestore())
                        {
                            // Any enabled song, album or genre causes the old file to be deleted
                            // and a new one opened. Each later save is guarded by one of these
                            // same conditions, so it always writes to the new file.
                            if (config._Songs.Where(x => x.IsEnabled == true).ToList().Count > 0 ||
                            AlbumManager.GetInstance.Albums.Count > 0 || config.Genre.Count > 0)
                            {                                
                                config.CloseConnection();
                                
                                if (File.Exists(AppInfo.AppDbFilePath))
                                    File.Delete(AppInfo.AppDbFilePath);

                                // The flag is set before the reopen, and it later triggers the
                                // restart below.
                                hasImportedData = true;
                                config.OpenConnection();
                                config._SqliteManager.CreateTblAlbumDataIfNotAvailable();
                                config._SqliteManager.CreateTblMusicFileDataIfNotAvailable();
                                config.SaveSettings();
                            }
                            if (config._Songs.Where(x => x.IsEnabled == true).ToList().Count > 0)
                            {
                                // The rows are inserted without their ids, so each album's tagged
                                // ids are moved to the new ones; an id of no song is dropped.
                                var oldIds = config._Songs.Select(x => x.SongId).ToList();
                                // Every song in _Songs is saved, not only the enabled ones; the
                                // enabled count just decides whether this block runs.
                                config._SqliteManager.SaveDataToDB(config._Songs);
                                config.UpdateSongId();
                                // Mapping is by position: with old ids [7, 9, 12] and new ids [1,
                                // 2, 3], an album tagged [12, 5, 7] becomes [3, 1]. This relies on
                                // _Songs keeping its order and count since oldIds was taken.
                                foreach (var album in AlbumManager.GetInstance.Albums)
                                    AlbumManager.GetInstance.ChangeSongOrder(album, album.TaggedSongs.Where(oldIds.Contains)
                                        .Select(id => config._Songs[oldIds.IndexOf(id)].SongId).ToList());
                            }

                            // Saved after the remapping above, so the stored song order uses the
                            // new ids.
                            if (AlbumManager.GetInstance.Albums.Count > 0)
                                await AlbumManager.GetInstance.SaveAlbums();

                            if (config.Genre.Count > 0)
                                config.SetGenre();
                        }                        
                    }
                    // Runs on every path that opened the connection, whether or not a restore took
                    // place.
                    config.CloseConnection();

                    if (hasImportedData)
                    {
                        if (Directory.Exists(AppInfo.AppDataDirPath))
                        {
                            config.CloseConnection();
                            // The rewritten database stays in the data folder, and the app
                            // restarts on it. If the folder is missing, only the log line is
                            // written.
                            Utility.RestartApp();
                        }

                        // Written whether or not the data folder existed.
                        Logger.Log("Application_Startup", "Restarting app");
                    }
                }
            }
            catch (Exception) {}
        }
                
    }
}
