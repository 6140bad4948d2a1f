// Stand-in for the Dropbox server behind the Dropbox.Api package (not served): a local folder plays
// the account. The folder is named by the environment variable MUSICAPP_DROPBOX_ROOT (default:
// "Dropbox stand-in" under the local application data folder). Inside it, files/ holds the drive,
// account.json the signed-in account and sharing.json the shared links and members.
// Paths are matched without regard to case, as Dropbox does; ids are "id:" and a hash of the
// lower-case path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Dropbox.Api
{
    public class DropboxException : Exception
    {
        public DropboxException(string message) : base(message) { }
    }

    internal class SharingRecord
    {
        public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, List<string>> Members { get; set; } = new Dictionary<string, List<string>>();
    }

    internal static class LocalServer
    {
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MUSICAPP_DROPBOX_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dropbox stand-in");
                }
                Directory.CreateDirectory(Path.Combine(root, "files"));
                return root;
            }
        }

        private static string FilesRoot => Path.Combine(Root, "files");

        internal static string IdOf(string pathLower)
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(pathLower));
                return "id:" + BitConverter.ToString(hash, 0, 10).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Local path of a Dropbox path ("", "/a/b") or id; a missing last part keeps its given name.</summary>
        internal static string Resolve(string path)
        {
            if (path != null && path.StartsWith("id:"))
            {
                string found = Directory.EnumerateFileSystemEntries(FilesRoot, "*", SearchOption.AllDirectories)
                    .FirstOrDefault(p => IdOf(PathLowerOf(p)) == path);
                if (found == null)
                {
                    throw new DropboxException("path/not_found/");
                }
                return found;
            }
            string current = FilesRoot;
            foreach (string part in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string match = Directory.Exists(current)
                    ? Directory.EnumerateFileSystemEntries(current).FirstOrDefault(p => string.Equals(Path.GetFileName(p), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                current = match ?? Path.Combine(current, part);
            }
            return current;
        }

        internal static string PathLowerOf(string local)
        {
            string relative = local.Substring(FilesRoot.Length).Replace(Path.DirectorySeparatorChar, '/');
            return relative.ToLowerInvariant();
        }

        internal static Files.Metadata MetadataOf(string local)
        {
            string pathLower = PathLowerOf(local);
            if (Directory.Exists(local))
            {
                return new Files.FolderMetadata { Name = Path.GetFileName(local), PathLower = pathLower, Id = IdOf(pathLower) };
            }
            if (File.Exists(local))
            {
                var info = new FileInfo(local);
                return new Files.FileMetadata { Name = info.Name, PathLower = pathLower, Id = IdOf(pathLower), Size = (ulong)info.Length, ServerModified = info.LastWriteTimeUtc };
            }
            throw new DropboxException("path/not_found/");
        }

        internal static long UsedBytes()
        {
            return Directory.EnumerateFiles(FilesRoot, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        internal static T ReadJson<T>(string name) where T : new()
        {
            string file = Path.Combine(Root, name);
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : new T();
        }

        internal static void WriteJson(string name, object value)
        {
            File.WriteAllText(Path.Combine(Root, name), JsonConvert.SerializeObject(value));
        }
    }
}
