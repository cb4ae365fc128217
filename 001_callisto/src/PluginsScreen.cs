/*
 * Manages the plugins screen. SetValues scans each subfolder of the Plugins directory and fills
 * available_list and listBox2 from that folder's callisto.xml. SetAutoLoads then loads the plugins
 * named in plugins.xml, matching only against entries SetValues has already found. Loading and
 * unloading go through ServerEvents.Plugins, and for plugins marked gui the OnPluginLoaded and
 * OnPluginUnloaded events are raised with the plugin name. loaded_list and listBox1 hold the same
 * item instances in step, and UpdateAutoLoadList writes each change of the loaded set back to
 * plugins.xml.
 */
namespace callisto
{
    using ICallisto;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    public partial class PluginsScreen : System.Windows.Forms.UserControl
    {
        private ToolTip tip = new ToolTip();
        /// <summary>
        /// Plugins found on disk, unique by plugin_name. listBox2 mirrors it, holding only the name
        /// strings.
        /// </summary>
        private List<PluginListboxItem> available_list = new List<PluginListboxItem>();
        /// <summary>
        /// Plugins currently loaded. listBox1 holds these same object references, which lets
        /// listBox1.Items.Remove find them.
        /// </summary>
        private List<PluginListboxItem> loaded_list = new List<PluginListboxItem>();

        public event PluginLoadedDelegate OnPluginLoaded;

        public event PluginUnloadedDelegate OnPluginUnloaded;

        public event PleaseWaitDelegate OnStallRequired;

        public PluginsScreen()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the available list from disk but leaves loaded_list untouched.
        /// </summary>
        public void SetValues()
        {
            this.available_list.Clear();
            this.listBox2.Items.Clear();
            foreach (string folder in Directory.GetDirectories(Settings.Path + @"Plugins"))
            {
                // A folder is skipped silently if callisto.xml is missing, malformed or lacks the
                // description, author, version or gui node, because the null node throws into the
                // empty catch.
                try
                {
                    bool gui;
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(File.ReadAllText(folder + @"\callisto.xml"));
                    XmlNode documentElement = document.DocumentElement;
                    string description = documentElement.SelectSingleNode("/plugin/description").InnerText;
                    string author = documentElement.SelectSingleNode("/plugin/author").InnerText;
                    string version = documentElement.SelectSingleNode("/plugin/version").InnerText;
                    // bool.TryParse accepts "true" or "false" in any case. Any other text makes
                    // the plugin non-gui.
                    if (!bool.TryParse(documentElement.SelectSingleNode("/plugin/gui").InnerText, out gui))
                    {
                        gui = false;
                    }
                    DirectoryInfo info = new DirectoryInfo(folder);
                    PluginListboxItem item = new PluginListboxItem(description, author, version, folder, info.Name, gui);
                    // The folder name becomes plugin_name, and the first folder with a given name
                    // wins.
                    if (this.available_list.Find(x => x.plugin_name == item.plugin_name) == null)
                    {
                        this.available_list.Add(item);
                        this.listBox2.Items.Add(item.plugin_name);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Must run after SetValues, because names in plugins.xml only load when they match an
        /// entry already in available_list.
        /// </summary>
        public void SetAutoLoads()
        {
            this.loaded_list.Clear();
            this.listBox1.Items.Clear();
            FileStream stream = null;
            try
            {
                stream = new FileStream(Settings.Path + "plugins.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("plugins");
                // Each item's name element holds the plugin name as Base64 of its UTF-8 bytes; for
                // example, "abc" is stored as "YWJj".
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("name");
                    string plugin_name = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
                    PluginListboxItem i = this.available_list.Find(x => x.plugin_name == plugin_name);
                    if (i != null)
                    {
                        // Skips names already loaded, so duplicate entries in the file load only
                        // once.
                        if (this.loaded_list.Find(x => x.plugin_name == i.plugin_name) == null)
                        {
                            if (ServerEvents.Plugins.LoadPlugin(i))
                            {
                                // The empty catch also absorbs the exception raised when
                                // OnPluginLoaded has no subscriber, so loading still completes.
                                try
                                {
                                    if (i.gui)
                                    {
                                        this.OnPluginLoaded(i.plugin_name);
                                    }
                                }
                                catch
                                {
                                }
                                // Only plugins that LoadPlugin accepted are recorded as loaded.
                                this.loaded_list.Add(i);
                                this.listBox1.Items.Add(i);
                            }
                        }
                    }
                }
                reader.Close();
                stream.Flush();
                stream.Close();
            }
            catch
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Overwrites plugins.xml with one item per loaded plugin, in load order, using the same
        /// Base64 encoding SetAutoLoads decodes. Write errors are ignored.
        /// </summary>
        private void UpdateAutoLoadList()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings {
                    Indent = true
                };
                XmlWriter writer = XmlWriter.Create(Settings.Path + "plugins.xml", settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("plugins");
                foreach (PluginListboxItem item in this.loaded_list)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("name", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.plugin_name)));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(Settings.Path + "Plugins");
            }
            catch
            {
            }
        }

        /// <summary>
        /// listBox2 holds name strings, so the hovered entry is cast to string and looked up in
        /// available_list. The tooltip shows four lines: name, description, "by" author, and
        /// version.
        /// </summary>
        private void ShowToolTip(object sender, EventArgs e)
        {
            PluginListboxItem item;
            string text;
            ListBox box = (ListBox) sender;
            // IndexFromPoint returns -1 when the pointer is over no entry, and then no tooltip is
            // set.
            int i = box.IndexFromPoint(box.PointToClient(Control.MousePosition));
            if (i > -1)
            {
                item = this.available_list.Find(x => x.plugin_name == (string) box.Items[i]);
                if (item != null)
                {
                    text = item.plugin_name + "\r\n";
                    text = text + item.description + "\r\n";
                    text = text + "by " + item.author + "\r\n";
                    text = text + item.version;
                    this.tip.SetToolTip(box, text);
                }
            }
        }

        /// <summary>
        /// Double-clicking an available plugin loads it, or reloads it if it is already loaded.
        /// </summary>
        private void listBox2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListBox box = (ListBox) sender;
            int i = box.IndexFromPoint(box.PointToClient(Control.MousePosition));
            if (i > -1)
            {
                // Raised before any plugin work, even if the lookup then finds nothing.
                this.OnStallRequired();
                PluginListboxItem item = this.available_list.Find(x => x.plugin_name == (string) box.Items[i]);
                if (item != null)
                {
                    // Already-loaded branch: the plugin is killed and loaded again, with the gui
                    // events firing around it.
                    if (this.loaded_list.Find(x => x.plugin_name == item.plugin_name) != null)
                    {
                        ServerEvents.Plugins.KillPlugin(item);
                        try
                        {
                            if (item.gui)
                            {
                                this.OnPluginUnloaded(item.plugin_name);
                            }
                        }
                        catch
                        {
                        }
                        if (ServerEvents.Plugins.LoadPlugin(item))
                        {
                            try
                            {
                                if (item.gui)
                                {
                                    this.OnPluginLoaded(item.plugin_name);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // A failed reload drops the plugin from both loaded views and from
                            // plugins.xml, so it will not load automatically next time.
                            this.listBox1.Items.Remove(this.loaded_list.Find(x => x.plugin_name == item.plugin_name));
                            this.loaded_list.RemoveAll(x => x.plugin_name == item.plugin_name);
                            this.UpdateAutoLoadList();
                            MessageBox.Show("Failed in loading plugin!");
                        }
                    }
                    else
                    {
                        // A new load is recorded and saved only on success; on failure loaded_list
                        // and plugins.xml stay unchanged.
                        if (ServerEvents.Plugins.LoadPlugin(item))
                        {
                            try
                            {
                                if (item.gui)
                                {
                                    this.OnPluginLoaded(item.plugin_name);
                                }
                            }
                            catch
                            {
                            }
                            this.loaded_list.Add(item);
                            this.listBox1.Items.Add(item);
                            this.UpdateAutoLoadList();
                        }
                        else
                        {
                            MessageBox.Show("Failed in loading plugin!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh re-scans the folder only and does not reload or auto-load anything.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.OnStallRequired();
            this.SetValues();
        }

        private void unloadPluginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedIndex > -1)
            {
                // listBox1 holds PluginListboxItem objects, so the selected entry is cast directly
                // and matched by name in loaded_list.
                PluginListboxItem item = this.loaded_list.Find(x => x.plugin_name == ((PluginListboxItem) this.listBox1.Items[this.listBox1.SelectedIndex]).plugin_name);
                if (item != null)
                {
                    this.OnStallRequired();
                    ServerEvents.Plugins.KillPlugin(item);
                    this.loaded_list.RemoveAll(x => x.plugin_name == item.plugin_name);
                    // SelectedIndex is read before the row is removed, so it still points at the
                    // chosen entry.
                    this.listBox1.Items.RemoveAt(this.listBox1.SelectedIndex);
                    try
                    {
                        if (item.gui)
                        {
                            this.OnPluginUnloaded(item.plugin_name);
                        }
                    }
                    catch
                    {
                    }
                    this.UpdateAutoLoadList();
                }
            }
        }
    }
}
