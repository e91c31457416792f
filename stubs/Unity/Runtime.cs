// Stand-in for the Unity engine (see Engine.cs): time, input, the application, screen, device,
// player preferences, scene loading and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => Engine._time;
        public static float deltaTime => Engine._deltaTime;
        /// <summary>
        /// The same value as deltaTime, since this stub has no time scale.
        /// </summary>
        public static float unscaledDeltaTime => Engine._deltaTime;
    }

    public enum KeyCode { Return = 13, Escape = 27, UpArrow = 273, DownArrow = 274 }

    public static class Input
    {
        /// <summary>True in the frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine._keysDown.Contains(key);
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new();
        public static void Log(object message)
        {
            if (unityLogger.logEnabled) Console.WriteLine(message);
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static string dataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static bool runInBackground { get; set; }
        /// <summary>Sends OnApplicationQuit, then the frame loop ends.</summary>
        public static void Quit() => Engine.Quit();
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; private set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows in Screen at once; Unity applies a resolution change only when
            // the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        static string _id;
        /// <summary>Stable for a machine: a hash of its machine id, unless the host sets one.</summary>
        public static string deviceUniqueIdentifier
        {
            get => _id ??= Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(
                File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))).ToLowerInvariant();
            internal set => _id = value;
        }
    }

    /// <summary>Kept in PlayerPrefs.json in Application.dataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _file;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.dataPath, "PlayerPrefs.json");
                if (_file != file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
                }
                return _values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        /// <summary>
        /// Ints are kept as text, so GetInt also parses a value stored with SetString; Unity keeps
        /// the types apart and gives the default for a key of another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
    }

    /// <summary>Public fields (and [SerializeField] ones) through System.Text.Json; bad JSON throws.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions _options = new() { IncludeFields = true };
        /// <summary>
        /// System.Text.Json also writes public properties, which Unity's JsonUtility skips, and
        /// these options leave out private [SerializeField] fields that Unity includes.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), _options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Builds the scene the host registered under this index, replacing the current one.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
