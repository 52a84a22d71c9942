// Stand-in for BepInEx's logging (not the real loader): log sources whose lines go to Console.Out and to Logger.History.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = Fatal | Error | Warning | Message | Info | Debug }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void Log(LogLevel level, object data) => Logger.OnLog(new LogEventArgs(data, level, this));
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static readonly List<LogEventArgs> History = new List<LogEventArgs>();
        public static ManualLogSource LoaderSource { get; } = CreateLogSource("BepInEx");

        /// <summary>
        /// BepInEx also adds the new source to Logger.Sources; this stub keeps no list of sources.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        public static List<LogEventArgs> GetHistory() { lock (History) return new List<LogEventArgs>(History); }

        internal static void OnLog(LogEventArgs e)
        {
            lock (History)
            {
                History.Add(e);
                Console.Out.WriteLine(e.ToString());
            }
        }
    }
}
