/*
 * The plugin's control panel, laid out in code: a string-template editor, the command-level grid
 * and a settings page with the default avatar, log and MOTD buttons and the join options. The
 * constructor only builds controls, because the host is not set yet. SetValues runs once from
 * OnPluginLoaded and does the load-time setup that needs the host: templates, command levels and
 * the default avatar, then shows the current settings.
 */
using System;
using System.Windows.Forms;

namespace CallistoX
{
    public class PluginGUI : UserControl
    {
        /// <summary>
        /// StringTemplate.Populate fills this grid, and the Save button hands it back to
        /// StringTemplate.SaveAndUpdate. Edits here take effect only on Save.
        /// </summary>
        DataGridView templatesGrid = new DataGridView();
        DataGridView levelsGrid = new DataGridView();
        PictureBox avatarBox = new PictureBox();
        CheckBox chatLogOn = new CheckBox { Text = "Chat log", AutoSize = true };
        CheckBox ageOn = new CheckBox { Text = "Age filter, minimum age:", AutoSize = true };
        /// <summary>
        /// SetValues copies Settings.Age into this control, and NumericUpDown throws if the value
        /// lies outside 15 to 50.
        /// </summary>
        NumericUpDown age = new NumericUpDown { Minimum = 15, Maximum = 50 };
        CheckBox allowMale = new CheckBox { Text = "Allow male", AutoSize = true };
        CheckBox allowFemale = new CheckBox { Text = "Allow female", AutoSize = true };
        CheckBox allowUnknown = new CheckBox { Text = "Allow unknown gender", AutoSize = true };
        CheckBox cbansOn = new CheckBox { Text = "Clear bans, every (hours):", AutoSize = true };
        /// <summary>
        /// Same bound as age: Settings.CbansInterval must be from 1 to 72 when SetValues assigns
        /// it.
        /// </summary>
        NumericUpDown cbansInterval = new NumericUpDown { Minimum = 1, Maximum = 72 };

        public PluginGUI()
        {
            templatesGrid.Dock = DockStyle.Fill;
            templatesGrid.AllowUserToAddRows = false;
            templatesGrid.RowHeadersVisible = false;
            templatesGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Template", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

            // AddItemToGrid fills the last row, so the grid must not show a new-row line.
            levelsGrid.Dock = DockStyle.Fill;
            levelsGrid.AllowUserToAddRows = false;
            levelsGrid.RowHeadersVisible = false;
            levelsGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Command", ReadOnly = true });
            levelsGrid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Level" });
            // Commit combo picks at once so CellValueChanged fires without leaving the cell.
            levelsGrid.CurrentCellDirtyStateChanged += delegate
            {
                if (levelsGrid.IsCurrentCellDirty)
                    levelsGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            levelsGrid.CellValueChanged += delegate(object sender, DataGridViewCellEventArgs e)
            {
                // RowIndex >= 0 skips the header row. Substring(1) drops the first character of
                // the command text before the name goes to CmdLevelManager. Level changes apply at
                // once, with no Save button.
                if (e.RowIndex >= 0 && e.ColumnIndex == 1)
                    CmdLevelManager.UpdateItem(((string)levelsGrid.Rows[e.RowIndex].Cells[0].Value).Substring(1), (string)levelsGrid.Rows[e.RowIndex].Cells[1].Value);
            };

            avatarBox.Size = new System.Drawing.Size(90, 90);
            avatarBox.BorderStyle = BorderStyle.FixedSingle;

            // Only the two number boxes also call Settings.Update(true); the check boxes just set
            // their field.
            chatLogOn.CheckedChanged += delegate { Settings.ChatLogOn = chatLogOn.Checked; };
            ageOn.CheckedChanged += delegate { Settings.AgeOn = ageOn.Checked; };
            age.ValueChanged += delegate { Settings.Age = (int)age.Value; Settings.Update(true); };
            allowMale.CheckedChanged += delegate { Settings.AllowMale = allowMale.Checked; };
            allowFemale.CheckedChanged += delegate { Settings.AllowFemale = allowFemale.Checked; };
            allowUnknown.CheckedChanged += delegate { Settings.AllowUnknown = allowUnknown.Checked; };
            cbansOn.CheckedChanged += delegate { Settings.CbansOn = cbansOn.Checked; };
            cbansInterval.ValueChanged += delegate { Settings.CbansInterval = (int)cbansInterval.Value; Settings.Update(true); };

            // Top-down flow puts the controls in one column, in the order added below.
            FlowLayoutPanel settingsPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            settingsPanel.Controls.AddRange(new Control[] {
                avatarBox,
                MakeButton("Choose avatar", delegate { ChooseAvatar(); }),
                MakeButton("Clear avatar", delegate { DefaultAvatar.ClearDefaultAvatar(); avatarBox.Image = DefaultAvatar.ClearedImage; }),
                MakeButton("Admin log", delegate { AdminLog.ShowLog(); }),
                MakeButton("Chat logs", delegate { ChatLog.ShowLogs(); }),
                MakeButton("Edit MOTD", delegate { MotdManager.EditMOTD(); }),
                chatLogOn, ageOn, age, allowMale, allowFemale, allowUnknown, cbansOn, cbansInterval });

            // Only the templates tab needs this button, because levels and settings apply as soon
            // as they change.
            Button save = MakeButton("Save", delegate { StringTemplate.SaveAndUpdate(templatesGrid); });
            save.Dock = DockStyle.Bottom;
            TabPage templatesPage = new TabPage("Templates");
            templatesPage.Controls.Add(templatesGrid);
            templatesPage.Controls.Add(save);

            TabPage levelsPage = new TabPage("Command levels");
            levelsPage.Controls.Add(levelsGrid);

            TabPage settingsPage = new TabPage("Settings");
            settingsPage.Controls.Add(settingsPanel);

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            // The settings tab is added first, so it is the one shown when the panel opens.
            tabs.TabPages.AddRange(new TabPage[] { settingsPage, templatesPage, levelsPage });
            Controls.Add(tabs);
        }

        /// <summary>
        /// Templates are loaded before either grid is filled, and the avatar is loaded before the
        /// preview is set.
        /// </summary>
        public void SetValues()
        {
            StringTemplate.Load(false);
            CmdLevelManager.SetValues(levelsGrid);
            StringTemplate.Populate(templatesGrid);
            DefaultAvatar.LoadDefaultAvatar();
            // With no demo image, the preview shows the cleared image.
            avatarBox.Image = DefaultAvatar.DemoImage ?? DefaultAvatar.ClearedImage;

            // The change handlers write each value straight back; block the saves that would cause.
            Settings.CanSave = false;
            chatLogOn.Checked = Settings.ChatLogOn;
            ageOn.Checked = Settings.AgeOn;
            age.Value = Settings.Age;
            allowMale.Checked = Settings.AllowMale;
            allowFemale.Checked = Settings.AllowFemale;
            allowUnknown.Checked = Settings.AllowUnknown;
            cbansOn.Checked = Settings.CbansOn;
            cbansInterval.Value = Settings.CbansInterval;
            // Saving resumes only after every control holds its loaded value.
            Settings.CanSave = true;
        }

        /// <summary>
        /// The preview changes only when UpdateDefaultAvatar returns true, so a cancelled dialog or
        /// a rejected file keeps the current image.
        /// </summary>
        void ChooseAvatar()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif" };

            if (dialog.ShowDialog() == DialogResult.OK && DefaultAvatar.UpdateDefaultAvatar(dialog.FileName))
                avatarBox.Image = DefaultAvatar.DemoImage;
        }

        static Button MakeButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }
    }
}
