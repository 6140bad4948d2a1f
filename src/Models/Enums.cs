namespace MusicApp.Models
{
    /// <summary>
    /// The sections MainWindow shows in AppFrameMain.
    /// </summary>
    public enum NavOptions
    {
        HomeView,
        SongsView,
        AlbumView,
        CloudView,
        SettingsView
    }

    /// <summary>
    /// The tabs of SettingsView.
    /// </summary>
    public enum SettingsNavOptions
    {
        GeneralAppSettings,
        FavoriteFolderSettings,
        GenreSettings,
        UpdateSettings,
        DbBackupSettings
    }

    /// <summary>
    /// The song list layouts. TilesView is first, as an unset view shows tiles.
    /// </summary>
    public enum SongViewOptions
    {
        TilesView,
        LyricsView,
        TableView,
        pitchesView
    }

    /// <summary>
    /// The numbers are the values stored in tbl_Settings.ConnectedCloudDrive.
    /// </summary>
    public enum CloudDriveOptions
    {
        None = 0,
        GoogleDrive = 1,
        DropBox = 2,
        OneDrive = 3
    }

    public enum SongFileTypeOptions
    {
        MP3,
        WAV,
        M4A,
        MP4
    }

    public enum AutoSyncStateOptions
    {
        Initializing,
        Ideal,
        Syncing,
        SyncCompleted,
        NotSynced,
        FailedOrAttentionRequired
    }

    public enum DefaultValueConverterEnum
    {
        SongTitle,
        LyricsTitle,
        Lyrics,
        Comments,
        DateTime
    }

    public enum ConverterEnum
    {
        Style,
        Tempo,
        Rating,
        SongLengthToTime,
        CompletedStatus,
        RecordStatus,
        Copyrightstatus,
        RegisterdwithPro,
        songResponse,
        songFollowupDetails,
        otherDetails,
        sessionProDetails,
        signedOneStopDetails
    }
}
