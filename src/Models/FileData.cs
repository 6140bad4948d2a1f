namespace MusicApp.Models
{
    /// <summary>
    /// One file found by FastDirectoryEnumerator, or a path given for scanning as it is.
    /// </summary>
    public class FileData
    {
        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Path { get; }

        public FileData(string path)
        {
            Path = path;
        }
    }
}
