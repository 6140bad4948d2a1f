/*
 * Keeps the album list in memory and stores it in the SQLite table tbl_AlbumData, through the
 * manager that the Configuration singleton exposes. GetAlbums replaces Albums with the table's
 * rows sorted by SortIndex. Titles and descriptions are stored through _Base64Converter, and
 * titles are also URI-escaped. Add, delete and tag edits change Albums or the AlbumInfo objects in
 * it. Only AddAlbum, DeleteAlbum and DeleteAlbumData write at once, by calling SaveAlbums, which
 * rewrites the whole table. Most methods catch every exception and report failure only through
 * their bool result.
 */
using MusicApp.Converters;
using MusicApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MusicApp.Models
{
    class AlbumManager
    {
        /// <summary>
        /// The one shared instance, built by the static constructor and handed out by GetInstance.
        /// </summary>
        private static AlbumManager instance;
        /// <summary>
        /// Source of _SqliteManager, which every database call here goes through.
        /// </summary>
        private Configuration config = Configuration.GetInstance;

        public Base64Converter _Base64Converter = new Base64Converter();

        public List<AlbumInfo> Albums { get; private set; } = new List<AlbumInfo>();

        public static AlbumManager GetInstance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Runs once before first use of the type, so GetInstance never returns null; the private
        /// constructor keeps other code from making a second instance.
        /// </summary>
        static AlbumManager()
        {
            instance = new AlbumManager();
        }

        private AlbumManager()
        {

        }

        /// <summary>
        /// Runs on a thread-pool thread and always returns true, even when the query or parsing
        /// failed, so callers learn nothing from the result.
        /// </summary>
        public Task<bool> GetAlbums()
        {
            return Task.Run(() =>
            {
                var objsql = config._SqliteManager;


                try
                {
                    string strlquery = "SELECT * FROM tbl_AlbumData";
                    using (var dt = objsql.ExecuteQuery(strlquery))
                    {
                        // A null or empty result leaves Albums as it was rather than clearing it.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Cleared before the rows are parsed, so Albums stays empty until the
                            // AddRange below runs.
                            Albums.Clear();

                            List<AlbumInfo> albums = new List<AlbumInfo>();

                            // A row that throws while being read is skipped alone; the other rows
                            // still load.
                            foreach (DataRow ddr in dt.Rows)
                            {
                                try
                                {
                                    var createdOnDt = Utility.FilterDataRowDate(ddr["CreatedOnDt"]);
                                    var updatedOnDt = Utility.FilterDataRowDate(ddr["UpdatedOnDt"]);

                                    var tagged_songs = ddr["TaggedSongs"].ToString();
                                    List<int> tagged_songs_list = null;
                                    // An empty TaggedSongs cell means no tags; otherwise it holds
                                    // a JSON array of song ids, the form SaveAlbums writes.
                                    if (!string.IsNullOrEmpty(tagged_songs))
                                    {
                                        tagged_songs_list = JsonConvert.DeserializeObject<List<int>>(tagged_songs);
                                    }

                                    AlbumInfo album = new AlbumInfo();
                                    album.AlbumId = Convert.ToInt32(ddr["ID"]);
                                    // The title is unescaped first and decoded second, undoing
                                    // SaveAlbums, which encodes first and escapes second; the
                                    // description is only encoded, so it is only decoded.
                                    album.AlbumTitle = Decrypt(Uri.UnescapeDataString(ddr["AlbumTitle"].ToString()));
                                    album.ImageUrl = ddr["ImageUrl"].ToString();
                                    album.Description = Decrypt(ddr["Description"].ToString());
                                    album.Year = Convert.ToInt32(ddr["Year"]);
                                    album.SortIndex = Convert.ToInt32(ddr["SortIndex"]);
                                    if (tagged_songs_list != null && tagged_songs_list.Count > 0)
                                    {
                                        album.TaggedSongs.AddRange(tagged_songs_list);
                                    }
                                    album.CreatedOnDt = createdOnDt;
                                    album.UpdatedOnDt = updatedOnDt;
                                    // Called after TaggedSongs is filled, in the same way the tag
                                    // and untag methods call it after they change the list.
                                    album.UpdateCounter();

                                    albums.Add(album);
                                }
                                catch (Exception e1)
                                {
                                }
                            }

                            // Define the path where you want to save the txt file
                            string filePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), "albums.txt");

                            // Runs before the sort below, so the file lists decoded titles in
                            // table order rather than SortIndex order. A failed write (e.g. no
                            // Downloads folder) must not keep the albums from loading.
                            try
                            {
                                SaveAlbumsToTextFile(albums, filePath);
                            }
                            catch (Exception)
                            {
                            }

                            if (albums.Count > 0)
                            {
                                // OrderBy is a stable sort, so albums with the same SortIndex keep
                                // the table's row order.
                                Albums.AddRange(albums.OrderBy(i => i.SortIndex));
                                // Clears the temporary list only; the albums themselves are now
                                // held in Albums.
                                albums.Clear();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }
                return true;
            });
        }

        /// <summary>
        /// Builds a comma-separated text with a header and one line per album, then overwrites
        /// filePath with it. Any IO error reaches the caller.
        /// </summary>
        public void SaveAlbumsToTextFile(List<AlbumInfo> albums, string filePath)
        {
                StringBuilder sb = new StringBuilder();

                // Add headers
                sb.AppendLine("Title,SortIndex,CreatedDate");

                // Add data lines
                foreach (var album in albums)
                {
                    // Each line holds the title, the sort index and the creation date in the
                    // yyyy-MM-dd pattern, for example a title, then 3, then a four-digit year,
                    // month and day.
                    sb.AppendLine($"{album.AlbumTitle},{album.SortIndex},{album.CreatedOnDt:yyyy-MM-dd}");
                }

                // Write to the specified file, overwriting if it exists
                File.WriteAllText(filePath, sb.ToString());
        }

        /// <summary>
        /// Rewrites the whole table from Albums. All rows are deleted and every album is inserted
        /// inside one transaction. Returns true when done, including when Albums is empty, and
        /// false if any step throws.
        /// </summary>
        public Task<bool> SaveAlbums()
        {
            return Task.Run(() =>
            {
                bool res = false;
                try
                {
                    var objsql = config._SqliteManager;
                    // With no albums the table is only emptied. Otherwise the delete runs inside
                    // the transaction below, so if an insert throws, the rollback keeps the old rows.
                    string strlquery = "DELETE FROM tbl_AlbumData";
                    if (Albums.Count == 0)
                        objsql.ExecuteNonQuery(strlquery);
                    else
                    {
                        // One command object is reused for every insert, on the same connection
                        // the transaction is opened on.
                        using (SQLiteCommand localSQLiteCommand1 = new SQLiteCommand(objsql.con))
                        {
                            using (SQLiteTransaction localdbTransaction1 = objsql.con.BeginTransaction())
                            {
                                // Goes through the manager rather than localSQLiteCommand1, but on
                                // the same connection, after the transaction has begun.
                                objsql.ExecuteNonQuery(strlquery);
                                foreach (var album in Albums)
                                {
                                    var title_base64 = Encrypt(album.AlbumTitle);
                                    var image_url = !string.IsNullOrEmpty(album.ImageUrl) ? album.ImageUrl : "";
                                    var tagged_songs = album.TaggedSongs.Count > 0 ? JsonConvert.SerializeObject(album.TaggedSongs) : "";
                                    var album_desc = string.IsNullOrEmpty(album.Description) ? "" : Encrypt(album.Description);

                                    // ID is not in the column list, so album.AlbumId is never
                                    // written.
                                    localSQLiteCommand1.CommandText = "INSERT INTO tbl_AlbumData (AlbumTitle, Description, Year, SortIndex, TaggedSongs, CreatedOnDt, UpdatedOnDt, ImageUrl) " +
                                    "VALUES (@AlbumTitle, @Description, @Year, @SortIndex, @TaggedSongs, @CreatedOnDt, @UpdatedOnDt, @ImageUrl);";
                                    // Needed because the command is reused: without it the
                                    // parameters of earlier albums would pile up.
                                    localSQLiteCommand1.Parameters.Clear();
                                    localSQLiteCommand1.Parameters.AddWithValue("@AlbumTitle", Uri.EscapeDataString(title_base64));
                                    localSQLiteCommand1.Parameters.AddWithValue("@Description", album_desc);
                                    localSQLiteCommand1.Parameters.AddWithValue("@Year", album.Year);
                                    localSQLiteCommand1.Parameters.AddWithValue("@SortIndex", album.SortIndex);
                                    localSQLiteCommand1.Parameters.AddWithValue("@TaggedSongs", tagged_songs);
                                    // Dates are written with Utility.SetDateInUnixTimeStamp;
                                    // GetAlbums reads them back with Utility.FilterDataRowDate.
                                    localSQLiteCommand1.Parameters.AddWithValue("@CreatedOnDt", Utility.SetDateInUnixTimeStamp(album.CreatedOnDt));
                                    localSQLiteCommand1.Parameters.AddWithValue("@UpdatedOnDt", Utility.SetDateInUnixTimeStamp(album.UpdatedOnDt));
                                    localSQLiteCommand1.Parameters.AddWithValue("@ImageUrl", image_url);

                                    localSQLiteCommand1.ExecuteNonQuery();
                                }

                                localdbTransaction1.Commit();
                            }
                        }
                    }
                    // Reached on both paths, including the empty-table path, so true means the
                    // delete and any inserts did not throw.
                    res = true;
                }
                catch (Exception e)
                {
                }
                return res;
            });
        }

        /// <summary>
        /// The album is added to Albums before saving and stays there even if SaveAlbums returns
        /// false.
        /// </summary>
        public async Task<bool> AddAlbum(AlbumInfo album)
        {
            bool res = false;
            try
            {
                if (album != null)
                {
                    this.Albums.Add(album);
                    res = await SaveAlbums();
                }
            }
            catch (Exception e)
            {
            }
            return res; 
        }

        /// <summary>
        /// Adds to Albums in memory only; nothing reaches the table until SaveAlbums runs.
        /// </summary>
        public async Task<bool> AddAlbumData(AlbumInfo album)
        {
            bool res = false;
            try
            {
                var total_albums = this.Albums;
                if (album != null)
                {
                    this.Albums.Add(album);
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Empties the list and the table; the SaveAlbums call then takes its empty-list path, runs
        /// the same DELETE again, and decides the result.
        /// </summary>
        public async Task<bool> DeleteAlbumData()
        {
            bool res = false;
            try
            {
                this.Albums.Clear();
                var objsql = config._SqliteManager;
                string deleteQuery = "Delete from tbl_AlbumData";
                objsql.ExecuteNonQuery(deleteQuery);
                
                res = await SaveAlbums();
            }
            catch (Exception e)
            {
            }
            return res;
        }

        public async Task<bool> DeleteAlbum(AlbumInfo album)
        {
            bool res = false;
            try
            {
                if (album != null)
                {
                    // Removes the first entry that is equal to album, then rewrites the table
                    // without it.
                    this.Albums.Remove(album);
                    res = await SaveAlbums();
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Compares titles without regard to case through ToLower. A null albumName, or a null
        /// title on a listed album, throws, and the catch returns false.
        /// </summary>
        public bool CheckIfAlbumExists(string albumName)
        {
            bool res = false;
            try
            {
                var _albumTitle = albumName.ToLower();
                if (this.Albums.Count > 0)
                {
                    res = this.Albums.Any(i => i.AlbumTitle.ToLower() == _albumTitle);
                }

            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Looks the song up in the music table by its SongId, or by FileName when it has none,
        /// before tagging. Returns false for SongId 0 and true when the song is already tagged.
        /// Changes are in memory only until SaveAlbums runs.
        /// </summary>
        public bool TagSong(AlbumInfo album, MusicFileData songToTag)
        {
            bool res = false;
            try
            {
                var songsList = config._SqliteManager.GetDataFrommusictable();
                // A nonzero SongId is matched by id and a zero SongId by FileName; the id found in
                // the table then replaces songToTag.SongId.
                var songId = songsList.FirstOrDefault(x => songToTag.SongId != 0 ? x.SongId == songToTag.SongId : x.FileName == songToTag.FileName).SongId;
                songToTag.SongId = songId;
                if (album != null && songToTag != null)
                {
                    if (songToTag.SongId == 0)
                    {
                        return false;
                    }
                    // Keeps TaggedSongs free of duplicates, so tagging a song twice still reports
                    // true and changes nothing.
                    if (!album.TaggedSongs.Contains(songToTag.SongId))
                    {
                        album.TaggedSongs.Add(songToTag.SongId);
                        album.UpdateCounter();
                        res = true;
                    } 
                    else
                    {
                        res = true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        public bool UntagSong(AlbumInfo album, MusicFileData songToUntag)
        {
            bool res = false;
            try
            {
                // Unlike TagSong, this does not look the song up in the music table; it uses
                // SongId as given.
                if (album != null && songToUntag != null)
                {
                    if (songToUntag.SongId == 0)
                    { 
                        return false; 
                    }
                    if (album.TaggedSongs.Contains(songToUntag.SongId))
                    { 
                        // Runs before Remove: it clears AssociatedWithAlbum only when this album
                        // is the last one still listing the id.
                        UpdateSongAssociationUponUntag(songToUntag);
                        album.TaggedSongs.Remove(songToUntag.SongId);
                        album.UpdateCounter();
                        res = true;
                    }
                    else
                    {
                        // A song that was not tagged in this album still counts as success.
                        res = true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns false when Albums is empty or the song is null or has id 0, and true once any
        /// album has been checked.
        /// </summary>
        public bool UntagSongFromAllAlbums(MusicFileData songToUntag)
        {
            bool res = false;
            try
            {
                if (Albums.Count > 0)
                {
                    foreach (var album in Albums)
                    {
                        if (album != null && songToUntag != null && songToUntag.SongId != 0)
                        {
                            if (album.TaggedSongs.Contains(songToUntag.SongId))
                            {
                                // Called before each removal, so the flag is cleared only at the
                                // last album holding the id. Example: in two albums, the first
                                // pass sees a count of 2 and leaves the flag, and the second pass
                                // sees 1 and clears it.
                                UpdateSongAssociationUponUntag(songToUntag);
                                album.TaggedSongs.Remove(songToUntag.SongId);
                                album.UpdateCounter();
                                res = true;
                            }
                            else
                            {
                                res = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Clears AssociatedWithAlbum only when a single album, the one about to drop the id, still
        /// lists it, which is why callers run it before removing.
        /// </summary>
        private bool UpdateSongAssociationUponUntag(MusicFileData song)
        {
            bool res = false;
            try
            {
                if (song.SongId > 0 && Albums.Count > 0 && Albums.Count(i => i.TaggedSongs.Contains(song.SongId)) == 1)
                {
                    song.AssociatedWithAlbum = false;
                    res = true;
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Sets Status to false on every album and returns true, also when there are no albums.
        /// </summary>
        public bool ResetSelectedStatus()
        {
            bool res = false;
            try
            {
                if (Albums.Count > 0)
                {
                    foreach (var album in Albums)
                    {
                        album.Status = false;
                    }
                    res = true;
                }
                else
                {
                    res = true;
                }
            }
            catch (Exception e)
            {
            }
            return res; 
        }

        /// <summary>
        /// Replaces the album's tagged ids with newSongsOrder as given; the ids are not checked
        /// against the music table and UpdateCounter is not called.
        /// </summary>
        internal bool ChangeSongOrder(AlbumInfo selectedAlbum, IEnumerable<int> newSongsOrder)
        {
            try
            {
                if (selectedAlbum != null)
                {
                    selectedAlbum.TaggedSongs.Clear();
                    // A null newSongsOrder throws here, after the Clear, so the album is left with
                    // no tagged songs and false is returned.
                    selectedAlbum.TaggedSongs.AddRange(newSongsOrder);
                    return true;
                }
                
            } catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Passes the value to _Base64Converter.ToBase64; SaveAlbums applies it to titles and
        /// non-empty descriptions.
        /// </summary>
        private string Encrypt(string input)
        {
            return _Base64Converter.ToBase64(input);
        }

        /// <summary>
        /// Passes the value to _Base64Converter.FromBase64; GetAlbums applies it to stored titles
        /// and descriptions.
        /// </summary>
        private string Decrypt(string input)
        {
            return _Base64Converter.FromBase64(input);
        }
    }
}
