/*
 * Implements IScript by forwarding each of its four read-only properties to a Settings field.
 * Nothing is cached, so every read returns the setting's current value.
 */
namespace callisto
{
    using ICallisto;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// Each getter reads Settings on every access, so a change to a setting shows up on the next
    /// read.
    /// </summary>
    internal class CallistoPluginScript : IScript
    {
        public bool ScriptEnabled
        {
            get
            {
                return Settings.js_enabled;
            }
        }

        public int ScriptLevel
        {
            get
            {
                return Settings.script_level;
            }
        }

        public bool ScriptInRoom
        {
            get
            {
                return Settings.js_inroom_enabled;
            }
        }

        public bool ScriptInfinite
        {
            get
            {
                return Settings.js_infinite_enabled;
            }
        }
    }
}
