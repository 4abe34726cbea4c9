// Stand-in for the Unity engine: player preferences, kept in a text file
// between runs (one "key=value" a line). The file is PLAYERPREFS_PATH when that
// is set, else ~/.moonslice/playerprefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Only float values are kept here; Unity's PlayerPrefs also stores ints and strings.
        /// </summary>
        static readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public static string FilePath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                if (!string.IsNullOrEmpty(p)) return p;
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".moonslice", "playerprefs.txt");
            }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value) { values[key] = value; }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in values) lines.Add(kv.Key + "=" + kv.Value.ToString("R", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>Reads the file again, as a new start of the player does.</summary>
        internal static void Reload()
        {
            values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int i = line.IndexOf('=');
                if (i > 0 && float.TryParse(line.Substring(i + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                    values[line.Substring(0, i)] = v;
            }
        }
    }
}
