using System.Linq;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// Script file storage in Scripts\&lt;script&gt;\data\, the folder Avatar.load reads. Inside this
    /// namespace File means this class, so it also carries the two System.IO.File methods the
    /// statics use.
    /// </summary>
    internal class File : ObjectInstance
    {
        /// <summary>
        /// Data file names, as Avatar.load takes them: no extension and no path.
        /// </summary>
        static string[] bad_file_chars = { ".", "/", "\\", " " };
        static string[] bad_script_chars = { "..", "/", "\\", " " };

        public File(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();

            this.DefineProperty("save", new PropertyDescriptor(this["save"], PropertyAttributes.Sealed), true);
            this.DefineProperty("load", new PropertyDescriptor(this["load"], PropertyAttributes.Sealed), true);
        }

        public static string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public static void WriteAllText(string path, string contents)
        {
            System.IO.File.WriteAllText(path, contents);
        }

        /// <summary>
        /// save(name, script, text) writes the text as UTF-8 to that script's data folder, as
        /// live.js stores a downloaded script's data files.
        /// </summary>
        [JSFunction(Name = "save")]
        public static bool Save(object f, object s, object text)
        {
            if (f is Undefined || s is Undefined || text is Undefined || f == null || s == null || text == null)
                return false;

            string filename = f.ToString();
            string script = s.ToString();

            if (filename.Length > 1 && bad_file_chars.Count(x => filename.Contains(x)) == 0)
                if (script.Length > 3 && script.EndsWith(".js") && bad_script_chars.Count(x => script.Contains(x)) == 0)
                    try
                    {
                        System.IO.Directory.CreateDirectory(Settings.Path + "Scripts\\" + script + "\\data");
                        System.IO.File.WriteAllText(Settings.Path + "Scripts\\" + script + "\\data\\" + filename, text.ToString());
                        return true;
                    }
                    catch { }

            return false;
        }

        /// <summary>
        /// load(name) reads a file from the calling script's data folder, or gives null.
        /// </summary>
        [JSFunction(Name = "load", Flags = JSFunctionFlags.HasEngineParameter)]
        public static string Load(ScriptEngine eng, object f)
        {
            if (f is Undefined || f == null)
                return null;

            string filename = f.ToString();

            if (filename.Length > 1 && bad_file_chars.Count(x => filename.Contains(x)) == 0)
                try
                {
                    return System.IO.File.ReadAllText(Settings.Path + "Scripts\\" + eng.ScriptName + "\\data\\" + filename);
                }
                catch { }

            return null;
        }
    }
}
