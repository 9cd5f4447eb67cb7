// Stand-in for Xamarin.Essentials Preferences: only the members TrainingProgramPRO calls, kept in a JSON file.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings that outlive the process: every call reads or rewrites
    /// xamarin.essentials.preferences.json under LocalApplicationData, so a stored login
    /// is there again after a restart. One lock serialises all callers (UI and worker threads).
    /// </summary>
    public static class Preferences
    {
        const string FileName = "xamarin.essentials.preferences.json";
        static readonly object gate = new object();

        static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), FileName);

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load()[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (gate)
                return Load()[key] is JsonValue v && v.TryGetValue(out bool b) ? b : defaultValue;
        }

        /// <summary>A null value removes the key, as on the phone.</summary>
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                Save(all);
            }
        }

        public static void Set(string key, bool value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value;
                Save(all);
            }
        }

        static JsonObject Load()
        {
            try
            {
                string path = FilePath;
                if (File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject all)
                    return all;
            }
            catch (JsonException)
            {
                // An unreadable file counts as no stored preferences.
            }
            return new JsonObject();
        }

        static void Save(JsonObject all)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, all.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            File.Move(temp, path, true);
        }
    }
}
