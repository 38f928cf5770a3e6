// Stand-in of Unity's engine, not the engine: time, application, log, input, saved preferences and
// device information of a desktop player without a renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = 0f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; }
        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }

        public static void Quit()
        {
            Debug.Log("[Application.Quit]");
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[Application.OpenURL] " + url); }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub; in Unity it is true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            switch (type)
            {
                case LogType.Warning: text = "Warning: " + text; break;
                case LogType.Error: text = "Error: " + text; break;
                case LogType.Exception: text = "Exception: " + text; break;
            }
            Console.Out.WriteLine(text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
    }

    public enum KeyCode { Escape = 27, Space = 32, Mouse0 = 323 }

    /// <summary>Fed by the host: a key pressed lasts one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        internal static void BeginFrame(IEnumerable<KeyCode> keys)
        {
            down.Clear();
            foreach (var k in keys) down.Add(k);
        }

        internal static void EndFrame() { down.Clear(); }

        static Vector3 finger;
        static bool fingerPressed, fingerLifted;

        /// <summary>The left button (a finger) in the next frames: where it is, and whether it goes down or comes up.</summary>
        internal static void Finger(Vector3 position, bool pressed, bool lifted)
        {
            finger = position;
            fingerPressed = pressed;
            fingerLifted = lifted;
        }

        /// <summary>
        /// Unity also counts a mouse button going down; here a finger press reported through Finger
        /// does not count.
        /// </summary>
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static Vector3 mousePosition { get { return finger; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button) || button == 0 && fingerPressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && fingerLifted; }
    }

    /// <summary>Kept in a file under the persistent data folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath) Reload();
                return values;
            }
        }

        internal static void Reload()
        {
            values = new Dictionary<string, object>();
            loadedFrom = FilePath;
            if (!File.Exists(loadedFrom)) return;
            foreach (var line in File.ReadAllLines(loadedFrom, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                var key = Unescape(parts[1]);
                var text = Unescape(parts[2]);
                if (parts[0] == "i") values[key] = int.Parse(text);
                else values[key] = text;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var text = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { text.Append(s[i]); continue; }
                char c = s[++i];
                text.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return text.ToString();
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = Values.Select(p => (p.Value is int ? "i" : "s") + "\t" + Escape(p.Key) + "\t" + Escape(p.Value.ToString()));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    public static class Resources
    {
        /// <summary>A prefab from the host's table, else a placeholder prefab or a blank asset.</summary>
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // A missing asset never gives null here: any non-abstract type comes back as a new
            // blank object named after the path. Unity returns null when nothing is at the path.
            if (systemTypeInstance.IsAssignableFrom(typeof(GameObject))) return Engine.LoadPrefab(path);
            if (systemTypeInstance.IsAbstract) return null;
            var blank = (Object)Activator.CreateInstance(systemTypeInstance, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }

        /// <summary>A blank sheet: ten sprites named as Unity names the parts of a sliced file, file_0 to file_9.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var sheet = new T[typeof(T).IsAbstract ? 0 : 10];
            for (int i = 0; i < sheet.Length; i++)
            {
                sheet[i] = (T)Activator.CreateInstance(typeof(T), true);
                sheet[i].name = Path.GetFileName(path) + "_" + i;
            }
            return sheet;
        }

        /// <summary>
        /// Finished at once and unloads nothing, unlike Unity, which frees unreferenced assets in
        /// the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}

namespace UnityEngine
{
    /// <summary>A desktop player without a renderer or sensors.</summary>
    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Desktop"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int supportedRenderTargetCount { get { return 0; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static int supportsStencil { get { return 0; } }
        public static bool supportsVibration { get { return false; } }
    }
}
