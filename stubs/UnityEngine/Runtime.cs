// Stand-in for UnityEngine's Time, Debug, Application, Screen, Resources and ScriptableObject (not the real engine).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static float s_time, s_deltaTime, s_unscaledTime, s_unscaledDeltaTime, s_fixedTime, s_levelStart;
        internal static int s_frameCount;
        public static bool inFixedTimeStep { get; internal set; }
        public static float time => inFixedTimeStep ? s_fixedTime : s_time;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedTime => s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_frameCount;
        public static float realtimeSinceStartup => s_unscaledTime;
        public static float timeSinceLevelLoad => s_time - s_levelStart;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string trace = message is Exception ex ? ex.StackTrace ?? "" : "";
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[" + type + "] ";
            Console.WriteLine(prefix + text + (trace.Length > 0 ? Environment.NewLine + trace : ""));
            Application.RaiseLog(text, trace, type);
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static bool isBatchMode { get; set; }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string productName { get; set; } = "Valheim";
        public static string version { get; set; } = "0.0.0";
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        public static string dataPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valheim_Data");

        // Raises quitting; the host's process goes on.
        public static void Quit() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // Host call: makes an asset loadable by Resources.Load(path).
        public static void Register(string path, Object asset) => s_assets[path] = asset;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Host.FindObjects(typeof(T), true, true)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type) => Host.FindObjects(type, true, true).ToArray();
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!s_assets.TryGetValue(path, out var o) || !o) return null;
            if (systemTypeInstance.IsInstanceOfType(o)) return o;
            return o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) ? go.GetComponent(systemTypeInstance) : null;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className) => CreateInstance(AssetBundle.ResolveType(className, typeof(ScriptableObject)));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.Message(so, "Awake");
            Host.Message(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
