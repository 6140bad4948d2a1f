using MusicApp.Models;
using MusicApp.Models.CloudDrives;
using Xunit;

namespace MusicApp.Tests
{
    /// <summary>
    /// Cloud sync and backup through CloudManager on Dropbox, whose stand-in keeps the drive in a
    /// fresh temp folder (MUSICAPP_DROPBOX_ROOT) for each test. Each test starts from an empty
    /// library of a subscribed user who signed in to Dropbox before (its token file is there).
    /// </summary>
    public class CloudTests
    {
        private readonly Configuration config = Configuration.GetInstance;
        private readonly CloudManager cloud = CloudManager.GetInstance;
        private readonly string drive = Path.Combine(TestSetup.Home, "dropbox-" + Guid.NewGuid().ToString("N"));

        public CloudTests()
        {
            // DotNetZip writes its entry names in code page 437, which .NET 10 keeps apart.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Environment.SetEnvironmentVariable("MUSICAPP_DROPBOX_ROOT", drive);
            File.WriteAllText(AppInfo.DropBoxTokenFile, "{\"AccessToken\":\"a\",\"RefreshToken\":\"r\",\"Uid\":\"1\"}");
            NewDevice();
            config.IsRegistered = true;
            config.Licence_Type = 4;
        }

        /// <summary>An empty library on this machine, connected to the same Dropbox.</summary>
        private void NewDevice()
        {
            config.CloseConnection();
            File.Delete(AppInfo.AppDbFilePath);
            Directory.Delete(AppInfo.AppSongDir, true);
            config.InitializeDB();
            config.OpenConnection();
            config.ConnectedCloudDrive = CloudDriveOptions.DropBox;
            config.LastSyncDt = null;
            config.SaveSettings();
            config._SqliteManager.CreateTblMusicFileDataIfNotAvailable();
            config._Songs.Clear();
            config._AllVersionSongs.Clear();
        }

        /// <summary>
        /// A recorded song as the library keeps it: its row, and its file where the library reads
        /// it back from (AppSongDir + "\\" + name, the same place on Windows).
        /// </summary>
        private void AddLocalSong(string title, string fileName)
        {
            File.WriteAllText(AppInfo.AppSongDir + "\\" + fileName, "audio of " + title);
            config._SqliteManager.SaveDataToDB(new List<MusicFileData>
            {
                new MusicFileData { FileName = title, FilePath = Path.Combine(AppInfo.AppSongDir, fileName), Lyrics = "", Comments = "", Style = "Blank", IsEnabled = true }
            });
        }

        private string CloudFolder(string name) => Path.Combine(drive, "files", "SongwritersdB", name);

        private List<string> CloudFiles(string folder) =>
            Directory.GetFiles(CloudFolder(folder)).Select(f => Path.GetFileName(f)).OrderBy(f => f).ToList();

        private List<MusicFileData> LocalSongs() => config._SqliteManager.GetDataFrommusictable();

        private async Task<CloudDriveDirInfo> DataFolder()
        {
            var root = (await cloud.cloudDrive.GetDriveFolders(true)).Single();
            return (await cloud.cloudDrive.GetSubFolder(root)).Single(f => f.DirName == "data");
        }

        [Fact]
        public async Task ConnectAndListFolders()
        {
            Directory.CreateDirectory(Path.Combine(drive, "files", "Demos"));

            Assert.True(await cloud.InitializeDrive());

            var root = await cloud.cloudDrive.GetDriveFolders(true);
            Assert.Equal("SongwritersdB", root.Single().DirName);
            var appFolders = await cloud.cloudDrive.GetSubFolder(root[0]);
            Assert.Equal(new[] { "data", "songs" }, appFolders.Select(f => f.DirName).OrderBy(n => n));
            var others = await cloud.cloudDrive.GetDriveFolders(false);
            Assert.Equal("Demos", others.Single().DirName);
            Assert.Equal(Environment.UserName + "@localhost", cloud.cloudDrive.CloudUserEmail);

            // Cancel reaches the token already handed out; later calls get a fresh one.
            var dropbox = (DropBoxManager)cloud.cloudDrive;
            var handedOut = dropbox._CancelToken;
            Assert.True(dropbox.CancelTask());
            Assert.True(handedOut.IsCancellationRequested);
            Assert.False(dropbox._CancelToken.IsCancellationRequested);
        }

        [Fact]
        public async Task FirstUploadThenDownloadIntoEmptyLibrary()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            AddLocalSong("Blues", "blues.mp3");

            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));

            Assert.Equal(2, CloudFiles("songs").Count);
            Assert.All(LocalSongs(), s => Assert.False(string.IsNullOrEmpty(s.CloudFileId)));
            Assert.NotNull(config.LastSyncDt);

            NewDevice();
            File.WriteAllText(Path.Combine(CloudFolder("songs"), "demo.wav"), "audio from the phone");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));

            var songs = LocalSongs();
            Assert.Equal(3, songs.Count);
            Assert.All(songs, s => Assert.False(string.IsNullOrEmpty(s.CloudFileId)));
            Assert.Equal(3, Directory.GetFiles(AppInfo.AppSongDir).Length);
            Assert.Equal(3, CloudFiles("songs").Count);
        }

        [Fact]
        public async Task SyncAfterAChangeOnEachSide()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));

            AddLocalSong("New Tune", "tune.mp3");
            File.WriteAllText(Path.Combine(CloudFolder("songs"), "phone.mp3"), "audio from the phone");
            File.WriteAllText(Path.Combine(CloudFolder("songs"), "phone.txt"), "first line\nsecond & last");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));

            // The titled song was matched by its file name: nothing went up twice or came back.
            Assert.Equal(3, CloudFiles("songs").Count(f => f.EndsWith(".mp3")));
            var songs = LocalSongs();
            Assert.Equal(3, songs.Count);
            Assert.Contains("second & last", songs.Single(s => s.FileName == "phone").Lyrics);

            // Lyrics that came from the cloud stay plain text: a line added on the phone is added
            // once, and the same text synced again changes nothing.
            File.WriteAllText(Path.Combine(CloudFolder("songs"), "phone.txt"), "first line\nsecond & last\nphone line");
            for (int sync = 0; sync < 2; sync++)
            {
                Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));
                Assert.Equal("first line\nsecond & last<p>phone line</p>", LocalSongs().Single(s => s.FileName == "phone").Lyrics.Replace("\r", ""));
            }

            // A line written on the desktop and one added on the phone: the next sync keeps the
            // desktop's lyrics and adds only the phone's new line.
            config._Songs.Single(s => s.FileName == "phone").Lyrics = "<p>first line</p><p>desktop line</p><p>second & last</p>";
            File.WriteAllText(Path.Combine(CloudFolder("songs"), "phone.txt"), "first line\nsecond & last\nphone line");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));
            Assert.Equal(3, LocalSongs().Count);
            Assert.Equal(4, CloudFiles("songs").Count);
            Assert.Equal("<p>first line</p><p>desktop line</p><p>second & last</p><p>phone line</p>", LocalSongs().Single(s => s.FileName == "phone").Lyrics);

            // A version takes the id of its own cloud file, not of one whose name holds its name.
            var take = new MusicApp.Models.VersionModel.VersionData { FilePath = Path.Combine(AppInfo.AppSongDir, "take.mp3"), IsEnabled = true };
            config._AllVersionSongs.Add(take);
            await cloud.UpdateCloudFileIdsInExistingVersions(new[] { new CloudDriveFileInfo { FileName = "retake.mp3", FileId = "r" }, new CloudDriveFileInfo { FileName = "take.mp3", FileId = "t" } });
            Assert.Equal("t", take.CloudFileId);
        }

        [Fact]
        public async Task ChangeOnAnotherDeviceDoesNotSyncWithAutoSyncOff()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));
            config.IsAutoSyncEnabled = false;
            AddLocalSong("New Tune", "tune.mp3");

            // The phone marks the account changed on Firebase, which this device watches since
            // its first sync.
            string clients = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Firebase stand-in", "app-default-rtdb.example", "clients");
            Directory.CreateDirectory(clients);
            File.WriteAllText(Path.Combine(clients, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(config.CloudDriveEmail)) + ".json"), "{\"lastUpdated\":" + DateTime.Now.Ticks + "}");
            await Task.Delay(TimeSpan.FromSeconds(2));
            while (cloud.IsAlreadyRunning)
                await Task.Delay(100);

            Assert.Single(CloudFiles("songs"));
        }

        [Fact]
        public async Task UnregisteredUserDoesNotSync()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            config.IsRegistered = false;

            Assert.False(await cloud.InitializeCloudDriveForAutoSync(true));
            Assert.False(cloud.IsAlreadyRunning);
            Assert.False(Directory.Exists(CloudFolder("songs")));
        }

        [Fact]
        public async Task CreateListRestoreAndDeleteABackup()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));

            // A named backup, as the Backup tab makes it, then the hourly automatic one.
            AppInfo.backupzipfilename = AppInfo.backupFolder = "before tune.zip";
            Assert.True(await cloud.CreateDbBackup(false));
            AppInfo.backupzipfilename = "backup.zip";
            AppInfo.backupFolder = "Backup";
            Assert.True(await cloud.CreateDbBackup(true));

            var backups = await cloud.cloudDrive.GetFiles(await DataFolder());
            Assert.Equal(new[] { "backup.zip", "before tune.zip" }, backups.Select(b => b.FileName).OrderBy(n => n));
            Assert.NotNull(await cloud.CheakBackupdate());

            // A song that another program holds open fails the backup, and the old one stays.
            string held = Path.Combine(AppInfo.AppSongDir, "held.mp3");
            File.WriteAllText(held, "audio");
            using (new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.False(await cloud.CreateDbBackup(true));
            File.Delete(held);
            Assert.Equal(2, (await cloud.cloudDrive.GetFiles(await DataFolder())).Count);

            AddLocalSong("New Tune", "tune.mp3");
            // Renamed from the list: inside the zip its files keep the name it was made with.
            Assert.True(await cloud.RenameDriveFileById(backups.Single(b => b.FileName == "before tune.zip").FileId, "one song.zip"));
            var named = (await cloud.cloudDrive.GetFiles(await DataFolder())).Single(b => b.FileName == "one song.zip");
            Assert.False(await cloud.CheakBackupExsistornot() && cloud.cheakbackup);
            Assert.True(await cloud.RestoreOneDbBackup(named.FilePath, named.FileName, named.FileId));

            Assert.Equal("My Ballad", LocalSongs().Single().FileName);
            Assert.False(Directory.Exists(CloudFolder("songs")));

            Assert.True(await cloud.cloudDrive.DeleteFile(named.FileId));
            Assert.Equal(new[] { "backup.zip" }, CloudFiles("data"));
        }

        [Fact]
        public async Task RestoreThatCannotDownloadKeepsTheCloudSongs()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));
            Assert.True(await cloud.CreateDbBackup(false));
            await cloud.CheakBackupExsistornot();

            // The download target is taken by a folder, so the backup cannot be written there.
            Directory.CreateDirectory(Path.Combine(AppInfo.AppDataTempDirPath, AppInfo.backupFolder, AppInfo.backupzipfilename));
            Assert.False(await cloud.RestoreDbBackup());

            Assert.Single(CloudFiles("songs"));
            Assert.Single(LocalSongs());
        }

        [Fact]
        public async Task RestoreOfAZipWithoutADatabaseKeepsTheSongs()
        {
            AddLocalSong("My Ballad", "ballad.mp3");
            Assert.True(await cloud.InitializeCloudDriveForAutoSync(true));
            await cloud.CheakBackupExsistornot();
            using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(CloudFolder("data"), "songs only.zip"), System.IO.Compression.ZipArchiveMode.Create))
                zip.CreateEntry("Backup/ballad.mp3");

            var backup = (await cloud.cloudDrive.GetFiles(await DataFolder())).Single();
            Assert.False(await cloud.RestoreOneDbBackup(backup.FilePath, backup.FileName, backup.FileId));

            Assert.Single(CloudFiles("songs"));
            Assert.Single(LocalSongs());

            // A backup.zip that is no zip can't be copied in, so the restore fails.
            File.WriteAllText(Path.Combine(CloudFolder("data"), AppInfo.backupzipfilename), "not a zip");
            Assert.False(await cloud.RestoreDbBackup());
            Assert.Single(LocalSongs());
        }
    }
}
