// Stand-ins for Plugin.Settings (Xam.Plugins.Settings) and Plugin.Share, written from how EvvoDex
// calls them. Settings live in a JSON file in the user's application-data folder
// (EvvoDex/settings.json), re-read on each access and written on each change; sharing prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        void Remove(string key, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        private static ISettings current = new JsonFileSettings();

        public static ISettings Current
        {
            get { return current; }
        }
    }

    // Values are kept as invariant strings in one JSON object per file.
    internal class JsonFileSettings : ISettings
    {
        private static readonly object gate = new object();

        private static string PathOf(string fileName)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvoDex");
            return Path.Combine(dir, String.IsNullOrEmpty(fileName) ? "settings.json" : fileName + ".json");
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            string path = PathOf(fileName);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            try
            {
                Dictionary<string, string> d = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
                return d == null ? new Dictionary<string, string>() : d;
            }
            catch (JsonException ex)
            {
                Console.WriteLine("Settings: cannot read " + path + ": " + ex.Message);
                return new Dictionary<string, string>();
            }
        }

        private static void Write(string fileName, Dictionary<string, string> values)
        {
            string path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, path, true);
        }

        private string Get(string key, string fileName)
        {
            lock (gate)
            {
                string v;
                return Read(fileName).TryGetValue(key, out v) ? v : null;
            }
        }

        private bool Put(string key, string value, string fileName)
        {
            lock (gate)
            {
                Dictionary<string, string> d = Read(fileName);
                d[key] = value;
                Write(fileName, d);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            string v = Get(key, fileName);
            return v == null ? defaultValue : v;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            int r;
            return Int32.TryParse(Get(key, fileName), NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public long GetValueOrDefault(string key, long defaultValue, string fileName = null)
        {
            long r;
            return Int64.TryParse(Get(key, fileName), NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            bool r;
            return Boolean.TryParse(Get(key, fileName), out r) ? r : defaultValue;
        }

        public double GetValueOrDefault(string key, double defaultValue, string fileName = null)
        {
            double r;
            return Double.TryParse(Get(key, fileName), NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
        {
            DateTime r;
            return DateTime.TryParse(Get(key, fileName), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out r) ? r : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null) { return Put(key, value, fileName); }
        public bool AddOrUpdateValue(string key, int value, string fileName = null) { return Put(key, value.ToString(CultureInfo.InvariantCulture), fileName); }
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) { return Put(key, value.ToString(), fileName); }

        public void Remove(string key, string fileName = null)
        {
            lock (gate)
            {
                Dictionary<string, string> d = Read(fileName);
                if (d.Remove(key))
                {
                    Write(fileName, d);
                }
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            return Get(key, fileName) != null;
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
        Task<bool> OpenBrowser(string url);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        private static IShare current = new ConsoleShare();

        public static IShare Current
        {
            get { return current; }
        }

    }

    internal class ConsoleShare : IShare
    {
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            // Nothing is shown to the user, and both methods always report true; Plugin.Share
            // opens the platform share sheet or the browser instead.
            Console.WriteLine("[share] title: " + message.Title);
            Console.WriteLine("[share] text: " + message.Text + (message.Url != null ? "; url: " + message.Url : ""));
            return Task.FromResult(true);
        }

        public Task<bool> OpenBrowser(string url)
        {
            Console.WriteLine("[browser] open " + url);
            return Task.FromResult(true);
        }
    }
}
