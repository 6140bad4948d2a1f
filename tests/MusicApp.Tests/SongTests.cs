using MusicApp.Converters;
using MusicApp.Helper;
using MusicApp.Models;
using MusicApp.Models.ContactDetails;
using MusicApp.Models.SessionModel;
using Xunit;

namespace MusicApp.Tests
{
    /// <summary>
    /// The song windows' jobs below their WPF layer: the rows the new-song, version, session and
    /// co-writer saves write, the fade-in on a finished take and the lyrics HTML.
    /// </summary>
    public class SongTests
    {
        private static SqliteManager OpenDb()
        {
            // OpenConnection logs into this folder before it opens; the program creates it nowhere.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfo.AppName));
            var db = new SqliteManager(AppInfo.AppDbFilePath);
            db.OpenConnection();
            db.CreateTblMusicFileDataIfNotAvailable();
            db.CreateTblMusicVersionDataIfNotAvailable();
            db.CreateContactDetailsIfNotAvailable();
            return db;
        }

        // AddNewSongWave.BtnSave_Click: the row is written, then the window finds its id by title.
        private static async Task<MusicFileData> SaveNewSong(SqliteManager db, string title)
        {
            var song = new MusicFileData
            {
                FileName = title,
                FilePath = Path.Combine(AppInfo.AppSongDir, title + ".mp3"),
                Style = "Pop",
                Tempo = 2,
                Rating = 4,
                Comments = "first take",
                Lyrics = "<p>Hello <b>world</b></p>",
                DateRecorded = DateTime.Now,
                IsEnabled = true
            };
            Assert.True(await db.AddSongDetails(song));
            song.SongId = db.GetDataFrommusictable().First(x => x.FileName == song.FileName).SongId;
            return song;
        }

        [Fact]
        public async Task SaveNewSong_RowIsReloadedWithItsDetails()
        {
            var db = OpenDb();
            var song = await SaveNewSong(db, "Rec_new_song");

            var stored = db.GetDataForIdFromMusicTable(song.SongId);
            Assert.Equal("Rec_new_song", stored.FileName);
            Assert.Equal(AppInfo.AppSongDir + "\\Rec_new_song.mp3", stored.FilePath);
            Assert.Equal("<p>Hello <b>world</b></p>", stored.Lyrics);
            Assert.Equal(("Pop", 2, 4, "first take"), (stored.Style, stored.Tempo, stored.Rating, stored.Comments));
        }

        [Fact]
        public async Task SaveVersion_ListsItEditsItsNotesAndDeletesIt()
        {
            var db = OpenDb();
            var song = await SaveNewSong(db, "Versioned song");
            var take = new MusicFileData { FileName = "Versioned song_v1", FilePath = Path.Combine(AppInfo.AppSongDir, "Versioned song_v1.mp3"), Lyrics = "<p>v1</p>", IsEnabled = true };

            Assert.True(await db.AddSongVersionDetails(take, song.SongId));
            Assert.Equal("Versioned song_v1", await db.getVersionDetailsById(song.SongId));
            var version = Assert.Single(db.GetDataFromVersionmusictable(song.SongId));
            Assert.Equal((song.SongId, "<p>v1</p>"), (version.MusicID, version.Lyrics));

            Assert.True(await db.updateVerisonDetails(version.VersionSongId, "Ann Lee", "new chorus"));
            version = Assert.Single(db.GetDataFromVersionmusictable(song.SongId));
            Assert.Equal(("Ann Lee", "new chorus"), (version.sentTo, version.changes));

            Assert.True(await db.DeleteVersionSongDetailsAsync(version.VersionSongId));
            Assert.Empty(db.GetDataFromVersionmusictable(song.SongId));
            Assert.Equal(string.Empty, await db.getVersionDetailsById(song.SongId));
        }

        [Fact]
        public async Task SaveSessions_RowsAndDescriptionAreReadBackUpdatedAndDeleted()
        {
            var db = OpenDb();
            var song = await SaveNewSong(db, "Session song");
            db.CreateSessionIfNotAvailable();
            db.CreateSessionDescIfNotAvailable();

            db.InsertSession(new SessionDetails { SessionDate = new DateTime(2024, 5, 1), FullLegalName = "Ann Lee", Email = "ann@example.com", SessionPro = 4, OtherProText = "GEMA", SignedOneStop = 1, Split = "50" }, song.SongId);
            db.InsertSession(new SessionDetails { FullLegalName = "Bo Day", SessionPro = 1, SignedOneStop = 0, Split = "50" }, song.SongId);
            db.InsertSessionDescription(song.SongId, "Studio A");

            var data = db.GetAllSessions(song.SongId);
            Assert.Equal("Studio A", data.SessionDescriptions);
            Assert.Equal(new[] { "Ann Lee", "Bo Day" }, data.SessionDetails.Select(s => s.FullLegalName));
            var ann = data.SessionDetails[0];
            Assert.Equal((4, "GEMA", 1, "50", "ann@example.com"), (ann.SessionPro, ann.OtherProText, ann.SignedOneStop, ann.Split, ann.Email));
            Assert.Equal(new DateTime(2024, 5, 1), ann.SessionDate?.Date);

            ann.Split = "60";
            ann.SessionPro = 2;
            ann.OtherProText = "";
            db.UpdateSession(ann);
            db.UpdateSessionDescription(song.SongId, "Studio B");
            db.DeleteSessionDescription(data.SessionDetails[1].SessionId);

            data = db.GetAllSessions(song.SongId);
            Assert.Equal("Studio B", db.GetSessionDescription(song.SongId));
            ann = Assert.Single(data.SessionDetails);
            Assert.Equal(("60", 2, ""), (ann.Split, ann.SessionPro, ann.OtherProText ?? ""));
        }

        [Fact]
        public void CoWriterSuggestions_FindContactsByPartOfTheName()
        {
            var db = OpenDb();
            db.InsertContact(new ContactDetailsModel { FirstName = "Carla", LastName = "Mendes", Email = "carla@example.com", CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now });

            Assert.Contains(db.FindContactsByName("carl"), c => c.FullName == "Carla Mendes");
            Assert.Contains(db.FindContactByName("Carla Men"), c => c.Email == "carla@example.com");
            Assert.Empty(db.FindContactByName(" "));
        }

        // A 16-bit PCM WAV: 44-byte header, then interleaved samples.
        private static void WriteWav(string path, int sampleRate, short channels, short[] samples)
        {
            using var w = new BinaryWriter(File.Create(path));
            w.Write("RIFF"u8); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt "u8);
            w.Write(16); w.Write((short)1); w.Write(channels); w.Write(sampleRate);
            w.Write(sampleRate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write("data"u8); w.Write(samples.Length * 2);
            foreach (short sample in samples) w.Write(sample);
        }

        private static (int SampleRate, int Channels, int Bits, short[] Samples) ReadWav(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            int at = 12, rate = 0, channels = 0, bits = 0;
            while (at + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, at, 4);
                int size = BitConverter.ToInt32(b, at + 4);
                if (id == "fmt ") (channels, rate, bits) = (BitConverter.ToInt16(b, at + 10), BitConverter.ToInt32(b, at + 12), BitConverter.ToInt16(b, at + 22));
                if (id == "data")
                    return (rate, channels, bits, Enumerable.Range(0, size / 2).Select(i => BitConverter.ToInt16(b, at + 8 + i * 2)).ToArray());
                at += 8 + size;
            }
            throw new InvalidDataException("no data chunk");
        }

        [Fact]
        public void StopRecording_FadeInRampsTheStartOfTheTake()
        {
            string wav = Path.Combine(TestSetup.Home, "take.wav");
            WriteWav(wav, 44100, 2, Enumerable.Repeat((short)16000, 44100 * 2).ToArray());

            AudioUtility.ApplyFadeIn(wav, 500);

            var (rate, channels, bits, samples) = ReadWav(wav);
            Assert.Equal((44100, 2, 16, 44100 * 2), (rate, channels, bits, samples.Length));
            Assert.InRange(samples[0], (short)-100, (short)100);
            Assert.InRange(samples[44100 / 4 * 2], (short)7000, (short)9000);     // 250 ms: halfway up
            Assert.InRange(samples[44100 * 3 / 4 * 2], (short)15900, (short)16100); // 750 ms: full level
        }

        [Fact]
        public void ApplyFadeIn_LeavesTheFileAloneWithoutADuration()
        {
            string wav = Path.Combine(TestSetup.Home, "short.wav");
            File.WriteAllBytes(wav, new byte[] { 1, 2, 3 });
            AudioUtility.ApplyFadeIn(wav, 0);
            AudioUtility.ApplyFadeIn(Path.Combine(TestSetup.Home, "missing.wav"), 500);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(wav));
        }

        [Fact]
        public void SaveLyrics_EditorXamlBecomesHtmlAndLoadsBack()
        {
            const string xaml = "<Section xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xml:space=\"preserve\">"
                + "<Paragraph><Run>Hello </Run><Run FontWeight=\"Bold\">world</Run><Run> &amp; </Run><Run FontStyle=\"Italic\" TextDecorations=\"Underline\">you</Run></Paragraph>"
                + "<Paragraph><Run TextDecorations=\"Strikethrough\">gone</Run></Paragraph></Section>";

            string html = XamlHtmlConverter.ConvertXamlToHtmlString(xaml);
            Assert.Equal("<p>Hello <b>world</b> & <i><u>you</u></i></p><p><s>gone</s></p>", html);

            string back = XamlHtmlConverter.ConvertHtmlToXamlString(html);
            Assert.Contains("<Run >Hello </Run><Run FontWeight=\"Bold\" >world</Run><Run > &amp; </Run>", back);
            Assert.Equal(html, XamlHtmlConverter.ConvertXamlToHtmlString(back));
        }

        [Fact]
        public void LoadLyrics_HtmlEntitiesBreaksAndBlankInput()
        {
            string xaml = XamlHtmlConverter.ConvertHtmlToXamlString("<p>&copy; 2010</p><br/><p>  </p>last <strong>line</strong>");
            Assert.Contains("<Paragraph LineHeight=\"14\"><Run >© 2010</Run></Paragraph><Paragraph></Paragraph><Paragraph LineHeight=\"14\"></Paragraph>", xaml);
            Assert.Contains("<Run >last </Run><Run FontWeight=\"Bold\" >line</Run>", xaml);
            Assert.Equal("<p>a<br/>b</p>", XamlHtmlConverter.ConvertXamlToHtmlString(XamlHtmlConverter.ConvertHtmlToXamlString("<p>a<br/>b</p>")));
            Assert.Equal("", XamlHtmlConverter.ConvertHtmlToXamlString(" "));
            Assert.Equal("", XamlHtmlConverter.ConvertXamlToHtmlString(""));
        }
    }
}
