/*
 * Common API response envelope of code, error, message and untyped data; login and registration
 * responses add user id, name and token.
 */
namespace MusicApp.Models.APIModels
{
    public class ResAPI
    {
        public int code { get; set; }
        public int error { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
    }

    public class ResLoginRegister : ResAPI
    {
        public string userId { get; set; }
        public string userFullName { get; set; }
        public string token { get; set; }
    }
}
