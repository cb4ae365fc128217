/*
 * Exposes a room object whose properties read through a single static CallistoPluginRoom on every
 * access, shared by all engines.
 */
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// The room as plugins see it through IRoom. Only topic can be set.
    /// </summary>
    internal class Room : ObjectInstance
    {
        static CallistoPluginRoom room = new CallistoPluginRoom();

        public Room(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();
        }

        [JSProperty(Name = "name")]
        public static string Name { get { return room.Name; } set { } }

        [JSProperty(Name = "topic")]
        public static string Topic { get { return room.Topic; } set { room.Topic = value; } }

        [JSProperty(Name = "botName")]
        public static string BotName { get { return room.BotName; } set { } }

        [JSProperty(Name = "port")]
        public static int Port { get { return room.Port; } set { } }

        [JSProperty(Name = "externalIp")]
        public static string ExternalIp { get { return room.ExternalIP.ToString(); } set { } }

        [JSProperty(Name = "hashlink")]
        public static string Hashlink { get { return room.Hashlink; } set { } }

        [JSProperty(Name = "startTime")]
        public static double StartTime { get { return room.StartTime; } set { } }
    }
}
