using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MessageObject
{
    /// <summary>
    /// Reads and writes the program's settings ini (IPCCheckServer.ini beside the exe), in managed
    /// code: [section] headers and key=value lines, UTF-8. A value's line breaks (a PEM
    /// certificate's) are stored as the two characters \n.
    /// </summary>
    public class Ini
    {
        public const string FILE_NAME = "IPCCheckServer.ini";

        private static readonly Encoding UTF8 = new UTF8Encoding(false);

        private readonly string path;

        public Ini()
        {
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, UTF8)) : new List<string>();
        }

        /// <summary>The keys and values of a section; empty when the section is absent.</summary>
        public Dictionary<string, string> GetSection(string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string current = null;
            foreach (string raw in ReadLines())
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current == section && line.IndexOf('=') > 0 && !line.StartsWith(";"))
                    values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim().Replace("\\n", "\n");
            }
            return values;
        }

        /// <summary>Sets a key's value, adding the key or the section when absent.</summary>
        public void SetValue(string section, string key, string value)
        {
            value = value.Replace("\r\n", "\n").Replace("\n", "\\n");
            List<string> lines = ReadLines();
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current == section)
                        sectionEnd = i;
                    continue;
                }
                if (current != section)
                    continue;
                if (line.IndexOf('=') > 0 && line.Substring(0, line.IndexOf('=')).Trim() == key)
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines.ToArray(), UTF8);
                    return;
                }
                if (line != "")
                    sectionEnd = i;
            }
            if (sectionEnd < 0)
            {
                sectionEnd = lines.Count;
                lines.Add("[" + section + "]");
            }
            lines.Insert(sectionEnd + 1, key + "=" + value);
            File.WriteAllLines(path, lines.ToArray(), UTF8);
        }
    }
}
