using System.Windows;

namespace MusicApp.Models
{
    /// <summary>
    /// The song editor's tabs, numbered as its _SelectedTab (Versions = 5 has no entry of its own).
    /// </summary>
    public enum GetSongInformationTabs
    {
        SongInfo = 1,
        Waveform = 2,
        Lyrics = 3,
        Filepath = 4,
        SessionDetails = 6
    }

    /// <summary>
    /// Answers of the "save changes?" box, as the MessageBoxResult its Yes and No buttons close with.
    /// </summary>
    public enum ResultDialog : short
    {
        yes = (short)MessageBoxResult.Yes,
        no = (short)MessageBoxResult.No
    }

    /// <summary>
    /// The paid licence types (config.Licence_Type) that unlock versions, the lyrics editor and sessions.
    /// </summary>
    public enum LicenceTypes
    {
        Plus = 4,
        Pro = 5,
        Studio = 7
    }

    /// <summary>
    /// The same paid licence types as plain ints, compared directly with config.Licence_Type.
    /// </summary>
    public static class LicenceType
    {
        public const int Professional = 4;
        public const int Professional1Yr = 5;
        public const int FullVersion_Lifetime = 7;
    }
}
