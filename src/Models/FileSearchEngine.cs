/*
 * Counts files under a set of paths and scans folders or single files for supported audio on pool
 * threads, turning each match into a MusicFileData record streamed through an IProgress callback.
 * A caller-supplied cancellation token and pause event, kept for the engine's lifetime, gate the
 * scan: it blocks while the event is reset and stops once the token is cancelled. ScanFolderAll
 * expands folders through GetFiles, filters by lowercased extension, and builds records with
 * GetFileData, which reads tags and fills defaults. Errors are swallowed rather than thrown, so
 * failures show only as a 0 count, a scan that ends early, or a null record.
 */
using Microsoft.VisualBasic.Devices;
using MusicApp;
using MusicApp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MusicApp.Models
{
    public class FileSearchEngine
    {
        /// <summary>
        /// The caller owns this event; ScanFolderAll waits on it before each path and each file,
        /// while GetFileCount never does.
        /// </summary>
        private ManualResetEventSlim _PauseResetEvent;
        private CancellationToken _Cts;

        public FileSearchEngine(CancellationToken token, ManualResetEventSlim PauseResetEvent)
        {
            this._Cts = token;
            this._PauseResetEvent = PauseResetEvent;
        }

        /// <summary>
        /// Each existing directory adds every file GetFiles enumerates, and any other path counts
        /// as one whether or not it exists; e.g. folders of 3 and 5 files plus one file path give
        /// 9. Any exception, cancellation included, yields 0, so 0 cannot tell empty input from
        /// failure.
        /// </summary>
        public Task<int> GetFileCount(IList<string> pathList, string[] searchPatterns)
        {
            return Task.Run(() =>
           {
               try
               {
                   List<FileData> myfilesTemp = new List<FileData>();
                   foreach (var Path in pathList)
                   {
                       // Checked per input path only, so one large folder is enumerated completely
                       // before cancellation is noticed.
                       _Cts.ThrowIfCancellationRequested();

                       if (Directory.Exists(Path))
                       {
                           var files = GetFiles(Path, searchPatterns, SearchOption.AllDirectories);
                           if (files != null)
                               myfilesTemp.AddRange(files);
                       }
                       else
                       {
                           myfilesTemp.Add(new FileData(Path));
                       }
                   }

                   return myfilesTemp.Count;
               }
               catch (UnauthorizedAccessException) { }
               catch (PathTooLongException) { }
               catch (AggregateException) { }
               catch (OperationCanceledException) { }
               catch (Exception) { }
               return 0;
           });
        }

        /// <summary>
        /// Passing the token to Task.Run keeps the body from starting if it is already cancelled;
        /// inside, every exception is caught and the lambda's true or false is not exposed through
        /// the declared Task type.
        /// </summary>
        public Task ScanFolderAll(List<string> Paths, IProgress<MusicFileData> progress)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Entries must have the "*.ext" form to match, because the extension below is
                    // prefixed with "*".
                    var extList = LibUtility.GetAllSupportedAudioExtensions(false).ToArray();
                    foreach (var Path in Paths)
                    {
                        // Blocks while paused; cancellation ends the wait with
                        // OperationCanceledException, which the outer catch turns into a false
                        // result.
                        _PauseResetEvent.Wait(_Cts);

                        if (_Cts.IsCancellationRequested)
                        {
                            _Cts.ThrowIfCancellationRequested();
                        }

                        if (File.Exists(Path))
                        {
                            if (!Path.ToLower().Contains("$recycle.bin") && !Path.ToLower().Contains("system volume information"))
                            {
                                var finfo = Path;
                                // For "Song.MP3" this yields "*.mp3"; a path without an extension
                                // yields just "*".
                                string ext = "*" + System.IO.Path.GetExtension(finfo).ToLower();
                                if (extList.Any((i) => i.ToLower() == ext.ToLower()))
                                {
                                    var fileData = GetFileData(Path);
                                    // GetFileData returns null if the file vanished or reading
                                    // failed, and that null is reported as is.
                                    progress.Report(fileData);
                                }
                            }
                        }
                        else if (Directory.Exists(Path))
                        {
                            var files = GetFiles(Path, extList, SearchOption.AllDirectories);

                            if (files != null)
                            {
                                foreach (var item in files)
                                {
                                    // These checks sit outside the inner try so
                                    // OperationCanceledException reaches the outer catch; inside
                                    // it, cancellation would be swallowed like a per-file error
                                    // and the loop would go on.
                                    _PauseResetEvent.Wait(_Cts);

                                    if (_Cts.IsCancellationRequested)
                                    {
                                        _Cts.ThrowIfCancellationRequested();
                                    }

                                    try
                                    {
                                        var finfo = item.Path;
                                        string ext = "*" + System.IO.Path.GetExtension(finfo).ToLower();
                                        if (extList.Any((i) => i.ToLower() == ext.ToLower()))
                                        {
                                            var fileData = GetFileData(item.Path);
                                            progress.Report(fileData);

                                            Thread.Sleep(1);
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                }

                            }
                        }
                    }

                    return true;
                }
                catch (PathTooLongException) { }
                catch (UnauthorizedAccessException) { }
                catch (FileNotFoundException) { }
                catch (OperationCanceledException) { }
                catch (Exception) { }
                return false;
            }, _Cts);
        }

        /// <summary>
        /// Returns null when the path is not an existing file or any step throws, tag reading and
        /// year conversion included; tags supply title, artist, genre, year and comment, fixed
        /// defaults the rest.
        /// </summary>
        public MusicFileData GetFileData(string filePath)
        {
            MusicFileData fd = null;

            try
            {
                if (File.Exists(filePath))
                {
                    fd = new MusicFileData();

                    FileInfo fi = new FileInfo(filePath);
                    string fileName = fi.Name;
                    MusicFileTags mdata = Utility.GetSongMetadata(filePath);
                    if (mdata != null)
                    {
                        fd.FileName = mdata.Title;
                        fd.Artist = mdata.Artist;
                        fd.Style = mdata.Genre;
                        // Convert.ToInt16 maps "1999" to 1999, but text such as "1999/05" or a
                        // number above 32767 throws and the whole record becomes null.
                        fd.MetaYear = string.IsNullOrEmpty(mdata.Year) ? 0 : Convert.ToInt16(mdata.Year);
                        fd.Comments = mdata.Comment;
                    }
                    else
                    {
                        // With no tags, the title falls back to the file name without its
                        // extension.
                        fd.FileName = Path.GetFileNameWithoutExtension(fileName);
                    }
                    var genre = FilterSongGenre(fd.Style);
                    fd.Style = genre;
                    fd.SongFileType = Utility.GetSongFileType(fi.Extension);
                    fd.Rating = Utility.GetRatingIndex("Blank");
                    fd.FilePath = fi.FullName;
                    fd.Status = true;
                    fd.CopyrightStatus = Utility.GetCopyrightStatusIndex("No");
                    fd.DateImported = DateTime.Now;
                    // Formatting and reparsing in the current culture keeps only the date, so a
                    // file created at 14:35 records midnight of that day.
                    fd.DateRecorded = DateTime.Parse(fi.CreationTime.ToShortDateString());
                    fd.LastEdited = DateTime.Now;
                    fd.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                fd = null;
            }
            return fd;
        }

        /// <summary>
        /// Null, empty or at most two characters becomes "Blank": "EP" gives "Blank", while "Rock"
        /// stays "Rock".
        /// </summary>
        private string FilterSongGenre(string style)
        {
            string res = style;
            try
            {
                if (string.IsNullOrEmpty(res))
                {
                    res = "Blank";
                }
                else if (res.Length <= 2)
                {
                    res = "Blank";
                }

            }
            catch (Exception)
            {
            }
            return res;
        }

        private IEnumerable<FileData> GetFiles(string path, string[] searchPatterns, SearchOption searchOption)
        {
            try
            {
                return FastDirectoryEnumerator.EnumerateFiles(path, "*.*", SearchOption.AllDirectories);

            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
