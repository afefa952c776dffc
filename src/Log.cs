/*
 * Thin wrapper that sends messages to a bound BepInEx log source.
 */
using BepInEx.Logging;

namespace Elrivia.AdminHammer
{
    internal static class Log
    {
        private static ManualLogSource _source;
        /// <summary>
        /// The first bound source is kept, and messages sent before binding are dropped.
        /// </summary>
        internal static void Bind(ManualLogSource source) { if (_source == null) { _source = source; } }
        internal static void Info(string message) { _source?.LogInfo(message); }
        internal static void Warn(string message) { _source?.LogWarning(message); }
    }
}
