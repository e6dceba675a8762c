// Stand-in for the engine (UnityEngine): time, application, scenes, preferences, resources, input and screen, for running the game's scripts off the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            unscaledTime += seconds;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public class AsyncOperation
    {
    }

    public static class Application
    {
        private static string dataPath;

        // Host-settable; by default a folder under the user's home. Created on use.
        public static string persistentDataPath
        {
            get
            {
                string path = dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
                Directory.CreateDirectory(path);
                return path;
            }
            set => dataPath = value;
        }

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; } = string.Empty;

        // Loads happen at the end of the frame.
        public static void LoadLevel(int index) => EngineHost.RequestLoad(EngineHost.SceneAt(index));

        public static void LoadLevel(string name) => EngineHost.RequestLoad(name);

        public static AsyncOperation LoadLevelAsync(string name)
        {
            EngineHost.RequestLoad(name);
            return new AsyncOperation();
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            EngineHost.LastOpenedURL = url;
        }

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    // Kept in PlayerPrefs.txt (JSON) in persistentDataPath, written by Save.
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static string storeFile;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        internal static void Unload() => store = null;

        private static Store Data
        {
            get
            {
                string file = FilePath;
                if (store == null || storeFile != file)
                {
                    storeFile = file;
                    store = new Store();
                    if (File.Exists(file))
                    {
                        try
                        {
                            store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store();
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs unreadable, starting empty: " + e.Message);
                        }
                    }
                }
                return store;
            }
        }

        // Held in memory until Save, as the engine does.
        private static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            Data.Ints.Remove(key);
            Data.Strings.Remove(key);
            into[key] = value;
        }

        public static void SetInt(string key, int value) => Set(Data.Ints, key, value);

        public static void SetString(string key, string value) => Set(Data.Strings, key, value ?? string.Empty);

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) => data = Encoding.UTF8.GetBytes(text ?? string.Empty);

        internal TextAsset(byte[] bytes) => data = bytes;

        public string text
        {
            get
            {
                using (StreamReader r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                {
                    return r.ReadToEnd();
                }
            }
        }
    }

    public static class Resources
    {
        // Reads Resources/<path>.txt beside the program; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file))
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileName(path);
            return (T)(Object)asset;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        // True during the frame after EngineHost.PressKey.
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; } = 1280;
        public static int height { get; } = 720;
        public static float dpi { get; } = 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum SystemLanguage
    {
        English, French, Unknown,
    }

    public static class SystemInfo
    {
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    // The level is host-set (default 0).
    public class QualitySettings : Object
    {
        private static int level;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index) => level = index;
    }
}
