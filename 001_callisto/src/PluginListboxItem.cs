/*
 * Holds the metadata read from one plugin folder's callisto.xml. Instances serve both as list
 * entries and as the handle passed to the plugin loader.
 */
namespace callisto
{
    using System.Runtime.CompilerServices;

    internal class PluginListboxItem
    {
        public string description;
        public string author;
        public string version;
        public string path;
        public string plugin_name;
        public bool gui;

        public PluginListboxItem(string description, string author, string version, string path, string plugin_name, bool gui)
        {
            this.description = description;
            this.author = author;
            this.version = version;
            this.path = path;
            this.plugin_name = plugin_name;
            this.gui = gui;
        }

        /// <summary>
        /// ListBox displays items through ToString, so listBox1 shows each plugin's name.
        /// </summary>
        public override string ToString()
        {
            return this.plugin_name;
        }

        /// <summary>
        /// Equals is not overridden here, so items compare and hash by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
