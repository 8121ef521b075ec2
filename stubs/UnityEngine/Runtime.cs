// Stand-in for Unity's runtime services: PlayerPrefs (in memory), Application, Resources (a folder on disk), Debug (console), yield instructions, UnityEvent and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Values live only in this dictionary for the life of the process, while Unity's PlayerPrefs
    /// persist across runs.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_prefs = new Dictionary<string, object>();

        public static bool HasKey(string key) { return s_prefs.ContainsKey(key); }
        public static void SetString(string key, string value) { s_prefs[key] = value; }
        public static void SetInt(string key, int value) { s_prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { object v; return s_prefs.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { object v; return s_prefs.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
        public static void DeleteAll() { s_prefs.Clear(); }

        /// <summary>
        /// Kept in memory, so there is nothing to write.
        /// </summary>
        public static void Save() { }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Fixed at true in this stub; Unity reports false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// A folder the host may point elsewhere.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            var cb = logMessageReceived;
            if (cb != null) cb(condition, stackTrace, type);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The Resources folder on disk; the host may point it elsewhere.
        /// </summary>
        public static string folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// path has no extension; only TextAssets are served.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            var file = Path.Combine(folder, path);
            var dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(file) + ".*"))
                return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
            return null;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The stack trace handed to logMessageReceived is always empty here, whereas Unity passes
        /// the real one.
        /// </summary>
        static void _Write(string prefix, object message, LogType type)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + text);
            Application.Raise(text, "", type);
        }

        public static void Log(object message) { _Write("", message, LogType.Log); }
        /// <summary>
        /// The context object is dropped in this stub; Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { _Write("Warning: ", message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { _Write("Error: ", message, LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { _Write("Exception: ", exception, LogType.Exception); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal System.Collections.IEnumerator m_routine;
        internal int m_resumeFrame;
        internal float m_resumeTime;
        internal AsyncOperation m_waitOp;
        internal bool m_done;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_calls.Add(call); }

        public void Invoke()
        {
            foreach (var c in m_calls.ToArray()) c();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public string path { get { return buildIndex < 0 ? "" : "Assets/Scenes/" + name + ".unity"; } }
    }

    /// <summary>
    /// Scenes are the host's build actions, in EngineLoop.AddScene order; loads happen at the end
    /// of the frame.
    /// </summary>
    public static class SceneManager
    {
        public static int sceneCountInBuildSettings { get { return EngineLoop.SceneCount; } }

        public static Scene GetActiveScene() { return EngineLoop.ActiveScene; }

        public static void LoadScene(string sceneName) { EngineLoop.QueueLoad(EngineLoop.SceneIndex(sceneName), sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { EngineLoop.QueueLoad(sceneBuildIndex, "#" + sceneBuildIndex, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return EngineLoop.QueueLoad(EngineLoop.SceneIndex(sceneName), sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return EngineLoop.QueueLoad(sceneBuildIndex, "#" + sceneBuildIndex, mode);
        }
    }
}
