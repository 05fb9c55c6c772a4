/*
 * Holds the settings object and a path-to-password map, each loaded lazily from its own XML file
 * in the settings folder and written back whole on change. One lock object guards both. Read and
 * write errors are logged, never thrown: a missing or unreadable file reads as defaults or an
 * empty map, and a failed write leaves the values in memory as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dxu.Model;
using log4net;

namespace Dxu.Code
{
    /// <summary>
    /// Keeps the application settings and the passwords of opened .dxu files in the settings folder, so a
    /// later run (headless too) finds them.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsManager));
        /// <summary>
        /// Guards currentSettings and passwords; Monitor locks are reentrant, so
        /// SerializeAndRefresh can call Serialize while holding it.
        /// </summary>
        private static readonly object sync = new object();
        private static DxuSettings currentSettings;
        private static Dictionary<string, string> passwords;

        private static string SettingsFile { get { return Path.Combine(DxuConsts.DXU_SETTINGS_DIRECTORY, "settings.xml"); } }

        private static string PasswordFile { get { return Path.Combine(DxuConsts.DXU_SETTINGS_DIRECTORY, "passwords.xml"); } }

        /// <summary>
        /// Loaded from the settings folder on first use; the first-run defaults when there is no readable file.
        /// </summary>
        public static DxuSettings CurrentSettings
        {
            get
            {
                lock (sync)
                {
                    if (currentSettings == null)
                    {
                        // A null from Deserialize (no file, or one that fails to parse) gives
                        // fresh defaults, and these stay cached; the file is not read again.
                        currentSettings = Deserialize() ?? new DxuSettings();
                    }
                    return currentSettings;
                }
            }
        }

        /// <summary>
        /// Writes the given object but does not make it current; callers that changed
        /// CurrentSettings in place pass it here so file and memory agree.
        /// </summary>
        public static void Serialize(DxuSettings settings)
        {
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(DxuConsts.DXU_SETTINGS_DIRECTORY);
                    // FileMode.Create truncates an existing file, so a shorter document leaves
                    // none of the old bytes behind.
                    using (var stream = new FileStream(SettingsFile, FileMode.Create))
                    {
                        new XmlSerializer(typeof(DxuSettings)).Serialize(stream, settings);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Saves the settings and makes them the current ones.
        /// </summary>
        public static void SerializeAndRefresh(DxuSettings settings)
        {
            lock (sync)
            {
                // The lock is held across both steps, and the object becomes current even when the
                // write fails, since Serialize only logs.
                Serialize(settings);
                currentSettings = settings;
            }
        }

        private static DxuSettings Deserialize()
        {
            try
            {
                if (File.Exists(SettingsFile))
                {
                    using (var stream = File.OpenRead(SettingsFile))
                    {
                        return (DxuSettings)new XmlSerializer(typeof(DxuSettings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// The device's EULA list (root EulaSettings), or null when the text is not one.
        /// </summary>
        public static EULASettings DeserializeEULA(string xml)
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    // The root override lets the XML use the element name EulaSettings; a null
                    // string makes StringReader throw, which also ends as null.
                    return (EULASettings)new XmlSerializer(typeof(EULASettings), new XmlRootAttribute("EulaSettings")).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }

        public static string GetCachedPassword(string path)
        {
            lock (sync)
            {
                string password;
                // Keys are full paths, so "a.dxu" with current folder C:\work and "C:\work\a.dxu"
                // find the same entry.
                return Passwords.TryGetValue(Path.GetFullPath(path), out password) ? password : null;
            }
        }

        /// <summary>
        /// A null password drops the file's entry.
        /// </summary>
        public static void SetCachedPassword(string path, string password)
        {
            lock (sync)
            {
                if (password == null)
                {
                    Passwords.Remove(Path.GetFullPath(path));
                }
                else
                {
                    Passwords[Path.GetFullPath(path)] = password;
                }
                // Every change rewrites the whole file from the map.
                SavePasswords();
            }
        }

        public static void RemoveCachedPassword(string path)
        {
            SetCachedPassword(path, null);
        }

        private static Dictionary<string, string> Passwords
        {
            get
            {
                if (passwords == null)
                {
                    passwords = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(PasswordFile))
                        {
                            foreach (XElement file in XElement.Load(PasswordFile).Elements("file"))
                            {
                                // The indexer keeps the last password when a path appears twice in
                                // the file.
                                passwords[(string)file.Attribute("path")] = (string)file.Attribute("password");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Entries read before the error stay in the map, and the file is not
                        // loaded again.
                        log.Error(ex);
                    }
                }
                return passwords;
            }
        }

        private static void SavePasswords()
        {
            try
            {
                Directory.CreateDirectory(DxuConsts.DXU_SETTINGS_DIRECTORY);
                // Runs only after Passwords was read, so the map is not null here; the layout
                // matches what the Passwords getter reads back.
                new XElement("passwords", passwords.Select(p => new XElement("file", new XAttribute("path", p.Key), new XAttribute("password", p.Value)))).Save(PasswordFile);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
