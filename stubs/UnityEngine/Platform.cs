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
        public static float realtimeSinceStartup => unscaledTime;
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

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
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
        public static void LoadLevel(int index) => EngineHost.RequestLoad(EngineHost.SceneAt(index), null);

        public static void LoadLevel(string name) => EngineHost.RequestLoad(name, null);

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost.RequestLoad(name, op);
            return op;
        }

        public static AsyncOperation LoadLevelAsync(int index) => LoadLevelAsync(EngineHost.SceneAt(index));

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            EngineHost.LastOpenedURL = url;
        }

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    // Kept in PlayerPrefs.txt (JSON) in persistentDataPath; every change is written at once.
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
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

        private static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            DeleteKey(key);
            into[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) => Set(Data.Ints, key, value);

        public static void SetFloat(string key, float value) => Set(Data.Floats, key, value);

        public static void SetString(string key, string value) => Set(Data.Strings, key, value ?? string.Empty);

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out float v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            Store s = Data;
            return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Store s = Data;
            if (s.Ints.Remove(key) | s.Floats.Remove(key) | s.Strings.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            store = new Store();
            storeFile = FilePath;
            Save();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this(string.Empty)
        {
        }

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

        public byte[] bytes => (byte[])data.Clone();

        public override string ToString() => text;
    }

    public static class Resources
    {
        // Reads Resources/<path>.txt (or .bytes, .json, .xml) beside the program; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            foreach (string ext in new[] { ".txt", ".bytes", ".json", ".xml" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file))
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = Path.GetFileName(path);
                    return (T)(Object)asset;
                }
            }
            return null;
        }

        public static Object Load(string path) => Load<Object>(path);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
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
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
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
        Confined,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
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

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
}
