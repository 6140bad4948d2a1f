// Stand-in for the Microsoft.Graph 4 model types the OneDrive code uses (package not usable here):
// drive items, permissions, the children page and the authentication provider.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _Authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequestAsyncDelegate)
        {
            _Authenticate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return _Authenticate(request);
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }

    public class Folder
    {
        public int? ChildCount { get; set; }
    }

    public class File
    {
        public string MimeType { get; set; }
    }

    public class ItemReference
    {
        public string Path { get; set; }
    }

    public class DriveItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long? Size { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public Folder Folder { get; set; }
        public File File { get; set; }
        public ItemReference ParentReference { get; set; }
        public IDriveItemChildrenCollectionPage Children { get; set; }
    }

    public interface IDriveItemChildrenCollectionPage : IList<DriveItem>
    {
        IList<DriveItem> CurrentPage { get; }
    }

    public class DriveItemChildrenCollectionPage : List<DriveItem>, IDriveItemChildrenCollectionPage
    {
        public DriveItemChildrenCollectionPage(IEnumerable<DriveItem> items) : base(items) { }

        public IList<DriveItem> CurrentPage => this;
    }

    public class DriveRecipient
    {
        public string Email { get; set; }
    }

    public class SharingLink
    {
        public string WebUrl { get; set; }
    }

    public class SharingInvitation
    {
        public string Email { get; set; }
    }

    public class Permission
    {
        public string Id { get; set; }
        public IEnumerable<string> Roles { get; set; }
        public SharingLink Link { get; set; }
        public SharingInvitation Invitation { get; set; }
    }
}
