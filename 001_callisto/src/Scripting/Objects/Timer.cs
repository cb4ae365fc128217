/*
 * Gives scripts a Timer constructor. Each TimerInstance records the script that created it, an
 * interval of at least 500, a start time of 0 and an oncomplete function. If that script is found
 * in ScriptManager.Scripts, construction takes the next identifier from TimerList and records it
 * in the script's timer_idents. start() and stop() pass the instance to TimerList.AddTimer and
 * TimerList.RemoveTimer and return their results.
 */
using System;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    class Timer : ClrFunction
    {
        public Timer(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "Timer", new TimerInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public TimerInstance Construct()
        {
            return new TimerInstance(this.InstancePrototype);
        }
    }

    public class TimerInstance : ObjectInstance
    {
        public bool m_enabled = false;
        private int m_interval = 500;
        public ulong IDENT;

        string m_scrname;

        public string ScriptName
        {
            set
            {
                m_scrname = value;
            }
            get
            {
                return m_scrname;
            }
        }

        long m_start_time;

        public long StartTime
        {
            get
            {
                return m_start_time;
            }
            set
            {
                m_start_time = value;
            }
        }

        public TimerInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();

            ScriptName = base.Engine.ScriptName;
            StartTime = 0;

            this.DefineProperty("stop", new PropertyDescriptor(this["stop"], PropertyAttributes.Sealed), true);
            this.DefineProperty("start", new PropertyDescriptor(this["start"], PropertyAttributes.Sealed), true);

            // The script is looked up by the name taken from the engine. When no script matches,
            // IDENT stays 0 and nothing is recorded.
            var scr = ScriptManager.Scripts.Find(x => x.ScriptName == ScriptName);

            if (scr != null)
            {
                // Reads the shared counter and then advances it, so successive timers get
                // successive identifiers, for example 7 and then 8.
                IDENT = TimerList.NextIdent;
                TimerList.NextIdent++;
                scr.timer_idents.Add(IDENT);
            }
        }

        [JSFunction(Name = "start")]
        public bool Start()
        {
            return TimerList.AddTimer(this);
        }

        [JSFunction(Name = "stop")]
        public bool Stop()
        {
            return TimerList.RemoveTimer(this);
        }

        [JSProperty(Name = "interval")]
        public int Interval
        {
            get
            {
                return m_interval;
            }
            set
            {
                // Values below 500 are ignored without error: setting 200 keeps the previous
                // interval, which is 500 by default.
                if (value >= 500)
                    m_interval = value;
            }
        }

        Jurassic.Library.UserDefinedFunction _callback;

        [JSProperty(Name = "oncomplete")]
        public Jurassic.Library.UserDefinedFunction Callback
        {
            get
            {
                return this._callback;
            }
            set
            {
                this._callback = value;
            }
        }

    }
}
