using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jurassic;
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

        /// <summary>
        /// Names in the scriptloader file, as ServerEvents checks a loadscript name.
        /// </summary>
        static string[] bad_chars = new string[] { "..", "/", "\\", " " };

        /// <summary>
        /// Hands a script error to every script's onError, so one script can watch all. An error
        /// inside onError itself is dropped, not reported again.
        /// </summary>
        public static void OnError(string script, string message, int line)
        {
            foreach (CallistoScript s in Scripts.ToArray())
            {
                PrintCounter = 0;

                try
                {
                    s.JS.CallGlobalFunction("onError", script, line, message);
                }
                catch { }
            }
        }

        public static void AddUser(IUser userobj)
        {
            foreach (CallistoScript s in Scripts.ToArray())
                s.AddUser(userobj);
        }

        public static void RemoveUser(IUser userobj)
        {
            foreach (CallistoScript s in Scripts.ToArray())
                s.RemoveUser(userobj);
        }

        /// <summary>
        /// Loads Scripts\name\name as script "name", replacing a loaded script of that name. The
        /// script is listed before its file runs, so timers and includes made at load find it; a
        /// file that fails to run is unloaded again.
        /// </summary>
        public static bool Load(FileInfo file)
        {
            if (!Settings.js_enabled || !file.Exists)
                return false;

            string name = file.Name;
            Unload(name);

            CallistoScript script = new CallistoScript(name);

            foreach (UserObject user in UserPool.Pool)
                if (user.Connected && user.logged_in)
                    script.AddUser(user);

            foreach (WebUser web in WebPool.Pool)
                if (web.InUse && web.LoggedIn)
                    script.AddUser(web);

            if (CallistoServer.Linker.IsLinking)
                foreach (IUser linked in CallistoServer.Linker.linked_users)
                    script.AddUser(linked);

            Scripts.Add(script);
            PrintCounter = 0;

            if (!script.LoadScript(file.FullName))
            {
                script.KillScript();
                Scripts.Remove(script);
                return false;
            }

            PrintCounter = 0;

            try
            {
                script.JS.CallGlobalFunction("onLoad");
            }
            catch (JavaScriptException e)
            {
                OnError(name, e.Message, e.LineNumber);
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Calls onUnload, then drops the script with its timers and pending results.
        /// </summary>
        public static bool Unload(string name)
        {
            CallistoScript script = Scripts.Find(x => x.ScriptName == name);

            if (script == null)
                return false;

            PrintCounter = 0;

            try
            {
                script.JS.CallGlobalFunction("onUnload");
            }
            catch (JavaScriptException e)
            {
                OnError(name, e.Message, e.LineNumber);
            }
            catch { }

            Scripts.Remove(script);
            script.KillScript();
            return true;
        }

        public static void ListScripts(IUser userobj)
        {
            userobj.SendPrint("loaded scripts: " + Scripts.Count);

            foreach (CallistoScript s in Scripts.ToArray())
                userobj.SendPrint(s.ScriptName);
        }

        /// <summary>
        /// Loads the scripts named in the scriptloader file, one a line.
        /// </summary>
        public static void Autorun()
        {
            foreach (string name in AutorunList())
                Load(new FileInfo(Settings.Path + "Scripts\\" + name + "\\" + name));
        }

        /// <summary>
        /// The valid names in the scriptloader file; the Autorun static edits the same list.
        /// </summary>
        public static List<string> AutorunList()
        {
            List<string> names = new List<string>();

            try
            {
                foreach (string line in File.ReadAllLines(Settings.Path + "scriptloader"))
                {
                    string name = line.Trim();

                    if (name.Length > 3 && name.EndsWith(".js") && bad_chars.Count(x => name.Contains(x)) == 0)
                        if (!names.Contains(name))
                            names.Add(name);
                }
            }
            catch { }

            return names;
        }

        public static void Destroy()
        {
            foreach (CallistoScript s in Scripts.ToArray())
                Unload(s.ScriptName);
        }
    }
}
