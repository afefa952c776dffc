using BepInEx.Logging;

namespace Elrivia.AdminHammer
{
    internal static class Log
    {
        private static ManualLogSource _s;
        /// <summary>
        /// Only the first source is kept; later calls are ignored.
        /// </summary>
        internal static void Bind(ManualLogSource s) { if (_s == null) { _s = s; } }
        internal static void Info(string m) { _s?.LogInfo(m); }
        internal static void Warn(string m) { _s?.LogWarning(m); }
    }
}
