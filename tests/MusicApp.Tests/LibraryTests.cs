using System.Text;
using MusicApp.Models;
using Xunit;

namespace MusicApp.Tests
{
    /// <summary>
    /// The library jobs below the windows: scan, load, delete, albums, genres and the import.
    /// </summary>
    [Collection("database")]
    public class LibraryTests
    {
        readonly Configuration config = StartUp.Config;
        readonly AlbumManager albums = AlbumManager.GetInstance;

        /// <summary>
        /// Collects progress reports as they come, on the scanning thread.
        /// </summary>
        class Reports : IProgress<MusicFileData>
        {
            public readonly List<MusicFileData> Items = new List<MusicFileData>();
            public void Report(MusicFileData value) { lock (Items) Items.Add(value); }
        }

        static void WriteTaggedMp3(string path, string title, string artist, string year)
        {
            byte[] Field(string text, int length) => Encoding.ASCII.GetBytes(text.PadRight(length, '\0'));
            var bytes = new List<byte>(new byte[500]);
            bytes.AddRange(Encoding.ASCII.GetBytes("TAG"));
            bytes.AddRange(Field(title, 30));
            bytes.AddRange(Field(artist, 30));
            bytes.AddRange(Field("Album", 30));
            bytes.AddRange(Field(year, 4));
            bytes.AddRange(Field("note", 30));
            bytes.Add(17);
            File.WriteAllBytes(path, bytes.ToArray());
        }

        [Fact]
        public async Task AScannedFolderIsSavedAndGetsIds()
        {
            StartUp.FreshDatabase();
            string folder = Path.Combine(TestSetup.Home, "scan", "sub");
            Directory.CreateDirectory(folder);
            WriteTaggedMp3(Path.Combine(folder, "one.mp3"), "Morning Song", "Ann", "2021");
            File.WriteAllBytes(Path.Combine(folder, "untagged.wav"), new byte[200]);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a song");

            var engine = new FileSearchEngine(CancellationToken.None, new ManualResetEventSlim(true));
            var scanPaths = new List<string> { Path.GetDirectoryName(folder) };
            Assert.Equal(3, await engine.GetFileCount(scanPaths, LibUtility.GetAllSupportedAudioExtensions().ToArray()));
            var found = new Reports();
            await engine.ScanFolderAll(scanPaths, found);

            var songs = found.Items.OrderBy(s => s.FileName).ToList();
            Assert.Equal(new[] { "Morning Song", "untagged" }, songs.Select(s => s.FileName));
            Assert.Equal(("Ann", 2021, "Blank", SongFileTypeOptions.MP3), (songs[0].Artist, songs[0].MetaYear, songs[0].Style, songs[0].SongFileType));
            Assert.Equal(SongFileTypeOptions.WAV, songs[1].SongFileType);

            // The scan keeps the songs in config._Songs and the table, then gives them their ids.
            config._Songs.AddRange(songs);
            config._SqliteManager.SaveDataToDB(songs);
            config.UpdateSongId();
            var stored = config._SqliteManager.GetDataFrommusictable();
            Assert.Equal(new[] { "Morning Song", "untagged" }, stored.Select(s => s.FileName).OrderBy(t => t));
            Assert.All(songs, s => Assert.Equal(stored.Single(r => r.FileName == s.FileName).SongId, s.SongId));
        }

        [Fact]
        public void TheLibraryLoadsEveryStoredSong()
        {
            StartUp.FreshDatabase();
            var sql = config._SqliteManager;
            StartUp.AddSong("Enabled", "enabled.mp3");
            var disabled = StartUp.AddSong("Disabled", "disabled.mp3");
            disabled.IsEnabled = false;
            sql.UpdateOnlyIsEnabledStatus(disabled);
            // A row written without moods, as batch saves and older databases leave it.
            sql.SaveDataToDB(new List<MusicFileData> { StartUp.Song("No moods", "nomoods.mp3") });

            // ScanMusicDbWin's start-up load, and its import load that keeps disabled songs.
            Assert.Equal(new[] { "Enabled", "No moods" }, sql.GetDataFrommusictable().Select(s => s.FileName));
            var all = sql.GetAllDataFrommusictable();
            Assert.Equal(new[] { "Enabled", "Disabled", "No moods" }, all.Select(s => s.FileName));
            Assert.Equal((0, 0), (all[2].Mood1, all[2].Mood2));
        }

        [Fact]
        public async Task DeletingASongRemovesItsRowAndAlbumTags()
        {
            StartUp.FreshDatabase();
            var song = StartUp.AddSong("My Song", "mysong.mp3");
            var other = StartUp.AddSong("Other", "other.mp3");
            config._Songs.AddRange(config._SqliteManager.GetDataFrommusictable());
            await albums.AddAlbum(new AlbumInfo { AlbumTitle = "A" });
            await albums.AddAlbum(new AlbumInfo { AlbumTitle = "B" });
            foreach (var album in albums.Albums)
            {
                albums.TagSong(album, song);
                albums.TagSong(album, other);
            }
            await albums.SaveAlbums();

            // DeleteSongWin: untag from every album, remove the row and the list entry, save albums.
            Assert.True(albums.UntagSongFromAllAlbums(song));
            Assert.True(config.RemoveFileData(song));
            await albums.SaveAlbums();

            Assert.Equal(new[] { "Other" }, config._SqliteManager.GetDataFrommusictable().Select(s => s.FileName));
            Assert.DoesNotContain(config._Songs, s => s.FileName == "My Song");
            await albums.GetAlbums();
            Assert.All(albums.Albums, a => Assert.Equal(new[] { other.SongId }, a.TaggedSongs));
        }

        [Fact]
        public async Task AlbumsAreEditedReorderedAndKeepTheirOrder()
        {
            StartUp.FreshDatabase();
            var first = StartUp.AddSong("First", "f.mp3");
            var second = StartUp.AddSong("Second", "s.mp3");
            foreach (var title in new[] { "One", "Two", "Three" })
                await albums.AddAlbum(new AlbumInfo { AlbumTitle = title, SortIndex = albums.Albums.Count });
            var one = albums.Albums[0];
            albums.TagSong(one, first);
            albums.TagSong(one, second);

            // Edit (AddAlbumWin) and the saved custom order (AlbumView): albums by position, and
            // the songs of the selected album.
            one.AlbumTitle = "One (edited)";
            var order = new[] { albums.Albums[2], albums.Albums[0], albums.Albums[1] };
            for (int i = 0; i < order.Length; i++)
                order[i].SortIndex = i;
            Assert.True(albums.ChangeSongOrder(one, new[] { second.SongId, first.SongId }));
            await albums.SaveAlbums();

            await albums.GetAlbums();
            Assert.Equal(new[] { "Three", "One (edited)", "Two" }, albums.Albums.Select(a => a.AlbumTitle));
            Assert.Equal(new[] { second.SongId, first.SongId }, albums.Albums[1].TaggedSongs);
            Assert.True(albums.CheckIfAlbumExists("one (EDITED)"));
        }

        [Fact]
        public async Task AlbumsLoadWithoutADownloadsFolder()
        {
            StartUp.FreshDatabase();
            await albums.AddAlbum(new AlbumInfo { AlbumTitle = "Kept" });
            string downloads = Path.Combine(TestSetup.Home, "Downloads");
            Directory.Move(downloads, downloads + ".away");
            try
            {
                await albums.GetAlbums();
                Assert.Equal("Kept", Assert.Single(albums.Albums).AlbumTitle);
            }
            finally
            {
                Directory.Move(downloads + ".away", downloads);
            }
        }

        [Fact]
        public void GenresAreAddedDeletedAndSorted()
        {
            StartUp.FreshDatabase();
            // GenreSettingsView: change config.Genre, store it, sort it.
            config.Genre.Add("Afrobeat");
            config.SetGenre();
            config.SortGenre();
            Assert.Equal("Blank", config.Genre[0]);
            Assert.Equal("Afrobeat", config.Genre[1]);
            config.Genre.Remove("Blues");
            config.SetGenre();
            config.SortGenre();

            config.GetGenre();
            Assert.Equal(16, config.Genre.Count);
            Assert.Equal(config.Genre.Skip(1).OrderBy(g => g), config.Genre.Skip(1));
            Assert.Contains("Afrobeat", config.Genre);
            Assert.DoesNotContain("Blues", config.Genre);
            Assert.Single(config.Genre, "Blank");
        }

        [Fact]
        public async Task AnOlderDatabaseIsImportedIntoAFreshOne()
        {
            StartUp.FreshDatabase();
            StartUp.AddSong("Old song", "old.mp3");
            await albums.AddAlbum(new AlbumInfo { AlbumTitle = "Old album" });
            config._SqliteManager.ExecuteNonQuery("UPDATE tbl_Settings SET DbVersion = 2");
            config._Songs.Clear();
            albums.Albums.Clear();

            // App.PerformImportIfRequired with ImportWin.PerformRestore: read everything, rebuild.
            Assert.False(config.HasCurrentDbVersion());
            config._Songs.AddRange(config._SqliteManager.GetAllDataFrommusictable());
            await albums.GetAlbums();
            config.GetGenre();
            config.GetSettings();
            config.CloseConnection();
            File.Delete(AppInfo.AppDbFilePath);
            config.OpenConnection();
            config._SqliteManager.CreateTblAlbumDataIfNotAvailable();
            config._SqliteManager.CreateTblMusicFileDataIfNotAvailable();
            config.SaveSettings();
            config._SqliteManager.SaveDataToDB(config._Songs);
            await albums.SaveAlbums();
            config.SetGenre();

            Assert.True(config.HasCurrentDbVersion());
            Assert.Equal("Old song", Assert.Single(config._SqliteManager.GetDataFrommusictable()).FileName);
            await albums.GetAlbums();
            Assert.Equal("Old album", Assert.Single(albums.Albums).AlbumTitle);
            config.GetGenre();
            Assert.Equal(16, config.Genre.Count);
        }
    }
}
