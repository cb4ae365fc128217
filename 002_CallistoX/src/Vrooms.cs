/*
 * Tracks which vrooms are locked and saves that set to vrooms.xml. ProcessVroom routes a user's
 * vroom command to locking, unlocking or moving the user, CanJoin decides whether entering a vroom
 * is allowed, and Locate lists every user outside vroom 0 with its lock state. Only SuperVisitor
 * users may lock or unlock, and they always pass CanJoin; vroom 0 can never be locked. Load should
 * run at startup to fill the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class Vrooms
    {
        /// <summary>
        /// Numbers of locked vrooms; LockVroom avoids adding a number twice, and UnlockVroom
        /// removes every copy.
        /// </summary>
        static List<ushort> items = new List<ushort>();

        public static void Locate(IUser userobj)
        {
            // Both templates are read once before the loop; a null template just skips that kind
            // of line.
            string no_msg = StringTemplate.GetString(STType.Vrooms, 0);
            string yes_msg = StringTemplate.GetString(STType.Vrooms, 1);

            // Walks the linked user list from FirstUser through NextUser; users in vroom 0 are
            // skipped, and the rest are reported with template 1 if their vroom is locked, else
            // template 0.
            for (IUser target = Callisto.FirstUser; target != null; target = target.NextUser)
            {
                if (target.Vroom > 0)
                {
                    if (items.Contains(target.Vroom))
                    {
                        if(yes_msg != null)
                            Callisto.Print(userobj, yes_msg.Replace("+n", target.Name).Replace("+v", target.Vroom.ToString()));
                    }
                    else
                    {
                        if(no_msg != null)
                            Callisto.Print(userobj, no_msg.Replace("+n", target.Name).Replace("+v", target.Vroom.ToString()));
                    }
                }
            }
        }

        public static void ProcessVroom(IUser userobj, string args)
        {
            ushort room;

            // Only the exact lower-case words lock and unlock are commands; anything else is tried
            // as a vroom number.
            switch (args)
            { 
                case "lock":
                    LockVroom(userobj);
                    return;
                case "unlock":
                    UnlockVroom(userobj);
                    return;
            }
            
            // Accepts 0 to 65535; text that does not parse leaves the user where they are.
            if (ushort.TryParse(args, out room))
                userobj.Vroom = room;
        }

        static void LockVroom(IUser userobj)
        {
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : userobj.Name;
            // Only SuperVisitor level may lock, and vroom 0 is refused by the next check.
            if (userobj.Level != AdminLevel.SuperVisitor) return;
            if (userobj.Vroom == 0) return;

            if (!items.Contains(userobj.Vroom))
            {
                items.Add(userobj.Vroom);
                Save();

                if (StringTemplate.GetString(STType.Vrooms, 2) != null)
                    Callisto.Print(StringTemplate.GetString(STType.Vrooms, 2).Replace("+n", name).Replace("+v", userobj.Vroom.ToString()));

                AdminLog.AddLine(userobj.Name + " has locked vroom " + userobj.Vroom);
            }
        }

        static void UnlockVroom(IUser userobj)
        {
            string name = (Settings.StealthOn) ? Callisto.Room.BotName : userobj.Name;
            if (userobj.Level != AdminLevel.SuperVisitor) return;
            if (userobj.Vroom == 0) return;

            if (items.Contains(userobj.Vroom))
            {
                // RemoveAll clears every copy of the number, so the vroom is fully unlocked even
                // if Load read it twice.
                items.RemoveAll(delegate(ushort x) { return x == userobj.Vroom; });
                Save();

                if (StringTemplate.GetString(STType.Vrooms, 3) != null)
                    Callisto.Print(StringTemplate.GetString(STType.Vrooms, 3).Replace("+n", name).Replace("+v", userobj.Vroom.ToString()));

                AdminLog.AddLine(userobj.Name + " has unlocked vroom " + userobj.Vroom);
            }
        }

        public static bool CanJoin(IUser userobj, ushort vroom)
        {
            // SuperVisitor users enter locked vrooms too; everyone else gets template 4 and a
            // false result when the vroom is locked.
            if (userobj.Level == AdminLevel.SuperVisitor) return true;

            if (items.Contains(vroom))
            {
                if (StringTemplate.GetString(STType.Vrooms, 4) != null)
                    Callisto.Print(userobj, StringTemplate.GetString(STType.Vrooms, 4).Replace("+n", userobj.Name).Replace("+v", vroom.ToString()));

                return false;
            }
            return true;
        }

        public static void Load()
        {
            try
            {
                FileStream stream = new FileStream(Callisto.DataPath + "vrooms.xml", FileMode.Open);
                XmlReader reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                reader.ReadSubtree().ReadToFollowing("vrooms");
                while (reader.ReadToFollowing("item"))
                {
                    reader.ReadSubtree().ReadToFollowing("room");
                    // Each room is read as an int and cast to ushort, matching the plain number
                    // Save writes.
                    items.Add((ushort)(reader.ReadElementContentAsInt()));
                }
                reader.Close();
                stream.Flush();
                stream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Rewrites vrooms.xml from the whole list after each lock or unlock; errors are swallowed.
        /// </summary>
        static void Save()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "vrooms.xml", settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("vrooms");

                foreach (ushort item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("room", item.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch { }
        }
    }
}
