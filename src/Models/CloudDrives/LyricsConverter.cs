using System.Linq;
using System.Net;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Lyrics are kept as HTML paragraphs, one &lt;p&gt; a line; the drives carry them as plain .txt.
    /// </summary>
    public static class LyricsConverter
    {
        /// <summary>
        /// Turns the lines of a downloaded lyrics text into the stored HTML form. An empty text
        /// keeps the existing lyrics.
        /// </summary>
        public static string ConvertTextToHtml(string text, string existingHtml)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return existingHtml;
            }
            var lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            return string.Concat(lines.Select(line => "<p>" + WebUtility.HtmlEncode(line) + "</p>"));
        }
    }
}
