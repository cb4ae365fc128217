namespace callisto
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// ListBox shows ToString, which is the plugin name. Entries are matched by plugin_name
    /// throughout, because Equals is not overridden and compares references.
    /// </summary>
    internal class PluginListboxItem
    {
        public string description;
        public string author;
        public string version;
        public string path;
        public string plugin_name;
        public bool gui;

        public PluginListboxItem(string d, string a, string v, string p, string n, bool g)
        {
            this.description = d;
            this.author = a;
            this.version = v;
            this.path = p;
            this.plugin_name = n;
            this.gui = g;
        }

        public override string ToString()
        {
            return this.plugin_name;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
