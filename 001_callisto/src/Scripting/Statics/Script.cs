/*
 * Gives running scripts a static object for managing scripts: creating, loading, writing and
 * unloading them, evaluating code in another script's engine, and pulling extra .js files into the
 * caller's own engine. Files live under Settings.Path plus Scripts, with one folder per script
 * named like its main file, so a.js is stored at Scripts\a.js\a.js. Names are checked against
 * bad_chars before file paths are built from them. File and evaluation failures come back as false
 * or null rather than as exceptions.
 */
using System;
using System.Linq;
using Jurassic;
using Jurassic.Library;
using System.IO;

namespace callisto.Scripting.Statics
{
    class Script : ObjectInstance
    {
        public Script(ScriptEngine engine) : base(engine)
        {
            // Each function defined by PopulateFunctions is redefined with Sealed attributes, so
            // script code cannot replace it on this object.
            this.PopulateFunctions();
            this.DefineProperty("name", new PropertyDescriptor(this["name"], PropertyAttributes.Sealed), true);
            this.DefineProperty("create", new PropertyDescriptor(this["create"], PropertyAttributes.Sealed), true);
            this.DefineProperty("load", new PropertyDescriptor(this["load"], PropertyAttributes.Sealed), true);
            this.DefineProperty("write", new PropertyDescriptor(this["write"], PropertyAttributes.Sealed), true);
            this.DefineProperty("writeInclude", new PropertyDescriptor(this["writeInclude"], PropertyAttributes.Sealed), true);
            this.DefineProperty("eval", new PropertyDescriptor(this["eval"], PropertyAttributes.Sealed), true);
            this.DefineProperty("include", new PropertyDescriptor(this["include"], PropertyAttributes.Sealed), true);
            this.DefineProperty("kill", new PropertyDescriptor(this["kill"], PropertyAttributes.Sealed), true);
            this.DefineProperty("includeScripts", new PropertyDescriptor(this["includeScripts"], PropertyAttributes.Sealed), true);
        }

        /// <summary>
        /// Returns the calling engine's name, the same value include and includeScripts use to find
        /// the caller's folder and its entry in ScriptManager.Scripts.
        /// </summary>
        [JSFunction(Name = "name", Flags = JSFunctionFlags.HasEngineParameter)]
        public static string Name(ScriptEngine eng)
        {
            return eng.ScriptName;
        }

        [JSFunction(Name = "create")]
        public static bool Create(object name)
        {
            if (name is Undefined || name == null)
                return false;

            string filename = name.ToString();
            if (filename.Length>0)
            {
                ScriptManager.Unload(filename);
                var scr = new CallistoScript(filename);
                // The new script starts with every current user: connected and logged-in users,
                // in-use and logged-in web clients, and, while the linker is linking, every linked
                // user.
                foreach (var user in UserPool.Pool)
                {
                    if (user.Connected)
                        if (user.logged_in)
                            scr.AddUser(user);
                }
                foreach (var web in WebPool.Pool)
                {
                    if (web.InUse)
                        if (web.LoggedIn)
                            scr.AddUser(web);
                }
                if (CallistoServer.Linker.IsLinking)
                {
                    foreach (var linkeduser in CallistoServer.Linker.linked_users)
                    {
                        scr.AddUser(linkeduser);
                    }
                }
                ScriptManager.Scripts.Add(scr);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// A single dot is allowed here, so names such as main.js pass, while ../x.js or sub/x.js
        /// are refused.
        /// </summary>
        static string[] bad_chars = new string[] { "..", "/", "\\", " " };

        [JSFunction(Name = "load")]
        public static bool Load(object name)
        {
            if (name is Undefined || name == null)
                return false;
            string filename = name.ToString();
            // The name must be longer than three characters and end in .js, so x.js passes but .js
            // does not. The script is then loaded from its own folder, for example
            // Scripts\x.js\x.js.
            if (filename.Length>3 && filename.EndsWith(".js"))
                if (bad_chars.Count(x => filename.Contains(x)) == 0)
                    return ScriptManager.Load(new FileInfo(Settings.Path + "Scripts\\" + filename + "\\" + filename));
            return false;
        }

        [JSFunction(Name = "write")]
        public static bool Save(object name, object src)
        {
            if (name is Undefined || src is Undefined || name == null || src == null)
                return false;
            string filename = name.ToString();
            string source = src.ToString();
            if (filename.Length>3 && filename.EndsWith(".js"))
                if(bad_chars.Count(x => filename.Contains(x)) == 0)
                    try
                    {
                        // The folder is created when missing, so write() can produce a brand-new
                        // script. WriteAllText then overwrites any existing file.
                        if (!Directory.Exists(Settings.Path + "Scripts\\" + filename)) Directory.CreateDirectory(Settings.Path + "Scripts\\" + filename);
                        File.WriteAllText(Settings.Path + "Scripts\\" + filename + "\\" + filename, source);
                        return true;
                    }
                    catch
                    {

                    }
            return false;
        }

        [JSFunction(Name = "writeInclude")]
        public static bool SaveInclude(object name, object inc, object src)
        {
            // Stores src as an extra file inside the named script's folder, with both names
            // checked separately. For example, name a.js with inc lib.js writes
            // Scripts\a.js\lib.js.
            if (name is Undefined || inc is Undefined || src is Undefined || name == null || inc == null || src == null)
                return false;
            string filename = name.ToString();
            string include = inc.ToString();
            string source = src.ToString();
            if (filename.Length > 3 && filename.EndsWith(".js"))
                if (bad_chars.Count(x => filename.Contains(x)) == 0)
                    if (include.Length > 3 && include.EndsWith(".js"))
                        if (bad_chars.Count(x => include.Contains(x)) == 0)
                            try
                            {
                                if (!Directory.Exists(Settings.Path + "Scripts\\" + filename)) Directory.CreateDirectory(Settings.Path + "Scripts\\" + filename);
                                File.WriteAllText(Settings.Path + "Scripts\\" + filename + "\\" + include, source);
                                return true;
                            }
                            catch
                            {

                            }
            return false;
        }

        [JSFunction(Name = "eval")]
        public static string Eval(object name, object src)
        {
            if (name is Undefined || src is Undefined || name == null || src == null)
                return null;
            string str = name.ToString();
            var script = ScriptManager.Scripts.Find(x => x.ScriptName == str);
            if (script != null)
            {
                str = src.ToString();
                try
                {
                    // The code runs in the named script's own engine, so it sees and changes that
                    // script's globals rather than the caller's.
                    var ret = script.JS.Evaluate(str);
                    // Booleans are lowercased so that true comes back as true, not .NET's True.
                    // Other values use their ToString text.
                    if (ret is bool)
                        return ret.ToString().ToLower();
                    else
                        return ret.ToString();
                }
                catch (JavaScriptException jsex)
                {
                    // JavaScript errors are reported against the target script with their message
                    // and line number. Any other failure, or an unknown script name, returns null
                    // without a report.
                    ScriptManager.OnError(script.ScriptName, jsex.Message, jsex.LineNumber);
                }
                catch
                {

                }
            }
            return null;
        }

        [JSFunction(Name = "include", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool Include(ScriptEngine eng, object inc, object fldr)
        {
            if (inc is Undefined || inc == null || fldr is Undefined || fldr == null)
                return false;
            string folder = fldr.ToString();
            string include = inc.ToString();
            string include_src = null;
            if (include.Length > 3 && include.EndsWith(".js") && folder.Length > 3)
                if (bad_chars.Count(x => include.Contains(x)) == 0 && bad_chars.Count(x => folder.Contains(x)) == 0)
                {
                    try
                    {
                        include_src = File.ReadAllText(Settings.Path + "Scripts\\" + eng.ScriptName + "\\" + folder + "\\" + include);
                    }
                    catch
                    {

                    }
                }
            if (include_src != null)
            {
                // The engine is found again by name in ScriptManager.Scripts. If the caller is not
                // listed, the source is read but never run, and false is returned.
                var i_scr = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (i_scr != null)
                {
                    try
                    {
                        // Unlike eval(), errors thrown by the included code are not passed to
                        // OnError. They only make include return false.
                        i_scr.JS.Evaluate(include_src);
                        return true;
                    }
                    catch
                    {

                    }
                }
            }
            return false;
        }

        [JSFunction(Name = "include", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool Include(ScriptEngine eng, object inc)
        {
            if (inc is Undefined || inc == null)
                return false;
            string include = inc.ToString();
            string include_src = null;
            if (include.Length > 3 && include.EndsWith(".js"))
                if (bad_chars.Count(x => include.Contains(x)) == 0)
                {
                    try
                    {
                        include_src = File.ReadAllText(Settings.Path + "Scripts\\" + eng.ScriptName + "\\" + include);
                    }
                    catch
                    {

                    }
                }
            if (include_src != null)
            {
                var i_scr = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (i_scr != null)
                {
                    try
                    {
                        i_scr.JS.Evaluate(include_src);
                        return true;
                    }
                    catch
                    {

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluates every .js file in a subfolder of the caller's script folder. Each file has its
        /// own try, so one bad file does not stop the rest.
        /// </summary>
        [JSFunction(Name = "includeScripts", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool IncludeScripts(ScriptEngine eng, object inc)
        {
            if (inc is Undefined || inc == null)
                return false;
            string include = inc.ToString();
            string[] files = null;
            if (include.Length > 3)
                if (bad_chars.Count(x => include.Contains(x)) == 0)
                {
                    try
                    {
                        // Directory.GetFiles guarantees no order, so a file cannot count on
                        // another having run first. A missing folder leaves files null, and the
                        // call returns false.
                        files = Directory.GetFiles(Settings.Path + "Scripts\\" + eng.ScriptName + "\\" + include + "\\", "*.js");
                    }
                    catch
                    {

                    }
                }
            if (files != null)
            {
                var i_scr = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (i_scr != null)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            string include_src = File.ReadAllText(file);
                            if (include_src != null)
                            {
                                i_scr.JS.Evaluate(include_src);
                            }
                        }
                        catch
                        {

                        }
                    }
                    // True only means the folder was listed and the caller was found, even if the
                    // folder was empty or some files failed.
                    return true;
                }
            }
            return false;
        }

        [JSFunction(Name = "kill")]
        public static bool Kill(object name)
        {
            if (name is Undefined || name == null)
                return false;
            // Any non-null name is passed on as text, and the result is whatever
            // ScriptManager.Unload reports.
            return ScriptManager.Unload(name.ToString());
        }
    }
}
