using System.Net;
using HtmlAgilityPack;

namespace MusicApp.Converters
{
    /// <summary>
    /// Turns the HTML the lyrics are kept in into plain text.
    /// </summary>
    public static class XamlConverter
    {
        /// <summary>
        /// Returns the visible text of an HTML fragment with entities decoded and outer whitespace
        /// trimmed. Null, empty or whitespace-only input returns an empty string without parsing.
        /// </summary>
        public static string ConvertHtmlToText(string htmlString)
        {
            if (string.IsNullOrWhiteSpace(htmlString))
            {
                return string.Empty;
            }
            // InnerText drops the tags but leaves entities such as &amp; encoded, so decoding has
            // to run after the text is taken out of the document.
            var doc = new HtmlDocument();
            doc.LoadHtml(htmlString);

            return WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
        }
    }
}
