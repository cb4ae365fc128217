using System.Collections.Generic;
using Jurassic;
using callisto.Scripting.Objects;

namespace callisto.Scripting
{
    /// <summary>
    /// The running script timers. A started timer fires its oncomplete every interval until it is
    /// stopped or its script is killed.
    /// </summary>
    static class TimerList
    {
        public static ulong NextIdent = 0;

        private static List<TimerInstance> timers = new List<TimerInstance>();

        /// <summary>
        /// Starting a running timer restarts its interval.
        /// </summary>
        public static bool AddTimer(TimerInstance timer)
        {
            timer.StartTime = Helpers.UnixTimeMS;
            timer.m_enabled = true;

            if (!timers.Contains(timer))
                timers.Add(timer);

            return true;
        }

        public static bool RemoveTimer(TimerInstance timer)
        {
            timer.m_enabled = false;
            return timers.Remove(timer);
        }

        public static void RemoveScriptTimers(string script)
        {
            foreach (TimerInstance timer in timers.FindAll(x => x.ScriptName == script))
                RemoveTimer(timer);
        }

        /// <summary>
        /// Runs from the server loop. The callback's this is the timer, so it can stop itself.
        /// </summary>
        public static void UpdateTimers(long time_ms)
        {
            if (!Settings.js_enabled)
                return;

            foreach (TimerInstance timer in timers.ToArray())
                if (timer.m_enabled && time_ms - timer.StartTime >= timer.Interval)
                {
                    timer.StartTime = time_ms;

                    if (timer.Callback == null)
                        continue;

                    ScriptManager.PrintCounter = 0;

                    try
                    {
                        timer.Callback.Call(timer);
                    }
                    catch (JavaScriptException e)
                    {
                        ScriptManager.OnError(timer.ScriptName, e.Message, e.LineNumber);
                    }
                    catch { }
                }
        }
    }
}
