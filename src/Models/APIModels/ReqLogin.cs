/*
 * Carries login credentials plus the signing-in device's name, id and numeric type.
 */
namespace MusicApp.Models.APIModels
{
    public class ReqLogin
    {
        public string UserEmail { get; set; }
        public string Password { get; set; }
        public string deviceName { get; set; }
        public string deviceId { get; set; }
        public int deviceType { get; set; }
    }
}
