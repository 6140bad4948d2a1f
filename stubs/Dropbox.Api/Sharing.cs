// Stand-in for Dropbox.Api.Sharing (package not served): shared links and file members, kept in
// sharing.json beside the local drive of LocalServer. A shared link is the file's own address, and
// revoking it ends that sharing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dropbox.Api.Sharing
{
    public class SharedLinkMetadata
    {
        public string Url { get; internal set; }
    }

    public class ListSharedLinksResult
    {
        public IList<SharedLinkMetadata> Links { get; internal set; }
    }

    public class MemberSelector
    {
        public class Email : MemberSelector
        {
            public Email(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }
    }

    public class SharingUserRoutes
    {
        public Task<SharedLinkMetadata> CreateSharedLinkWithSettingsAsync(string path)
        {
            string local = LocalServer.Resolve(path);
            string id = ((Files.FileMetadata)LocalServer.MetadataOf(local)).Id;
            var record = LocalServer.ReadJson<SharingRecord>("sharing.json");
            if (!record.Links.ContainsKey(id))
            {
                record.Links[id] = new Uri(local).AbsoluteUri;
                LocalServer.WriteJson("sharing.json", record);
            }
            return Task.FromResult(new SharedLinkMetadata { Url = record.Links[id] });
        }

        public Task AddFileMemberAsync(string file, IEnumerable<MemberSelector> members)
        {
            string id = ((Files.FileMetadata)LocalServer.MetadataOf(LocalServer.Resolve(file))).Id;
            var record = LocalServer.ReadJson<SharingRecord>("sharing.json");
            if (!record.Members.ContainsKey(id))
            {
                record.Members[id] = new List<string>();
            }
            foreach (MemberSelector member in members)
            {
                string email = ((MemberSelector.Email)member).Value.ToLowerInvariant();
                if (!record.Members[id].Contains(email))
                {
                    record.Members[id].Add(email);
                }
            }
            LocalServer.WriteJson("sharing.json", record);
            return Task.CompletedTask;
        }

        public Task<ListSharedLinksResult> ListSharedLinksAsync(string path)
        {
            string id = ((Files.FileMetadata)LocalServer.MetadataOf(LocalServer.Resolve(path))).Id;
            var record = LocalServer.ReadJson<SharingRecord>("sharing.json");
            var links = new List<SharedLinkMetadata>();
            if (record.Links.ContainsKey(id))
            {
                links.Add(new SharedLinkMetadata { Url = record.Links[id] });
            }
            return Task.FromResult(new ListSharedLinksResult { Links = links });
        }

        public Task RevokeSharedLinkAsync(string url)
        {
            var record = LocalServer.ReadJson<SharingRecord>("sharing.json");
            string id = record.Links.FirstOrDefault(i => i.Value == url).Key;
            if (id == null)
            {
                throw new DropboxException("shared_link_not_found/");
            }
            record.Links.Remove(id);
            LocalServer.WriteJson("sharing.json", record);
            return Task.CompletedTask;
        }
    }
}
