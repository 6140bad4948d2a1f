using MusicApp.Models;
using Xunit;

namespace MusicApp.Tests
{
    [Collection("database")]
    public class StartTests
    {
        /// <summary>
        /// Runs Progress callbacks at once on the reporting thread, as the UI thread's queue would
        /// before the scan's completion is seen.
        /// </summary>
        class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                d(state);
                SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public async Task FirstStartSeedsTheDemoAlbumsAndSongs()
        {
            StartUp.FreshDatabase();
            // Seed reads the folder as @"defaultsongs\", which on this system names a folder with
            // the backslash in it.
            string shipped = Path.Combine(AppContext.BaseDirectory, "defaultsongs");
            Directory.CreateDirectory(shipped + "\\");
            foreach (string file in Directory.GetFiles(shipped))
                File.Copy(file, Path.Combine(shipped + "\\", Path.GetFileName(file)), true);
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                await new Seed().SeedData(AppInfo.DefaultSongsPath);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            var songs = StartUp.Config._SqliteManager.GetDataFrommusictable();
            Assert.Equal(6, songs.Count);
            Assert.Contains(songs, s => s.FileName == "Paris Cafe -- Jordan Pell");
            Assert.True(File.Exists(Path.Combine(AppInfo.AppSongDir, "Paris Cafe -- Jordan Pell.mp3")));
            Assert.False(Directory.Exists(AppInfo.DefaultSongsPath));
            // Each demo file takes its own song's details in the library, not the first song's.
            Assert.Equal(songs.Select(s => s.FileName).OrderBy(n => n),
                StartUp.Config._Songs.Select(s => s.FileName).OrderBy(n => n));

            await AlbumManager.GetInstance.GetAlbums();
            var albums = AlbumManager.GetInstance.Albums;
            Assert.Equal(7, albums.Count);
            Assert.NotEmpty(albums.Single(a => a.AlbumTitle == "Rap songs").ImageUrl);
            Assert.Equal(new[] { 1, 6, 2 }, albums.Single(a => a.AlbumTitle == "Rap songs").TaggedSongs);
        }
    }
}
