/*
 * Static helpers shared across the app. Fixed option lists (styles, tempos, moods, ratings,
 * statuses) come with paired lookups that turn an index into its label and a label back into its
 * index. Other helpers build lyrics previews, read ID3v1 tags, percent-encode database values,
 * convert between DateTime and Unix seconds, and handle files, ports and restarting. Most methods
 * catch every exception and return a default such as 0, "Blank", an empty string, null or
 * TimeSpan.Zero instead of failing. Label-to-index lookups fall back to 0, the first entry, when a
 * label is empty or unknown, so stored indices depend on the order of each list.
 */
using MusicApp.Converters;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MusicApp.Models
{
    public class Utility
    {
        /// <summary>
        /// Concert Styles list into array.
        /// </summary>
        /// <returns></returns>
        /// 
        public static List<string> Styles
        {
            get
            {
                // Styles are not fixed here but read from the configuration's genre list, so style
                // indices follow that list's order.
                return Configuration.GetInstance.Genre;
            }
        }


        /// <summary>
        /// Finds the position of a style label in Styles; null, empty or unknown labels and any
        /// lookup error all give 0, so the first style is chosen.
        /// </summary>
        public static int GetStyleIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = Styles.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        /// <summary>
        /// Maps a style index back to its label. A negative index keeps "Blank", and an index past
        /// the end throws inside the try and also returns "Blank".
        /// </summary>
        public static string GetStyleName(int index)
        {
            string style = "Blank";
            try
            {
                if (index >= 0)
                {
                    style = Styles[index];
                }
            }
            catch (Exception) { }
            return style;
        }

        /// <summary>
        /// Tempos list into array.
        /// </summary>
        /// <returns></returns>
        public static List<string> Tempos
        {
            get
            {
                // A new list is built on every read, so a caller changing the returned list does
                // not affect later reads; indices 0 to 3 are fixed by this order.
                return new List<string> { "Blank", "Ballad", "Mid-Tempo", "Uptempo" };
            }
        }

        /// <summary>
        /// Moods list into array.
        /// </summary>
        /// <returns></returns>
        public static List<string> Moods
        {
            get
            {
                // The order fixes stored mood indices: 0 is "Blank" and 10 is "Romantic".
                return new List<string> { "Blank", "Happy", "Energetic", "Excited", "Frantic", "Anxious", "Sad", "Calm", "Relaxed", "Contented", "Romantic" };
            }
        }
        /// <summary>
        /// Same pattern as GetStyleName but over Tempos: index 2 gives "Mid-Tempo", while -1 or 4
        /// give "Blank".
        /// </summary>
        public static string GetTempoName(int index)
        {
            string style = "Blank";
            try
            {
                if (index >= 0)
                {
                    style = Tempos[index];
                }
            }
            catch (Exception) { }
            return style;
        }

        /// <summary>
        /// Label to index over Tempos, e.g. "Uptempo" gives 3; unknown or empty text gives 0.
        /// </summary>
        public static int GetTempoIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = Tempos.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Label to index over Moods, e.g. "Sad" gives 6; unknown or empty text gives 0.
        /// </summary>
        public static int GetMoodIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = Moods.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Rateings list into array.
        /// </summary>
        /// <returns></returns>
        public static List<string> Ratings
        {
            get
            {
                // Stars run downward from index 1, so index and star count differ: index 1 is 5
                // stars and index 5 is 1 star.
                return new List<string> { "Blank", "5 Stars", "4 Stars", "3 Stars", "2 Stars", "1 Star" };
            }
        }
        /// <summary>
        /// Holds the star count as text at the same positions as Ratings, so position 1 is "5" and
        /// position 0 is "0".
        /// </summary>
        public static List<string> Ratingsinnumber
        {
            get
            {
                return new List<string> { "0", "5", "4", "3", "2", "1" };
            }
        }
        /// <summary>
        /// Index to label over Ratings; -1 or 6 give "Blank".
        /// </summary>
        public static string GetRatingName(int index)
        {
            string style = "Blank";
            try
            {
                if (index >= 0)
                {
                    style = Ratings[index];
                }
            }
            catch (Exception) { }
            return style;
        }
        /// <summary>
        /// Converts a Ratings index into its star count, which runs opposite to the index: 1 gives
        /// 5 and 5 gives 1; 0 and any index outside 0 to 5 give 0.
        /// </summary>
        public static int GetRatingValue(int index)
        {
            int count = 0;
            try
            {
                if (index == 0)
                {
                    count = 0;
                }
                else if (index == 1)
                {
                    count = 5;
                }
                else if (index == 2)
                {
                    count = 4;
                }
                else if (index == 3)
                {
                    count = 3;
                }
                else if (index == 4)
                {
                    count = 2;
                }
                else if (index == 5)
                {
                    count = 1;
                }
            }
            catch (Exception) { }
            return count;
        }
        /// <summary>
        /// Unlike GetRatingValue, passes 0 to 5 through unchanged, so 3 gives 3; anything else
        /// gives 0.
        /// </summary>
        public static int GetRatingValuefortables(int index)
        {
            int count = 0;
            try
            {
                if (index == 0)
                {
                    count = 0;
                }
                else if (index == 1)
                {
                    count = 1;
                }
                else if (index == 2)
                {
                    count = 2;
                }
                else if (index == 3)
                {
                    count = 3;
                }
                else if (index == 4)
                {
                    count = 4;
                }
                else if (index == 5)
                {
                    count = 5;
                }
            }
            catch (Exception) { }
            return count;
        }
        /// <summary>
        /// Label to index over Ratings, e.g. "4 Stars" gives 2; unknown or empty text gives 0.
        /// </summary>
        public static int GetRatingIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = Ratings.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Takes a star count as text and returns it as a number by finding it in Ratingsinnumber.
        /// </summary>
        public static int GetRatingIndexfortableview(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = Ratingsinnumber.IndexOf(item);
                    // Position 0 ("0") and unknown text stay 0; otherwise 6 minus the position
                    // undoes the reversed order, e.g. "4" sits at position 2 and 6 - 2 = 4.
                    if (ind > 0)
                    {
                        selIndex = 6 - ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Song recrding and lyrics status completed, incomplete.
        /// </summary>
        /// <returns></returns>
        public static List<string> SongCompletedStatus
        {
            get
            {
                // Seven states stored by index; 0 is "None" and 6 is "Title only".
                return new List<string> { "None", "Music", "Lyrics", "Music & Lyrics", "Music Or Lyrics", "All incomplete", "Title only" };
            }
        }
        public static List<string> songResponse
        {
            get
            {
                return new List<string> { "None", "Pass", "Hold", "Cut" };
            }
        }
        /// <summary>
        /// Index to label over songResponse; unlike the style and rating getters, a bad index
        /// yields an empty string rather than "Blank".
        /// </summary>
        public static string GetRegisteredWithResponseText(int index)
        {
            string songresponse = "";
            try
            {
                if (index >= 0)
                {
                    songresponse = songResponse[index];
                }
            }
            catch (Exception) { }
            return songresponse;
        }
        /// <summary>
        /// Label to index over songResponse, e.g. "Hold" gives 2; unknown or empty text gives 0,
        /// which is "None".
        /// </summary>
        public static int GetRegisteredWithResponse(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = songResponse.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        public static List<string> songFollowupDetails
        {
            get
            {
                return new List<string> { "Yes", "No" };
            }
        }
        /// <summary>
        /// Index 0 is "Yes"; a negative or too large index gives an empty string.
        /// </summary>
        public static string GetRegisteredWithFollowupDetailsText(int index)
        {
            string songresponse = "";
            try
            {
                if (index >= 0)
                {
                    songresponse = songFollowupDetails[index];
                }
            }
            catch (Exception) { }
            return songresponse;
        }
        /// <summary>
        /// Unknown or empty text returns 0, which in this list is "Yes".
        /// </summary>
        public static int GetRegisteredWithFollowupDetails(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = songFollowupDetails.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        public static List<string> otherDetails
        {
            get
            {
                // Positions 0 to 4 are the stored values for these entries.
                return new List<string> { "M", "F", "M or F", "Duo", "Band" };
            }
        }
        public static List<string> sessionProDetails
        {
            get
            {
                return new List<string> { "None", "ASCAP", "BMI", "SESAC", "Other" };
            }
        }
        /// <summary>
        /// Index to label over sessionProDetails; -1 or 5 give an empty string.
        /// </summary>
        public static string GetSessionProDetailsText(int index)
        {
            string ssnPd = "";
            try
            {
                if (index >= 0)
                {
                    ssnPd = sessionProDetails[index];
                }
            }
            catch (Exception) { }
            return ssnPd;
        }
        public static List<string> signedOneStopDetails
        {
            get
            {
                // Order differs from songFollowupDetails: here 0 is "No" and 1 is "Yes".
                return new List<string> { "No", "Yes" };
            }
        }
        public static string GetSignedOneStopDetailsText(int index)
        {
            string osdDetails = "";
            try
            {
                if (index >= 0)
                {
                    osdDetails = signedOneStopDetails[index];
                }
            }
            catch (Exception) { }
            return osdDetails;
        }

        /// <summary>
        /// Label to index over sessionProDetails; unknown or empty text gives 0, which is "None".
        /// </summary>
        public static int GetSessionProDetailsIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = sessionProDetails.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Unknown or empty text gives 0, which is "No".
        /// </summary>
        public static int GetSignedOneStopDetailsIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = signedOneStopDetails.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }
        /// <summary>
        /// Index to label over otherDetails, e.g. 3 gives "Duo"; out of range gives an empty
        /// string.
        /// </summary>
        public static string GetRegisteredWithotherDetailsText(int index)
        {
            string songresponse = "";
            try
            {
                if (index >= 0)
                {
                    songresponse = otherDetails[index];
                }
            }
            catch (Exception) { }
            return songresponse;
        }
        /// <summary>
        /// Label to index over otherDetails; unknown or empty text gives 0, which is "M".
        /// </summary>
        public static int GetRegisteredWithotherDetails(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = otherDetails.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        /// <summary>
        /// Get Song Completed status by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetCompletedStatusName(int index)
        {
            // "Blank" is not one of the listed statuses, so a caller gets it only for a bad index.
            string status = "Blank";
            try
            {
                if (index >= 0)
                {
                    status = SongCompletedStatus[index];
                }
            }
            catch (Exception) { }
            return status;
        }

        /// <summary>
        /// Label to index over SongCompletedStatus, e.g. "Lyrics" gives 2.
        /// </summary>
        public static int GetCompleteStatusIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = SongCompletedStatus.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        public static List<AutoSyncDurationModel> AutoSyncDurationInMinutes
        {
            get
            {
                // Each entry pairs the interval in minutes with its display text; a new list is
                // built on every read.
                return new List<AutoSyncDurationModel>()
                {
                    new AutoSyncDurationModel(){ DurationInMins = 15, DurationStr = "15 minutes" },
                    new AutoSyncDurationModel(){ DurationInMins = 30, DurationStr = "30 minutes" },
                    new AutoSyncDurationModel(){ DurationInMins = 60, DurationStr = "1 hour" },
                    new AutoSyncDurationModel(){ DurationInMins = 180, DurationStr = "3 hours" },
                    new AutoSyncDurationModel(){ DurationInMins = 360, DurationStr = "6 hours" }
                };
            }
        }
      


        public static List<string> RecordStatus
        {
            get
            {
                return new List<string> { "No", "Voice Memo", "Work Tape", "In-Progress", "Demo", "Master" };
            }
        }
        public static string GetRecordStatusName(int index)
        {
            // "Blank" is not an entry of RecordStatus, so it appears only for a bad index such as
            // -1 or 6.
            string status = "Blank";
            try
            {
                if (index >= 0)
                {
                    status = RecordStatus[index];
                }
            }
            catch (Exception) { }
            return status;
        }

        /// <summary>
        /// Label to index over RecordStatus, e.g. "Demo" gives 4; unknown or empty text gives 0,
        /// which is "No".
        /// </summary>
        public static int GetRecordStatusIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = RecordStatus.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        public static List<string> CopyrightStatus
        {
            get
            {
                // Index 0 is "No" and 1 is "Yes"; stored values follow this order.
                return new List<string> { "No", "Yes" };
            }
        }
        /// <summary>
        /// A negative index or one above 1 gives "Blank".
        /// </summary>
        public static string GetCopyrightStatusName(int index)
        {
            string status = "Blank";
            try
            {
                if (index >= 0)
                {
                    status = CopyrightStatus[index];
                }
            }
            catch (Exception) { }
            return status;
        }

        /// <summary>
        /// Unknown or empty text gives 0, which is "No".
        /// </summary>
        public static int GetCopyrightStatusIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = CopyrightStatus.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        public static List<string> RegisteredWithProStatus
        {
            get
            {
                return new List<string> { "No", "Yes" };
            }
        }
        /// <summary>
        /// A negative index or one above 1 gives "Blank".
        /// </summary>
        public static string GetRegisteredWithProStatusName(int index)
        {
            string status = "Blank";
            try
            {
                if (index >= 0)
                {
                    status = RegisteredWithProStatus[index];
                }
            }
            catch (Exception) { }
            return status;
        }

        /// <summary>
        /// Unknown or empty text gives 0, which is "No".
        /// </summary>
        public static int GetRegisteredWithProStatusIndex(string item)
        {
            int selIndex = 0;
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    int ind = RegisteredWithProStatus.IndexOf(item);
                    if (ind != -1)
                    {
                        selIndex = ind;
                    }
                }
            }
            catch (Exception) { }
            return selIndex;
        }

        /// <summary>
        /// Builds a one-line preview from lyrics markup: the markup becomes plain text, is cut to
        /// 200 characters plus "..." when longer, and each line break becomes " | ".
        /// </summary>
        public static string GetLyricsTitle(string lyrics)
        {
            string title = "";
            // This conversion runs outside the try, so an exception from it reaches the caller.
            string text = XamlConverter.ConvertHtmlToText(lyrics);
            try
            {
                if (!String.IsNullOrEmpty(text))
                {
                    if (text.Length > 200)
                    {
                        title = text.Substring(0, 200) + "...";
                    }
                    else
                    {
                        title = text.Substring(0, text.Length);
                    }
                    // The replacement comes after the cut, and each two-character line break
                    // becomes three characters, so a long preview can exceed 203 characters.
                    title = title.Replace("\r\n", " | ");
                }
            }
            catch (Exception) { }

            return title;
        }

        /// <summary>
        /// Keeps the text before the first NUL character and trims surrounding spaces; ID3v1 fields
        /// are zero padded, so "Song" followed by NULs becomes "Song". Null or empty input gives an
        /// empty string.
        /// </summary>
        public static string FilterMetadata(String item)
        {
            string output = "";
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    Char[] sourceSetofChars = item.ToCharArray();
                    int nullCharLocation = Array.IndexOf(sourceSetofChars, '\0');
                    if (nullCharLocation != -1)
                    {
                        output = new string(sourceSetofChars, 0, nullCharLocation);
                    }
                    else
                    {
                        output = item;
                    }
                }
            }
            catch (Exception) { }
            return output.Trim();
        }

        /// <summary>
        /// Opens Explorer with the file selected; true only means the process could start, not that
        /// the file exists.
        /// </summary>
        public static bool BrowseFileAndSelect(string filePath)
        {
            try
            {
                Process.Start("explorer.exe", "/select, " + filePath);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Returns the plain text of the box's whole document, from its start to its end.
        /// </summary>
        public static string GetRichTextBox(RichTextBox rtb)
        {
            TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            return range.Text;
        }

        /// <summary>
        /// Encode string data to database value string.
        /// </summary> 
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDbValue(string value)
        {
            // Percent-encodes the value by URI rules, e.g. "Rock & Roll" becomes
            // "Rock%20%26%20Roll"; null and empty are returned as given.
            string result = value;
            try
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result = Uri.EscapeDataString(result);
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Get song file type by file name.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static SongFileTypeOptions GetSongFileType(string path)
        {
            // MP3 is also the result for a null path, since ToLower then throws inside the try.
            SongFileTypeOptions fileType = SongFileTypeOptions.MP3;
            try
            {
                string filePath = path.ToLower();
                // Looks for each extension anywhere in the path, in this order, so "a.mp3.wav"
                // counts as MP3; a path with none of these, including no extension, is MP4.
                if (filePath.Contains(".mp3"))
                {
                    fileType = SongFileTypeOptions.MP3;
                }
                else if (filePath.Contains(".wav"))
                {
                    fileType = SongFileTypeOptions.WAV;
                }
                else if (filePath.Contains(".m4a"))
                {
                    fileType = SongFileTypeOptions.M4A;
                }
                else
                {
                    fileType = SongFileTypeOptions.MP4;
                }
            }
            catch (Exception) { }
            return fileType;
        }

        /// <summary>
        /// get song file type by string.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetSongFileTypeStr(SongFileTypeOptions type)
        {
            // Only MP4 and WAV get their own text; every other value, M4A included, yields "MP3".
            if (type == SongFileTypeOptions.MP4)
            {
                return "MP4";
            }
            if (type == SongFileTypeOptions.WAV)
            {
                return "WAV";
            }
            return "MP3";
        }

        /// <summary>
        /// Convert DateTime to Epoch Timestamp.
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static long ConvertToUnixTime(DateTime datetime)
        {
            // ToUniversalTime treats a Local or Unspecified value as local time, and the cast
            // drops fractional seconds, so 1.9 seconds past the epoch gives 1.
            DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(datetime.ToUniversalTime() - sTime).TotalSeconds;
        }

        /// <summary>
        /// Get DateTime from Epoch Time.
        /// </summary>
        /// <param name="unixtime"></param>
        /// <returns></returns>
        public static DateTime ConvertFromUnixTimeToDT(long unixtime)
        {
            // Inverse of ConvertToUnixTime: adds the seconds to the UTC epoch and converts to
            // local time, so 0 gives the epoch in the machine's time zone.
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return unixStart.AddSeconds(unixtime).ToLocalTime();
        }

        /// <summary>
        /// Get Metadata available for music file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static MusicFileTags GetSongMetadata(string path)
        {
            // Stays null when the file is under 128 bytes, lacks the "TAG" marker, or cannot be
            // opened or read.
            MusicFileTags tags = null;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    if (fs.Length >= 128)
                    {
                        MusicID3Tag tag = new MusicID3Tag();
                        // The seven reads follow the ID3v1 layout in order, each advancing the
                        // stream by its field size, together covering exactly the last 128 bytes.
                        fs.Seek(-128, SeekOrigin.End);
                        fs.Read(tag.TAGID, 0, tag.TAGID.Length);
                        fs.Read(tag.Title, 0, tag.Title.Length);
                        fs.Read(tag.Artist, 0, tag.Artist.Length);
                        fs.Read(tag.Album, 0, tag.Album.Length);
                        fs.Read(tag.Year, 0, tag.Year.Length);
                        fs.Read(tag.Comment, 0, tag.Comment.Length);
                        fs.Read(tag.Genre, 0, tag.Genre.Length);

                        // Only the three-byte marker decides whether a tag exists; TAGID on the
                        // result is left unset.
                        if (Encoding.Default.GetString(tag.TAGID).Equals("TAG"))
                        {
                            tags = new MusicFileTags();
                            // Each field goes through FilterMetadata to drop the zero padding and
                            // spaces.
                            tags.Title = FilterMetadata(Encoding.Default.GetString(tag.Title));
                            tags.Artist = FilterMetadata(Encoding.Default.GetString(tag.Artist));
                            tags.Album = FilterMetadata(Encoding.Default.GetString(tag.Album));
                            tags.Year = FilterMetadata(Encoding.Default.GetString(tag.Year));
                            tags.Comment = FilterMetadata(Encoding.Default.GetString(tag.Comment));
                            tags.Genre = FilterMetadata(Encoding.Default.GetString(tag.Genre));
                        }
                    }
                }
            }
            catch (Exception) { }
            return tags;
        }
        /// <summary>
        /// A file name fit for the cloud drive and the backup's temp folder: characters a file name
        /// cannot hold become "_", and with makeUnique the current time is added before the
        /// extension (backup_yyyy-MM-dd_HH-mm-ss.zip).
        /// </summary>
        public static string MakeCloudNameUniqueIfNeeded(string name, bool makeUnique)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            if (makeUnique)
            {
                // The stamp comes from the local clock at second resolution, so two calls within
                // the same second give the same name.
                name = Path.GetFileNameWithoutExtension(name) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + Path.GetExtension(name);
            }
            return name;
        }

        /// <summary>
        /// Format Byte size to KB, MB, GB
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public static string ToFileSizeString(long byteCount)
        {
            // Example: 1536 bytes gives place 1 and 1536 / 1024 = 1.5, so "1.5 KB"; -2048 gives
            // "-2 KB".
            string size = "0 KB";
            try
            {
                string[] suf = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };
                // Zero is handled apart because the logarithm of 0 is negative infinity and cannot
                // pick a suffix.
                if (byteCount == 0)
                {
                    return "0" + suf[0];
                }

                // Math.Abs of long.MinValue throws, which lands in the catch and returns "0 KB".
                long bytes = Math.Abs(byteCount);
                // The floor of the base-1024 logarithm picks the suffix: 1023 bytes gives 0 (B),
                // 1024 gives 1 (KB).
                int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
                // Rounding to one decimal can reach 1024 without moving to the next suffix, e.g.
                // 1048575 bytes shows as "1024 KB".
                double num = Math.Round(bytes / Math.Pow(1024, place), 1);
                size = (Math.Sign(byteCount) * num).ToString() + suf[place];
            }
            catch(Exception) { }
            return size;
        }

        /// <summary>
        /// The Song String Length Convert to Time
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ToSongLengthToTime(long length)
        {
            // Shows only the minutes and seconds parts, so hours are dropped: 3725 seconds is
            // 1:02:05 and shows as "02:05"; zero or negative gives "00:00".
            string time = "00:00";
            try
            {
                if (length > 0)
                {
                    // A value too large for a TimeSpan throws here and also leaves "00:00".
                    TimeSpan t = TimeSpan.FromSeconds(length);
                    time = t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
                }
            }
            catch(Exception) { }
            return time;
        }

        public static bool IsEmailValid(string email)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(email))
                {
                    return false;
                }

                // 1) Internationalize domain names (IDN) if present
                try
                {
                    // The first "@" starts the match and ".+" runs to the end, so the whole rest
                    // of the address, even text holding another "@", is passed to DomainMapper.
                    email = System.Text.RegularExpressions.Regex.Replace(
                        email,
                        @"(@)(.+)$",
                        DomainMapper,    // a MatchEvaluator
                        System.Text.RegularExpressions.RegexOptions.None,
                        System.TimeSpan.FromMilliseconds(200)
                    );
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
                {
                    return false; // malformed domain can cause pathological scanning
                }
                catch (System.ArgumentException)
                {
                    return false;
                }

                // 2) Final structural check (think of this as "syntax", not a guarantee of deliverability)
                try
                {
                    return System.Text.RegularExpressions.Regex.IsMatch(
                        email,
                        @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase,
                        System.TimeSpan.FromMilliseconds(250)
                    );
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
                {
                    return false;
                }

                // Local IDN mapper used above
                string DomainMapper(System.Text.RegularExpressions.Match match)
                {
                    // Convert Unicode domain to punycode (ASCII) for validation
                    var idn = new System.Globalization.IdnMapping();
                    // GetAscii throws ArgumentException for a domain it cannot map; the exception
                    // passes out of Replace and the ArgumentException catch above turns it into
                    // false.
                    string ascii = idn.GetAscii(match.Groups[2].Value);
                    return match.Groups[1].Value + ascii;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Return Name of the CloudDrive
        /// </summary>
        /// <param name="connectedCloudDrive"></param>
        /// <returns></returns>
        public static string GetCloudDriveName(CloudDriveOptions connectedCloudDrive)
        {
            try
            {
                // Any option other than GoogleDrive and DropBox is named "OneDrive".
                if (connectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    return "Google Drive";
                }
                else if (connectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    return "Drop Box";
                }
                else
                {
                    return "OneDrive";
                }
            }
            catch (Exception) { }
            return "Cloud Drive";
        }

        public static string GetCloudDriveImg(CloudDriveOptions connectedCloudDrive)
        {
            try
            {
                // Returns an image resource path; options other than GoogleDrive and DropBox get
                // the OneDrive image.
                if (connectedCloudDrive == CloudDriveOptions.GoogleDrive)
                {
                    return "/Images/GoogleDrive.png";
                }
                else if (connectedCloudDrive == CloudDriveOptions.DropBox)
                {
                    return "/Images/DropBox.png";
                }
                else
                {
                    return "/Images/OneDrive.png";
                }
            }
            catch (Exception) { }
            return "/Images/GoogleDrive.png";
        }

        public static bool IsValid(string emailaddress)
        {
            try
            {
                MailAddress maILaDDR = new MailAddress(emailaddress);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
        public static double UnixDTstamp(DateTime dateTime)
        {
            // Subtracts the UTC epoch without converting the input first; DateTime subtraction
            // ignores Kind, so a local time is counted as if its clock reading were UTC.
            var result = (long)((DateTime)dateTime -
                new DateTime(1970, 1, 1, 0, 0, 0,
                System.DateTimeKind.Utc)).TotalSeconds;
            double timeStamp = result;
            return timeStamp;
        }

        public static DateTime FromUnixDTstamp(long unixTimeStamp)
        {
            // The epoch here has Unspecified kind and the result is not converted to local time,
            // unlike ConvertFromUnixTimeToDT.
            DateTime dtDateTime = new DateTime(1970, 1, 1);
            // 10,000,000 ticks make one second, so 60 adds one minute.
            long ticks = (unixTimeStamp * 10000000);
            return new DateTime(dtDateTime.Ticks + ticks);
        }
        public static long SetDateInUnixTimeStamp(DateTime? dt)
        {
            try
            {
                // Null gives 0, the same value stored for the epoch itself.
                if (dt != null && dt.HasValue)
                {
                    return ConvertToUnixTime(dt.Value);
                }
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Reads Unix seconds from a database cell; null, DBNull, 0, negative values, non-numeric
        /// text, or a value beyond the int range all give null.
        /// </summary>
        public static DateTime? FilterDataRowDate(object dtObject)
        {
            try
            {
                if (dtObject != null)
                {
                    int timeStamp = Convert.ToInt32(dtObject);
                    if (timeStamp > 0)
                    {
                        return FromUnixDTstamp(timeStamp);
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Get Free TcpPort in Device
        /// </summary>
        /// <returns></returns>
        public static int GetFreeTcpPort()
        {
            // Port 0 lets the system pick an unused port, read back from the bound endpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped before returning, so the port is only known to have been
            // free at that moment.
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Deletes a file if it exists.
        /// </summary>
        /// <param name="filePath">Full path to the file to delete (non-empty).</param>
        /// <returns>
        /// true  -> file existed and was deleted
        /// false -> file did not exist (nothing deleted) OR an exception was swallowed
        /// </returns>
        public static bool RemoveFileIfExists(string filePath)
        {
            bool isFileRemoved = false;

            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                    isFileRemoved = true;
                }
                else
                {
                    isFileRemoved = false;
                }
            }
            catch (System.Exception)
            {
                isFileRemoved = false;
            }

            return isFileRemoved;
        }

        public static void ClearTmpFolder()
        {
            try
            {
                // Both folders share one try, so if deleting the first fails the second is not
                // attempted.
                if (Directory.Exists(AppInfo.AppDataTempDirPath))
                {
                    // The true argument removes the folder with all its files and subfolders.
                    Directory.Delete(AppInfo.AppDataTempDirPath, true);
                }
                if (Directory.Exists(AppInfo.Necessaryhiddenfiles))
                {
                    Directory.Delete(AppInfo.Necessaryhiddenfiles, true);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Reads the duration with NAudio for .mp3 and .wav only; other extensions, a null path or
        /// an unreadable file give TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetAudioFileDuration(string filePath)
        {
            try
            {
                // Lower-casing lets ".MP3" and ".Wav" reach the matching case.
                string ext = Path.GetExtension(filePath).ToLowerInvariant();
                switch (ext)
                {
                    case ".mp3":
                        // Each reader is disposed on return, releasing the file.
                        using (var reader = new Mp3FileReader(filePath))
                        {
                            return reader.TotalTime;
                        }
                    case ".wav":
                        using (var reader = new WaveFileReader(filePath))
                        {
                            return reader.TotalTime;
                        }
                    default:
                        return TimeSpan.Zero;
                }
            }
            catch (Exception)
            {
                return TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Examples: "demo" becomes "demo.mp3", "take.WAV" stays as is, and "take.1" becomes
        /// "take.1.mp3"; the check ignores case.
        /// </summary>
        public static string EnsureMp3Extension(string path)
        {
            const string mp3 = ".mp3";

            // Extension of the given path
            string actualExtension = System.IO.Path.GetExtension(path);

            // Known music formats
            var musicExtensions = new[] { ".mp3", ".wav", ".aac", ".flac", ".ogg", ".wma", ".m4a" };

            // If file is already any music format → return unchanged
            if (Array.Exists(musicExtensions, ext => string.Equals(ext, actualExtension, StringComparison.OrdinalIgnoreCase)))
            {
                return path;
            }

            // Otherwise add .mp3
            return path + mp3;
        }

        public static void RestartApp()
        {
            try
            {
                // Close current instance
                Application.Current.Shutdown();

                // Restart the application
                string exePath = Application.ResourceAssembly.Location;
                // When the assembly has no file location, no new instance is started and the app
                // just closes.
                if (!string.IsNullOrEmpty(exePath))
                {
                    Process.Start(exePath);
                }
            }
            catch (Exception) { }
        }
        public static void CloseApp()
        {
            try
            {
                // Close current instance
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception) { }
        }
    }
}
