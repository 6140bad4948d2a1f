// Stand-in for Dropbox.Api's DropboxClient and DropboxOAuth2Helper (package not served). Every call
// works on the local folder of LocalServer. Sign-in is a plain stand-in: the authorize address goes
// straight back to the redirect address with a code, and any code or token is accepted.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dropbox.Api
{
    public enum OAuthResponseType { Code, Token }

    public enum TokenAccessType { Legacy, Online, Offline }

    public class OAuth2Response
    {
        public string AccessToken { get; internal set; }
        public string RefreshToken { get; internal set; }
        public string Uid { get; internal set; }
    }

    internal class Account
    {
        public string Uid { get; set; }
        public string Email { get; set; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri = null, string state = null, TokenAccessType tokenAccessType = TokenAccessType.Legacy)
        {
            return new Uri(redirectUri + "?code=" + Guid.NewGuid().ToString("N") + "&state=" + Uri.EscapeDataString(state ?? ""));
        }

        public static Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string appSecret = null, string redirectUri = null)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new DropboxException("invalid_grant");
            }
            Account account = LocalServer.ReadJson<Account>("account.json");
            if (string.IsNullOrEmpty(account.Uid))
            {
                account = new Account { Uid = Guid.NewGuid().ToString("N"), Email = Environment.UserName + "@localhost" };
                LocalServer.WriteJson("account.json", account);
            }
            return Task.FromResult(new OAuth2Response { AccessToken = Guid.NewGuid().ToString("N"), RefreshToken = Guid.NewGuid().ToString("N"), Uid = account.Uid });
        }
    }

    public class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2RefreshToken, string appKey, string appSecret)
        {
            if (string.IsNullOrEmpty(oauth2RefreshToken))
            {
                throw new ArgumentNullException(nameof(oauth2RefreshToken));
            }
        }

        public Files.FilesUserRoutes Files { get; } = new Files.FilesUserRoutes();

        public Users.UsersUserRoutes Users { get; } = new Users.UsersUserRoutes();

        public Sharing.SharingUserRoutes Sharing { get; } = new Sharing.SharingUserRoutes();

        public Task<bool> RefreshAccessToken(string[] scopeList)
        {
            return Task.FromResult(true);
        }

        public void Dispose()
        {
        }
    }
}

namespace Dropbox.Api.Users
{
    public class FullAccount
    {
        public string Email { get; internal set; }
    }

    public class SpaceUsage
    {
        public ulong Used { get; internal set; }
    }

    public class UsersUserRoutes
    {
        public Task<FullAccount> GetCurrentAccountAsync()
        {
            var account = LocalServer.ReadJson<Account>("account.json");
            return Task.FromResult(new FullAccount { Email = account.Email ?? Environment.UserName + "@localhost" });
        }

        public Task<SpaceUsage> GetSpaceUsageAsync()
        {
            return Task.FromResult(new SpaceUsage { Used = (ulong)LocalServer.UsedBytes() });
        }
    }
}
