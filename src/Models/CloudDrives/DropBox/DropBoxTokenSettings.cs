/*
 * Holds a Dropbox access token, refresh token and user id.
 */
namespace MusicApp.Models.CloudDrives.DropBox
{
    class DropBoxTokenSettings
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Uid { get; set; }
    }
}
