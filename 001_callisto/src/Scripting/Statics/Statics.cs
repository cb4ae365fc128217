using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// Script file storage. Inside this namespace File means this class, so it also carries the
    /// two System.IO.File methods the statics use.
    /// </summary>
    internal class File : ObjectInstance
    {
        public File(ScriptEngine engine) : base(engine) { }

        public static string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public static void WriteAllText(string path, string contents)
        {
            System.IO.File.WriteAllText(path, contents);
        }
    }

    internal class Base64 : ObjectInstance
    {
        public Base64(ScriptEngine engine) : base(engine) { }
    }

    internal class Stats : ObjectInstance
    {
        public Stats(ScriptEngine engine) : base(engine) { }
    }

    internal class Room : ObjectInstance
    {
        public Room(ScriptEngine engine) : base(engine) { }
    }

    internal class Reg : ObjectInstance
    {
        public Reg(ScriptEngine engine) : base(engine) { }
    }

    internal class Autorun : ObjectInstance
    {
        public Autorun(ScriptEngine engine) : base(engine) { }
    }
}
