using System.Collections.Generic;
using System.Linq;
using MiniExcelLibs;

namespace MusicApp.Models
{
    /// <summary>
    /// Writes the songs found by a scan to AppInfo.Outputexcelfile, one row per song.
    /// </summary>
    public class SaveToExcel
    {
        /// <summary>
        /// Replaces the spreadsheet with the given songs. Returns false if it could not be written.
        /// </summary>
        public bool SavenewToExcel(List<MusicFileData> songs)
        {
            try
            {
                var rows = songs.Select(song => new Dictionary<string, object>
                {
                    { "Title", song.FileName },
                    { "FilePath", song.FilePath },
                    { "Artist", song.Artist },
                    { "Genre", song.Style },
                    { "Year", song.MetaYear },
                    { "Comments", song.Comments },
                    { "DateImported", song.DateImported }
                }).ToList();

                MiniExcel.SaveAs(AppInfo.Outputexcelfile, rows, overwriteFile: true);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
