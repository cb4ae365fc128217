/*
 * Serves room topics: the main topic in Callisto.Room.Topic, and per-vroom topics kept in items
 * and saved to topics.xml in Callisto.DataPath. When Settings.TopicClock is on, users in vroom 0
 * see a clock template instead. In that template, +c becomes the current 12-hour time and +t
 * becomes the main topic. UpdateClock refreshes it on a fixed count of calls, and the ForceClock
 * overloads push it at once. SetTopic changes either kind of topic and announces it. GetTopic
 * picks what a single user should see.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.IO;

using ICallisto;

namespace CallistoX
{
    class Topics
    {
        /// <summary>
        /// Topics for vrooms other than 0, saved in topics.xml. The main room topic is not stored
        /// here.
        /// </summary>
        private static List<TopicItem> items = new List<TopicItem>();
        /// <summary>
        /// Counts UpdateClock calls between clock refreshes.
        /// </summary>
        private static int clock_tick = 0;

        public static void UpdateClock()
        {
            if (Settings.TopicClock)
            {
                // The old value is compared before the increment. Starting at 0, the 32nd call
                // sees 31 > 30, refreshes and resets, so the clock updates every 32 calls.
                if (clock_tick++ > 30)
                {
                    clock_tick = 0;

                    DateTime dt = DateTime.Now;
                    string dts;
                    int h = dt.Hour;
                    int m = dt.Minute;

                    // Converts to 12-hour time. Hour 0 becomes 12 AM, hour 12 stays 12 PM, and
                    // hour 13 becomes 1 PM.
                    bool pm = h >= 12;
                    if (h == 0)
                        h = 12;
                    else if (h > 12)
                        h -= 12;

                    // Minutes are zero-padded, so 13:07 gives "1:07 PM".
                    dts = h + ":" + (m < 10 ? "0" + m : m.ToString()) + " " + (pm ? "PM" : "AM");

                    string topic = StringTemplate.GetString(STType.ClockTopic, 0);
                    if (topic != null)
                    {
                        // If the template is missing, no topic is sent at all.
                        topic = topic.Replace("+c", dts).Replace("+t", Callisto.Room.Topic);

                        for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                            if (userobj.Vroom == 0)
                                userobj.SetTopic(topic);
                    }
                }
            }
        }

        /// <summary>
        /// With show false, vroom 0 users get the plain main topic instead. Both cases still need
        /// the template to exist, because nothing is sent when it is missing.
        /// </summary>
        public static void ForceClock(bool show)
        {
            DateTime dt = DateTime.Now;
            string dts;
            int h = dt.Hour;
            int m = dt.Minute;

            bool pm = h >= 12;
            if (h == 0)
                h = 12;
            else if (h > 12)
                h -= 12;

            dts = h + ":" + (m < 10 ? "0" + m : m.ToString()) + " " + (pm ? "PM" : "AM");

            string topic = StringTemplate.GetString(STType.ClockTopic, 0);
            if (topic != null)
            {
                topic = topic.Replace("+c", dts).Replace("+t", Callisto.Room.Topic);

                for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                    if (userobj.Vroom == 0)
                        userobj.SetTopic(show ? topic : Callisto.Room.Topic);
            }
        }

        /// <summary>
        /// Sends the clock topic to one user, whatever vroom they are in.
        /// </summary>
        public static void ForceClock(IUser userobj)
        {
            DateTime dt = DateTime.Now;
            string dts;
            int h = dt.Hour;
            int m = dt.Minute;

            bool pm = h >= 12;
            if (h == 0)
                h = 12;
            else if (h > 12)
                h -= 12;

            dts = h + ":" + (m < 10 ? "0" + m : m.ToString()) + " " + (pm ? "PM" : "AM");

            string topic = StringTemplate.GetString(STType.ClockTopic, 0);
            if (topic != null)
            {
                topic = topic.Replace("+c", dts).Replace("+t", Callisto.Room.Topic);
                userobj.SetTopic(topic);
            }
        }

        /// <summary>
        /// Vroom 0 changes the main topic, which lives only in memory. Any other vroom stores its
        /// own topic, pushes it to that vroom's users and saves the file.
        /// </summary>
        public static void SetTopic(IUser userobj, string text)
        {
            string name = Settings.StealthOn ? Callisto.Room.BotName : userobj.Name;

            if (userobj.Vroom == 0)
            {
                Callisto.Room.Topic = text;
                // Refreshes vroom 0 users, showing the clock only if TopicClock is on.
                ForceClock(Settings.TopicClock);

                if (StringTemplate.GetString(STType.AdminCommands, 20) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 20).Replace("+n", name));

                AdminLog.AddLine(userobj.Name + " updated main topic");
            }
            else
            {
                // Replaces the text of the first entry for this vroom, or adds one if there is
                // none.
                if (items.Find(x => x.room == userobj.Vroom) != null)
                    items.Find(x => x.room == userobj.Vroom).text = text;
                else
                    items.Add(new TopicItem(text, userobj.Vroom));

                for (IUser userobj2 = Callisto.FirstUser; userobj2 != null; userobj2 = userobj2.NextUser)
                    if (userobj2.Vroom == userobj.Vroom)
                        userobj2.SetTopic(text);

                Save();

                if (StringTemplate.GetString(STType.AdminCommands, 21) != null)
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 21).Replace("+n", name).Replace("+x", userobj.Vroom.ToString()));

                AdminLog.AddLine(userobj.Name + " updated vroom " + userobj.Vroom + " topic");
            }
        }

        /// <summary>
        /// A stored vroom topic wins. Otherwise the user gets the clock template when TopicClock is
        /// on, or else the main topic. This holds for vroom 0 and for vrooms without an entry.
        /// </summary>
        public static void GetTopic(IUser userobj)
        {
            if (items.Find(x => x.room == userobj.Vroom) != null)
            {
                userobj.SetTopic(items.Find(x => x.room == userobj.Vroom).text);
            }
            else
            {
                if (Settings.TopicClock)
                {
                    ForceClock(userobj);
                    return;
                }

                userobj.SetTopic(Callisto.Room.Topic);
            }
        }

        /// <summary>
        /// Appends entries from topics.xml. The text is UTF-8 in Base64, and any error stops the
        /// reading silently.
        /// </summary>
        public static void Load()
        {
            try
            {
                using (Stream stream = new FileStream(Callisto.DataPath + "topics.xml", FileMode.Open))
                {
                    XmlReader reader = XmlReader.Create(new StreamReader(stream));

                    reader.MoveToContent();

                    reader.ReadSubtree().ReadToFollowing("topics");

                    while (reader.ReadToFollowing("item"))
                    {
                        reader.ReadSubtree().ReadToFollowing("text");
                        string text = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                        reader.ReadToFollowing("room");
                        // The room is read as an int and cast to ushort, matching the decimal
                        // value Save writes.
                        ushort room = (ushort)reader.ReadElementContentAsInt();

                        items.Add(new TopicItem(text, room));
                    }

                    reader.Close();
                    stream.Flush();
                    stream.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Rewrites the whole file from items on every call. Failures are swallowed.
        /// </summary>
        private static void Save()
        {
            try
            {
                XmlWriterSettings ws = new XmlWriterSettings();

                ws.Indent = true;

                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "topics.xml", ws);

                writer.WriteStartDocument();
                writer.WriteStartElement("topics");

                foreach (TopicItem item in items)
                {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(item.text)));
                    writer.WriteElementString("room", item.room.ToString());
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

    /// <summary>
    /// The topic text for one vroom, keyed by its room number.
    /// </summary>
    class TopicItem
    {
        public string text;
        public ushort room;

        public TopicItem(string text, ushort room)
        {
            this.text = text;
            this.room = room;
        }
    }

}
