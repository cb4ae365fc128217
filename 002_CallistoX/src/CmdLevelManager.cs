/*
 * Holds the admin level each command requires. Defaults are hard-coded in SetValues and replaced
 * by entries from levels.xml, and the results are shown in a grid whose second column is a combo
 * box. SetValues must run first: GetLevel and UpdateItem look commands up in the list it fills.
 * UpdateItem takes command and level names as strings, applies a change only when both name
 * defined enum members and the level really differs, and then rewrites levels.xml with every
 * command. File errors are swallowed, so a missing or unreadable file leaves the defaults in
 * place.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using ICallisto;

namespace CallistoX
{
    class CmdLevelManager
    {
        /// <summary>
        /// One entry per command, in the order added below; grid rows and saved items follow this
        /// order. SetValues appends without clearing, so a second call would add every command and
        /// grid row again, and Find would return the first copies.
        /// </summary>
        static List<CmdItem> items = new List<CmdItem>();

        /// <summary>
        /// Builds the defaults, then applies file overrides, then fills the grid, in that order, so
        /// the combo boxes show the levels actually in effect.
        /// </summary>
        public static void SetValues(DataGridView grid)
        {
            // Each default level must be one of the three names offered by the grid combo
            // (Moderator, Administrator, Host) for its cell value to be accepted.
            items.Add(new CmdItem { Name = Cmd.muzzle, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.unmuzzle, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.kill, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.ban, Level = AdminLevel.Administrator });

            // Commands added here default to Moderator, one level that the file or the grid can
            // later raise or lower per command.
            items.Add(new CmdItem { Name = Cmd.clone, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.changename, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.oldname, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.move, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.whois, Level = AdminLevel.Moderator });

            items.Add(new CmdItem { Name = Cmd.kiddy, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.unkiddy, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.paint, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.unpaint, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.echo, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.unecho, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.lower, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.unlower, Level = AdminLevel.Moderator });

            // The ban-list commands, including the range-ban commands that RangeBanManager serves,
            // default to Administrator.
            items.Add(new CmdItem { Name = Cmd.redirect, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.listbans, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.unban, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.listrangebans, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.rangeban, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.rangeunban, Level = AdminLevel.Administrator });

            // A Cmd member that no line here adds has no entry at all, so GetLevel and UpdateItem
            // cannot resolve it.
            items.Add(new CmdItem { Name = Cmd.urban, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.define, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.trace, Level = AdminLevel.Moderator });

            items.Add(new CmdItem { Name = Cmd.customnames, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.general, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.caps, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.colors, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.lastseen, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.idle, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.shout, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.announce, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.admins, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.adminmsg, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.stats, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.whowas, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.roomsearch, Level = AdminLevel.Administrator });
            
            // Host is the strictest of the three default levels used in this list.
            items.Add(new CmdItem { Name = Cmd.mtimeout, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.clock, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.bansend, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.logsend, Level = AdminLevel.Moderator });

            items.Add(new CmdItem { Name = Cmd.stealth, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.ipsend, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.sharefiles, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.anon, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.topic, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.url, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.addurl, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.remurl, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.listurl, Level = AdminLevel.Host });

            // The greeting commands form one group; each still gets its own entry and can be
            // changed on its own.
            items.Add(new CmdItem { Name = Cmd.greetmsg, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.pmgreetmsg, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.setpmgreetmsg, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.addgreetmsg, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.remgreetmsg, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.listgreetmsg, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.vspy, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.translate, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.untranslate, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.listlang, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.adminannounce, Level = AdminLevel.Administrator });

            // The filter commands for words, joins, files and private messages default to
            // Administrator.
            items.Add(new CmdItem { Name = Cmd.addwordfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.remwordfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.addline, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.editline, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.remline, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.viewfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.wordfilters, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.filter, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.addjoinfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.remjoinfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.joinfilters, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.addfilefilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.remfilefilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.filefilters, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.addpmfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.rempmfilter, Level = AdminLevel.Administrator });
            items.Add(new CmdItem { Name = Cmd.pmfilters, Level = AdminLevel.Administrator });

            items.Add(new CmdItem { Name = Cmd.banstats, Level = AdminLevel.Administrator });

            // Defaults follow; an entry in levels.xml for any of these replaces the level during
            // the load below.
            items.Add(new CmdItem { Name = Cmd.linkinfo, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.link, Level = AdminLevel.Host });
            items.Add(new CmdItem { Name = Cmd.unlink, Level = AdminLevel.Host });

            items.Add(new CmdItem { Name = Cmd.cloak, Level = AdminLevel.Moderator });

            items.Add(new CmdItem { Name = Cmd.clearscreen, Level = AdminLevel.Moderator });
            items.Add(new CmdItem { Name = Cmd.disableavatar, Level = AdminLevel.Moderator });
            // This is the last default; the file is read only after every command has an entry to
            // override.
            items.Add(new CmdItem { Name = Cmd.enableavatar, Level = AdminLevel.Moderator });

            System.IO.FileStream file = null;
            try
            {
                // If the file is missing, this throws, the catch skips the whole load, and the
                // defaults above stay.
                file = new System.IO.FileStream(Callisto.DataPath + "levels.xml", System.IO.FileMode.Open);

                XmlReader reader = XmlReader.Create(new System.IO.StreamReader(file));

                reader.MoveToContent();

                // Moves into the root levels element before scanning for item elements.
                reader.ReadSubtree().ReadToFollowing("levels");

                // Each item is read as its name element followed by its level element.
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("name");

                    string cmdString = reader.ReadElementContentAsString();

                    reader.ReadToFollowing("level");

                    string levelString = reader.ReadElementContentAsString();

                    // Enum.IsDefined with a string is case-sensitive: kill with Host is applied,
                    // while Kill or host is skipped without error.
                    if(Enum.IsDefined(typeof(Cmd), cmdString) && Enum.IsDefined(typeof(AdminLevel), levelString))
                    {
                        // If the name is a Cmd member that has no default entry, Find returns null
                        // and this assignment throws. The catch then ends loading, and later items
                        // keep their defaults.
                        items.Find(x => x.Name == (Cmd)(Enum.Parse(typeof(Cmd), cmdString))).Level = (AdminLevel)Enum.Parse(typeof(AdminLevel), levelString);
                    }
                }

                reader.Close();
                file.Flush();
                file.Close();
            }
            catch
            {
                if (file != null) file.Close();
            }

            // Rows are added in list order, after overrides, so each combo starts at the effective
            // level.
            foreach (CmdItem item in items)
            {
                AddItemToGrid(grid, item);
            }
        }

        /// <summary>
        /// cmd must be the bare enum name. The "#" prefix shown in grid cells would fail IsDefined,
        /// and the call would do nothing.
        /// </summary>
        public static void UpdateItem(string cmd, string level)
        {
            if(Enum.IsDefined(typeof(Cmd), cmd) && Enum.IsDefined(typeof(AdminLevel), level))
            {
                AdminLevel oldLevel = items.Find(x => x.Name == (Cmd)(Enum.Parse(typeof(Cmd), cmd))).Level;
                AdminLevel newLevel = (AdminLevel)Enum.Parse(typeof(AdminLevel), level);

                // An unchanged level skips the file rewrite.
                if(!oldLevel.Equals(newLevel))
                {
                    items.Find(x => x.Name == (Cmd)(Enum.Parse(typeof(Cmd), cmd))).Level = newLevel;

                    Save();
                }
            }
        }

        /// <summary>
        /// Find returns null for a command with no entry, so reading Level then throws
        /// NullReferenceException.
        /// </summary>
        public static AdminLevel GetLevel(Cmd cmd)
        {
            return items.Find(x => x.Name == cmd).Level;
        }

        /// <summary>
        /// Each call appends one row and then fills the last row, which is the one just added.
        /// </summary>
        static void AddItemToGrid(DataGridView grid, CmdItem item)
        {
            grid.Rows.Add();

            // The first column shows the command name with a leading "#", e.g. #kill.
            grid.Rows[grid.Rows.Count - 1].Cells[0].Value = "#" + item.Name.ToString();

            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)(grid.Rows[grid.Rows.Count - 1].Cells[1]);
            // Each cell gets its own copy of the three choices. The value set next must match one
            // of them, so AdminLevel names and these strings must stay in step.
            cell.Items.AddRange(new string[] { "Moderator", "Administrator", "Host" });
            cell.Value = item.Level.ToString();
        }

        /// <summary>
        /// Writes every command, not just changed ones, e.g.
        /// &lt;item&gt;&lt;name&gt;kill&lt;/name&gt;&lt;level&gt;Administrator&lt;/level&gt;&lt;/item&gt;,
        /// which SetValues reads back in the same shape.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "levels.xml", settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("levels");

                foreach (CmdItem item in items)
                {
                    writer.WriteStartElement("item");

                    writer.WriteElementString("name", item.Name.ToString());
                    writer.WriteElementString("level", item.Level.ToString());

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
    }
}
