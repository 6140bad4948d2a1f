/*
 * Pretty-prints a JSON string in one character-by-character pass without parsing it. Outside
 * string literals, braces and brackets open or close a level of four-space indentation, commas
 * start a new line at the current level, and colons get a trailing space. Being inside a string is
 * tracked by toggling on each unescaped double quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MusicApp.Models.CloudDrives.OneDriveHelper
{
    class JsonHelper
    {
        private const string INDENT_STRING = "    ";
        /// <summary>
        /// Whitespace already in the input is copied unchanged, and a closing bracket with no
        /// opener drives indent below zero, which makes Enumerable.Range throw.
        /// </summary>
        public static string FormatJson(string str)
        {
            var indent = 0;
            var quoted = false;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                var ch = str[i];
                switch (ch)
                {
                    case '{':
                    case '[':
                        sb.Append(ch);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            // For example {"a":1} comes out as {, then a line with four spaces and
                            // "a": 1, then } on its own line.
                            Enumerable.Range(0, ++indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case '}':
                    case ']':
                        if (!quoted)
                        {
                            sb.AppendLine();
                            Enumerable.Range(0, --indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        bool escaped = false;
                        var index = i;
                        // Walks back over the backslashes before the quote; an odd count means the
                        // quote is escaped, so a quote after two backslashes still toggles quoted.
                        while (index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case ':':
                        sb.Append(ch);
                        if (!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }
    }
    internal static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var i in ie)
            {
                action(i);
            }
        }
    }
}
