using System.Collections.Generic;
using System.IO;
using ICallisto;

namespace callisto.Scripting
{
    /// <summary>
    /// The loaded scripts, each in Scripts\name\name under Settings.Path.
    /// </summary>
    static class ScriptManager
    {
        public static List<CallistoScript> Scripts = new List<CallistoScript>();
        public static int PrintCounter = 0;
        public static List<System.Reflection.Assembly> Extensions = new List<System.Reflection.Assembly>();

        public static void OnError(string script, string message, int line) { }
        public static void AddUser(IUser userobj) { }
        public static void RemoveUser(IUser userobj) { }
        public static bool Load(FileInfo file) { return false; }
        public static bool Unload(string name) { return false; }
        public static void ListScripts(IUser userobj) { }
        public static void Autorun() { }
        public static void Destroy() { }
    }
}
