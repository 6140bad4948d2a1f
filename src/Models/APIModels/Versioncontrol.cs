/*
 * Models the version check: InputVersioncontrol sends a device type and version string, and
 * Versioncontrol returns the versioncheak flag with a stored version record holding per-platform
 * download links, a message, a description, an active flag and a creation time.
 */
using System;

namespace MusicApp.Models.APIModels
{
    public class Versioncontrol : ResAPI
    {
        public existingversion deviceList { get; set; }
        public bool versioncheak { get; set; }
    }
    public class InputVersioncontrol : ResAPI
    {
        public int DeviceType { get; set; }
        public string Version { get; set; }
    }
    public class existingversion
    {
        public int versioncontrolId { get; set; }
        public int deviceType { get; set; }
        public string version { get; set; }
        public string message { get; set; }
        public string winLink { get; set; }
        public string macLink { get; set; }
        public string androidLink { get; set; }
        public string iosLink { get; set; }
        public bool isActive { get; set; }
        public DateTime versionCreatedDt { get; set; }
        public string versionDesc { get; set; }
    }
}
