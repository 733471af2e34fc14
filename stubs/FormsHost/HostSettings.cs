// The host's settings and data folder. The data folder is VISMOBILE_DATA (default ~/.visMobile);
// what a phone would know about itself (its serial, its paired printers, where it is) is read from
// host.json there, written with this machine's values the first time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace FormsHost
{
    public class HostSettings
    {
        /// <summary>The device serial the app registers and logs in with.</summary>
        public string DeviceSerial { get; set; }

        /// <summary>The paired (Bluetooth) printers' names.</summary>
        public List<string> Printers { get; set; }

        /// <summary>The device's location.</summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static string DataFolder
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

        public static string Folder(string name)
        {
            var path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string FilePath => Path.Combine(DataFolder, "host.json");

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// Reads host.json; when there is none, writes one with this machine's name as the serial and
        /// the phone's inner printer ("InnerPrinter", the app's default printer name).
        /// </summary>
        public static HostSettings Load()
        {
            var path = FilePath;
            if (File.Exists(path))
                return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path), json);
            var settings = new HostSettings
            {
                DeviceSerial = Environment.MachineName,
                Printers = new List<string> { "InnerPrinter" }
            };
            settings.Save();
            return settings;
        }

        public void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(this, json));
    }
}
