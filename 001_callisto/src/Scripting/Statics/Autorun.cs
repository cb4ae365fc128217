/*
 * Gives scripts an autorun object whose add, remove and list functions edit the scriptloader file
 * through ScriptManager.AutorunList. Each edit reads the current list, changes it in memory and
 * rewrites the whole file with Save, so the file holds the state, not this object.
 */
using System.Collections.Generic;
using System.Linq;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// The scripts loaded at server start, the scriptloader file in Settings.Path, a name a line.
    /// </summary>
    internal class Autorun : ObjectInstance
    {
        /// <summary>
        /// Substrings that disqualify a name; they keep it a bare file name without parent steps,
        /// separators or spaces.
        /// </summary>
        static string[] bad_chars = new string[] { "..", "/", "\\", " " };

        public Autorun(ScriptEngine engine) : base(engine)
        {
            // PopulateFunctions creates the add, remove and list properties from the JSFunction
            // attributes, and the next lines redefine them as Sealed so scripts can't reassign or
            // delete them.
            this.PopulateFunctions();

            this.DefineProperty("add", new PropertyDescriptor(this["add"], PropertyAttributes.Sealed), true);
            this.DefineProperty("remove", new PropertyDescriptor(this["remove"], PropertyAttributes.Sealed), true);
            this.DefineProperty("list", new PropertyDescriptor(this["list"], PropertyAttributes.Sealed), true);
        }

        /// <summary>
        /// False for a name that is not a script name or is listed already.
        /// </summary>
        [JSFunction(Name = "add")]
        public static bool Add(object name)
        {
            if (name is Undefined || name == null)
                return false;

            string filename = name.ToString();
            List<string> names = ScriptManager.AutorunList();

            // Needs at least one character before ".js", so "a.js" passes and ".js" alone is
            // refused; a name already listed also returns false.
            if (filename.Length > 3 && filename.EndsWith(".js") && bad_chars.Count(x => filename.Contains(x)) == 0)
                if (!names.Contains(filename))
                {
                    names.Add(filename);
                    return Save(names);
                }

            return false;
        }

        [JSFunction(Name = "remove")]
        public static bool Remove(object name)
        {
            if (name is Undefined || name == null)
                return false;

            List<string> names = ScriptManager.AutorunList();
            // The && skips Save when the name was not listed, so a missing name returns false
            // without rewriting the file.
            return names.Remove(name.ToString()) && Save(names);
        }

        [JSFunction(Name = "list", Flags = JSFunctionFlags.HasEngineParameter)]
        public static ArrayInstance List(ScriptEngine eng)
        {
            return eng.Array.New(ScriptManager.AutorunList().ToArray<object>());
        }

        private static bool Save(List<string> names)
        {
            try
            {
                System.IO.File.WriteAllLines(Settings.Path + "scriptloader", names);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
