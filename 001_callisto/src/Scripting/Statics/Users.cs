/*
 * Exposes three script-callable iterators, local, linked and banned, on a Jurassic object. Each
 * one finds the calling script by engine name and walks one of that script's user chains, reached
 * through its gbl object. It calls the supplied script function once per user, passing the user as
 * the only argument and the engine's global object as this. A non-function argument, an unknown
 * script or an empty chain makes the call do nothing.
 */
using System;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    class Users : ObjectInstance
    {
        public Users(Jurassic.ScriptEngine engine)
            : base(engine)
        {
            // Must run before the DefineProperty calls. It installs the JSFunction methods as
            // properties, and this["local"] and the others read those function values so they can
            // be redefined as sealed, which stops scripts from reassigning or deleting them.
            this.PopulateFunctions();

            this.DefineProperty("local", new PropertyDescriptor(this["local"], PropertyAttributes.Sealed), true);
            this.DefineProperty("linked", new PropertyDescriptor(this["linked"], PropertyAttributes.Sealed), true);
            this.DefineProperty("banned", new PropertyDescriptor(this["banned"], PropertyAttributes.Sealed), true);
        }

        [JSFunction(Name = "local", Flags = JSFunctionFlags.HasEngineParameter)]
        public static void Local(ScriptEngine eng, object f)
        {
            CallistoScript s;
            UserDefinedFunction func;
            callisto.Scripting.Objects.User child;

            // Only script-defined functions are accepted; a native function or any other value is
            // ignored without error.
            if ((f is UserDefinedFunction))
            {
                s = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (s != null)
                {
                    func = (UserDefinedFunction)f;
                    // Script errors raised by the callback surface as JavaScriptException and pass
                    // through to the calling script. Any other exception thrown while walking ends
                    // the loop silently.
                    try
                    {
                        child = s.gbl.FirstUser();
                        while (child != null)
                        {
                            func.Call(eng.Global, child);
                            child = child.NextUser();
                        }
                    }
                    catch (Exception e) when (!(e is JavaScriptException)) { }
                }
            }
        }

        [JSFunction(Name = "linked", Flags = JSFunctionFlags.HasEngineParameter)]
        public static void Linked(ScriptEngine eng, object f)
        {
            CallistoScript s;
            UserDefinedFunction func;
            Scripting.Objects.User child;

            if ((f is UserDefinedFunction))
            {
                s = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (s != null)
                {
                    func = (UserDefinedFunction)f;
                    try
                    {
                        // Linked users start from a separate chain head but are advanced with the
                        // same NextUser call as local users.
                        child = s.gbl.FirstLinked();
                        while (child != null)
                        {
                            func.Call(eng.Global, child);
                            child = child.NextUser();
                        }
                    }
                    catch (Exception e) when (!(e is JavaScriptException)) { }
                }
            }
        }

        [JSFunction(Name = "banned", Flags = JSFunctionFlags.HasEngineParameter)]
        public static void Banned(ScriptEngine eng, object f)
        {
            CallistoScript s;
            UserDefinedFunction func;
            Scripting.Objects.BannedUser child;

            if ((f is UserDefinedFunction))
            {
                s = ScriptManager.Scripts.Find(x => x.ScriptName == eng.ScriptName);
                if (s != null)
                {
                    func = (UserDefinedFunction)f;
                    try
                    {
                        // Banned entries are a different object type, so the callback receives
                        // BannedUser values rather than User values.
                        child = s.gbl.FirstBanned();
                        while (child != null)
                        {
                            func.Call(eng.Global, child);
                            child = child.NextUser();
                        }
                    }
                    catch (Exception e) when (!(e is JavaScriptException)) { }
                }
            }
        }
    }
}
