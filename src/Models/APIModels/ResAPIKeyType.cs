/*
 * Response shapes for a license key type and for user details. Each outer object holds error and
 * msg plus one nested payload, and each payload also derives from ResAPI, so it carries its own
 * code, error, msg and data.
 */
using System;

namespace MusicApp.Models.APIModels
{
    public class ResAPIKeyType
    {
        public int error { get; set; }
        public string msg { get; set; }
        public returnKeytype DeviceList { get; set; }
    }
    public class returnKeytype : ResAPI
    {
        public int Keytype { get; set; }
        public string typeName { get; set; }
        public int TrialCount { get; set; }
        public DateTime? LicenseCreatedDate { get; set; }
    }
    public class userDetailsRes
    {
        public int error { get; set; }
        public string msg { get; set; }
        public userDetails userDetails { get; set; }
    }
    public class userDetails : ResAPI
    {
        public string userName { get; set; }
        public string userEmail { get; set; }
    }
}
