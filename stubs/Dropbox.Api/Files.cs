// Stand-in for Dropbox.Api.Files (package not served): the metadata types and the file routes
// DropboxBase calls, done on the local folder of LocalServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    public abstract class Metadata
    {
        public string Name { get; internal set; }
        public string PathLower { get; internal set; }
        public bool IsFile => this is FileMetadata;
        public bool IsFolder => this is FolderMetadata;
        public bool IsDeleted => false;
        public FileMetadata AsFile => this as FileMetadata;
        public FolderMetadata AsFolder => this as FolderMetadata;
    }

    public class FileMetadata : Metadata
    {
        public string Id { get; internal set; }
        public ulong Size { get; internal set; }
        public DateTime ServerModified { get; internal set; }
    }

    public class FolderMetadata : Metadata
    {
        public string Id { get; internal set; }
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; internal set; }
        public string Cursor { get; internal set; }
        public bool HasMore { get; internal set; }
    }

    public class CreateFolderResult
    {
        public FolderMetadata Metadata { get; internal set; }
    }

    public class DeleteResult
    {
        public Metadata Metadata { get; internal set; }
    }

    public class RelocationResult
    {
        public Metadata Metadata { get; internal set; }
    }

    public class WriteMode
    {
        public class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class DownloadResponse : IDisposable
    {
        private readonly string _Local;

        internal DownloadResponse(string local)
        {
            _Local = local;
            Response = (FileMetadata)LocalServer.MetadataOf(local);
        }

        public FileMetadata Response { get; }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(_Local));
        }

        public void Dispose()
        {
        }
    }

    public class FilesUserRoutes
    {
        private const int PageSize = 100;

        public Task<ListFolderResult> ListFolderAsync(string path)
        {
            return Task.FromResult(Page(path, 0));
        }

        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            string[] parts = cursor.Split('\n');
            return Task.FromResult(Page(parts[0], int.Parse(parts[1])));
        }

        private static ListFolderResult Page(string path, int offset)
        {
            string local = LocalServer.Resolve(path);
            if (!Directory.Exists(local))
            {
                throw new DropboxException("path/not_found/");
            }
            var all = Directory.EnumerateFileSystemEntries(local).OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToList();
            return new ListFolderResult
            {
                Entries = all.Skip(offset).Take(PageSize).Select(LocalServer.MetadataOf).ToList(),
                Cursor = path + "\n" + (offset + PageSize),
                HasMore = all.Count > offset + PageSize
            };
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.FromResult(LocalServer.MetadataOf(LocalServer.Resolve(path)));
        }

        public Task<CreateFolderResult> CreateFolderV2Async(string path)
        {
            string local = LocalServer.Resolve(path);
            if (Directory.Exists(local) || File.Exists(local))
            {
                throw new DropboxException("path/conflict/folder/");
            }
            if (!Directory.Exists(Path.GetDirectoryName(local)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(local));
            }
            Directory.CreateDirectory(local);
            return Task.FromResult(new CreateFolderResult { Metadata = (FolderMetadata)LocalServer.MetadataOf(local) });
        }

        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, Stream body = null)
        {
            string local = LocalServer.Resolve(path);
            if (File.Exists(local) && !(mode is WriteMode.Overwrite))
            {
                throw new DropboxException("path/conflict/file/");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (FileStream file = File.Create(local))
            {
                await body.CopyToAsync(file);
            }
            return (FileMetadata)LocalServer.MetadataOf(local);
        }

        public Task<DownloadResponse> DownloadAsync(string path)
        {
            return Task.FromResult(new DownloadResponse(LocalServer.Resolve(path)));
        }

        public Task<DeleteResult> DeleteV2Async(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new DropboxException("path/malformed_path/");
            }
            string local = LocalServer.Resolve(path);
            Metadata metadata = LocalServer.MetadataOf(local);
            if (Directory.Exists(local))
            {
                Directory.Delete(local, true);
            }
            else
            {
                File.Delete(local);
            }
            return Task.FromResult(new DeleteResult { Metadata = metadata });
        }

        public Task<RelocationResult> MoveV2Async(string fromPath, string toPath)
        {
            string from = LocalServer.Resolve(fromPath);
            string to = LocalServer.Resolve(toPath);
            if (Directory.Exists(to) || File.Exists(to))
            {
                throw new DropboxException("to/conflict/");
            }
            if (Directory.Exists(from))
            {
                Directory.Move(from, to);
            }
            else
            {
                LocalServer.MetadataOf(from);
                File.Move(from, to);
            }
            return Task.FromResult(new RelocationResult { Metadata = LocalServer.MetadataOf(to) });
        }
    }
}
