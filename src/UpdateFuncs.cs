/*
 * Fetches an XML list of installable components from the address in the UpdateListUrl app setting,
 * reads which of them are already registered under HKLM, and installs one by downloading its files
 * into a folder and then writing its registry key. An entry from GetUpdateList carries the GUID
 * and install type that GetInstalledComponentInfo and DoUpdate turn into the same key path through
 * GetRegistryKeyName, so a lookup finds what DoUpdate wrote. Progress reaches callers only through
 * the static LogMessage event, which every caller shares.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.Win32;

namespace BririviaAutomaticUpdatesFilter
{
    public static class UpdateFuncs
    {
        public enum eInstallType
        {
            Plugin,
            Filter,
            Service
        }

        public delegate void delStringColor(string msg, Color c);

        /// <summary>
        /// Raised only through Log; when nothing is subscribed, messages are dropped.
        /// </summary>
        public static event delStringColor LogMessage;

        public class UpdateEntry
        {
            public string Name;
            public Guid GUID;
            public eInstallType IType;
            public Version Version;
            public List<string> Files = new List<string>();
        }

        public class InstalledComponentInfo
        {
            public bool Installed;
            public Version CurrentVersion;
            public string InstallDirectory;
        }

        /// <summary>
        /// Read on every access, so the list download and each file address in DoUpdate follow the
        /// current setting.
        /// </summary>
        static string UpdateListUrl
        {
            get { return ConfigurationManager.AppSettings["UpdateListUrl"]; }
        }

        /// <summary>
        /// The enum value prints as its member name and the "B" format wraps the GUID in braces, so
        /// a Filter with GUID g maps to the plugins root, then Filter, then {g}.
        /// </summary>
        static string GetRegistryKeyName(Guid GUID, eInstallType IType)
        {
            return "SOFTWARE\\BririviaPlugins\\" + IType + "\\" + GUID.ToString("B");
        }

        /// <summary>
        /// Downloads the update list and returns its components keyed by GUID, in the list's order.
        /// </summary>
        public static Dictionary<Guid, UpdateEntry> GetUpdateList()
        {
            var doc = new XmlDocument();
            using (var wc = new WebClient())
                doc.LoadXml(wc.DownloadString(UpdateListUrl));

            var list = new Dictionary<Guid, UpdateEntry>();
            // GetElementsByTagName matches Component elements at any depth, not only direct
            // children. A missing attribute reads as an empty string, which makes the Guid,
            // Enum.Parse or Version step throw, and a repeated GUID makes Add throw, so one bad
            // component fails the whole list.
            foreach (XmlElement c in doc.DocumentElement.GetElementsByTagName("Component"))
            {
                var entry = new UpdateEntry();
                entry.Name = c.GetAttribute("Name");
                entry.GUID = new Guid(c.GetAttribute("GUID"));
                entry.IType = (eInstallType)Enum.Parse(typeof(eInstallType), c.GetAttribute("IType"));
                entry.Version = new Version(c.GetAttribute("Version"));
                // Also matches File elements nested at any depth inside this component; each file
                // name is kept in document order.
                foreach (XmlElement f in c.GetElementsByTagName("File"))
                    entry.Files.Add(f.InnerText);
                list.Add(entry.GUID, entry);
            }
            return list;
        }

        public static InstalledComponentInfo GetInstalledComponentInfo(Guid GUID, eInstallType IType)
        {
            var info = new InstalledComponentInfo();
            // OpenSubKey returns null for an absent key, leaving Installed false and both other
            // fields null.
            using (var key = Registry.LocalMachine.OpenSubKey(GetRegistryKeyName(GUID, IType)))
            {
                if (key != null)
                {
                    info.Installed = true;
                    // A key that lacks a Version value passes null here, and the Version
                    // constructor throws.
                    info.CurrentVersion = new Version((string)key.GetValue("Version"));
                    info.InstallDirectory = (string)key.GetValue("Path");
                }
            }
            return info;
        }

        /// <summary>
        /// Downloads the entry's files into dir, then registers it there. A failed download throws
        /// before the registry is touched.
        /// </summary>
        public static void DoUpdate(UpdateEntry entry, string dir)
        {
            // Does nothing if the folder already exists; downloaded files then overwrite
            // same-named ones.
            Directory.CreateDirectory(dir);
            using (var wc = new WebClient())
            {
                foreach (var f in entry.Files)
                {
                    Log("Downloading " + f, Color.Black);
                    // Each file name resolves relative to the list's address, so a plain name
                    // replaces the list's last path segment and is fetched from the same folder;
                    // it is saved under that same name inside dir.
                    wc.DownloadFile(new Uri(new Uri(UpdateListUrl), f), Path.Combine(dir, f));
                }
            }

            // CreateSubKey opens an existing key, so reinstalling overwrites the name, path and
            // version.
            using (var key = Registry.LocalMachine.CreateSubKey(GetRegistryKeyName(entry.GUID, entry.IType)))
            {
                key.SetValue("", entry.Name);
                // Stored as a full path so later readers of the key do not depend on the current
                // directory.
                key.SetValue("Path", Path.GetFullPath(dir));
                key.SetValue("Version", entry.Version.ToString());
            }
            Log("Installed " + entry.Name + " " + entry.Version, Color.Green);
        }

        public static string ProgramFilesx86()
        {
            // This variable exists only where a separate 32-bit Program Files folder does;
            // otherwise the ordinary Program Files folder is used.
            var dir = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (String.IsNullOrEmpty(dir))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return dir;
        }

        static void Log(string msg, Color c)
        {
            // The null check keeps a handler-less event from throwing NullReferenceException.
            if (LogMessage != null)
                LogMessage(msg, c);
        }
    }
}
