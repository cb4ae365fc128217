/*
 * Holds the room's settings as static fields behind properties and persists them to settings.xml
 * in the data folder. Load first sets every field to its default, then overwrites them from the
 * file in a fixed element order and clamps three numeric values into range. Most setters rewrite
 * the whole file at once through Save. Update saves either on demand or after enough calls, so
 * values changed without a save still reach disk. CanSave can block all writes.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

namespace CallistoX
{
    class Settings
    {
        /// <summary>
        /// While this is false, Save returns at once, so setters and Update change values only in
        /// memory and the file keeps its old contents.
        /// </summary>
        public static bool CanSave = true;

        /// <summary>
        /// None of these fields has an initializer; until Load runs, bools are false, ints are zero
        /// and strings are null.
        /// </summary>
        static bool general_on;
        static bool caps_on;
        static bool customnames_on;
        static bool colors_on;
        static bool last_seen;
        static bool idle_on;
        static bool chatlog_on;
        static bool age_on;
        static int age;
        static bool cbans_on;
        static int cbans_interval;
        static uint cbans_last;
        static bool allow_male;
        static bool allow_female;
        static bool allow_unknown;
        static int muzzle_timeout;
        static bool topic_clock;
        static bool enable_admins;
        static bool history_on;
        static bool stealth_on;
        static bool anon_on;
        static bool share_on;
        static bool greetmsg_on;
        static bool pmgreetmsg_on;
        static string pmgreetmsg;
        static bool url_on;
        static bool admin_announce_on;
        static bool filters_on;
        static string host_status;
        static bool room_info;

        /// <summary>
        /// Every setter that calls Save writes all fields, not just its own, so one change also
        /// writes any pending unsaved values such as Age.
        /// </summary>
        public static string HostStatus
        {
            get { return host_status; }
            set { host_status = value; Save(); }
        }

        public static bool RoomInfoOn
        {
            get { return room_info; }
            set { room_info = value; Save(); }
        }

        public static bool GeneralOn
        {
            get { return general_on; }
            set { general_on = value; Save(); }
        }

        public static bool CapsOn
        {
            get { return caps_on; }
            set { caps_on = value; Save(); }
        }

        public static bool CustomNamesOn
        {
            get { return customnames_on; }
            set { customnames_on = value; Save(); }
        }

        public static bool ColorsOn
        {
            get { return colors_on; }
            set { colors_on = value; Save(); }
        }

        public static bool LastSeenOn
        {
            get { return last_seen; }
            set { last_seen = value; Save(); }
        }

        public static bool IdleOn
        {
            get { return idle_on; }
            set { idle_on = value; Save(); }
        }

        public static bool ChatLogOn
        {
            get { return chatlog_on; }
            set { chatlog_on = value; Save(); }
        }

        public static bool AgeOn
        {
            get { return age_on; }
            set { age_on = value; Save(); }
        }

        /// <summary>
        /// Its setter neither saves nor checks range; the value reaches the file on the next save
        /// and is clamped to 15 through 50 only on the next Load.
        /// </summary>
        public static int Age
        {
            get { return age; }
            set { age = value; }
        }

        public static bool CbansOn
        {
            get { return cbans_on; }
            set { cbans_on = value; Save(); }
        }

        /// <summary>
        /// Also written only by a later save; Load resets any value outside 1 through 72 to 12.
        /// </summary>
        public static int CbansInterval
        {
            get { return cbans_interval; }
            set { cbans_interval = value; }
        }

        /// <summary>
        /// An unsigned timestamp; when the file supplies none, Load sets it to
        /// Helpers.UnixTimestamp at load time.
        /// </summary>
        public static uint CbansLast
        {
            get { return cbans_last; }
            set { cbans_last = value; Save(); }
        }

        public static bool AllowMale
        {
            get { return allow_male; }
            set { allow_male = value; Save(); }
        }

        public static bool AllowFemale
        {
            get { return allow_female; }
            set { allow_female = value; Save(); }
        }

        public static bool AllowUnknown
        {
            get { return allow_unknown; }
            set { allow_unknown = value; Save(); }
        }

        /// <summary>
        /// The setter keeps any value, but Load turns anything outside 0 through 90 into 0.
        /// </summary>
        public static int MuzzleTimeout
        {
            get { return muzzle_timeout; }
            set { muzzle_timeout = value; Save(); }
        }

        public static bool TopicClock
        {
            get { return topic_clock; }
            set { topic_clock = value; Save(); }
        }

        public static bool EnableAdmins
        {
            get { return enable_admins; }
            set { enable_admins = value; Save(); }
        }

        public static bool HistoryOn
        {
            get { return history_on; }
            set { history_on = value; Save(); }
        }

        /// <summary>
        /// When true, EchoManager announces echo changes under the bot name rather than the
        /// admin's.
        /// </summary>
        public static bool StealthOn
        {
            get { return stealth_on; }
            set { stealth_on = value; Save(); }
        }

        public static bool AnonOn
        {
            get { return anon_on; }
            set { anon_on = value; Save(); }
        }

        public static bool ShareOn
        {
            get { return share_on; }
            set { share_on = value; Save(); }
        }

        public static bool GreetMsgOn
        {
            get { return greetmsg_on; }
            set { greetmsg_on = value; Save(); }
        }

        public static bool PMGreetMsgOn
        {
            get { return pmgreetmsg_on; }
            set { pmgreetmsg_on = value; Save(); }
        }

        /// <summary>
        /// Stored Base64-encoded, so any text, including markup characters, round-trips through the
        /// file.
        /// </summary>
        public static string PMGreetMsg
        {
            get { return pmgreetmsg; }
            set { pmgreetmsg = value; Save(); }
        }

        public static bool UrlOn
        {
            get { return url_on; }
            set { url_on = value; Save(); }
        }

        public static bool AdminAnnounceOn
        {
            get { return admin_announce_on; }
            set { admin_announce_on = value; Save(); }
        }

        public static bool FiltersOn
        {
            get { return filters_on; }
            set { filters_on = value; Save(); }
        }

        /// <summary>
        /// Must run before the properties are read, since only this method sets the defaults; it
        /// never saves, so defaults from a missing file reach disk only on a later save.
        /// </summary>
        public static void Load()
        {
            general_on = true;
            caps_on = false;
            customnames_on = true;
            colors_on = true;
            last_seen = false;
            idle_on = false;
            chatlog_on = true;
            age_on = false;
            // The defaults of 18 for age, 12 for the interval and 0 for the muzzle timeout are
            // also the values Load falls back to when the file holds an out-of-range number.
            age = 18;
            cbans_on = false;
            cbans_interval = 12;
            // This is the only default computed at run time, so a missing or short file gives the
            // time of loading.
            cbans_last = Helpers.UnixTimestamp();
            allow_male = true;
            allow_female = true;
            allow_unknown = true;
            muzzle_timeout = 0;
            topic_clock = false;
            enable_admins = true;
            history_on = false;
            stealth_on = false;
            anon_on = false;
            share_on = false;
            greetmsg_on = false;
            pmgreetmsg_on = false;
            pmgreetmsg = String.Empty;
            url_on = false;
            admin_announce_on = true;
            filters_on = false;
            // host_status and pmgreetmsg are the only text settings, and both are persisted
            // Base64-encoded.
            host_status = "hello world";
            room_info = false;

            // The outer catch covers opening the file: with no file, every default set above
            // stays.
            try
            {
                FileStream fs = new FileStream(Callisto.DataPath + "settings.xml", FileMode.Open);

                // The inner catch stops at the first bad or missing element; fields read before it
                // keep their file values, the rest keep their defaults, and the stream is still
                // closed below.
                try
                {
                    XmlReader reader = XmlReader.Create(new StreamReader(fs));
                    reader.MoveToContent();
                    // ReadToFollowing on the subtree reader advances the same underlying reader,
                    // which the following calls go on using.
                    reader.ReadSubtree().ReadToFollowing("callistox");
                    reader.ReadToFollowing("settings");

                    // Elements are read strictly in the order Save writes them, and each
                    // ReadToFollowing only moves forward. If elements in the file or in this
                    // method are reordered, a search runs to the end and the remaining fields keep
                    // their defaults.
                    reader.ReadSubtree().ReadToFollowing("general_on");
                    // bool.Parse accepts true or false in any letter case and throws on anything
                    // else, which ends loading at that point.
                    general_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("caps_on");
                    caps_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("customnames_on");
                    customnames_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("colors_on");
                    colors_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("last_seen");
                    last_seen = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("idle_on");
                    idle_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("chatlog_on");
                    chatlog_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("age_on");
                    age_on = bool.Parse(reader.ReadElementContentAsString());

                    // ReadToFollowing matches the exact element name, so the earlier age_on
                    // element does not satisfy this search.
                    reader.ReadToFollowing("age");
                    age = int.Parse(reader.ReadElementContentAsString());

                    // Out-of-range ages fall back to 18: 12 becomes 18, while 15 and 50 are kept.
                    if (age > 50 || age < 15)
                        age = 18;

                    reader.ReadToFollowing("cbans_on");
                    cbans_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("cbans_interval");
                    cbans_interval = int.Parse(reader.ReadElementContentAsString());

                    // An interval of 0 or 100 becomes 12, while 1 through 72 are kept.
                    if (cbans_interval > 72 || cbans_interval < 1)
                        cbans_interval = 12;

                    reader.ReadToFollowing("cbans_last");
                    // uint.Parse throws on a negative or non-numeric value, which ends the load
                    // and leaves the remaining fields at their defaults.
                    cbans_last = uint.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("allow_male");
                    allow_male = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("allow_female");
                    allow_female = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("allow_unknown");
                    allow_unknown = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("muzzle_timeout");
                    muzzle_timeout = int.Parse(reader.ReadElementContentAsString());

                    // Negative timeouts and those above 90 become 0; for example, 120 gives 0.
                    if (muzzle_timeout > 90 || muzzle_timeout < 0)
                        muzzle_timeout = 0;

                    reader.ReadToFollowing("topic_clock");
                    topic_clock = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("enable_admins");
                    enable_admins = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("history_on");
                    history_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("stealth_on");
                    stealth_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("anon_on");
                    anon_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("share_on");
                    share_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("greetmsg_on");
                    greetmsg_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("pmgreetmsg_on");
                    pmgreetmsg_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("pmgreetmsg");
                    // Decoded from Base64 and then UTF-8, matching Save; bad Base64 throws and
                    // stops loading here.
                    pmgreetmsg = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("url_on");
                    url_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("admin_announce_on");
                    admin_announce_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("filters_on");
                    filters_on = bool.Parse(reader.ReadElementContentAsString());

                    reader.ReadToFollowing("host_status");
                    host_status = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));

                    reader.ReadToFollowing("room_info");
                    room_info = bool.Parse(reader.ReadElementContentAsString());

                    reader.Close();
                }
                catch
                {
                }

                // Runs whether or not parsing failed, because the inner catch passes control on to
                // these lines.
                fs.Flush();
                fs.Close();
            }
            catch
            {
            }        
        }

        /// <summary>
        /// Counts the non-forced Update calls since the last periodic save.
        /// </summary>
        static int Tick = 0;

        /// <summary>
        /// With force, the file is written at once and Tick is left unchanged.
        /// </summary>
        public static void Update(bool force)
        {
            if (force)
            {
                Save();
                return;
            }

            // The post-increment compares the old value: calls that see Tick 0 through 60 skip,
            // and the call that sees 61 saves and resets, so one periodic save happens every 62
            // calls.
            if (Tick++ > 60)
            {
                Tick = 0;
                Save();
            }
        }

        /// <summary>
        /// Writes every field in the order Load expects; any exception is swallowed, so a failed
        /// write leaves no sign.
        /// </summary>
        private static void Save()
        {
            if (!CanSave)
                return;

            try
            {
                XmlWriterSettings config = new XmlWriterSettings();
                config.Indent = true;

                // XmlWriter.Create on a path replaces an existing file, so each save is a full
                // rewrite.
                XmlWriter writer = XmlWriter.Create(Callisto.DataPath + "settings.xml", config);
                writer.WriteStartDocument();
                writer.WriteStartElement("callistox");
                writer.WriteStartElement("settings");

                // Bools are lowercased here, and bool.Parse in Load reads either case.
                writer.WriteElementString("general_on", general_on.ToString().ToLower());
                writer.WriteElementString("caps_on", caps_on.ToString().ToLower());
                writer.WriteElementString("customnames_on", customnames_on.ToString().ToLower());
                writer.WriteElementString("colors_on", colors_on.ToString().ToLower());
                writer.WriteElementString("last_seen", last_seen.ToString().ToLower());
                writer.WriteElementString("idle_on", idle_on.ToString().ToLower());
                writer.WriteElementString("chatlog_on", chatlog_on.ToString().ToLower());
                writer.WriteElementString("age_on", age_on.ToString().ToLower());
                writer.WriteElementString("age", age.ToString());
                writer.WriteElementString("cbans_on", cbans_on.ToString().ToLower());
                writer.WriteElementString("cbans_interval", cbans_interval.ToString());
                writer.WriteElementString("cbans_last", cbans_last.ToString());
                writer.WriteElementString("allow_male", allow_male.ToString().ToLower());
                writer.WriteElementString("allow_female", allow_female.ToString().ToLower());
                writer.WriteElementString("allow_unknown", allow_unknown.ToString().ToLower());
                writer.WriteElementString("muzzle_timeout", muzzle_timeout.ToString());
                writer.WriteElementString("topic_clock", topic_clock.ToString().ToLower());
                writer.WriteElementString("enable_admins", enable_admins.ToString().ToLower());
                writer.WriteElementString("history_on", history_on.ToString().ToLower());
                writer.WriteElementString("stealth_on", stealth_on.ToString().ToLower());
                writer.WriteElementString("anon_on", anon_on.ToString().ToLower());
                writer.WriteElementString("share_on", share_on.ToString().ToLower());
                writer.WriteElementString("greetmsg_on", greetmsg_on.ToString().ToLower());
                writer.WriteElementString("pmgreetmsg_on", pmgreetmsg_on.ToString().ToLower());
                writer.WriteElementString("pmgreetmsg", Convert.ToBase64String(Encoding.UTF8.GetBytes(pmgreetmsg)));
                writer.WriteElementString("url_on", url_on.ToString().ToLower());
                writer.WriteElementString("admin_announce_on", admin_announce_on.ToString().ToLower());
                writer.WriteElementString("filters_on", filters_on.ToString().ToLower());
                // Text values go through UTF-8 and Base64 so that any characters stay valid inside
                // the element.
                writer.WriteElementString("host_status", Convert.ToBase64String(Encoding.UTF8.GetBytes(host_status)));
                writer.WriteElementString("room_info", room_info.ToString().ToLower());

                writer.WriteEndElement();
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
