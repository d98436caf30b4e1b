// Stand-in for the Unity engine's platform services: Input, Screen, Application, Debug, Resources,
// PlayerPrefs (a file in persistentDataPath) and SceneManager. The host feeds input and scenes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode { None, Alpha2 }

    public static class Input
    {
        internal static bool mouseDown;
        internal static KeyCode keyDown;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 can ever read true in this stub, while Unity also reports the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;

        internal static void Clear()
        {
            mouseDown = false;
            keyDown = KeyCode.None;
        }
    }

    public enum ScreenOrientation { Portrait, LandscapeLeft }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 720;
        public static int height { get; internal set; } = 1280;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = string.Empty;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // A registered asset, or a TextAsset read from Resources/<path>.txt beside the program.
        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out var found))
                return found as T;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (typeof(T) == typeof(TextAsset) && File.Exists(file))
                return new TextAsset(File.ReadAllText(file)) as T;
            return null;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string loadedFrom;

        static string File() => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values()
        {
            if (loadedFrom != Application.persistentDataPath)
            {
                loadedFrom = Application.persistentDataPath;
                values.Clear();
                if (System.IO.File.Exists(File()))
                    foreach (var line in System.IO.File.ReadAllLines(File()))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0)
                            values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
            }
            return values;
        }

        static string Get(string key) => Values().TryGetValue(key, out var v) ? v : null;

        /// <summary>
        /// Every value is kept as text, so a key saved with SetString is parsed here and may give a
        /// number or throw, unlike Unity, where GetInt on a string key gives the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetInt(string key, int value) => Values()[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values()[key] = value;

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values())
                lines.Add(pair.Key + "\t" + pair.Value);
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(File(), lines);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        // The load happens at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            Engine.loads.Add(new AsyncOperation { scene = sceneName, progress = 0.9f });
        }

        // Progress rises over frames to 0.9 and waits there until allowSceneActivation.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            Engine.loads.Add(op);
            return op;
        }
    }
}
