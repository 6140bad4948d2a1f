using System.Data;
using MusicApp.Converters;
using MusicApp.Models;
using Xunit;

namespace MusicApp.Tests
{
    /// <summary>
    /// Start-up's database work, done as App.SetDefaultAndRestoreIfRequired does it on a machine
    /// with no database yet. Every data test starts from here.
    /// </summary>
    internal static class StartUp
    {
        public static Configuration Config => Configuration.GetInstance;

        public static void FreshDatabase()
        {
            var config = Config;
            config.CloseConnection();
            File.Delete(AppInfo.AppDbFilePath);
            config._Songs.Clear();
            AlbumManager.GetInstance.Albums.Clear();

            config.IsFirstStart = true;
            config.AutoAppUpdate = true;
            config.SongAutoPlay = false;
            config.IsAutoSyncEnabled = false;
            config.AutoSyncDurationInMins = 30;
            config.IsDbBackupOn = false;
            config.InitializeDB();
            config.OpenConnection();
            config.SaveSettings();
            config.SetLicenseData();
            config.SetDefaultGenre();
            config._SqliteManager.CreateTblAlbumDataIfNotAvailable();
            config._SqliteManager.CreateTblMusicFileDataIfNotAvailable();
            config._SqliteManager.CreateTblTodoListInfoIfNotAvailable();
        }

        public static MusicFileData Song(string title, string fileName) => new MusicFileData
        {
            FileName = title,
            FilePath = Path.Combine(AppInfo.AppSongDir, fileName),
            Lyrics = "<p>First line</p>",
            Comments = "demo",
            Style = "Blues",
            Tempo = 2,
            Mood1 = 3,
            Mood2 = 5,
            Rating = 4,
            CompletedStatus = 1,
            DateRecorded = new DateTime(2024, 5, 1, 10, 0, 0),
            IsEnabled = true
        };

        /// <summary>
        /// Adds a song as a recording does and returns it with the id the table gave it.
        /// </summary>
        public static MusicFileData AddSong(string title, string fileName)
        {
            var song = Song(title, fileName);
            Assert.True(Config._SqliteManager.AddSongDetails(song).Result);
            song.SongId = Config._SqliteManager.GetDataFrommusictable().Single(s => s.FileName == title).SongId;
            return song;
        }
    }

    [Collection("database")]
    public class DataTests
    {
        readonly Configuration config = StartUp.Config;

        [Fact]
        public void StartUpCreatesTheDatabaseAndReopensIt()
        {
            StartUp.FreshDatabase();
            DataTable tables = config._SqliteManager.ExecuteQuery("SELECT name FROM sqlite_master WHERE type='table'");
            var names = tables.Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToList();
            foreach (var table in new[] { "tbl_Settings", "tbl_License", "tbl_GenreData", "tbl_AlbumData", "tbl_MusicFilesData", "tbl_ToDoListInfo" })
                Assert.Contains(table, names);

            // A later start opens the existing file and reads everything back.
            config.CloseConnection();
            config.IsFirstStart = false;
            config.AutoSyncDurationInMins = 0;
            config.IsDbBackupOn = true;
            config.Genre.Clear();
            config.OpenConnection();
            Assert.True(config.GetSettings());
            config.GetLicenseSettings();
            config.GetTimeZoneData();
            config.GetGenre();

            Assert.True(config.IsFirstStart);
            Assert.True(config.AutoAppUpdate);
            Assert.Equal(30, config.AutoSyncDurationInMins);
            Assert.False(config.IsDbBackupOn);
            Assert.True(config.HasCurrentDbVersion());
            Assert.Equal(16, config.Genre.Count);
            Assert.Equal("Blank", config.Genre[0]);
            Assert.Contains("Singer-Songwriter", config.Genre);
        }

        [Fact]
        public void SettingsKeepTheirValuesOnEverySave()
        {
            StartUp.FreshDatabase();
            config.RememberMe = true;
            config.UserFullName = "Zoë Ångström";
            config.CloudDriveEmail = "me@example.com";
            config.ConnectedCloudDrive = CloudDriveOptions.DropBox;
            config.DefaultMic = "Mic (USB) #1";
            config.ScanFolderPath.Add(new DirectoryModel { DirectoryName = "/music/it's mine" });
            Assert.True(config.SaveSettings());
            config.UserFullName = config.CloudDriveEmail = config.DefaultMic = null;
            config.ConnectedCloudDrive = CloudDriveOptions.None;
            config.ScanFolderPath.Clear();

            Assert.True(config.GetSettings());
            Assert.Equal("Zoë Ångström", config.UserFullName);
            Assert.Equal("me@example.com", config.CloudDriveEmail);
            Assert.Equal(CloudDriveOptions.DropBox, config.ConnectedCloudDrive);
            Assert.Equal("Mic (USB) #1", config.DefaultMic);
            Assert.Equal("/music/it's mine", Assert.Single(config.ScanFolderPath).DirectoryName);
            Assert.Single(config._SqliteManager.ExecuteQuery("SELECT * FROM tbl_Settings").Rows.Cast<DataRow>());
            config.RememberMe = false;
            config.ScanFolderPath.Clear();
            config.UserFullName = config.CloudDriveEmail = null;
            config.ConnectedCloudDrive = CloudDriveOptions.None;
        }

        [Fact]
        public async Task ASongIsSavedReadUpdatedAndDeleted()
        {
            StartUp.FreshDatabase();
            var sql = config._SqliteManager;
            var song = StartUp.AddSong("Rock & Roll 'n' Blues", "rock.mp3");

            var read = sql.GetDataForIdFromMusicTable(song.SongId);
            Assert.Equal("Rock & Roll 'n' Blues", read.FileName);
            Assert.Equal(AppInfo.AppSongDir + "\\rock.mp3", read.FilePath);
            Assert.Equal("<p>First line</p>", read.Lyrics);
            Assert.Equal(("Blues", 2, 3, 5, 4, 1), (read.Style, read.Tempo, read.Mood1, read.Mood2, read.Rating, read.CompletedStatus));
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), read.DateRecorded);
            Assert.True(read.IsEnabled);

            read.FileName = "Renamed";
            read.Cowriters = "Ann, Bob";
            read.Mood2 = 7;
            read.LastEdited = DateTime.Now;
            Assert.True(sql.UpdateSongDetails(read));
            read.Lyrics = "new words";
            Assert.True(sql.UpdateOnlySongLyrics(read));
            read.IsEnabled = false;
            Assert.True(sql.UpdateOnlyIsEnabledStatus(read));
            // The grid and pitch updates write through the connection they open themselves.
            read.Style = "Jazz";
            read.SentTo = "Label";
            var own = new SqliteManager(AppInfo.AppDbFilePath);
            own.UpdateDataInDB(read);
            own.UpdatePitchesDataInDB(read);

            var updated = sql.GetDataForIdFromMusicTable(song.SongId);
            Assert.Equal(("Renamed", "Ann, Bob", 7, "new words", false), (updated.FileName, updated.Cowriters, updated.Mood2, updated.Lyrics, updated.IsEnabled));
            Assert.Equal(("Jazz", "Label"), (updated.Style, updated.SentTo));
            Assert.Empty(sql.GetDataFrommusictable());

            Assert.True(await sql.DeleteSongDetailsAsync(song.SongId));
            Assert.Null(sql.GetDataForIdFromMusicTable(song.SongId));
        }

        [Fact]
        public void SongsSavedInABatchAreStoredEncodedAndReadInFull()
        {
            StartUp.FreshDatabase();
            var sql = config._SqliteManager;
            StartUp.AddSong("First", "first.mp3");
            sql.SaveDataToDB(new List<MusicFileData> { StartUp.Song("Plain Title", "plain.mp3") });
            StartUp.AddSong("Last", "last.mp3");

            // Every row decodes, so the read is not cut at the batch-saved row.
            var titles = sql.GetDataFrommusictable().Select(s => s.FileName).ToList();
            Assert.Equal(new[] { "First", "Plain Title", "Last" }, titles);
            // Nothing is written beside the program's working folder.
            Assert.False(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), AppInfo.AppDbFileName)));
        }

        [Fact]
        public async Task AnAlbumIsCreatedTaggedUntaggedAndDeleted()
        {
            StartUp.FreshDatabase();
            var albums = AlbumManager.GetInstance;
            var song = StartUp.AddSong("Tagged", "tagged.mp3");

            Assert.True(await albums.AddAlbum(new AlbumInfo { AlbumTitle = "Demos/2024 + more", Description = "first", Year = 2024, CreatedOnDt = DateTime.Now }));
            Assert.True(await albums.GetAlbums());
            var album = Assert.Single(albums.Albums);
            Assert.Equal(("Demos/2024 + more", "first", 2024), (album.AlbumTitle, album.Description, album.Year));

            Assert.True(albums.TagSong(album, new MusicFileData { FileName = "Tagged" }));
            Assert.True(await albums.SaveAlbums());
            await albums.GetAlbums();
            album = albums.Albums.Single();
            Assert.Equal(new[] { song.SongId }, album.TaggedSongs);
            Assert.Equal("1 Song", album.TotalSongCountStr);

            // Untagged from one of two albums, the song still belongs to an album.
            var other = new AlbumInfo { AlbumTitle = "Other" };
            albums.Albums.Add(other);
            albums.TagSong(other, song);
            song.AssociatedWithAlbum = true;
            Assert.True(albums.UntagSong(other, song));
            Assert.True(song.AssociatedWithAlbum);
            albums.Albums.Remove(other);

            Assert.True(albums.UntagSong(album, song));
            Assert.False(song.AssociatedWithAlbum);
            await albums.SaveAlbums();
            await albums.GetAlbums();
            Assert.Empty(albums.Albums.Single().TaggedSongs);
            // A save whose insert throws (an album with no title) keeps the stored rows.
            albums.Albums.Add(new AlbumInfo());
            Assert.False(await albums.SaveAlbums());
            await albums.GetAlbums();
            Assert.Equal("Demos/2024 + more", Assert.Single(albums.Albums).AlbumTitle);

            Assert.True(await albums.DeleteAlbum(albums.Albums.Single()));
            Assert.Empty(config._SqliteManager.ExecuteQuery("SELECT * FROM tbl_AlbumData").Rows);
        }

        [Fact]
        public void TaggingAnUnsavedSongIsRefused()
        {
            StartUp.FreshDatabase();
            var albums = AlbumManager.GetInstance;
            var album = new AlbumInfo { AlbumTitle = "A" };
            Assert.False(albums.TagSong(album, new MusicFileData { FileName = "not in the table" }));
            Assert.False(albums.UntagSong(album, new MusicFileData()));
            Assert.Empty(album.TaggedSongs);
        }

        [Fact]
        public void TaggingTakesTheSongByItsIdBeforeItsTitle()
        {
            StartUp.FreshDatabase();
            var albums = AlbumManager.GetInstance;
            StartUp.AddSong("Same title", "first.mp3");
            var second = StartUp.Song("Same title", "second.mp3");
            Assert.True(config._SqliteManager.AddSongDetails(second).Result);
            int secondId = config._SqliteManager.GetDataFrommusictable().Last().SongId;
            second.SongId = secondId;

            var album = new AlbumInfo { AlbumTitle = "A" };
            Assert.True(albums.TagSong(album, second));
            Assert.Equal(new[] { secondId }, album.TaggedSongs);
            Assert.Equal(secondId, second.SongId);
        }

        [Fact]
        public async Task TheZipBackupRestoresSongsAndDatabase()
        {
            // DotNetZip names entries in code page 437, which .NET Framework has built in.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            StartUp.FreshDatabase();
            var zip = new ZipConverter();
            string songFile = Path.Combine(AppInfo.AppSongDir, "backed.mp3");
            File.WriteAllText(songFile, "audio");
            var song = StartUp.AddSong("Backed up", "backed.mp3");

            await zip.CopyFiles();
            await zip.CopydatabaseFile();
            await zip.CreateZipFile();
            string created = Path.Combine(AppInfo.AppDataTempDirPath, AppInfo.backupzipfilename);
            Assert.True(File.Exists(created));
            byte[] backup = File.ReadAllBytes(created);
            // After the upload the backup page clears the temp folder.
            Directory.Delete(AppInfo.AppDataTempDirPath, true);

            // Lose the song and its row, then restore the zip as a download from the drive would.
            File.Delete(songFile);
            await config._SqliteManager.DeleteSongDetailsAsync(song.SongId);
            string downloaded = Path.Combine(AppInfo.AppDataTempDirPath, AppInfo.backupFolder, AppInfo.backupzipfilename);
            Directory.CreateDirectory(Path.GetDirectoryName(downloaded));
            File.WriteAllBytes(downloaded, backup);

            Assert.True(await zip.CopyRestorezipFile());
            Assert.Equal("audio", File.ReadAllText(songFile));
            Assert.NotNull(config._SqliteManager);
            Assert.Equal("Backed up", config._SqliteManager.GetDataForIdFromMusicTable(song.SongId)?.FileName);
        }
    }
}
