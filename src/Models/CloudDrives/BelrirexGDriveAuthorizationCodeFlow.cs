using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Requests;

namespace MusicApp.Models.CloudDrives
{
    public class BelrirexGDriveAuthorizationCodeFlow : GoogleAuthorizationCodeFlow
    {
        public BelrirexGDriveAuthorizationCodeFlow(Initializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// The redirectUri passed in by the receiver is used, so the authorization request and the
        /// token exchange share the same redirect.
        /// </summary>
        public override AuthorizationCodeRequestUrl CreateAuthorizationCodeRequest(string redirectUri)
        {
             return base.CreateAuthorizationCodeRequest(redirectUri);
        }
    }
}
