/*
 * Seeds a fresh library: it creates seven fixed albums, copies bundled songs out of the
 * application folder, and builds six hard-coded song records in _SongsData. SeedData runs the
 * steps in a fixed order. The scan's progress callback copies each audio file it finds into
 * AppInfo.AppSongDir and collects it in _FilesList. Each copied file takes its metadata from a
 * matching _SongsData record and is added to config._Songs, while SaveDataToDB writes the
 * _SongsData records to the database. TagSongsToAlbums then attaches songs to the albums by
 * database SongId, and the scanned folder is deleted at the end.
 */
using MusicApp.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MusicApp.Models
{
    internal class Seed
    {
        #region Instances
        /// <summary>
        /// Shared configuration singleton; config._Songs, config._SqliteManager and
        /// config._AllVersionSongs are read and written through it, so the changes made here are
        /// seen by the rest of the program.
        /// </summary>
        Configuration config = Configuration.GetInstance;
        #endregion

        #region private Properties
        /// <summary>
        /// Filled only by ProgressFindFiles during QuickSongScan; each entry already points at its
        /// copied path under AppInfo.AppSongDir.
        /// </summary>
        List<MusicFileData> _FilesList = new List<MusicFileData>();
        /// <summary>
        /// Set by QuickSongScan before the scan starts, because ProgressFindFiles compares every
        /// extension it sees against this array.
        /// </summary>
        private string[] _SerachPatterns;
        /// <summary>
        /// Album singleton; SeedAlbums adds albums to it and TagSongsToAlbums looks them up again
        /// by their exact titles.
        /// </summary>
        AlbumManager albumManager = AlbumManager.GetInstance;
        /// <summary>
        /// Created in SeedData from the scanned folder path and read by TagSongsToAlbums; it stays
        /// null until SeedData runs.
        /// </summary>
        private SqliteManager _sqliteManager;

        /// <summary>
        /// The six default song records built by DefaultSongData; they are both the metadata source
        /// for matching in QuickSongScan and the rows that SaveDataToDB inserts.
        /// </summary>
        List<MusicFileData> _SongsData = new List<MusicFileData>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Assigned in SeedData. Encrypt and Decrypt dereference it for any non-empty input, so
        /// they only work after SeedData has started.
        /// </summary>
        public Base64Converter _Base64Converter;
        #endregion

        /// <summary>
        /// Runs the whole seeding sequence; the order matters. Albums must exist before
        /// TagSongsToAlbums looks them up. _SongsData must be filled by DefaultSongData before
        /// QuickSongScan matches files against it. SaveDataToDB (inside the scan) must insert rows
        /// before TagSongsToAlbums reads SongIds. The scanned folder is deleted only after
        /// everything has been read from it.
        /// </summary>
        public async Task SeedData(string dirPathToScan)
        {
            // Most steps catch their own exceptions, so this block mainly stops failures such as
            // the SqliteManager constructor or path building from escaping; any such failure
            // silently ends the remaining steps.
            try
            {
                #region Init Instances
                // Must be created before any Encrypt or Decrypt call, which happen later in
                // SaveDataToDB.
                _Base64Converter = new Base64Converter();
                #endregion
                _sqliteManager = new SqliteManager(dirPathToScan);
                await SeedAlbums();
                // Relative folder under the executable's base directory that holds the bundled
                // songs; its whole tree is copied into AppInfo.DefaultSongsPath.
                string basePath = @"defaultsongs\";
                string currentExecDir = AppDomain.CurrentDomain.BaseDirectory;
                string sourceDirectory = System.IO.Path.Combine(currentExecDir, basePath);
                var destinationDirectory = AppInfo.DefaultSongsPath;
                await CopyFiles(sourceDirectory, destinationDirectory);
                // Loads version rows into config._AllVersionSongs; a failure is only written to
                // debug output and seeding continues.
                getAllVersionData();
                DefaultSongData();
                await QuickSongScan(dirPathToScan);
                await TagSongsToAlbums();
                // Removes dirPathToScan recursively, including every file the scan found there;
                // the copies already made under AppInfo.AppSongDir are not touched.
                DeleteDefaultSongFolder(dirPathToScan);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns "" for null or empty input without touching _Base64Converter; otherwise returns
        /// the Base64 form produced by _Base64Converter.ToBase64. SaveDataToDB runs every text
        /// column through this before insertion.
        /// </summary>
        private string Encrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            else
            {
                return _Base64Converter.ToBase64(input);
            }
        }

        /// <summary>
        /// Inverse of Encrypt: null or empty input gives "", anything else goes through
        /// _Base64Converter.FromBase64. Input that is not valid for the converter throws, and
        /// callers catch that.
        /// </summary>
        private string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            else
            {
                return _Base64Converter.FromBase64(input);
            }
        }
        /// <summary>
        /// Recursively copies a directory tree: first the files at this level, then each
        /// subdirectory through a recursive call with the matching destination path. Nothing inside
        /// awaits real I/O, so the whole copy runs synchronously.
        /// </summary>
        private async Task CopyFiles(string sourceDirectory, string destinationDirectory)
        {
            try
            {
                // Listing the source first means a missing source folder throws here, and the
                // catch below ends the copy before any destination folder is created.
                string[] files = Directory.GetFiles(sourceDirectory);
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string destFile = Path.Combine(destinationDirectory, fileName);
                    // File.Copy is called without overwrite, so a file that already exists at the
                    // destination throws IOException. The catch below then ends this level, so
                    // later files and all subdirectories of this level are not copied. For
                    // example, a second seeding run into the same folder stops at the first file.
                    File.Copy(file, destFile);
                }
                string[] directories = Directory.GetDirectories(sourceDirectory);
                foreach (string directory in directories)
                {
                    string dirName = Path.GetFileName(directory);
                    string destDir = Path.Combine(destinationDirectory, dirName);
                    await CopyFiles(directory, destDir);
                }
            }
            catch (Exception)
            {
                // Catch Block
            }
        }

        /// <summary>
        /// Recursive delete of the given folder; a missing folder is skipped, and errors such as a
        /// locked file are swallowed, which can leave the folder partly deleted.
        /// </summary>
        private void DeleteDefaultSongFolder(string dirPathToScan)
        {
            try 
            { 
                if (Directory.Exists(dirPathToScan))
                {
                    Directory.Delete(dirPathToScan, true);
                } 
            }
            catch (Exception)
            {
                // Catch Block
            }
        }

        /// <summary>
        /// Attaches songs to each seeded album by fixed SongId values read back from the music
        /// table. It works only after SaveDataToDB has inserted the default rows and the albums
        /// from SeedAlbums are in albumManager.Albums. Each album is found by exact title, and a
        /// missing album is simply skipped. The albums are saved once at the end, and only if at
        /// least one of them was found.
        /// </summary>
        private async Task TagSongsToAlbums ()
        {
            try
            {
                // Set when any album was found, so SaveAlbums is skipped when none of the titles
                // matched.
                bool flag = false;
                // Reads rows through the _sqliteManager built in SeedData; the SongId values
                // compared below come from these rows.
                List<MusicFileData> data = _sqliteManager.GetDataFrommusictable();
                // Title comparison is exact and case-sensitive, so it must stay identical to the
                // AlbumTitle set in SeedAlbums.
                AlbumInfo rapAlbum = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Rap songs");
                if (rapAlbum != null)
                {
                    // SongIds 1, 6 and 2 are tagged here; each lookup that finds no row is
                    // skipped, so a partly filled table tags fewer songs without failing.
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(rapAlbum, item);
                        
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(rapAlbum, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(rapAlbum, item2);
                    }
                    flag = true;
                }
                // Same pattern as the first album, adding SongId 5 to the set {1, 6, 2}.
                AlbumInfo pop = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Pop faves");
                if (pop != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(pop, item);
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(pop, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(pop, item2);
                    }
                    MusicFileData item5 = data.Where(i => i.SongId == 5).ToList().FirstOrDefault();
                    if (item5 != null)
                    {
                        albumManager.TagSong(pop, item5);
                    }
                    flag = true;
                }
                // Tags SongIds 1, 6 and 2, the same set as the first album.
                AlbumInfo piano = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Piano jazz");
                if (piano != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(piano, item);
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(piano, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(piano, item2);
                    }
                    flag = true;
                }
                // Tags SongIds 1, 6, 2, 5 and 4.
                AlbumInfo love = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Love songs");
                if (love != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(love, item);
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(love, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(love, item2);
                    }
                    MusicFileData item5 = data.Where(i => i.SongId == 5).ToList().FirstOrDefault();
                    if (item5 != null)
                    {
                        albumManager.TagSong(love, item5);
                    }
                    MusicFileData item4 = data.Where(i => i.SongId == 4).ToList().FirstOrDefault();
                    if (item4 != null)
                    {
                        albumManager.TagSong(love, item4);
                    }
                    flag = true;
                }
                // Tags all six SongIds, in the order 1, 6, 2, 5, 4, 3.
                AlbumInfo japanese = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Japanese");
                if (japanese != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(japanese, item);
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(japanese, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(japanese, item2);
                    }
                    MusicFileData item5 = data.Where(i => i.SongId == 5).ToList().FirstOrDefault();
                    if (item5 != null)
                    {
                        albumManager.TagSong(japanese, item5);
                    }
                    MusicFileData item4 = data.Where(i => i.SongId == 4).ToList().FirstOrDefault();
                    if (item4 != null)
                    {
                        albumManager.TagSong(japanese, item4);
                    }
                    MusicFileData item3 = data.Where(i => i.SongId == 3).ToList().FirstOrDefault();
                    if (item3 != null)
                    {
                        albumManager.TagSong(japanese, item3);
                    }
                    flag = true;
                }
                // Tags SongIds 1, 6, 2, 5 and 4; SongId 3 is left out.
                AlbumInfo electronic = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Electronic");
                if (electronic != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    if (item != null)
                    {
                        albumManager.TagSong(electronic, item);
                    }
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    if (item6 != null)
                    {
                        albumManager.TagSong(electronic, item6);
                    }
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    if (item2 != null)
                    {
                        albumManager.TagSong(electronic, item2);
                    }
                    MusicFileData item5 = data.Where(i => i.SongId == 5).ToList().FirstOrDefault();
                    if (item5 != null)
                    {
                        albumManager.TagSong(electronic, item5);
                    }
                    MusicFileData item4 = data.Where(i => i.SongId == 4).ToList().FirstOrDefault();
                    if (item4 != null)
                    {
                        albumManager.TagSong(electronic, item4);
                    }
                    flag = true;
                }
                // Unlike the albums above, this block tags SongIds 1 to 6 without null checks, so
                // a missing row passes null to TagSong.
                AlbumInfo home = albumManager.Albums.FirstOrDefault(i => i.AlbumTitle == "Home Page Songs");
                if (home != null)
                {
                    MusicFileData item = data.Where(i => i.SongId == 1).ToList().FirstOrDefault();
                    MusicFileData item2 = data.Where(i => i.SongId == 2).ToList().FirstOrDefault();
                    MusicFileData item3 = data.Where(i => i.SongId == 3).ToList().FirstOrDefault();
                    MusicFileData item4 = data.Where(i => i.SongId == 4).ToList().FirstOrDefault();
                    MusicFileData item5 = data.Where(i => i.SongId == 5).ToList().FirstOrDefault();
                    MusicFileData item6 = data.Where(i => i.SongId == 6).ToList().FirstOrDefault();
                    albumManager.TagSong(home, item);
                    albumManager.TagSong(home, item2);
                    albumManager.TagSong(home, item3);
                    albumManager.TagSong(home, item4);
                    albumManager.TagSong(home, item5);
                    albumManager.TagSong(home, item6);
                    flag = true;
                }
                if (flag)
                {
                    // A single save after all tagging, so the albums are written once rather than
                    // once per album.
                    await albumManager.SaveAlbums();
                }

            }
            catch (Exception ex)
            {
                // Catch Block
            }
        }

        /// <summary>
        /// Builds seven albums. The first six read their ImageUrl text from
        /// defaultalbum\ImgAlbum1.txt through ImgAlbum6.txt, and the seventh has no image. Each
        /// album is added to albumManager in SortIndex order. Year and the three date fields use
        /// the current clock.
        /// </summary>
        private async Task SeedAlbums ()
        {
            try
            {
                var basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultalbum");
                // Always ends with exactly six entries, one per index, so ImageFiles[0] to
                // ImageFiles[5] below always exist even when files are missing.
                List<string> ImageFiles = new List<string>();
                for (int i = 1; i <= 6; i++)
                {
                    var imageFilesName = Path.Combine(basePath, $"ImgAlbum{i}.txt");
                    if (File.Exists(imageFilesName))
                    {
                        // The whole text file becomes the album's ImageUrl value as it is; its
                        // content is not checked here.
                        var image = File.ReadAllText(imageFilesName);
                        ImageFiles.Add(image);
                    }
                    else
                    {
                        // An empty placeholder keeps later images at their own index. For example,
                        // if ImgAlbum2.txt is missing, index 1 is "" and ImgAlbum3's text still
                        // lands at index 2.
                        ImageFiles.Add(string.Empty);
                        System.Console.WriteLine("Warning: File not found - " + imageFilesName);
                    }
                }
                var firstAlbum = new AlbumInfo
                {
                    AlbumTitle = "Rap songs",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 1,
                    ImageUrl = ImageFiles[0]
                };

                var album2 = new AlbumInfo
                {
                    AlbumTitle = "Pop faves",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 2,
                    ImageUrl = ImageFiles[1]
                };

                var album3 = new AlbumInfo
                {
                    AlbumTitle = "Piano jazz",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 3,
                    ImageUrl = ImageFiles[2]
                };

                var album4 = new AlbumInfo
                {
                    AlbumTitle = "Love songs",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 4,
                    ImageUrl = ImageFiles[3]
                };

                var album5 = new AlbumInfo
                {
                    AlbumTitle = "Japanese",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 5,
                    ImageUrl = ImageFiles[4]
                };

                var album6 = new AlbumInfo
                {
                    AlbumTitle = "Electronic",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 6,
                    ImageUrl = ImageFiles[5]
                };
                // Its title must match the "Home Page Songs" lookup in TagSongsToAlbums; it has
                // SortIndex 7 and an empty ImageUrl.
                var album7 = new AlbumInfo
                {
                    AlbumTitle = "Home Page Songs",
                    Year = DateTime.Now.Year,
                    CreatedOnDt = DateTime.Now,
                    UpdatedOnDt = DateTime.Now,
                    TotalSongCount = 0,
                    SortIndex = 7,
                    ImageUrl = string.Empty,
                };
                // Albums are added one at a time with each call awaited, so they reach
                // albumManager in SortIndex order 1 to 7; a failure in any call skips the albums
                // after it.
                await albumManager.AddAlbum(firstAlbum);
                await albumManager.AddAlbum(album2);
                await albumManager.AddAlbum(album3);
                await albumManager.AddAlbum(album4);
                await albumManager.AddAlbum(album5);
                await albumManager.AddAlbum(album6);
                await albumManager.AddAlbum(album7);
            }
            catch (Exception ex)
            {
                // Catch Block
            }
        }

        #region Quick Song Scan
        /// <summary>
        /// Scans dirPath for audio files. ProgressFindFiles copies each one into AppInfo.AppSongDir
        /// and collects it in _FilesList. Each collected file is then matched against _SongsData,
        /// and matches are added to config._Songs. It needs DefaultSongData to have filled
        /// _SongsData first. The method returns false on every path.
        /// </summary>
        public async Task<bool> QuickSongScan(string dirPath)
        {
            try
            {
                // Created in the set state so the search engine is not paused; nothing here resets
                // it.
                ManualResetEventSlim ManualSearchReset = new ManualResetEventSlim(true);
                // Only its token is handed to the search engine; this method never cancels it.
                CancellationTokenSource cts = new CancellationTokenSource();

                // Assigned before the scan so ProgressFindFiles has patterns to compare against
                // from its first call.
                _SerachPatterns = LibUtility.GetAllSupportedAudioExtensions(false).ToArray();
                // Each MusicFileData the search engine reports goes to ProgressFindFiles, which
                // decides whether to copy and keep it.
                var progressIndicator = new Progress<MusicFileData>(ProgressFindFiles);
                FileSearchEngine fileSearchObj = new FileSearchEngine(cts.Token, ManualSearchReset);
                await fileSearchObj.ScanFolderAll(new List<string>() { dirPath }, progressIndicator);
                // The outer loop walks the copied files. For each one, the first _SongsData entry
                // whose CloudFileId (or, when that is empty, whose FileName) appears in the file
                // name supplies the metadata. The break
                // stops the search there, so a file takes data from at most one entry and later
                // entries are not checked.
                if (_FilesList.Count > 0)
                {
                    // A file whose name matches no _SongsData record is left out of config._Songs,
                    // even though ProgressFindFiles has already copied it.
                    foreach (var item in _FilesList)
                    {
                        foreach (var iitem in _SongsData)
                        {
                            // The default records have an empty CloudFileId, so their FileName is
                            // the text looked for. The scanned name may carry extra text around
                            // it: "7_Paris Cafe -- X" contains "Paris Cafe -- X" and matches.
                            if (item.FileName.Contains(string.IsNullOrEmpty(iitem.CloudFileId) ? iitem.FileName : iitem.CloudFileId))
                            {
                                // FileInfo of the copied path; its LastWriteTime becomes
                                // DateRecorded below.
                                var fileinfo = new FileInfo(item.FilePath);
                                // Replaces the scanned name (which may still carry a prefix) with
                                // the record's clean FileName.
                                item.FileName = iitem.FileName;
                                item.Comments = string.IsNullOrEmpty(iitem.Comments) ? "" : iitem.Comments;
                                item.Lyrics = string.IsNullOrEmpty(iitem.Lyrics) ? "" : iitem.Lyrics;
                                item.Style = iitem.Style;
                                item.Tempo = iitem.Tempo;
                                item.Mood1 = iitem.Mood1;
                                item.Mood2 = iitem.Mood2;
                                item.songResponse = iitem.songResponse;
                                item.songFollowupDetails = iitem.songFollowupDetails;
                                item.otherDetails = iitem.otherDetails;
                                item.AssociatedWithVersion = iitem.AssociatedWithVersion;
                                item.Rating = iitem.Rating;
                                item.CompletedStatus = iitem.CompletedStatus;
                                item.RecordingStatus = iitem.RecordingStatus;
                                item.RegisteredWithPro = iitem.RegisteredWithPro;
                                item.IsEnabled = iitem.IsEnabled;
                                item.DateImported = DateTime.Now;
                                item.DateRecorded = fileinfo.LastWriteTime;
                                item.LastEdited = DateTime.Now;
                                // Adds the enriched scan object itself, which keeps its new
                                // FilePath under AppInfo.AppSongDir.
                                config._Songs.Add(item);
                                break;
                            }
                        }
                    }
                    // Save Data to DB
                    SaveDataToDB();
                    // Update SongIDs
                    config.UpdateSongId();
                }
            }
            catch (Exception ex)
            {
                // Catch Block
            }
            return false;
        }

        /// <summary>
        /// Copies database IDs onto the in-memory songs in config._Songs. It reads every row's ID,
        /// FilePath and CloudFileId, decodes the two text columns, and sets SongId on the first
        /// song whose FilePath and CloudFileId both equal the decoded values. Decrypt needs
        /// _Base64Converter, so this depends on SeedData having set it.
        /// </summary>
        public void UpdateSongId()
        {
            SqliteManager _SqliteManager = config._SqliteManager;
            try
            {
                string cmdText = "SELECT ID, FilePath, CloudFileId FROM tbl_MusicFilesData";
                using (DataTable result = _SqliteManager.ExecuteQuery(cmdText))
                {
                    // The null-conditional chain treats a null table or a null Rows collection
                    // like an empty result, so nothing runs.
                    if (result?.Rows?.Count > 0)
                    {
                        foreach (DataRow row in result.Rows)
                        {
                            // A per-row try means a row that fails to convert or decode is skipped
                            // and the remaining rows are still processed.
                            try
                            {
                                int ID = Convert.ToInt32(row["ID"]);
                                // The stored path is unescaped first and then decoded, which
                                // reverses the order in which the value was written.
                                string songPath = Decrypt(Uri.UnescapeDataString(row["FilePath"].ToString()));
                                string cloudFileId = Decrypt(row["CloudFileId"].ToString());
                                // Rows whose path decodes to empty are skipped, because an empty
                                // path must not be matched.
                                if (!string.IsNullOrEmpty(songPath))
                                {
                                    // Both fields must match exactly; a song whose CloudFileId is
                                    // "" matches a row whose CloudFileId decodes to "".
                                    var _song = config._Songs.FirstOrDefault(i => i.FilePath == songPath && i.CloudFileId == cloudFileId);
                                    if (_song != null)
                                    {
                                        _song.SongId = ID;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catch Block
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catch Block
            }
        }


        /// <summary>
        /// Progress callback for the file scan. It keeps only supported audio files, copies each
        /// one into AppInfo.AppSongDir under a name with the leading prefix removed, and repoints
        /// the object at the copy before adding it to _FilesList. Any error, such as a locked file,
        /// drops only that file.
        /// </summary>
        private void ProgressFindFiles(MusicFileData obj)
        {
            try
            {
                // Builds a pattern in the same form as the entries of _SerachPatterns. For
                // example, "D:\in\3_Song.MP3" gives "*.mp3", and a file with no extension gives
                // "*", which matches only if such a pattern exists.
                string ext = "*" + Path.GetExtension(obj.FilePath).ToLower();
                if (_SerachPatterns.Any(i => i.ToLower() == ext.ToLower()))
                {
                    FileInfo fileInfo = new FileInfo(obj.FilePath);
                    // Strips everything up to and including the first underscore: "3_Song.mp3"
                    // becomes "Song.mp3". When there is no underscore, IndexOf returns -1, so
                    // Substring(0) keeps the whole name.
                    string newFilePath = Path.Combine(AppInfo.AppSongDir, fileInfo.Name.Substring(fileInfo.Name.IndexOf("_") + 1));
                    // A song already in config._Songs with this target path is not copied again,
                    // so an existing library entry is never overwritten.
                    bool flag = config._Songs.Any(i => i.FilePath == newFilePath);
                    if (!flag)
                    {
                        // File.Copy below does not overwrite, so an existing file at the target
                        // (one not in config._Songs) is deleted first to let the copy succeed.
                        if (File.Exists(newFilePath))
                        {
                            File.Delete(newFilePath);
                        }
                        File.Copy(obj.FilePath, newFilePath);
                        obj.FilePath = newFilePath;
                        // Takes the name from the original file, so any prefix stays. For example,
                        // "3_Song.mp3" gives "3_Song"; QuickSongScan then matches it with
                        // Contains.
                        obj.FileName = Path.GetFileNameWithoutExtension(fileInfo.Name);
                        _FilesList.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catch Block
            }
        }
        /// <summary>
        /// Inserts every _SongsData record into tbl_MusicFilesData in one transaction on a private
        /// connection to AppInfo.AppDbFilePath. The table is created first if it is missing. Text
        /// columns are stored in the form Encrypt produces, and the connection is closed in the
        /// finally block whether or not the inserts succeed.
        /// </summary>
        private void SaveDataToDB()
        {
            SqliteManager _SqliteManager = null;
            try
            {
                // A fixed integer written as DateRecorded for every inserted row, in place of each
                // record's own date.
                int prefixTimeStamp = 1262329200;
                _SqliteManager = new SqliteManager(AppInfo.AppDbFilePath);
                _SqliteManager.OpenConnection();
                _SqliteManager.CreateTblMusicFileDataIfNotAvailable();
                // One command object is reused for every row; clearing its parameters at the start
                // of each pass stops values from the previous row being added twice.
                using (SQLiteCommand command = new SQLiteCommand(_SqliteManager.con))
                {
                    // If any insert throws, control jumps to the catch before Commit, and
                    // disposing the uncommitted transaction rolls back all rows of this batch.
                    using (SQLiteTransaction transaction = _SqliteManager.con.BeginTransaction())
                    {
                        foreach (MusicFileData item in _SongsData)
                        {
                            command.Parameters.Clear();
                            command.CommandText = "INSERT INTO tbl_MusicFilesData (FileName, FilePath, CloudFileId, MetaYear, Lyrics, Comments, Style, Tempo, Rating, CompletedStatus, RecordingStatus, CopyrightStatus, RegisteredWithPro, DateRecorded,  IsEnabled) VALUES (@FileName, @FilePath, @CloudFileId, @MetaYear, @Lyrics, @Comments, @Style, @Tempo, @Rating, @CompletedStatus, @RecordingStatus, @CopyrightStatus, @RegisteredWithPro, @DateRecorded, @IsEnabled);";
                            string _fileName = Encrypt(item.FileName);
                            // Only the file name part of the path is stored, e.g. "Paris Cafe --
                            // X.mp3", not the AppInfo.AppSongDir folder.
                            string songPath = Path.GetFileName(item.FilePath);
                            string _encryptSongPath = Encrypt(songPath);
                            // Encrypt returns "" for empty input, so CloudFileId is always stored
                            // as an empty string.
                            string _encryptTitle = Encrypt("");
                            string _encryptLyrics = Encrypt(item.Lyrics);
                            string _encryptComments = Encrypt(item.Comments);
                            string _encryptStyle = Encrypt(item.Style);
                            command.Parameters.AddWithValue("@FileName", _fileName);
                            command.Parameters.AddWithValue("@FilePath", _encryptSongPath);
                            command.Parameters.AddWithValue("@CloudFileId", _encryptTitle);
                            command.Parameters.AddWithValue("@MetaYear", item.MetaYear);
                            command.Parameters.AddWithValue("@Lyrics", _encryptLyrics);
                            command.Parameters.AddWithValue("@Comments", _encryptComments);
                            command.Parameters.AddWithValue("@Style", _encryptStyle);
                            command.Parameters.AddWithValue("@Tempo", item.Tempo);
                            command.Parameters.AddWithValue("@Rating", item.Rating);
                            command.Parameters.AddWithValue("@CompletedStatus", item.CompletedStatus);
                            command.Parameters.AddWithValue("@RecordingStatus", item.RecordingStatus);
                            // These two columns are always written as empty strings, whatever
                            // values the record holds.
                            command.Parameters.AddWithValue("@CopyrightStatus", "");
                            command.Parameters.AddWithValue("@RegisteredWithPro", "");
                            command.Parameters.AddWithValue("@DateRecorded", prefixTimeStamp);
                            command.Parameters.AddWithValue("@IsEnabled", item.IsEnabled);
                            command.ExecuteNonQuery();

                        }
                        // Commits all rows together only after the loop finishes.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catch Block
            }
            finally
            {
                // Null when the SqliteManager constructor itself failed, in which case there is no
                // connection to close.
                if (_SqliteManager != null)
                {
                    _SqliteManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Makes sure the version table exists, then replaces config._AllVersionSongs with
        /// everything read from it. This goes through the shared config._SqliteManager rather than
        /// the instance SeedData creates.
        /// </summary>
        private void getAllVersionData()
        {
            try
            {
                var sqliteMgr = config._SqliteManager;
                sqliteMgr.CreateTblMusicVersionDataIfNotAvailable();
                var versionData = sqliteMgr.GetAllVersionmusictable();
                config._AllVersionSongs = versionData;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Builds the six default song records and appends them to _SongsData. Their CloudFileId is
        /// empty, so QuickSongScan matches files by FileName, and SaveDataToDB inserts them in this
        /// list order. Lyrics hold HTML paragraph markup, and the numeric fields are stored as they
        /// are given.
        /// </summary>
        private void DefaultSongData ()
        {
            try
            {
                var tempMediaFiles2 = new List<MusicFileData>
                    {
                        new MusicFileData
                        {
                            // An empty CloudFileId makes QuickSongScan fall back to FileName for
                            // matching and makes UpdateSongId compare against an empty stored
                            // CloudFileId.
                            CloudFileId = string.Empty,
                            FilePath = Path.Combine(AppInfo.SongsDirPath, "I Will Be There For You -- Jordan Pell.mp3"),
                            FileName = "I Will Be There For You -- Jordan Pell",
                            Comments = "Cool with two acoustic guitars. Story of missing someone far away. Big melody. ",
                            Lyrics = "<p>Words seem so easy to say</p><p>When you're all alone</p><p>Then they just go away</p><p>When you pick up the phone</p><p>There are no words for this</p><p>But one thing is clear</p><p>I will be there for you</p><p>Even if you're not here</p><p></p><p>I know you had to go</p><p>To sort things out</p><p>You needed time alone</p><p>You had so many doubts</p><p>And it just tears me up</p><p>That I can't hold you near</p><p>But I will be there for you</p><p>Even if you're not here.</p><p></p><p>[instrumental section]</p><p></p><p>And it just tears me up</p><p>That I can't hold you near</p><p>But I will be there for you</p><p>I will be there for you</p><p>I will be there for you</p><p>Even if you're not here.</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style = "Country",
                            Tempo = 1,
                            Mood1 = 0,
                            Mood2 = 0,
                            Rating = 4,
                            DateImported = DateTime.Now,
                            CompletedStatus = 3,
                            RecordingStatus = 2,
                            CopyrightStatus = 0,
                            RegisteredWithPro = 0,
                            IsEnabled = true,
                        },

                        // Paris Cafe
                        new MusicFileData
                        {
                            CloudFileId = string.Empty,
                            FilePath = Path.Combine(AppInfo.AppSongDir, "Paris Cafe -- Jordan Pell.mp3"),
                            FileName = "Paris Cafe -- Jordan Pell",
                            Comments = "Guy goes to Paris to try to forget about his girlfriend but he can't stop seeing her everywhere.",
                            Lyrics = "<p>It was my first day in Paris</p><p>I didn’t know a soul on the Seine</p><p>So I wandered up and down the streets</p><p>Hoping I’d forget your name</p><p>I drank a glass of Muscat</p><p>And ate some reblochon</p><p>But everywhere I turned</p><p>I felt that you were gone</p><p></p><p><b>Chorus:</b></p><p>Why did you have to say goodbye?</p><p>Why did you have to leave that day?</p><p>I thought we had the best in life</p><p>But life got in our way.</p><p>You finally closed the door</p><p>And left me standing there</p><p>With nothing left for me to do or say--</p><p>That’s why I’m in this French café</p><p></p><p>It was my first night in Paris</p><p>The lights all glowed like pearls</p><p>And everywhere I looked I saw</p><p>Those pretty Paris girls.</p><p>But I just walked right by them</p><p>And toward the Notre Dame</p><p>Hoping that this big ol’ church</p><p>Would take away my pain</p><p></p><p><b>Chorus:</b></p><p>Why did you have to say goodbye?</p><p>Why did you have to leave that day?</p><p>I thought we had the best in life</p><p>But life got in our way</p><p>You finally closed the door</p><p>And left me stranded there</p><p>With nothing left for me to do or say--</p><p>That’s why I’m in this French café</p><p></p><p><b>Bridge:</b></p><p>How many times have you been on my mind?</p><p>I couldn’t count the memories left behind.</p><p></p><p><b>Repeat 1st Chorus</b></p><p></p><p><b>Tag:</b></p><p>With nothing left for me to do or say--</p><p>That’s why I’m in this French café</p><p>Oo-oo-oo-oo-oo.</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style =  "Singer-Songwriter",
                            Tempo = 1,
                            Mood1 = 0,
                            Mood2 = 0,
                            Rating = 5,
                            CompletedStatus = 1,
                            RecordingStatus = 1,
                            DateImported = DateTime.Now,
                            CopyrightStatus = 0,
                            RegisteredWithPro = 1,
                             IsEnabled = true,
                        },

                        // Some Things Never Change
                        new MusicFileData
                        {
                            CloudFileId = string.Empty,
                            FilePath = Path.Combine(AppInfo.AppSongDir, "Some Things Never Change -- Jordan Pell.mp3"),
                            FileName = "Some Things Never Change -- Jordan Pell",
                            Comments = "Song about a man faced with his aging father who's developing Alzheimer's.",
                            Lyrics = "<p>He’s not as sharp as he once was</p><p>Sometimes he forgets my name</p><p>But he laughs and carries on like he always did</p><p>I guess some things never change</p><p></p><p>Mama confides that her hands are full</p><p>The old man’s not easily tamed</p><p>He’s stubborn but sometimes he’s gentle, too</p><p>I guess some things never change</p><p></p><p>I really should visit</p><p>I really should call</p><p>I’m caught up in my life</p><p>I’m giving my all…</p><p></p><p>He used to sing with the best voice in town</p><p>Now a whisper is all that remains</p><p>But he is still humming his harmonies</p><p>I guess some things never change</p><p></p><p>We finally moved him to Manor Rest Home</p><p>Sometimes I feel so ashamed</p><p>He flirts with the nurses, he hates the food</p><p>I guess some things never change!</p><p></p><p>I really should visit</p><p>I really should call</p><p>I’m caught up in my life</p><p>I’m giving my all…</p><p></p><p>He can be selfish or angry or rude</p><p>But I love him just the same</p><p>He’ll never say that he loves me, too…</p><p>I guess some things never change,</p><p>I guess some things never change.</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style = "Folk",
                            Tempo = 2,
                            Mood1 = 0,
                            Mood2 = 0,
                            DateImported = DateTime.Now,
                            Rating = 5,
                            CompletedStatus = 3,
                            RecordingStatus = 0,
                            CopyrightStatus = 1,
                            RegisteredWithPro = 1,
                             IsEnabled = true,
                        },
                        // Time to say goodbye
                        new MusicFileData
                        {
                            CloudFileId = string.Empty,
                            FileName = "Time to Say Goodbye --Jordan Pell",
                            FilePath = Path.Combine(AppInfo.AppSongDir, "Time to Say Goodbye --Jordan Pell.mp3"),
                            Comments = "Delivering the \"breaking up\" message to a loved one is SO hard.... ",
                            Lyrics = "<p>Listening to the pouring of the rain</p><p>Knowing things will never be the same</p><p>I can see the dark clouds coming, forming in the sky...</p><p>Nothing left but time to say goodbye</p><p></p><p>I know soon the rain will stop its fall</p><p>And the sun will shine above it all</p><p>Thoughts about tomorrow may not help me much today...</p><p>I've still got to get thru all the pain</p><p></p><p>Oh oh, I wish this all were done</p><p>Oh oo oh, it hurts to hurt someone</p><p></p><p>Puddles on the ground and muddy shoes</p><p>Making one last trip to break the news</p><p>I can hardly bear to speak as she starts to cry...</p><p>Nothing left but time to say goodbye</p><p>Nothing left but time... to say... goodbye</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style = "Folk",
                            Tempo = 2,
                            Mood1 = 0,
                            Mood2 = 0,
                            Rating = 4,
                            DateImported = DateTime.Now,
                            CompletedStatus = 3,
                            RecordingStatus = 0,
                            CopyrightStatus = 0,
                            RegisteredWithPro = 0,
                             IsEnabled = true,
                        },
                        // Under Western skies
                        new MusicFileData
                        {
                            CloudFileId = string.Empty,
                            FileName = "Under Western Skies -- Jordan Pell",
                            FilePath = Path.Combine(AppInfo.AppSongDir, "Under Western Skies -- Jordan Pell.mp3"),
                            Comments = "Midwest country-livin' dad says goodbye to his daughter, who wants to move west to California to have a new life, off the farm. ",
                            Lyrics = "<p>The canyon river rose</p><p>I watched the melting snow</p><p>Under western skies</p><p></p><p>I knew this day would come</p><p>When you would leave my home</p><p>Under western skies</p><p></p><p>You want to watch the sun</p><p>Sink behind the waves</p><p>Under western skies</p><p></p><p>So I bid you faretheewell</p><p>And hope you find your dream</p><p>Under western skies</p><p></p><p>Oh, but I will still remain</p><p>I’m rooted to this soil</p><p>I’ll live out all my days</p><p>In peace…and toil.</p><p></p><p>Your letter came today</p><p>Another baby born</p><p>Under western skies</p><p></p><p>I plow the fields again</p><p>And pray once more for rain</p><p>Under western skies</p><p></p><p>Oh, but I will still remain</p><p>I’m rooted to this soil</p><p>I’ll live out all my days</p><p>In peace…and toil.</p><p></p><p>Someday down the line</p><p>You’ll stand atop this hill</p><p>Under western skies</p><p></p><p>And gaze down on these fields</p><p>While you remember me</p><p>Under western skies</p><p></p><p>Oh, you’ll know that I remained</p><p>Rooted to this soil</p><p>And lived out all my days</p><p>In peace…and joy.</p><p></p><p>Oh…………….</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style = "Americana",
                            Tempo = 3,
                            Mood1 = 0,
                            Mood2 = 0,
                            Rating = 5,
                            DateImported = DateTime.Now,
                            CompletedStatus = 3,
                            RecordingStatus = 0,
                            CopyrightStatus = 1,
                            RegisteredWithPro = 0,
                             IsEnabled = true,
                        },
                        // Let me fall on you
                        new MusicFileData
                        {
                            CloudFileId = string.Empty,
                            FileName = "Let Me Fall On You -- Jordan Pell",
                            FilePath = Path.Combine(AppInfo.AppSongDir, "Let Me Fall On You -- Jordan Pell.mp3"),
                            Comments = "We all need someone to rely on, when we're down.",
                            Lyrics = "<p>Everybody tells me I’m living way too fast</p><p>They underestimate me, I’m built to last</p><p>But if I’m gonna fall, let me fall on you</p><p></p><p>I know you’re worried; you’ve seen me slide</p><p>But you’re just seeing my weaker side</p><p>If I’m gonna fall, let me fall on you.</p><p></p><p><b>Chorus:</b></p><p>You’re the rock that’s always there</p><p>You bring me comfort and loving care</p><p>You seem to know when times are tough</p><p>You’re the one who always holds me up</p><p></p><p>I know I’ve been drinking more than I should</p><p>Hanging ‘round these bars ain’t doing me no good, no</p><p>But if I’m gonna fall, let me fall on you</p><p></p><p>Got me a steady job, a-workin’ nine to five</p><p>Don’t pay much money but it’s keepin’ me alive</p><p>And if I’m gonna fall, let me fall on you</p><p></p><p>(repeat chorus)</p><p></p><p>Nobody’s perfect, no one’s a saint</p><p>I’m a survivor, just making my own way.</p><p>But if I’m gonna fall, let me fall on you</p><p>If I’m gonna fall, let me fall on you</p><p>Let me fall on you</p><p></p><p>&copy; 2010 by Jordan Pell</p>",
                            Style = "R&B/Soul",
                            Tempo = 2,
                            Rating = 3,
                            Mood1 = 0,
                            Mood2 = 0,
                            DateImported = DateTime.Now,
                            CompletedStatus = 3,
                            RecordingStatus = 1,
                            CopyrightStatus = 0,
                            RegisteredWithPro = 0,
                            IsEnabled = true,
                        },
                    };
                // AddRange appends, so calling this a second time would duplicate all six records
                // in _SongsData and in the rows SaveDataToDB inserts.
                _SongsData.AddRange(tempMediaFiles2);
            }
            catch (Exception ex)
            {
                //  Catch Block
            }
        }

    }
}
