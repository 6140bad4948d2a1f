/*
 * Shapes requests and records for song sharing. ReqSongShareHistory holds one share: the sender, a
 * single recipient string and a recipient list, the song's details, a drive link, a status and two
 * integer times. ReqShareHistory asks for a user's history, and ReqSongUnshare undoes one share by
 * its code. The two ...ShareHistory classes wrap an existing song or song version, copying its
 * properties into a new object that adds a drive link and a drive type.
 */
using System.Collections.Generic;

namespace MusicApp.Models.APIModels
{
    public class ReqSongShareHistory
    {
        public string CloudFileShareId { get; set; }
        public string Email { get; set; }
        public string SharingCode { get; set; }
        public string SharedToEmail { get; set; }
        public List<string> ShredToEmails { get; set; }
        public string SharedCloudUserEmail { get; set; }
        public string ShareComments { get; set; }
        public string Notes { get; set; }
        public string RevisionNotes { get; set; }
        public string SongName { get; set; }
        public string GenreName { get; set; }
        public string SongDetails { get; set; }
        public string DriveShareURL { get; set; }
        public int ShareStatus { get; set; }
        public string CloudDriveUserEmail { get; set; }
        /// <summary>
        /// Both times are plain ints rather than DateTime values.
        /// </summary>
        public int SharedOnDT { get; set; }
        public int ExpiredOnDT { get; set; }
        public string SharedToName { get; set; }
    }
    public class sharedEmail
    {
        public string Emails { get; set; }
    }
    /// <summary>
    /// Built from an existing MusicFileData by assigning its properties one by one; DriveShareURL
    /// and DriveType start as null and 0 because the constructor leaves them unset.
    /// </summary>
    public class SongDetailsShareHistory : Models.MusicFileData
    { 
        public string DriveShareURL { get; set; }
        public int DriveType { get; set; }
        /// <summary>
        /// A property added to MusicFileData is not carried over unless it is also assigned here,
        /// and a null song throws NullReferenceException on the first read.
        /// </summary>
        public SongDetailsShareHistory(Models.MusicFileData song)
        {
            SongId = song.SongId;
            FileName = song.FileName;
            IsChecked = song.IsChecked;
            IsEnabled = song.IsEnabled;
            IsSelectionMode = song.IsSelectionMode;
            FilePath = song.FilePath;
            CloudFileId = song.CloudFileId;
            SongLengthInSec = song.SongLengthInSec;
            DateImported = song.DateImported;
            DateRecorded = song.DateRecorded;
            LastEdited = song.LastEdited;
            Status = song.Status;
            Artist = song.Artist;
            MetaYear = song.MetaYear;
            Lyrics = song.Lyrics;
            AssociatedWithAlbum = song.AssociatedWithAlbum;
            Comments = song.Comments;
            ItemTypeStr = song.ItemTypeStr;
            UploadStatus = song.UploadStatus;
            Style = song.Style;
            Tempo = song.Tempo;
            Rating = song.Rating;
            CompletedStatus = song.CompletedStatus;
            RecordingStatus = song.RecordingStatus;
            CopyrightStatus = song.CopyrightStatus;
            RegisteredWithPro = song.RegisteredWithPro;
            IsPlaying = song.IsPlaying;
            HideTitle = song.HideTitle;
            LyricsTitle = song.LyricsTitle;
        }
    }
    /// <summary>
    /// Same copy pattern as SongDetailsShareHistory, for a song version identified by
    /// VersionSongId.
    /// </summary>
    public class SongVersionDetailsShareHistory : Models.VersionModel.VersionData
    {
        public string DriveShareURL { get; set; }
        public int DriveType { get; set; }
        /// <summary>
        /// Each VersionData property must be assigned here to appear on the share record.
        /// </summary>
        public SongVersionDetailsShareHistory(Models.VersionModel.VersionData song)
        {
            VersionSongId = song.VersionSongId;
            FileName = song.FileName;
            IsChecked = song.IsChecked;
            IsEnabled = song.IsEnabled;
            IsSelectionMode = song.IsSelectionMode;
            FilePath = song.FilePath;
            CloudFileId = song.CloudFileId;
            SongLengthInSec = song.SongLengthInSec;
            DateImported = song.DateImported;
            DateRecorded = song.DateRecorded;
            LastEdited = song.LastEdited;
            Status = song.Status;
            Artist = song.Artist;
            MetaYear = song.MetaYear;
            Lyrics = song.Lyrics;
            AssociatedWithAlbum = song.AssociatedWithAlbum;
            Comments = song.Comments;
            ItemTypeStr = song.ItemTypeStr;
            UploadStatus = song.UploadStatus;
            Style = song.Style;
            Tempo = song.Tempo;
            Rating = song.Rating;
            CompletedStatus = song.CompletedStatus;
            RecordingStatus = song.RecordingStatus;
            CopyrightStatus = song.CopyrightStatus;
            RegisteredWithPro = song.RegisteredWithPro;
            IsPlaying = song.IsPlaying;
            HideTitle = song.HideTitle;
            LyricsTitle = song.LyricsTitle;
        }
    }
    /// <summary>
    /// Request body naming the user whose share history is wanted.
    /// </summary>
    public class ReqShareHistory
    {
        public string Email { get; set; }
    }
    /// <summary>
    /// Identifies the share to undo by the owner's email and its sharing code.
    /// </summary>
    public class ReqSongUnshare
    {
        public string Email { get; set; }
        public string SongSharingCode { get; set; }
    }
}
