using callisto.Scripting.Objects;

namespace callisto.Scripting
{
    /// <summary>
    /// The running script timers.
    /// </summary>
    static class TimerList
    {
        public static ulong NextIdent = 0;

        public static bool AddTimer(TimerInstance timer) { return false; }
        public static bool RemoveTimer(TimerInstance timer) { return false; }
        public static void RemoveScriptTimers(string script) { }
        public static void UpdateTimers(long time_ms) { }
    }
}
