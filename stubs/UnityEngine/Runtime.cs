// Stand-in for UnityEngine's Time, Debug, Application, Screen, Resources and ScriptableObject (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static float s_time, s_deltaTime, s_unscaledTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        public static float time => s_time;
        public static float deltaTime => s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static int frameCount => s_frameCount;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string trace = message is Exception ex ? ex.StackTrace ?? "" : "";
            string prefix = type == LogType.Warning ? "[Warning] " : "[" + type + "] ";
            Console.WriteLine(prefix + text + (trace.Length > 0 ? Environment.NewLine + trace : ""));
        }
    }

    public static partial class Application
    {
        /// <summary>
        /// Nothing sets it, so it is always false, while Unity reports whether it runs in batch
        /// mode.
        /// </summary>
        public static bool isBatchMode { get; }
    }

    public static partial class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 and never changes, unlike Unity's.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public static partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Host.FindObjects(typeof(T), true, true)) list.Add((T)o);
            return list.ToArray();
        }
    }

    public partial class ScriptableObject : Object
    {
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
