/*
 * Exposes a stats object whose properties read the server counters through one static
 * CallistoPluginStats each time they are accessed, so scripts see current values rather than ones
 * captured at creation.
 */
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// The server's counters, as plugins see them through IStats; read only.
    /// </summary>
    internal class Stats : ObjectInstance
    {
        /// <summary>
        /// Shared by every engine, since the properties are static.
        /// </summary>
        static CallistoPluginStats stats = new CallistoPluginStats();

        public Stats(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();
        }

        [JSProperty(Name = "currentUsers")]
        public static int CurrentUsers { get { return (int)stats.CurrentUserCount; } set { } }

        [JSProperty(Name = "peakUsers")]
        public static int PeakUsers { get { return (int)stats.PeakUserCount; } set { } }

        [JSProperty(Name = "joinCount")]
        public static int JoinCount { get { return (int)stats.JoinCount; } set { } }

        [JSProperty(Name = "partCount")]
        public static int PartCount { get { return (int)stats.PartCount; } set { } }

        [JSProperty(Name = "rejectionCount")]
        public static int RejectionCount { get { return (int)stats.RejectionCount; } set { } }

        [JSProperty(Name = "floodCount")]
        public static int FloodCount { get { return (int)stats.FloodCount; } set { } }

        [JSProperty(Name = "invalidLoginAttempts")]
        public static int InvalidLoginAttempts { get { return (int)stats.InvalidLoginAttempts; } set { } }

        [JSProperty(Name = "privateMessages")]
        public static int PrivateMessages { get { return (int)stats.PrivateMessages; } set { } }

        [JSProperty(Name = "publicMessages")]
        public static int PublicMessages { get { return (int)stats.PublicMessages; } set { } }

        [JSProperty(Name = "dataSent")]
        public static double DataSent { get { return stats.DataSent; } set { } }

        [JSProperty(Name = "dataReceived")]
        public static double DataReceived { get { return stats.DataReceived; } set { } }
    }
}
