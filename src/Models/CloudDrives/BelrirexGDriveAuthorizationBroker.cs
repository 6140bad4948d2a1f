/*
 * Runs Google's installed-app OAuth sign-in for one user and set of scopes and returns the
 * resulting UserCredential. The public method wraps the client secrets in a flow initializer. The
 * private core adds the scopes and token storage, then hands the custom code flow and a local
 * server receiver to AuthorizationCodeInstalledApp, which drives the browser round trip and the
 * token exchange.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Util.Store;

using System;
using System.Collections.Generic;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Google sign-in whose authorization request carries the local server receiver's redirect,
    /// so the receiver gets the returned code and the token exchange uses the same redirect.
    /// </summary>
    public class BelrirexGDriveAuthorizationBroker : GoogleWebAuthorizationBroker
    {
        public const string RedirectUri = "https://www.app.example/auth/drivesuccess";

        /// <summary>
        /// Only the client secrets go into the initializer here, and everything else is filled in
        /// by the core method. ConfigureAwait(false) resumes without the caller's synchronization
        /// context.
        /// </summary>
        public static async Task<UserCredential> AuthorizeAsync(ClientSecrets clientSecrets,
            IEnumerable<string> scopes, string user, CancellationToken taskCancellationToken,
            IDataStore dataStore = null)
        {
            return await AuthorizeAsyncCore(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = clientSecrets
            }, scopes, user, taskCancellationToken, dataStore)
                .ConfigureAwait(false);
        }

        private static async Task<UserCredential> AuthorizeAsyncCore(
            GoogleAuthorizationCodeFlow.Initializer initializer, IEnumerable<string> scopes, string user,
            CancellationToken taskCancellationToken, IDataStore dataStore)
        {
            initializer.Scopes = scopes;
            // When no store is passed, tokens are saved as files under the broker's Folder
            // setting, so a later sign-in for the same user can reuse them.
            initializer.DataStore = dataStore ?? new FileDataStore(Folder);

            // AuthorizationCodeInstalledApp first looks for a stored token for the user. If there
            // is none, the local server receiver opens the browser and listens for the returned
            // code, and the flow exchanges that code for a token.
            return await new AuthorizationCodeInstalledApp(
                    new BelrirexGDriveAuthorizationCodeFlow(initializer),
                    new LocalServerCodeReceiver())
                .AuthorizeAsync(user, taskCancellationToken)
                .ConfigureAwait(false);
        }
    }
}
