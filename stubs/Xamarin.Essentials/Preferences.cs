// Stand-in for Xamarin.Essentials.Preferences: the values are kept in preferences.json in the data
// folder (environment variable VISMOBILE_DATA, default ~/.visMobile) instead of the phone's settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object sync = new object();
        static string loadedPath;
        static Dictionary<string, string> values;

        public static string Get(string key, string defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static int Get(string key, int defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out var value)
                    && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (sync)
            {
                var all = Load();
                // As on the phone, setting null removes the key.
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                Save(all);
            }
        }

        /// <summary>
        /// Unlike the phone, which keeps an int as a number, this stub stores it as
        /// invariant-culture text in the same string map, so the string Get of that key returns its
        /// digits.
        /// </summary>
        public static void Set(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        static Dictionary<string, string> Load()
        {
            var path = DataFolder.File("preferences.json");
            // The file is read once for each data path and then served from memory; when
            // VISMOBILE_DATA changes, as each test sets it, the next call reads the new folder's
            // file.
            if (values == null || loadedPath != path)
            {
                values = DataFolder.ReadJson(path);
                loadedPath = path;
            }
            return values;
        }

        static void Save(Dictionary<string, string> all)
        {
            DataFolder.WriteJson(loadedPath, all);
        }
    }

    /// <summary>
    /// The stand-in's data folder: VISMOBILE_DATA, or .visMobile under the user's home.
    /// </summary>
    static class DataFolder
    {
        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("VISMOBILE_DATA");
                if (string.IsNullOrWhiteSpace(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".visMobile");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static string File(string name) => Path.Combine(Root, name);

        public static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static Dictionary<string, string> ReadJson(string path)
        {
            if (!System.IO.File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        public static void WriteJson(string path, Dictionary<string, string> all)
        {
            var temp = path + ".tmp";
            System.IO.File.WriteAllText(temp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            System.IO.File.Move(temp, path, true);
        }
    }
}
