using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Dxu
{
    public static class StringUtil
    {
        /// <summary>
        /// MANIFEST_DIRECTORY of 001_Dxu/src/Utility/AppConsts.cs (Velrara\DXUManifests) at the
        /// root of the system drive, where the service writes its log too. AppConsts is WPF-bound,
        /// so the SDK holds the value itself. Without a system directory (off Windows) it is
        /// relative to the current directory.
        /// </summary>
        private static string ManifestDirectory
        {
            get
            {
                string system = Environment.SystemDirectory;
                return Path.Combine(string.IsNullOrEmpty(system) ? "" : Path.GetPathRoot(system), "Velrara", "DXUManifests");
            }
        }

        /// <summary>
        /// The full path of an existing file, given as a path or as a name in the manifest
        /// directory; null when neither exists.
        /// </summary>
        public static string FindDeployFile(string nameOrPath)
        {
            if (string.IsNullOrWhiteSpace(nameOrPath))
            {
                return null;
            }
            if (File.Exists(nameOrPath))
            {
                return Path.GetFullPath(nameOrPath);
            }
            string inManifests = Path.Combine(ManifestDirectory, nameOrPath);
            return File.Exists(inManifests) ? Path.GetFullPath(inManifests) : null;
        }

        /// <summary>
        /// The non-empty lines under each [section] of an INI file (section names in any case;
        /// lines starting with ';' are comments). Empty for a null or missing path.
        /// </summary>
        public static Dictionary<string, List<string>> IniSettings(string path)
        {
            var settings = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return settings;
            }
            List<string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!settings.TryGetValue(name, out section))
                    {
                        section = new List<string>();
                        settings.Add(name, section);
                    }
                }
                else if (section != null && line.Length > 0 && !line.StartsWith(";"))
                {
                    section.Add(line);
                }
            }
            return settings;
        }

        /// <summary>
        /// SHA-1 of the whole file, as lower-case hex.
        /// </summary>
        public static string FileSha1(string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream file = File.OpenRead(path))
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in sha1.ComputeHash(file))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// Makes a saved configuration read like a device reply: drops a byte order mark, the XML
        /// declaration (whose encoding no longer holds for the decoded text) and the xsi namespace
        /// declaration and attributes.
        /// </summary>
        public static string TrimXml(string xml)
        {
            if (xml == null)
            {
                return null;
            }
            xml = Regex.Replace(xml.TrimStart('\uFEFF'), @"^\s*<\?xml[^>]*\?>\s*", "");
            return Regex.Replace(xml, @"\s+(xmlns:xsi|xsi:[\w.-]+)\s*=\s*(""[^""]*""|'[^']*')", "");
        }
    }
}
