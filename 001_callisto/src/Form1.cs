/*
 * Loads the saved settings, passwords and bans, prepares the plugin manager and the Plugins,
 * Scripts and Extensions folders, then builds a Room tab from the settings beside the Plugins and
 * Scripting screens. Start copies the controls back into Settings, saves them and starts a new
 * CallistoServer; Stop stops it and tells the plugins, and Settings.ServerRunning makes repeated
 * calls do nothing. The server's UDP report arrives on its own thread and is passed to the UI
 * thread to refresh the UDP label. Plugin load and unload events add and remove a tab named after
 * the plugin.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace callisto
{
    /// <summary>
    /// The main window: the room's settings, Start and Stop, the plugins and scripting screens
    /// and the UDP channel list figures.
    /// </summary>
    class Form1 : Form
    {
        /// <summary>
        /// Created anew by each StartServer; StopServer uses it only while Settings.ServerRunning
        /// is true.
        /// </summary>
        private CallistoServer server;

        private TextBox name = new TextBox { Width = 200 };
        private TextBox topic = new TextBox { Width = 200 };
        private TextBox bot = new TextBox { Width = 200 };
        /// <summary>
        /// Setting Value outside 1..65535 throws, so the saved port read into it must lie in this
        /// range.
        /// </summary>
        private NumericUpDown port = new NumericUpDown { Minimum = 1, Maximum = 65535, Width = 80 };
        private ComboBox language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private CheckBox web = new CheckBox { Text = "Allow web clients", AutoSize = true };
        private CheckBox captcha = new CheckBox { Text = "Spam-bot captcha for web clients", AutoSize = true };
        private CheckBox linking = new CheckBox { Text = "Allow room linking", AutoSize = true };
        private CheckBox admin_linking = new CheckBox { Text = "Allow linked admins", AutoSize = true };
        private CheckBox custom_names = new CheckBox { Text = "Allow custom names", AutoSize = true };
        private Button start = new Button { Text = "Start", AutoSize = true };
        /// <summary>
        /// Starts disabled; Start and Stop swap their Enabled states so only one can be clicked at
        /// a time.
        /// </summary>
        private Button stop = new Button { Text = "Stop", AutoSize = true, Enabled = false };
        private Label udp = new Label { AutoSize = true };
        private TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private PluginsScreen plugins = new PluginsScreen { Dock = DockStyle.Fill };
        private ScriptingScreen scripting = new ScriptingScreen { Dock = DockStyle.Fill };

        public Form1()
        {
            this.Text = "Callisto";
            this.ClientSize = new Size(560, 420);

            // Settings must be loaded first, since Settings.Path builds the folder paths below and
            // the controls are filled from Settings further down.
            Settings.Load();
            Passwords.Load();
            BanManager.Load();
            ServerEvents.Plugins = new CallistoPluginManager();
            // CreateDirectory does nothing when the folder already exists, so these are safe on
            // every launch.
            Directory.CreateDirectory(Settings.Path + "Plugins");
            Directory.CreateDirectory(Settings.Path + "Scripts");
            Directory.CreateDirectory(Settings.Path + "Extensions");

            // Script extensions, which every script loaded from now on gets.
            foreach (string file in Directory.GetFiles(Settings.Path + "Extensions", "*.dll"))
                Scripting.ScriptManager.Extensions.Add(System.Reflection.Assembly.LoadFrom(file));

            // Two columns, label then control; AddRow relies on this to turn each pair into one
            // row.
            TableLayoutPanel room = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            this.AddRow(room, "Room name", this.name);
            this.AddRow(room, "Port", this.port);
            this.AddRow(room, "Topic", this.topic);
            this.AddRow(room, "Bot name", this.bot);
            this.AddRow(room, "Language", this.language);
            this.AddRow(room, "", this.web);
            this.AddRow(room, "", this.captcha);
            this.AddRow(room, "", this.linking);
            this.AddRow(room, "", this.admin_linking);
            this.AddRow(room, "", this.custom_names);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { this.start, this.stop });
            this.AddRow(room, "", buttons);
            this.AddRow(room, "UDP", this.udp);
            // An empty last row takes the height left over, so the rows above keep theirs.
            room.RowCount = room.Controls.Count / 2 + 1;

            // Items follow Helpers.Languages order, so a combo index maps straight back to a
            // language through Helpers.ComboBoxLanguageToAresLanguage.
            foreach (ICallisto.Language l in Helpers.Languages)
                this.language.Items.Add(l.ToString());

            this.name.Text = Settings.ServerName;
            this.port.Value = Settings.ServerPort;
            this.topic.Text = Settings.ServerTopic;
            this.bot.Text = Settings.BotName;
            // Clamps the saved index into the list: with 10 items, a saved 99 becomes 9 and a
            // saved -1 becomes 0.
            this.language.SelectedIndex = Math.Max(0, Math.Min(Settings.ServerLanguage, this.language.Items.Count - 1));
            this.web.Checked = Settings.allow_web_clients;
            this.captcha.Checked = Settings.captcha_enabled;
            this.linking.Checked = Settings.RoomLinking;
            this.admin_linking.Checked = Settings.AdminLinking;
            this.custom_names.Checked = Settings.CAN_CUSTOM_NAME;

            this.AddTab("Room", room);
            this.AddTab("Plugins", this.plugins);
            this.AddTab("Scripting", this.scripting);
            this.Controls.Add(this.tabs);

            this.start.Click += delegate { this.StartServer(); };
            this.stop.Click += delegate { this.StopServer(); };
            // The server is stopped before the plugins are killed.
            this.FormClosing += delegate
            {
                this.StopServer();

                // Killed plugins save their state and end their own threads, which would
                // otherwise keep the process running after the window has gone.
                foreach (CallistoPlugin p in ServerEvents.Plugins.GetPlugins)
                    ServerEvents.Plugins.KillPlugin(new PluginListboxItem(string.Empty, string.Empty, string.Empty, string.Empty, p.Name, false));
            };

            // Attached before SetAutoLoads, so any load event raised while plugins auto-load
            // reaches PluginLoaded and gets its tab.
            this.plugins.OnPluginLoaded += this.PluginLoaded;
            this.plugins.OnPluginUnloaded += this.PluginUnloaded;
            this.plugins.OnStallRequired += delegate { Cursor.Current = Cursors.WaitCursor; };
            this.plugins.SetValues();
            UdpListener.LoadNodes();
            this.plugins.SetAutoLoads();
            this.scripting.SetValues();
        }

        /// <summary>
        /// Each call adds exactly two controls, which the two-column panel places as one row. The
        /// 12 calls in the constructor give 24 controls, so RowCount becomes 24 / 2 + 1 = 13.
        /// </summary>
        void AddRow(TableLayoutPanel panel, string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            panel.Controls.Add(control);
        }

        void AddTab(string text, Control control)
        {
            TabPage page = new TabPage(text);
            // The page's Name is the key PluginUnloaded later removes the tab by.
            page.Name = text;
            page.Controls.Add(control);
            this.tabs.TabPages.Add(page);
        }

        /// <summary>
        /// Saves what the window shows and starts the server with it.
        /// </summary>
        internal void StartServer()
        {
            if (Settings.ServerRunning)
                return;

            // The window's values are written to Settings and saved before the server is created,
            // so the stored values match those it starts with.
            Settings.ServerName = this.name.Text;
            Settings.ServerPort = (int)this.port.Value;
            Settings.ServerTopic = this.topic.Text;
            Settings.BotName = this.bot.Text;
            // Stores the combo index, not the language byte; the constructor reads it back as an
            // index.
            Settings.ServerLanguage = this.language.SelectedIndex;
            Settings.allow_web_clients = this.web.Checked;
            Settings.captcha_enabled = this.captcha.Checked;
            Settings.RoomLinking = this.linking.Checked;
            Settings.AdminLinking = this.admin_linking.Checked;
            Settings.CAN_CUSTOM_NAME = this.custom_names.Checked;
            Settings.Save();

            Settings.StartTime = Helpers.UnixTime;
            Settings.ServerRunning = true;
            this.server = new CallistoServer();
            // Subscribed on each new server, since a fresh instance is made on every start.
            this.server.OnUdpReport += this.UdpReport;
            this.server.Start();
            this.start.Enabled = false;
            this.stop.Enabled = true;
        }

        internal void StopServer()
        {
            if (!Settings.ServerRunning)
                return;

            // The server stops before the flag is cleared and before the plugins hear of it.
            this.server.Stop();
            Settings.ServerRunning = false;
            ServerEvents.Plugins.OnServerStopped();
            this.start.Enabled = true;
            this.stop.Enabled = false;
        }

        /// <summary>
        /// Raised every second on the server's thread.
        /// </summary>
        void UdpReport()
        {
            // BeginInvoke needs a window handle, and it queues the update onto the UI thread, the
            // only thread that may touch the label.
            if (this.IsHandleCreated)
                this.BeginInvoke((MethodInvoker)delegate
                {
                    // For example "info sent 3, info acks 2, ips sent 1, ips acks 1, nodes 40,
                    // reachable"; the last part appears only while UdpListener.Reachable is true.
                    this.udp.Text = "info sent " + UdpStats.SendInfoHits + ", info acks " + UdpStats.AckInfoHits
                        + ", ips sent " + UdpStats.SendIpsHits + ", ips acks " + UdpStats.IpsAckHits
                        + ", nodes " + UdpListener.Nodes.Length + (UdpListener.Reachable ? ", reachable" : "");
                });
        }

        void PluginLoaded(string name)
        {
            // Looks the plugin up by name; null when none has that name.
            CallistoPlugin plugin = Array.Find(ServerEvents.Plugins.GetPlugins, x => x.Name == name);

            // A plugin without a GUI gets no tab.
            if (plugin != null && plugin.Plugin.GUI != null)
            {
                plugin.Plugin.GUI.Dock = DockStyle.Fill;
                this.AddTab(name, plugin.Plugin.GUI);
            }
        }

        void PluginUnloaded(string name)
        {
            // The check is needed because plugins without a GUI never got a tab.
            if (this.tabs.TabPages.ContainsKey(name))
                this.tabs.TabPages.RemoveByKey(name);
        }
    }
}
