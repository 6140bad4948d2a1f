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
        /// The redirectUri passed in by the receiver is ignored, and the broker's fixed RedirectUri
        /// is used every time.
        /// </summary>
        public override AuthorizationCodeRequestUrl CreateAuthorizationCodeRequest(string redirectUri)
        {
             return base.CreateAuthorizationCodeRequest(BelrirexGDriveAuthorizationBroker.RedirectUri);
        }
    }
}
