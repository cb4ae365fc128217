using System.Runtime.CompilerServices;
using Jurassic;

namespace callisto
{
    /// <summary>
    /// Each script's engine carries the script's name. Jurassic's ScriptEngine has no such
    /// property and is sealed, so the name is kept beside it.
    /// </summary>
    static class ScriptEngineName
    {
        static ConditionalWeakTable<ScriptEngine, string> names = new ConditionalWeakTable<ScriptEngine, string>();

        extension(ScriptEngine engine)
        {
            public string ScriptName
            {
                get { string name; return names.TryGetValue(engine, out name) ? name : null; }
                set { names.Remove(engine); names.Add(engine, value); }
            }
        }
    }
}
