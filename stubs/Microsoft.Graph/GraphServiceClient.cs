// Stand-in for Microsoft.Graph 4's GraphServiceClient and the request builders the OneDrive code
// calls (package not usable here). OneDrive is played by a local folder named by the environment
// variable MUSICAPP_ONEDRIVE_ROOT (default: "OneDrive stand-in" under the local application data
// folder): files/ holds the drive, permissions.json the sharing. Each request first asks the
// client's authentication provider for its header, as the real client does. Item ids are "root"
// or a hash of the lower-case path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
            Drive = new DriveRequestBuilder(this);
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public DriveRequestBuilder Drive { get; }

        internal Task AuthenticateAsync()
        {
            return AuthenticationProvider.AuthenticateRequestAsync(new HttpRequestMessage());
        }
    }

    public class DriveRequestBuilder
    {
        private readonly GraphServiceClient _Client;

        internal DriveRequestBuilder(GraphServiceClient client)
        {
            _Client = client;
        }

        public DriveItemsCollection Items => new DriveItemsCollection(_Client);

        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(_Client, () => LocalDrive.FilesRoot);
    }

    public class DriveItemsCollection
    {
        private readonly GraphServiceClient _Client;

        internal DriveItemsCollection(GraphServiceClient client)
        {
            _Client = client;
        }

        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(_Client, () => LocalDrive.ById(id));
    }

    public class DriveItemRequestBuilder
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal DriveItemRequestBuilder(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            return new DriveItemRequestBuilder(_Client, () => Path.Combine(_Local(), Uri.UnescapeDataString(path).TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
        }

        public DriveItemRequest Request() => new DriveItemRequest(_Client, _Local);

        public ChildrenRequestBuilder Children => new ChildrenRequestBuilder(_Client, _Local);

        public ContentRequestBuilder Content => new ContentRequestBuilder(_Client, _Local);

        public PermissionsRequestBuilder Permissions => new PermissionsRequestBuilder(_Client, _Local);

        public PermissionRequestBuilder CreateLink(string type, string scope)
        {
            return new PermissionRequestBuilder(_Client, async () =>
            {
                string id = LocalDrive.ItemOf(_Local(), false).Id;
                var all = LocalDrive.ReadPermissions();
                Permission link = all.ContainsKey(id) ? all[id].FirstOrDefault(p => p.Link != null) : null;
                if (link == null)
                {
                    link = new Permission { Id = Guid.NewGuid().ToString("N"), Roles = new[] { type == "edit" ? "write" : "read" }, Link = new SharingLink { WebUrl = new Uri(_Local()).AbsoluteUri } };
                    LocalDrive.AddPermissions(id, new[] { link });
                }
                return await Task.FromResult(new List<Permission> { link });
            });
        }

        public PermissionRequestBuilder Invite(IEnumerable<DriveRecipient> recipients, bool? requireSignIn = null, IEnumerable<string> roles = null, bool? sendInvitation = null, string message = null)
        {
            return new PermissionRequestBuilder(_Client, () =>
            {
                string id = LocalDrive.ItemOf(_Local(), false).Id;
                var granted = recipients.Select(r => new Permission { Id = Guid.NewGuid().ToString("N"), Roles = roles, Invitation = new SharingInvitation { Email = r.Email } }).ToList();
                LocalDrive.AddPermissions(id, granted);
                return Task.FromResult(granted);
            });
        }
    }

    public class DriveItemRequest
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;
        private bool _ExpandChildren;

        internal DriveItemRequest(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public DriveItemRequest Expand(string value)
        {
            _ExpandChildren = value.Contains("children");
            return this;
        }

        public async Task<DriveItem> GetAsync()
        {
            await _Client.AuthenticateAsync();
            return LocalDrive.ItemOf(_Local(), _ExpandChildren);
        }

        public async Task DeleteAsync()
        {
            await _Client.AuthenticateAsync();
            string local = _Local();
            LocalDrive.ItemOf(local, false);
            if (Directory.Exists(local))
            {
                Directory.Delete(local, true);
            }
            else
            {
                System.IO.File.Delete(local);
            }
        }

        public async Task<DriveItem> UpdateAsync(DriveItem item)
        {
            await _Client.AuthenticateAsync();
            string local = _Local();
            LocalDrive.ItemOf(local, false);
            string target = Path.Combine(Path.GetDirectoryName(local), item.Name);
            if (Directory.Exists(target) || System.IO.File.Exists(target))
            {
                throw new ServiceException("nameAlreadyExists");
            }
            if (Directory.Exists(local))
            {
                Directory.Move(local, target);
            }
            else
            {
                System.IO.File.Move(local, target);
            }
            return LocalDrive.ItemOf(target, false);
        }
    }

    public class ChildrenRequestBuilder
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal ChildrenRequestBuilder(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public ChildrenRequest Request() => new ChildrenRequest(_Client, _Local);
    }

    public class ChildrenRequest
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal ChildrenRequest(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public async Task<IDriveItemChildrenCollectionPage> GetAsync()
        {
            await _Client.AuthenticateAsync();
            return LocalDrive.ItemOf(_Local(), true).Children;
        }

        public async Task<DriveItem> AddAsync(DriveItem item)
        {
            await _Client.AuthenticateAsync();
            string target = Path.Combine(_Local(), item.Name);
            if (Directory.Exists(target) || System.IO.File.Exists(target))
            {
                throw new ServiceException("nameAlreadyExists");
            }
            Directory.CreateDirectory(target);
            return LocalDrive.ItemOf(target, false);
        }
    }

    public class ContentRequestBuilder
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal ContentRequestBuilder(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public ContentRequest Request() => new ContentRequest(_Client, _Local);
    }

    public class ContentRequest
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal ContentRequest(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public async Task<Stream> GetAsync()
        {
            await _Client.AuthenticateAsync();
            string local = _Local();
            if (!System.IO.File.Exists(local))
            {
                throw new ServiceException("itemNotFound");
            }
            return System.IO.File.OpenRead(local);
        }

        public async Task<T> PutAsync<T>(Stream content) where T : DriveItem
        {
            await _Client.AuthenticateAsync();
            string local = _Local();
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (FileStream file = System.IO.File.Create(local))
            {
                await content.CopyToAsync(file);
            }
            return (T)LocalDrive.ItemOf(local, false);
        }
    }

    public class PermissionsRequestBuilder
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<string> _Local;

        internal PermissionsRequestBuilder(GraphServiceClient client, Func<string> local)
        {
            _Client = client;
            _Local = local;
        }

        public PermissionRequestBuilder Request()
        {
            return new PermissionRequestBuilder(_Client, () =>
            {
                var all = LocalDrive.ReadPermissions();
                string id = LocalDrive.ItemOf(_Local(), false).Id;
                return Task.FromResult(all.ContainsKey(id) ? all[id] : new List<Permission>());
            });
        }

        public PermissionRequestBuilder this[string permissionId] => new PermissionRequestBuilder(_Client, () =>
        {
            var all = LocalDrive.ReadPermissions();
            string id = LocalDrive.ItemOf(_Local(), false).Id;
            if (!all.ContainsKey(id) || all[id].RemoveAll(p => p.Id == permissionId) == 0)
            {
                throw new ServiceException("itemNotFound");
            }
            LocalDrive.WritePermissions(all);
            return Task.FromResult(new List<Permission>());
        });
    }

    /// <summary>One request on permissions: GetAsync lists, PostAsync creates, DeleteAsync removes.</summary>
    public class PermissionRequestBuilder
    {
        private readonly GraphServiceClient _Client;
        private readonly Func<Task<List<Permission>>> _Run;

        internal PermissionRequestBuilder(GraphServiceClient client, Func<Task<List<Permission>>> run)
        {
            _Client = client;
            _Run = run;
        }

        public PermissionRequestBuilder Request() => this;

        public async Task<List<Permission>> GetAsync()
        {
            await _Client.AuthenticateAsync();
            return await _Run();
        }

        public async Task<Permission> PostAsync()
        {
            await _Client.AuthenticateAsync();
            return (await _Run()).FirstOrDefault();
        }

        public async Task DeleteAsync()
        {
            await _Client.AuthenticateAsync();
            await _Run();
        }
    }

    internal static class LocalDrive
    {
        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MUSICAPP_ONEDRIVE_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneDrive stand-in");
                }
                return root;
            }
        }

        internal static string FilesRoot
        {
            get
            {
                string files = Path.Combine(Root, "files");
                Directory.CreateDirectory(files);
                return files;
            }
        }

        private static string Relative(string local) => local.Substring(FilesRoot.Length).Replace(Path.DirectorySeparatorChar, '/');

        private static string IdOf(string local)
        {
            string relative = Relative(local);
            if (relative.Length == 0)
            {
                return "root";
            }
            using (var sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(relative.ToLowerInvariant())), 0, 8).Replace("-", "");
            }
        }

        internal static string ById(string id)
        {
            if (id == "root")
            {
                return FilesRoot;
            }
            return Directory.EnumerateFileSystemEntries(FilesRoot, "*", SearchOption.AllDirectories).FirstOrDefault(p => IdOf(p) == id)
                ?? throw new ServiceException("itemNotFound");
        }

        internal static DriveItem ItemOf(string local, bool withChildren)
        {
            bool isFolder = Directory.Exists(local);
            if (!isFolder && !System.IO.File.Exists(local))
            {
                throw new ServiceException("itemNotFound");
            }
            string relative = Relative(local);
            var item = new DriveItem
            {
                Id = IdOf(local),
                Name = relative.Length == 0 ? "root" : Path.GetFileName(local),
                LastModifiedDateTime = isFolder ? Directory.GetLastWriteTimeUtc(local) : System.IO.File.GetLastWriteTimeUtc(local),
                ParentReference = relative.Length == 0 ? null : new ItemReference { Path = "/drive/root:" + relative.Substring(0, relative.LastIndexOf('/')) }
            };
            if (isFolder)
            {
                item.Folder = new Folder { ChildCount = Directory.EnumerateFileSystemEntries(local).Count() };
                item.Size = Directory.EnumerateFiles(local, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                if (withChildren)
                {
                    item.Children = new DriveItemChildrenCollectionPage(Directory.EnumerateFileSystemEntries(local).OrderBy(p => p).Select(p => ItemOf(p, false)));
                }
            }
            else
            {
                item.File = new File { MimeType = "application/octet-stream" };
                item.Size = new FileInfo(local).Length;
            }
            return item;
        }

        internal static Dictionary<string, List<Permission>> ReadPermissions()
        {
            string file = Path.Combine(Root, "permissions.json");
            return System.IO.File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<Permission>>>(System.IO.File.ReadAllText(file))
                : new Dictionary<string, List<Permission>>();
        }

        internal static void WritePermissions(Dictionary<string, List<Permission>> all)
        {
            System.IO.File.WriteAllText(Path.Combine(Root, "permissions.json"), JsonConvert.SerializeObject(all));
        }

        internal static void AddPermissions(string id, IEnumerable<Permission> permissions)
        {
            var all = ReadPermissions();
            if (!all.ContainsKey(id))
            {
                all[id] = new List<Permission>();
            }
            all[id].AddRange(permissions);
            WritePermissions(all);
        }
    }
}
