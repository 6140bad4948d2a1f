/*
 * Carries the username, email and password for registration.
 */
namespace MusicApp.Models.APIModels
{
    public class ReqRegister
    {
        public string Username { get; set; }
        public string UserEmail { get; set; }
        public string Password { get; set; }
    }
}
