using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace MusicApp.Converters
{
	/// <summary>
	/// Static helpers that move lyric text between a RichTextBox FlowDocument and a small HTML
	/// subset (p, br, b/strong, i/em, u, s/strike); anything else is dropped.
	/// </summary>
	public static class XamlHtmlConverter
	{
		// Convert FlowDocument (XAML) to HTML string
		public static string ConvertXamlToHtml(RichTextBox richTextBox)
		{
			// Null box or document gives an empty string rather than an exception.
			if (richTextBox == null || richTextBox.Document == null)
				return string.Empty;

			try
			{
				// Get XAML from the RichTextBox
				TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
				using (MemoryStream stream = new MemoryStream())
				{
					// Saving as Xaml serialises the whole document range, so the walker below sees
					// Section, Paragraph, Run and LineBreak elements.
					textRange.Save(stream, DataFormats.Xaml);
					stream.Position = 0;
					using (StreamReader reader = new StreamReader(stream))
					{
						string xaml = reader.ReadToEnd();
						return ConvertXamlToHtmlString(xaml);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure is written to the console and yields an empty string, so callers
				// cannot tell an error from an empty document.
				Console.WriteLine("Error converting XAML to HTML: " + ex.Message);
				return string.Empty;
			}
		}

		// Convert HTML string to FlowDocument (XAML) for RichTextBox
		public static void ConvertHtmlToXaml(RichTextBox richTextBox, string htmlContent)
		{
			// Blank HTML leaves the current document untouched instead of clearing it.
			if (richTextBox == null || string.IsNullOrWhiteSpace(htmlContent))
				return;

			try
			{
				// Convert HTML to FlowDocument
				using (var reader = new StringReader(ConvertHtmlToXamlString(htmlContent)))
				using (var xmlReader = XmlReader.Create(reader))
				{
					object loaded = XamlReader.Load(xmlReader);
					FlowDocument flowDocument = loaded as FlowDocument;
					// ConvertHtmlToXamlString always emits a Section root, so this wrap is the
					// path normally taken.
					if (flowDocument == null && loaded is Section section)
					{
						flowDocument = new FlowDocument(section);
					}
					richTextBox.Document = flowDocument;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error converting HTML to XAML: " + ex.Message);
			}
		}

		// Convert XAML to simplified HTML string
		public static string ConvertXamlToHtmlString(string xaml)
		{
			StringBuilder htmlBuilder = new StringBuilder();
			if (string.IsNullOrWhiteSpace(xaml))
				return string.Empty;

			using (var reader = new StringReader(xaml))
			using (var xmlReader = XmlReader.Create(reader))
			{
				// Stack to keep track of open formatting tags (e.g., Bold, Italic, Underline)
				var openTags = new Stack<string>();

				// Forward-only walk; formatting is read only from attributes on Run, so bold set
				// on a Paragraph or Span is not carried over.
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						switch (xmlReader.Name)
						{
							case "Section": // Ignore Section element
								break;
							case "Paragraph":
								htmlBuilder.Append("<p>");
								break;
							case "Run":
								// Check for text formatting in the XAML element attributes
								var fontStyle = xmlReader.GetAttribute("FontStyle");
								var fontWeight = xmlReader.GetAttribute("FontWeight");
								var textDecorations = xmlReader.GetAttribute("TextDecorations");

								// Handle Bold
								if (fontWeight == "Bold")
								{
									htmlBuilder.Append("<b>");
									// Closing tags are pushed so they pop in reverse order, e.g.
									// bold then italic opens <b><i> and closes </i></b>.
									openTags.Push("</b>");
								}

								// Handle Italic
								if (fontStyle == "Italic")
								{
									htmlBuilder.Append("<i>");
									openTags.Push("</i>");
								}

								// Handle Underline
								if (textDecorations == "Underline")
								{
									htmlBuilder.Append("<u>");
									openTags.Push("</u>");
								}

								// Handle Strikethrough
								if (textDecorations == "Strikethrough")
								{
									htmlBuilder.Append("<s>");
									openTags.Push("</s>");
								}
								break;
							case "LineBreak":
								htmlBuilder.Append("<br/>");
								break;
						}
					}
					else if (xmlReader.NodeType == XmlNodeType.Text)
					{
						// Spaces at run edges are kept, so "Hello " followed by a bold "world"
						// stays "Hello <b>world</b>".
						string text = xmlReader.Value;
						if (text.Equals("[instrumental section]", StringComparison.OrdinalIgnoreCase))
						{
							htmlBuilder.Append(text);
						}
						else
						{
							htmlBuilder.Append(text);
						}
					}
					else if (xmlReader.NodeType == XmlNodeType.EndElement)
					{
						// Close formatting tags when an element ends
						switch (xmlReader.Name)
						{
							case "Paragraph":
								htmlBuilder.Append("</p>");
								break;
							case "Run":
								// Close any open formatting tags
								while (openTags.Count > 0)
								{
									htmlBuilder.Append(openTags.Pop());
								}
								break;
						}
					}
				}
			}

			return htmlBuilder.ToString();
		}

		// Convert HTML string to simplified XAML
		public static string ConvertHtmlToXamlString(string html)
		{
			// Blank input yields an empty string, which is not valid XAML for the loader.
			if (string.IsNullOrWhiteSpace(html))
				return "";

			// Handle common HTML entities and decode them
			html = html.Replace("&copy;", "©")
	   .Replace("&nbsp;", " ")
	   .Replace("&amp;", "&")
	   .Replace("&quot;", "\"")
	   .Replace("&apos;", "'");

			// Define a dictionary to map HTML tags to XAML attributes
			var formattingTags = new Dictionary<string, string>
{
	{ "b", "FontWeight=\"Bold\"" },
	{ "strong", "FontWeight=\"Bold\"" },
	{ "i", "FontStyle=\"Italic\"" },
	{ "em", "FontStyle=\"Italic\"" },
	{ "u", "TextDecorations=\"Underline\"" },
	{ "s", "TextDecorations=\"Strikethrough\"" },
	{ "strike", "TextDecorations=\"Strikethrough\"" }
};

			StringBuilder xamlBuilder = new StringBuilder();

			// Add XAML opening tags
			xamlBuilder.Append("<Section xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xml:space=\"preserve\" TextAlignment=\"Left\" FontFamily=\"Segoe UI\" FontSize=\"14\" Foreground=\"#FF383838\">");

			// Regular expression to match HTML tags like <b>, <i>, <u>, <br>, <p>, etc., and split text
			var tagRegex = new System.Text.RegularExpressions.Regex(@"</?([a-zA-Z]+)[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			int lastIndex = 0;
			var formattingStack = new Stack<string>();
			bool isParagraphOpen = false;

			// Process the HTML and replace tags with XAML equivalents
			foreach (System.Text.RegularExpressions.Match match in tagRegex.Matches(html))
			{
				string tag = match.Groups[1].Value.ToLower(); // The tag name, e.g., b, i, u
				// Text between the previous tag and this one is emitted before the tag takes
				// effect, so it carries the formatting active up to that point.
				string text = html.Substring(lastIndex, match.Index - lastIndex);

				if (!string.IsNullOrWhiteSpace(text))
				{
					// If there's text before the tag, wrap it in a <Run> with the current formatting
					if (!isParagraphOpen)
					{
						xamlBuilder.Append("<Paragraph LineHeight=\"14\">");
						isParagraphOpen = true;
					}

					// Nested equal tags such as <b><strong> map to the same attribute; the set
					// stops it being written twice, which would be invalid XML.
					var appliedFormats = new HashSet<string>();
					xamlBuilder.Append("<Run ");
					// Apply all active formats to this run
					foreach (var activeTag in formattingStack.Reverse())
					{
						if (formattingTags.ContainsKey(activeTag) && !appliedFormats.Contains(formattingTags[activeTag]))
						{
							xamlBuilder.Append(formattingTags[activeTag] + " ");
							appliedFormats.Add(formattingTags[activeTag]);
						}
					}
					xamlBuilder.Append(">");
					// Escape turns <, >, &, quotes and apostrophes into entities so the text
					// cannot break the generated XAML.
					xamlBuilder.Append(System.Security.SecurityElement.Escape(text));
					xamlBuilder.Append("</Run>");
				}

				// Handle paragraph and line breaks
				if (tag == "p")
				{
					if (match.Value.StartsWith("</")) // Closing tag
					{
						if (isParagraphOpen)
						{
							xamlBuilder.Append("</Paragraph>");
							isParagraphOpen = false;
						}
					}
					else // Opening tag
					{
						// A new <p> while one is open closes the old one first, so paragraphs
						// never nest.
						if (isParagraphOpen)
						{
							xamlBuilder.Append("</Paragraph>");
						}
						xamlBuilder.Append("<Paragraph LineHeight=\"14\">");
						isParagraphOpen = true;
					}
				}
				else if (tag == "br" || match.Value == "<br/>" || match.Value == "<br />")
				{
					// A <br> inside a paragraph is a line break in it; between paragraphs it is an
					// empty paragraph
					if (isParagraphOpen)
					{
						xamlBuilder.Append("<LineBreak/>");
					}
					else
					{
						xamlBuilder.Append("<Paragraph></Paragraph>");
					}
				}
				else if (formattingTags.ContainsKey(tag))
				{
					// Handle open and close tags for bold, italic, underline, and strikethrough
					if (match.Value.StartsWith("</")) // Closing tag
					{
						// A closing tag pops only when it matches the top of the stack; mismatched
						// closes such as <b><i>..</b> leave both formats active.
						if (formattingStack.Count > 0 && formattingStack.Peek() == tag)
						{
							formattingStack.Pop();
						}
					}
					else // Opening tag
					{
						formattingStack.Push(tag);
					}
				}

				// Advancing past the tag keeps the next text slice from including the markup
				// itself.
				lastIndex = match.Index + match.Length;
			}

			// Add any remaining text after the last tag (with the current formatting)
			string remainingText = html.Substring(lastIndex);
			if (!string.IsNullOrWhiteSpace(remainingText))
			{
				// Open paragraph if it's not already open
				if (!isParagraphOpen)
				{
					xamlBuilder.Append("<Paragraph LineHeight=\"14\">");
					isParagraphOpen = true;
				}

				var appliedFormats = new HashSet<string>();
				xamlBuilder.Append("<Run ");
				// Apply all active formats to this run
				foreach (var activeTag in formattingStack.Reverse())
				{
					if (formattingTags.ContainsKey(activeTag) && !appliedFormats.Contains(formattingTags[activeTag]))
					{
						xamlBuilder.Append(formattingTags[activeTag] + " ");
						appliedFormats.Add(formattingTags[activeTag]);
					}
				}
				xamlBuilder.Append(">");
				xamlBuilder.Append(System.Security.SecurityElement.Escape(remainingText));
				xamlBuilder.Append("</Run>");
			}

			// Close the paragraph if it's still open
			if (isParagraphOpen)
			{
				xamlBuilder.Append("</Paragraph>");
			}

			// Add XAML closing tags
			xamlBuilder.Append("</Section>");

			return xamlBuilder.ToString();
		}

		// Inline formatting (e.g., bold, italic, underline) inside a paragraph
		private static string ConvertInlineFormatting(string text)
		{
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<b>(.*?)<\/b>", "<Bold>$1</Bold>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<i>(.*?)<\/i>", "<Italic>$1</Italic>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<u>(.*?)<\/u>", "<Underline>$1</Underline>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<s>(.*?)<\/s>", "<Span TextDecorations=\"Strikethrough\">$1</Span>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return text;
		}
	}
}
