/*
 * Provides the scripting options page and a generator for the default script set. The check boxes
 * and level drop-down write straight into Settings and call Settings.Save on every change, while
 * SetValues copies Settings back into the controls, so it belongs after construction and before
 * the page is shown. The build link writes three files under Settings.Path: a stub script listing
 * every event handler, a script that installs other scripts over HTTP, and a loader file naming
 * that script.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace callisto
{
    public class ScriptingScreen : UserControl
    {
        ToolTip tip;
        private PictureBox pictureBox1;
        private LinkLabel linkLabel1;
        private CheckBox checkBox1;
        private LinkLabel linkLabel2;
        private CheckBox checkBox3;
        private Label label1;
        private ComboBox comboBox1;
        private LinkLabel linkLabel3;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The tooltip timings are in milliseconds. A tip appears 500 ms after hovering, reappears
        /// 500 ms after moving between controls and stays up for 10 seconds, and ShowAlways lets it
        /// appear even when the containing form is not active.
        /// </summary>
        public ScriptingScreen()
        {
            InitializeComponent();

            tip = new ToolTip();
            tip.AutoPopDelay = 10000; 
            tip.InitialDelay = 500;
            tip.ReshowDelay = 500;
            tip.ShowAlways = true;
        }

        /// <summary>
        /// Assigning these properties raises the CheckedChanged and SelectedIndexChanged handlers
        /// whenever a value actually differs, so loading values can trigger Settings.Save with the
        /// same values it just read.
        /// </summary>
        public void SetValues()
        {
            // The drop-down is zero-based while script_level starts at 1, following the item order
            // Moderator, Admin, Host, Local Host; for example, a script_level of 3 selects index
            // 2, Host. A level of 0 gives index -1, which clears the selection, and a level above
            // 4 makes the SelectedIndex setter throw ArgumentOutOfRangeException.
            comboBox1.SelectedIndex = Settings.script_level - 1;
            checkBox1.Checked = Settings.js_enabled;
            checkBox3.Checked = Settings.js_inroom_enabled;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the project page in the default browser; any failure to start it is ignored.
            try { Process.Start("http://spidermonkeydotnet.codeplex.com/"); }
            catch { }
        }  

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Starting a process on a folder path opens it in the shell's file browser. Errors
                // such as a missing folder are swallowed without feedback.
                Process.Start(Settings.Path + "Scripts");
            }
            catch { }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            Settings.js_enabled = checkBox1.Checked;
            Settings.Save();
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            Settings.js_inroom_enabled = checkBox3.Checked;
            Settings.Save();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Inverse of the mapping in SetValues: index 0 stores level 1, and index 3 stores
            // level 4.
            Settings.script_level = comboBox1.SelectedIndex + 1;
            Settings.Save();
        }

        private void linkLabel1_MouseEnter(object sender, EventArgs e)
        {
            tip.SetToolTip(this.linkLabel1, "");
        }

        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Nothing is written unless the user answers Yes; existing files with the same names
            // are overwritten.
            DialogResult res = MessageBox.Show("This will create fresh copies of Callisto's default scripts, overwriting older copies you may have installed.  Are you sure you wish to continue?", "Callisto Script Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (res == DialogResult.Yes)
            {
                // Each builder catches and reports its own exceptions, so a failure in one still
                // lets the others run.
                BuildBlankScript();
                BuildLiveScript();
                BuildAutorunScript();
            }
        }

        /// <summary>
        /// Builds a stub with one empty handler per script event. Handlers whose result is returned
        /// give back a pass-through default, either the original text or true, rather than
        /// undefined.
        /// </summary>
        private void BuildBlankScript()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("function onTextReceived(userobj, text) { }");
            sb.AppendLine("function onTextBefore(userobj, text) { return text; }");
            sb.AppendLine("function onTextAfter(userobj, text) { }");
            sb.AppendLine("function onEmoteReceived(userobj, text) { }");
            sb.AppendLine("function onEmoteBefore(userobj, text) { return text; }");
            sb.AppendLine("function onEmoteAfter(userobj, text) { }");
            sb.AppendLine("function onError(script, line, message) { }");
            sb.AppendLine("function onJoinCheck(userobj) { return true; }");
            sb.AppendLine("function onJoin(userobj) { }");
            sb.AppendLine("function onPart(userobj) { }");
            sb.AppendLine("function onTimer() { }");
            sb.AppendLine("function onHelp(userobj) { }");
            sb.AppendLine("function onCommand(userobj, command, target, args) { }");
            sb.AppendLine("function onAvatar(userobj) { return true; }");
            sb.AppendLine("function onPersonalMessage(userobj) { return true; }");
            sb.AppendLine("function onRejected(userobj) { }");
            sb.AppendLine("function onLoad() { }");
            sb.AppendLine("function onUnload() { }");
            sb.AppendLine("function onVroomJoinCheck(userobj, vroom) { return true; }");
            sb.AppendLine("function onVroomJoin(userobj) { }");
            sb.AppendLine("function onVroomPart(userobj) { }");
            sb.AppendLine("function onLoginAttempted(userobj, success) { }");
            sb.AppendLine("function onFileReceived(userobj, filename) { }");
            sb.AppendLine("function onFlood(userobj) { return true; }");
            sb.AppendLine("function onBotPM(userobj, text) { return true; }");
            sb.AppendLine("function onPM(userobj, target, pm) { return true; }");
            sb.AppendLine("function onLinkConnected(link) { }");
            sb.AppendLine("function onLinkDisconnected(link) { }");
            sb.AppendLine("function onLinkError(link, code) { }");
            sb.AppendLine("function onLinkCommand(userobj, command, target, args) { }");
            sb.AppendLine();

            try
            {
                // Each script lives in a folder named after its main file, so the directory is
                // Scripts\blank.js and the file inside it is Scripts\blank.js\blank.js.
                // CreateDirectory also creates Scripts itself when it is missing.
                if (!Directory.Exists(Settings.Path + @"Scripts\blank.js"))
                    Directory.CreateDirectory(Settings.Path + @"Scripts\blank.js");

                File.WriteAllText(Settings.Path + @"Scripts\blank.js\blank.js", sb.ToString());
            }
            catch (Exception e) { MessageBox.Show(e.Message, "Callisto Script Builder"); }
        }

        private void BuildAutorunScript()
        {
            // The loader file sits directly under Settings.Path rather than in Scripts. Its only
            // content is the name of the live script folder written by BuildLiveScript.
            string file = Settings.Path + "scriptloader";
            string text = "live.js";

            try
            {
                File.WriteAllText(file, text);
            }
            catch (Exception e) { MessageBox.Show(e.Message, "Callisto Script Builder"); }
        }

        private void BuildLiveScript()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("print(\"livescript interface script - by fenrivel\");");
            sb.AppendLine("");
            // downloads holds one Downloader per script being installed; each carries its name,
            // its creation time in seconds and the files still to fetch.
            sb.AppendLine("var downloads = [];");
            sb.AppendLine("");
            sb.AppendLine("String.prototype.startsWith = function (str)");
            sb.AppendLine("{");
            sb.AppendLine("    if (this.length < str.length)");
            sb.AppendLine("        return false;");
            sb.AppendLine("");
            sb.AppendLine("    return this.substr(0, str.length) == str;");
            sb.AppendLine("}");
            sb.AppendLine("");
            // Removes one element in place by shifting every element after index one place left
            // and then popping the last slot. For [a,b,c] with index 1, this[1] becomes c, the
            // tail is popped, and the array is left as [a,c].
            sb.AppendLine("Array.prototype.removeAt = function (index)");
            sb.AppendLine("{");
            sb.AppendLine("    for (var i = index; i < this.length; i++)");
            sb.AppendLine("    {");
            sb.AppendLine("        if (i < (this.length - 1))");
            sb.AppendLine("            this[i] = this[i + 1];");
            sb.AppendLine("        else this.pop();");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            // Returns the index of the first downloads entry whose name equals str, or -1 when
            // none matches.
            sb.AppendLine("Array.prototype.findIndex = function (str)");
            sb.AppendLine("{");
            sb.AppendLine("    for (var i = 0; i < this.length; i++)");
            sb.AppendLine("        if (downloads[i].name == str)");
            sb.AppendLine("            return i;");
            sb.AppendLine("");
            sb.AppendLine("    return -1;");
            sb.AppendLine("}");
            sb.AppendLine("");
            // Drops any download that started more than 15 seconds ago. The time is fixed when the
            // Downloader is built, so every file of a script must arrive within that window. An
            // entry made at second 1000 survives a tick at 1015, because 1000 < 1000 is false, but
            // is removed at 1016. Walking from the end keeps removeAt from shifting unvisited
            // entries into an index already checked.
            sb.AppendLine("function onTimer()");
            sb.AppendLine("{");
            sb.AppendLine("    var time = Math.floor(new Date().getTime() / 1000);");
            sb.AppendLine("");
            sb.AppendLine("    if (downloads.length > 0)");
            sb.AppendLine("    {");
            sb.AppendLine("        for (var i = (downloads.length - 1); i > -1; i--)");
            sb.AppendLine("            if (downloads[i].time < (time - 15))");
            sb.AppendLine("            {");
            sb.AppendLine("                print(\"timed out attempting to download script: \" + downloads[i].name);");
            sb.AppendLine("                downloads.removeAt(i);");
            sb.AppendLine("            }");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onHelp(userobj)");
            sb.AppendLine("{");
            sb.AppendLine("    if (canScript(userobj))");
            sb.AppendLine("    {");
            sb.AppendLine("        print(userobj, \"#livescripts    -    shows a list of all scripts available for download\");");
            sb.AppendLine("        print(userobj, \"#downloadscript <scriptname>    -    download a script\");");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onHttpReceived(e)");
            sb.AppendLine("{");
            // The tag is split on colons, so args[0] selects the step and the later parts hold the
            // user name, the script name and the file name.
            sb.AppendLine("    var args = this.arg.split(\":\");");
            sb.AppendLine("");
            sb.AppendLine("    if (e)");
            sb.AppendLine("    {");
            sb.AppendLine("        switch (args[0])");
            sb.AppendLine("        {");
            sb.AppendLine("            case \"list\":");
            sb.AppendLine("                onListReceived(this.page, args[1]);");
            sb.AppendLine("                break;");
            sb.AppendLine("");
            sb.AppendLine("            case \"download\":");
            sb.AppendLine("                onDownloadReceived(this.page, args[1]);");
            sb.AppendLine("                break;");
            sb.AppendLine("");
            sb.AppendLine("            case \"file\":");
            sb.AppendLine("                onScriptFileReceived(this.page, args[1], args[2]);");
            sb.AppendLine("                break;");
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            // On failure, only script downloads are reported and cleared from downloads. Failed
            // list or file requests print nothing, and their stalled entry is left for onTimer to
            // expire.
            sb.AppendLine("    else if (args[0] == \"download\")");
            sb.AppendLine("    {");
            sb.AppendLine("        print(\"unable to download script: \" + args[1]);");
            sb.AppendLine("        var i = downloads.findIndex(args[1]);");
            sb.AppendLine("");
            sb.AppendLine("        if (i > -1)");
            sb.AppendLine("            downloads.removeAt(i);");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onListReceived(page, target)");
            sb.AppendLine("{");
            sb.AppendLine("    var userobj = user(target);");
            sb.AppendLine("");
            sb.AppendLine("    if (userobj != null)");
            sb.AppendLine("    {");
            sb.AppendLine("        var lines = page.split(\"\\r\\n\");");
            sb.AppendLine("");
            sb.AppendLine("        for (var i = 0; i < lines.length; i++)");
            sb.AppendLine("            print(userobj, lines[i]);");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onDownloadReceived(page, script)");
            sb.AppendLine("{");            
            // The file listing has one type:name pair per CRLF-separated line, and each pair
            // becomes a fileList entry. Only the first file is requested now; the rest are fetched
            // one at a time as each arrives.
            sb.AppendLine("    var d = new Downloader();");
            sb.AppendLine("    d.name = script;");
            sb.AppendLine("    var files = page.split(\"\\r\\n\");");
            sb.AppendLine("");
            sb.AppendLine("    for (var i = 0; i < files.length; i++)");
            sb.AppendLine("    {");
            sb.AppendLine("        var f = files[i].split(\":\");");
            sb.AppendLine("        d.fileList.push({ type: f[0], name: f[1] });");
            sb.AppendLine("    }");
            sb.AppendLine("");            
            sb.AppendLine("    downloads.push(d);");
            sb.AppendLine("");            
            sb.AppendLine("    var http = new HttpRequest();");
            sb.AppendLine("    http.src = \"http://chatrooms.example/livescript/callisto.aspx?action=download&script=\" + script + \"&name=\" + d.fileList[0].name;");
            sb.AppendLine("    http.oncomplete = onHttpReceived;");
            sb.AppendLine("    http.download(\"file:\" + script + \":\" + d.fileList[0].name);");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onScriptFileReceived(page, script, file)");
            sb.AppendLine("{");
            sb.AppendLine("    var i = downloads.findIndex(script);");
            sb.AppendLine("");
            sb.AppendLine("    if (i > -1)");
            sb.AppendLine("    {");
            // The head of fileList is the file requested last, so its type decides the handling.
            // Script files named like the script become its main file, other script files become
            // includes, and data files go through File.save.
            sb.AppendLine("        var type = downloads[i].fileList[0].type;");
            sb.AppendLine("");
            sb.AppendLine("        if (type == \"script\")");
            sb.AppendLine("        {");
            sb.AppendLine("            if (script == file)");
            sb.AppendLine("                Script.write(script, page);");
            sb.AppendLine("            else");
            sb.AppendLine("                Script.writeInclude(script, file, page);");
            sb.AppendLine("        }");
            sb.AppendLine("        else if (type == \"data\")");
            sb.AppendLine("            File.save(file, script, page);");
            sb.AppendLine("");
            // Removing the finished head then either requests the next file or, when none remain,
            // drops the Downloader and loads the completed script.
            sb.AppendLine("        downloads[i].fileList.shift();");
            sb.AppendLine("");
            sb.AppendLine("        if (downloads[i].fileList.length > 0)");
            sb.AppendLine("        {");            
            sb.AppendLine("            var http = new HttpRequest();");
            sb.AppendLine("            http.src = \"http://chatrooms.example/livescript/callisto.aspx?action=download&script=\" + script + \"&name=\" + downloads[i].fileList[0].name;");
            sb.AppendLine("            http.oncomplete = onHttpReceived;");
            sb.AppendLine("            http.download(\"file:\" + script + \":\" + downloads[i].fileList[0].name);");
            sb.AppendLine("        }");
            sb.AppendLine("        else");
            sb.AppendLine("        {");
            sb.AppendLine("            downloads.removeAt(i);");
            sb.AppendLine("            Script.load(script);");
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function onCommand(userobj, command, target, args)");
            sb.AppendLine("{");
            sb.AppendLine("    if (canScript(userobj))");
            sb.AppendLine("    {");
            sb.AppendLine("        if (command == \"livescripts\")");
            sb.AppendLine("        {");
            sb.AppendLine("            var http = new HttpRequest();");
            sb.AppendLine("            http.src = \"http://chatrooms.example/livescript/callisto.aspx?action=list\";");
            sb.AppendLine("            http.oncomplete = onHttpReceived;");
            sb.AppendLine("            http.download(\"list:\" + userobj.name);");
            sb.AppendLine("        }");
            // The prefix "downloadscript " is 15 characters long, so substr(15) yields the script
            // name; for example, "downloadscript foo" requests foo.
            sb.AppendLine("        else if (command.startsWith(\"downloadscript \"))");
            sb.AppendLine("        {");
            sb.AppendLine("            var http = new HttpRequest();");
            sb.AppendLine("            http.src = \"http://chatrooms.example/livescript/callisto.aspx?action=files&name=\" + command.substr(15);");
            sb.AppendLine("            http.oncomplete = onHttpReceived;");
            sb.AppendLine("            http.download(\"download:\" + command.substr(15));");
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("function Downloader()");
            sb.AppendLine("{");
            sb.AppendLine("    this.time = Math.floor(new Date().getTime() / 1000);");
            sb.AppendLine("    this.name = \"\";");
            sb.AppendLine("    this.fileList = [];");
            sb.AppendLine("}");
            sb.AppendLine("");

            try
            {
                if (!Directory.Exists(Settings.Path + @"Scripts\live.js"))
                    Directory.CreateDirectory(Settings.Path + @"Scripts\live.js");

                File.WriteAllText(Settings.Path + @"Scripts\live.js\live.js", sb.ToString());
            }
            catch (Exception e) { MessageBox.Show(e.Message, "Callisto Script Builder"); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It also attaches all the event handlers, which is why assigning control
        /// values in SetValues runs the save handlers. The order of the combo box items is the
        /// level order used by SetValues and comboBox1_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptingScreen));
            this.pictureBox1 = new PictureBox();
            this.linkLabel1 = new LinkLabel();
            this.checkBox1 = new CheckBox();
            this.linkLabel2 = new LinkLabel();
            this.checkBox3 = new CheckBox();
            this.label1 = new Label();
            this.comboBox1 = new ComboBox();
            this.linkLabel3 = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(134, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(132, 61);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(357, 287);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(42, 13);
            this.linkLabel1.TabIndex = 2;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "smnet";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.linkLabel1.MouseEnter += new EventHandler(this.linkLabel1_MouseEnter);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(117, 109);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(167, 17);
            this.checkBox1.TabIndex = 3;
            this.checkBox1.Text = "Enable Javascript Engine";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Location = new System.Drawing.Point(22, 287);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(113, 13);
            this.linkLabel2.TabIndex = 11;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "Open Script Folder";
            this.linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new System.Drawing.Point(117, 131);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(169, 17);
            this.checkBox3.TabIndex = 13;
            this.checkBox3.Text = "Enable In-room Scripting";
            this.checkBox3.UseVisualStyleBackColor = true;
            this.checkBox3.CheckedChanged += new EventHandler(this.checkBox3_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(114, 177);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Scripting Level:";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Moderator",
            "Admin",
            "Host",
            "Local Host"});
            this.comboBox1.Location = new System.Drawing.Point(117, 193);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(167, 21);
            this.comboBox1.TabIndex = 15;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // linkLabel3
            // 
            this.linkLabel3.AutoSize = true;
            this.linkLabel3.Location = new System.Drawing.Point(114, 228);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Size = new System.Drawing.Size(123, 13);
            this.linkLabel3.TabIndex = 16;
            this.linkLabel3.TabStop = true;
            this.linkLabel3.Text = "Build Default Scripts";
            this.linkLabel3.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // ScriptingScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ScriptingScreen";
            this.Size = new System.Drawing.Size(495, 428);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
