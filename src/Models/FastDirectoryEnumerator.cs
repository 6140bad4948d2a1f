using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MusicApp.Models
{
    /// <summary>
    /// Lists the files under a folder as FileData, lazily, through Directory.EnumerateFiles.
    /// </summary>
    public static class FastDirectoryEnumerator
    {
        public static IEnumerable<FileData> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption).Select(file => new FileData(file));
        }
    }
}
