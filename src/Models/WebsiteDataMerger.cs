/*
 * Merges song details from a JSON file (data.json in the app music folder) into the configured
 * song list. Each record is matched to a song by its file name, and the matched song's comments,
 * lyrics, rating, style and tempo are saved through the SQLite manager. Records with no matching
 * song are skipped. Songs saved before a failure stay saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MusicApp.Models
{
    class WebsiteDataMerger
    {
        string dataFilePath = Path.Combine(AppInfo.AppMusicDirPath, "data.json");
        /// <summary>
        /// Returns false when the merge stops on a failure, such as a missing data file, bad JSON
        /// or a record without a file name, so the caller can tell that later songs were not updated.
        /// </summary>
        public bool PerformMerge()
        {
            try
            {
                Configuration appconfig = Configuration.GetInstance;
                string jsonString = File.ReadAllText(dataFilePath);
                var tmpSongs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TmpSongData>>(jsonString);

                foreach (var data in tmpSongs)
                {
                    // Matching is a case-insensitive substring test on the path, and the first hit
                    // wins, so a record named "love.mp3" would also match "Glove.mp3" if that song
                    // comes first.
                    var existingSong = appconfig._Songs.FirstOrDefault(i => i.FilePath.ToLower().Contains(data.SongFileName.ToLower()));
                    if (existingSong != null)
                    {
                        existingSong.IsEnabled = true;
                        existingSong.Comments = data.Comments;
                        // Every "/div>" fragment is stripped before HTML decoding.
                        if (data.Lyrics != null && data.Lyrics.Contains("/div>"))
                        {
                            data.Lyrics = data.Lyrics.Replace("/div>", "");
                        }

                        // Null or empty lyrics keep the song's current lyrics, while Comments is
                        // overwritten even with null.
                        if (!string.IsNullOrEmpty(data.Lyrics))
                            existingSong.Lyrics = System.Web.HttpUtility.HtmlDecode(data.Lyrics);

                        existingSong.UpdateLyricsTitle();




                        existingSong.Rating = data.Rating;
                        // The first configured genre whose name contains the record's genre
                        // becomes the style, so "rock" picks "Punk Rock" if it is listed before
                        // "Rock". With no match, Style stays unchanged.
                        foreach (var i in appconfig.Genre)
                        {
                            if (data.Genre != null && i.ToLower().Contains(data.Genre.ToLower()))
                            {
                                existingSong.Style = i;
                                break;
                            }
                        }

                        existingSong.Tempo = Utility.GetTempoIndex(filterTempo(data.Tempo));

                        appconfig._SqliteManager.UpdateSongDetails(existingSong);
                    }

                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The comparisons are exact and case-sensitive, so "Midtempo" or "ballad " maps to
        /// "Blank", like null or empty input.
        /// </summary>
        private string filterTempo(string tempo)
        {
            try
            {
                if (!string.IsNullOrEmpty(tempo))
                {
                    if (tempo == "midtempo")
                        return "Mid-Tempo";
                    else if (tempo == "ballad")
                        return "Ballad";
                    else if (tempo == "uptempo")
                        return "Uptempo";

                }
            }
            catch (Exception)
            {

            }
            return "Blank";
        }
    }

    class TmpSongData
    {
        public string Title { get; set; }
        public int Rating { get; set; }
        public string Comments { get; set; }
        public string SongFileName { get; set; }
        public string Lyrics { get; set; }
        public string Genre { get; set; }
        public string Tempo { get; set; }
    }
    class AlbumCustomSortModel
    {
        public int AlbumId { get; set; }
        /// <summary>
        /// SongOrder starts as an empty list rather than null.
        /// </summary>
        public List<int> SongOrder { get; set; } = new List<int>();
    }
}
