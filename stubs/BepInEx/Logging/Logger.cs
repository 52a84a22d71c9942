// Stand-in for BepInEx's logging (not the real loader): log sources whose lines go to Console.Out and to Logger.History.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = Fatal | Error | Warning | Message | Info | Debug }

    public interface ILogSource : IDisposable
    {
        string SourceName { get; }
        event EventHandler<LogEventArgs> LogEvent;
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void Log(LogLevel level, object data) => LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
        public void Dispose() { lock (Logger.Sources) Logger.Sources.Remove(this); }
    }

    public static class Logger
    {
        public class LogSourceCollection : Collection<ILogSource>
        {
            protected override void InsertItem(int index, ILogSource item) { item.LogEvent += OnLog; base.InsertItem(index, item); }
            protected override void RemoveItem(int index) { this[index].LogEvent -= OnLog; base.RemoveItem(index); }
            protected override void ClearItems() { foreach (var s in this) s.LogEvent -= OnLog; base.ClearItems(); }
            protected override void SetItem(int index, ILogSource item) { this[index].LogEvent -= OnLog; item.LogEvent += OnLog; base.SetItem(index, item); }
        }

        public static LogSourceCollection Sources { get; } = new LogSourceCollection();
        public static readonly List<LogEventArgs> History = new List<LogEventArgs>();
        public static ManualLogSource LoaderSource { get; } = CreateLogSource("BepInEx");
        public static LogLevel ConsoleLevels = LogLevel.All;
        public static event EventHandler<LogEventArgs> Logged;

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            lock (Sources) Sources.Add(source);
            return source;
        }

        public static List<LogEventArgs> GetHistory() { lock (History) return new List<LogEventArgs>(History); }

        private static void OnLog(object sender, LogEventArgs e)
        {
            lock (History)
            {
                History.Add(e);
                if ((ConsoleLevels & e.Level) != 0) Console.Out.WriteLine(e.ToString());
            }
            Logged?.Invoke(sender, e);
        }
    }
}
