using System;
using System.Collections.Generic;
using System.IO;

namespace MusicApp.Models
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an INI file. Section and key names
    /// match without regard to case; a missing value reads as "".
    /// </summary>
    public class INIParser
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public INIParser(string path)
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith(";") && line.Contains("="))
                {
                    int i = line.IndexOf('=');
                    _Values[section + "\n" + line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
        }

        public string ReadValue(string section, string key)
        {
            return _Values.TryGetValue(section + "\n" + key, out string value) ? value : "";
        }
    }
}
