/*
 * Request body for license calls: IsValid requires non-empty MachineId, LicenseKey,
 * RegisteredEmail and AppName, ignoring deviceName and deviceType, and ToJsonString serializes the
 * object with Newtonsoft.
 */
using Newtonsoft.Json;
using System.Web.UI.WebControls;

namespace MusicApp.Models.Activation
{
    public class ReqLicense
    {
        public string MachineId { get; set; }
        public string LicenseKey { get; set; }
        public string RegisteredEmail { get; set; }
        public string AppName { get; set; }
        public string deviceName { get; set; }
        public int deviceType { get; set; }

        public bool IsValid()
        {
            return !(string.IsNullOrEmpty(MachineId) || string.IsNullOrEmpty(LicenseKey) ||
                     string.IsNullOrEmpty(RegisteredEmail) || string.IsNullOrEmpty(AppName));
        }

        public string ToJsonString()
        {
            // Under default settings, property names appear unchanged in the JSON.
            return JsonConvert.SerializeObject(this);
        }
    }
}
