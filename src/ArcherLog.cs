using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Archer-only diagnostic log helper. The archer plugin intentionally has no release
    /// config gate; errors always appear in the BepInEx log so field issues are actionable.
    /// </summary>
    internal static class ArcherLog
    {
        private static readonly BepInEx.Logging.ManualLogSource Source = BepInEx.Logging.Logger.CreateLogSource("Vikings_Archer");
        /// <summary>
        /// Contexts are remembered for the process lifetime, so each context is reported once.
        /// </summary>
        private static readonly HashSet<string> ReportedContexts = new HashSet<string>();

        internal static void Warning(string message) => Source.LogWarning(message);
        internal static void Error(string message) => Source.LogError(message);
        internal static void ExceptionOnce(string context, Exception ex)
        {
            // Later exceptions with the same context are dropped silently, and the report is
            // logged at warning level.
            if (ReportedContexts.Add(context))
                Source.LogWarning(string.Format("[{0}] {1}", context, ex));
        }
    }
}
