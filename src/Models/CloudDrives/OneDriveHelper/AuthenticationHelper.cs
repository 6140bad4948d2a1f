using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MusicApp.Models.CloudDrives.OneDriveHelper
{
    /// <summary>
    /// Signs the OneDrive Graph client in with a Microsoft account through MSAL: silently from the
    /// token cache when it can, otherwise with the interactive sign-in.
    /// </summary>
    public static class AuthenticationHelper
    {
        private static readonly string[] Scopes = { "Files.ReadWrite.All", "User.Read" };
        private static IPublicClientApplication _IdentityClientApp;
        private static GraphServiceClient _GraphClient;

        private static IPublicClientApplication IdentityClientApp
        {
            get
            {
                if (_IdentityClientApp == null)
                {
                    _IdentityClientApp = PublicClientApplicationBuilder.Create(OneDriveBase.MsaClientId)
                        .WithRedirectUri(OneDriveBase.MsaReturnUrl)
                        .Build();
                }
                return _IdentityClientApp;
            }
        }

        public static GraphServiceClient GetAuthenticatedClient()
        {
            if (_GraphClient == null)
            {
                _GraphClient = new GraphServiceClient(new DelegateAuthenticationProvider(async request =>
                {
                    string token = await GetTokenForUserAsync();
                    request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
                }));
            }
            return _GraphClient;
        }

        private static async Task<string> GetTokenForUserAsync()
        {
            var account = (await IdentityClientApp.GetAccountsAsync()).FirstOrDefault();
            AuthenticationResult result;
            try
            {
                result = await IdentityClientApp.AcquireTokenSilent(Scopes, account).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                result = await IdentityClientApp.AcquireTokenInteractive(Scopes).ExecuteAsync();
            }
            return result.AccessToken;
        }

        /// <summary>Removes the cached accounts and drops the client, so the next use signs in again.</summary>
        public static void SignOut()
        {
            foreach (var account in IdentityClientApp.GetAccountsAsync().Result)
            {
                IdentityClientApp.RemoveAsync(account).Wait();
            }
            _GraphClient = null;
        }
    }
}
