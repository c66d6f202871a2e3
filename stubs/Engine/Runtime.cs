// Stand-in for the game engine (not the engine itself): time, screen, application, log, settings
// storage and resource loading as the game's scripts use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EngineStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Scaled time follows timeScale; unscaled time does not.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void AdvanceFrame(float frameSeconds)
        {
            unscaledDeltaTime = frameSeconds;
            unscaledTime += frameSeconds;
            deltaTime = frameSeconds * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            timeScale = 1f;
            deltaTime = 0f;
            time = 0f;
            unscaledDeltaTime = 0f;
            unscaledTime = 0f;
        }
    }

    /// <summary>
    /// A fixed 1280 x 720 screen; the full-screen flag is kept as set.
    /// </summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
        public static bool fullScreen { get; set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>
        /// Ends the host after the current frame; the settings are saved first, as on the engine.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }
    }

    /// <summary>
    /// Writes to standard error, like the engine's player log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Settings kept in a text file, one "kind key value" line each. The file is the one named by
    /// the PLAYERPREFS_PATH environment variable, else PlayerPrefs.txt in the user's local
    /// application data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static bool isLoaded;

        private static string FilePath
        {
            get
            {
                string configured = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                if (!string.IsNullOrEmpty(configured))
                {
                    return configured;
                }

                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return Path.Combine(folder, "EngineStandIn", "PlayerPrefs.txt");
            }
        }

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            values.Remove(key);
        }

        public static void Save()
        {
            EnsureLoaded();
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> entry in values)
            {
                string kind = entry.Value is int ? "int" : "string";
                text.Append(kind).Append('\t').Append(Escape(entry.Key)).Append('\t').Append(Escape(entry.Value.ToString())).Append('\n');
            }

            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>
        /// Forgets unsaved values; the file is read again on the next access.
        /// </summary>
        internal static void Reload()
        {
            values.Clear();
            isLoaded = false;
        }

        private static T Get<T>(string key, T defaultValue)
        {
            EnsureLoaded();
            return values.TryGetValue(key, out object stored) && stored is T typed ? typed : defaultValue;
        }

        private static void Set(string key, object value)
        {
            EnsureLoaded();
            values[key] = value;
        }

        private static void EnsureLoaded()
        {
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;
            string path = FilePath;
            if (!File.Exists(path))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }

                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                if (parts[0] == "int" && int.TryParse(value, out int number))
                {
                    values[key] = number;
                }
                else if (parts[0] == "string")
                {
                    values[key] = value;
                }
            }
        }

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    i++;
                    result.Append(text[i] == 't' ? '\t' : text[i] == 'n' ? '\n' : text[i]);
                }
                else
                {
                    result.Append(text[i]);
                }
            }

            return result.ToString();
        }
    }

    /// <summary>
    /// The project ships no art or fonts, so nothing is found; the game falls back to its generated
    /// squares.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
