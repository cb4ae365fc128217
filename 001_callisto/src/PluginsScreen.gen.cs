/*
 * Builds the plugins screen's controls and connects their events to the handlers in PluginsScreen.
 * It also declares the delegate types that PluginsScreen's events use.
 */
namespace callisto
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class PluginsScreen : UserControl
    {
        /// <summary>
        /// Owns the context menu, so Dispose releases it along with the control.
        /// </summary>
        private IContainer components = null;
        private ContextMenuStrip contextMenuStrip1;
        private LinkLabel linkLabel1;
        private Button button1;
        private ListBox listBox2;
        private Label label2;
        private ListBox listBox1;
        private Label label1;
        private PictureBox pictureBox1;
        private ToolStripMenuItem unloadPluginToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hover and selection changes on listBox2 both route to ShowToolTip. The unload context
        /// menu is attached only to listBox1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginsScreen));
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.listBox1 = new ListBox();
            this.listBox2 = new ListBox();
            this.label2 = new Label();
            this.button1 = new Button();
            this.linkLabel1 = new LinkLabel();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.unloadPluginToolStripMenuItem = new ToolStripMenuItem();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            base.SuspendLayout();
            this.pictureBox1.Image = ((Image) resources.GetObject("pictureBox1.Image"));
            this.pictureBox1.Location = new Point(0x8d, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x76, 0x3e);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x67, 0x59);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x61, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Loaded Plugins:";
            this.listBox1.BorderStyle = BorderStyle.FixedSingle;
            this.listBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new Point(0x69, 0x69);
            this.listBox1.Name = "listBox1";
            this.listBox1.ScrollAlwaysVisible = true;
            this.listBox1.Size = new Size(0xbb, 0x36);
            this.listBox1.TabIndex = 2;
            this.listBox2.BorderStyle = BorderStyle.FixedSingle;
            this.listBox2.FormattingEnabled = true;
            this.listBox2.Location = new Point(0x69, 0xbf);
            this.listBox2.Name = "listBox2";
            this.listBox2.ScrollAlwaysVisible = true;
            this.listBox2.Size = new Size(0xbb, 0x36);
            this.listBox2.TabIndex = 4;
            this.listBox2.MouseDoubleClick += new MouseEventHandler(this.listBox2_MouseDoubleClick);
            this.listBox2.MouseHover += new EventHandler(this.ShowToolTip);
            this.listBox2.SelectedIndexChanged += new EventHandler(this.ShowToolTip);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x67, 0xaf);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x6c, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Available Plugins:";
            this.button1.BackColor = Color.WhiteSmoke;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Location = new Point(0xda, 0xfb);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 5;
            this.button1.Text = "Refresh";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(0x16, 0x11f);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(120, 13);
            this.linkLabel1.TabIndex = 6;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Open Plugins Folder";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.unloadPluginToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(150, 0x1a);
            this.unloadPluginToolStripMenuItem.Name = "unloadPluginToolStripMenuItem";
            this.unloadPluginToolStripMenuItem.Size = new Size(0x98, 0x16);
            this.unloadPluginToolStripMenuItem.Text = "Unload plugin";
            this.unloadPluginToolStripMenuItem.Click += new EventHandler(this.unloadPluginToolStripMenuItem_Click);
            base.AutoScaleDimensions = new SizeF(7f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BorderStyle = BorderStyle.FixedSingle;
            base.Controls.Add(this.linkLabel1);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.listBox2);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.listBox1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.pictureBox1);
            this.Font = new Font("Verdana", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.Name = "PluginsScreen";
            base.Size = new Size(0x1ed, 0x1aa);
            ((ISupportInitialize) this.pictureBox1).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Receives the name of a gui plugin that has just loaded.
        /// </summary>
        public delegate void PluginLoadedDelegate(string name);

        public delegate void PluginUnloadedDelegate(string name);
    }
}
