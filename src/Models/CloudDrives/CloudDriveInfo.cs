/*
 * Describes one connected cloud drive: its name and type, the account email, and total and used
 * space, either of which may be null.
 */
namespace MusicApp.Models.CloudDrives
{
    public class CloudDriveInfo
    {
        public string DriveName { get; set; }

        public string CloudDriveUserEmail { get; set; }

        public long? TotalSpace { get; set; }

        public long? UsedSpace { get; set; }

        public CloudDriveOptions CloudDriveOptions { get; set; }
    }
}
