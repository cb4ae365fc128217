using System.Collections.Generic;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// One loaded plugin: its folder name and its instance.
    /// </summary>
    class CallistoPlugin
    {
        public string Name;
        public IPlugin Plugin;
    }

    /// <summary>
    /// Loads plugins from their folders under Plugins and keeps the loaded ones.
    /// </summary>
    class CallistoPluginManager
    {
        /// <summary>
        /// The plugin whose callback is running; plugin custom data is kept under its name.
        /// </summary>
        public static string CurrentPlugin = string.Empty;

        private List<CallistoPlugin> plugins = new List<CallistoPlugin>();

        public CallistoPlugin[] GetPlugins
        {
            get { lock (this.plugins) return this.plugins.ToArray(); }
        }

        public bool LoadPlugin(PluginListboxItem item)
        {
            return false;
        }

        public void KillPlugin(PluginListboxItem item)
        {
        }
    }
}
