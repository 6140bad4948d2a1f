using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace MusicApp.Models.CloudDrives
{
    /// <summary>
    /// Lyrics are kept as HTML paragraphs, one &lt;p&gt; a line; the drives carry them as plain .txt.
    /// </summary>
    public static class LyricsConverter
    {
        /// <summary>
        /// Merges the lines of a downloaded lyrics text into the stored lyrics: the existing lyrics
        /// stay, and each line they don't already hold is added in the stored HTML form. An empty
        /// text keeps the existing lyrics.
        /// </summary>
        public static string ConvertTextToHtml(string text, string existingHtml)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return existingHtml;
            }
            var lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            // The existing lines as text, whether the lyrics are stored as HTML or as plain text.
            string existingText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(existingHtml ?? "", @"</p>|<br\s*/?>|(?=<p[\s>])", "\n"), "<[^>]*>", "")).Replace("\r", "").TrimEnd('\n');
            var held = existingText.Length == 0 ? new string[0] : existingText.Split('\n').Select(line => line.Trim()).ToArray();
            return existingHtml + string.Concat(lines.Where(line => !held.Contains(line.Trim())).Select(line => "<p>" + WebUtility.HtmlEncode(line) + "</p>"));
        }
    }
}
