/*
 * Nothing is cached in memory: every getter reads and parses the whole file. Every setter reads
 * the file, changes one value and rewrites it, so values set earlier are kept. Both paths run
 * under settingsLock, so a read in this process never sees a half-written save from another
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Quavilor.SecondScreen.Settings
{
    /// <summary>
    /// Settings of the Second Screen app, kept as JSON in a file under the user's local application data folder.
    /// </summary>
    public static class SecondScreenSettings
    {
        private static readonly string SettingsFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quavilor", "SecondScreen", "settings.json");

        private static readonly object settingsLock = new object();

        /// <summary>
        /// Serialized with default options, so the keys in the file are the PascalCase property
        /// names.
        /// </summary>
        private class Values
        {
            public string LocalDeviceName { get; set; }
            public string QuavilorAccountName { get; set; }
            public List<GalaxyTabDevice> GalaxyTabDevices { get; set; } = new List<GalaxyTabDevice>();
        }

        public static string LocalDeviceName
        {
            get { return Load().LocalDeviceName; }
            set { Save(values => values.LocalDeviceName = value); }
        }

        public static string QuavilorAccountName
        {
            get { return Load().QuavilorAccountName; }
            set { Save(values => values.QuavilorAccountName = value); }
        }

        public static List<GalaxyTabDevice> GalaxyTabDevices
        {
            // The returned list is parsed anew on each read, so editing it changes nothing on disk
            // until the list is assigned back through the setter. A null list in the file reads as
            // empty.
            get { return Load().GalaxyTabDevices ?? new List<GalaxyTabDevice>(); }
            set { Save(values => values.GalaxyTabDevices = value); }
        }

        private static Values Load()
        {
            lock (settingsLock)
            {
                if (!File.Exists(SettingsFilePath))
                {
                    // Without a file every value reads as its default: both names null and no
                    // tablets.
                    return new Values();
                }
                return JsonSerializer.Deserialize<Values>(File.ReadAllText(SettingsFilePath));
            }
        }

        private static void Save(Action<Values> change)
        {
            lock (settingsLock)
            {
                // Load takes settingsLock again; Monitor locks are reentrant, so this nested lock
                // does not block. Holding the lock across load and write keeps two setters from
                // overwriting each other's change.
                Values values = Load();
                change(values);
                // Creates any missing folders on the path and does nothing when they exist, so the
                // first save works on a new profile.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
