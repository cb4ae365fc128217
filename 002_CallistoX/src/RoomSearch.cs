/*
 * Keeps an in-memory directory of chat rooms and answers searches from it, while a background
 * thread rebuilds the directory every 30 minutes. To rebuild it, the thread sends a one-byte UDP
 * probe to each known room and parses the replies. The constructor starts the worker at once,
 * which first fills the directory from roomsearch.xml or, when that yields nothing, seeds its
 * probe list from Callisto.ServerNodes. Each reply can list further rooms, which are appended to
 * the probe list, so a scan spreads outward from the seed. Query reads the items list that the
 * worker replaces after each successful scan, and Kill stops the worker through the terminate
 * flag.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;

using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace CallistoX
{
    class RoomSearch
    {
        /// <summary>
        /// Runs BackgroundWorker for the object's whole life; it is started in the constructor and
        /// ends only after Kill sets terminate.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Checked at the top of both worker loops, so after Kill the thread returns within about
        /// one loop pass, around 100 ms during a scan.
        /// </summary>
        public volatile bool terminate;

        /// <summary>
        /// The worker never edits this list in place; it assigns a new list built from a scan's
        /// results.
        /// </summary>
        List<RoomSearchObject> items = new List<RoomSearchObject>();
        public int DBSize
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The directory stays empty until either the cache file loads or a first scan gathers more
        /// than two replies.
        /// </summary>
        public RoomSearch()
        {
            terminate = false;
            thread = new Thread(BackgroundWorker);
            thread.Start();
        }

        public void Kill()
        {
            terminate = true;
        }

        /// <summary>
        /// Matches the query case-insensitively against names and topics, orders hits by user
        /// count, and puts the host room first when it matches. It then prints a header and up to
        /// five result blocks built from the Roomsearch templates.
        /// </summary>
        public void Query(ushort vroom, string query)
        {
            // Fewer than two entries is treated as a directory not built yet, which is the state
            // after a failed cache load until the first successful scan.
            if (items.Count < 2)
            {
                Callisto.Print(vroom, "Callisto is building a channel list database for the first time, please try again in a few minutes");
                return;
            }

            String q = query.ToUpper();
            List<RoomSearchObject> results = items.FindAll(r => (r.name.ToUpper().Contains(q) || r.topic.ToUpper().Contains(q)));
            // Orders busiest first; equal counts compare as 0 and List.Sort is not stable, so tied
            // rooms can come out in any order.
            if (results.Count > 1) { results.Sort((x, y) => { if (x.usercount != y.usercount) { return x.usercount > y.usercount ? -1 : 1; } return 0; }); }
            // When the host's own room matches, any scanned entry with exactly the same name
            // (case-sensitive) is dropped. An entry built from live settings and the current user
            // count is then inserted at index 0, so the host room always heads the list whatever
            // its size.
            if (Callisto.Room.Name.ToUpper().Contains(q) || Callisto.Room.Topic.ToUpper().Contains(q))
            {
                results.RemoveAll(x => (x.name.Equals(Callisto.Room.Name)));

                RoomSearchObject callistoroom = new RoomSearchObject();
                callistoroom.hashlink = "arlnk://" + Callisto.Hashlink.Encode(new ChannelObject() {
                    ExternalIP = Callisto.Room.ExternalIP,
                    LocalIP = Callisto.Room.ExternalIP,
                    Name = Callisto.Room.Name,
                    Port = Callisto.Room.Port,
                    Topic = Callisto.Room.Topic
                });
                callistoroom.ip = Callisto.Room.ExternalIP;
                callistoroom.language = LanguageCodeToString((byte)Callisto.Room.Language);
                callistoroom.name = Callisto.Room.Name;
                callistoroom.port = Callisto.Room.Port;
                callistoroom.server = "Callisto";
                callistoroom.topic = Callisto.Room.Topic;
                callistoroom.usercount = (ushort)Callisto.Stats.CurrentUserCount;

                results.Insert(0, callistoroom);
            }
            // Template 0 is the no-match message and template 1 the header; in both, +x becomes
            // the raw query text, and a null template prints nothing.
            if (results.Count == 0)
            {
                if (StringTemplate.GetString(STType.Roomsearch, 0) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Roomsearch, 0).Replace("+x", query), vroom == 0);
            }
            else
            {
                if (StringTemplate.GetString(STType.Roomsearch, 1) != null)
                    Callisto.Print(vroom, StringTemplate.GetString(STType.Roomsearch, 1).Replace("+x", query), vroom == 0);
                int c = 0;
                foreach (RoomSearchObject result in results)
                {
                    // Each result block starts with an empty line, then templates 2 through 7
                    // filled by FormatString, skipping any that are null.
                    Callisto.Print(vroom, "");
                    for (int i = 2; i < 8; i++)
                        if (StringTemplate.GetString(STType.Roomsearch, i) != null)
                            Callisto.Print(vroom, FormatString(StringTemplate.GetString(STType.Roomsearch, i), result), vroom == 0);
                    // The post-increment caps output at five rooms: after the first to fifth block
                    // the check sees c as 0 to 4, and 4 > 3 breaks.
                    if (c++ > 3) break;
                }
            }
        }
        /// <summary>
        /// Substitutes placeholders in this fixed order: +n name, +t topic, +l language, +s server,
        /// +u user count, +h hashlink.
        /// </summary>
        string FormatString(string str, RoomSearchObject r)
        {
            return str.Replace("+n", r.name).Replace("+t", r.topic).Replace("+l", r.language).Replace("+s", r.server).Replace("+u", r.usercount.ToString()).Replace("+h", r.hashlink);
        }

        /// <summary>
        /// Loads the cache, then loops forever, starting a scan round whenever more than 1800
        /// seconds have passed since the previous round began.
        /// </summary>
        private void BackgroundWorker()
        {
            List<RoomSearchObject> channels = new List<RoomSearchObject>();

            // A cached list both seeds the first probe round and is served to queries at once;
            // with no cache, only the seed list is probed and items stays empty until a scan
            // succeeds.
            LoadXml(out channels);

            if (channels.Count == 0)
                LoadDefault(out channels);
            else items = new List<RoomSearchObject>(channels);
            
            // Backdating by 1800 seconds makes the first round start as soon as the timestamp
            // moves past its starting value, within about a second.
            uint last = Helpers.UnixTimestamp() - 1800;
            while (true)
            {
                if (terminate) return;
                
                uint ut = Helpers.UnixTimestamp();
                if (last + 1800 < ut)
                {
                    // Each round probes the rooms kept by the last successful round; while items
                    // is empty, the previous channels list, including rooms it picked up, is
                    // probed again.
                    if (items.Count > 0)
                        channels = new List<RoomSearchObject>(items.ToArray());

                    List<RoomSearchObject> results = new List<RoomSearchObject>();
                    
                    // One non-blocking socket carries all probes and replies of a round, so the
                    // loop polls Available instead of waiting inside ReceiveFrom.
                    Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    s.Blocking = false;

                    // i is the index of the next room to probe; lastActivity is the time of the
                    // latest probe sent or reply accepted.
                    int i = 0, previouscount = 0;
                    uint lastActivity = ut;
                    while (true)
                    {
                        uint t = Helpers.UnixTimestamp();
                        if (terminate) { s.Close(); return; }

                        // The round ends once 10 seconds pass with no probe sent and no reply
                        // accepted; for example, lastActivity 1000 and t 1010 give count 0 and
                        // break. While rooms remain unprobed, each pass resets the timer.
                        int count = (int)lastActivity + 10 - (int)t;
                        if (count != previouscount)
                        {
                            previouscount = count;
                        }
                        if (lastActivity + 10 < t || count == 0) break;

                        if (i < channels.Count)
                        {
                            // Sends the single byte 0x02; send errors are ignored and the room
                            // still counts as probed.
                            try { s.SendTo(new byte[] { 0x02 }, new IPEndPoint(channels[i].ip, channels[i].port)); }
                            catch { }
                            i++;
                            lastActivity = t;
                        }

                        // Two 50 ms sleeps per pass hold probing to about ten rooms per second.
                        Thread.Sleep(50);

                        if (s.Available > 0)
                        {
                            EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                            byte[] buffer = new byte[1024];
                            int recvfrom = 0;
                            // A failed receive leaves recvfrom at 0, so the check below skips the
                            // packet.
                            try { recvfrom = s.ReceiveFrom(buffer, ref ep); }
                            catch { }

                            IPAddress sender = ((IPEndPoint)ep).Address;
                            // Only replies from addresses already probed this round, the first i
                            // entries, are accepted; the match is by address alone, not port.
                            if (recvfrom > 0 && channels.FindIndex(0, i, x => x.ip != null && x.ip.Equals(sender)) >= 0)
                            {
                                try
                                {
                                    // Copies just the received bytes, so Remaining counts the real
                                    // packet length rather than the 1024-byte buffer.
                                    UdpPacketReader reader = new UdpPacketReader(new List<byte>(buffer).GetRange(0, recvfrom).ToArray());
                                    {
                                        // Only replies starting with 0x03 are parsed: port, user
                                        // count, name, topic, language byte, server version
                                        // string, then one skipped byte. A read past the end
                                        // throws, and the catch below drops the packet.
                                        if (reader.ReadByte() == 0x03)
                                        {
                                            RoomSearchObject room = new RoomSearchObject();
                                            room.ip = ((IPEndPoint)ep).Address;
                                            room.port = reader.ReadInt16();
                                            room.usercount = reader.ReadInt16();
                                            room.name = reader.ReadString();
                                            room.topic = reader.ReadString();
                                            room.language = LanguageCodeToString(reader.ReadByte());
                                            room.server = ExtractServerName(reader.ReadString());
                                            reader.ReadByte();

                                            // The rest of the reply is 6-byte records of an IPv4
                                            // address plus a port; addresses not yet in channels
                                            // are appended, so later passes of this same round
                                            // probe them.
                                            while (reader.Remaining() >= 6)
                                            {
                                                var peer = new RoomSearchObject();
                                                peer.ip = reader.ReadIP();
                                                peer.port = reader.ReadInt16();
                                                if (channels.Find(x => x.ip.Equals(peer.ip)) == null)
                                                    channels.Add(peer);
                                            }

                                            // An accepted reply counts as activity and extends the
                                            // round.
                                            lastActivity = t;
                                            room.hashlink = "arlnk://" + Callisto.Hashlink.Encode(new ChannelObject() {
                                                ExternalIP = room.ip,
                                                LocalIP = room.ip,
                                                Name = room.name,
                                                Port = room.port,
                                                Topic = string.Empty
                                            });

                                            // Rooms reporting 200 or more users are kept only when
                                            // their server is sb0t or Callisto; the peers listed
                                            // in a dropped reply have still been added.
                                            if (room.usercount < 200 || room.server == "sb0t" || room.server == "Callisto")
                                                results.Add(room);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                        Thread.Sleep(50);
                    }
                    s.Close();
                    // A round with two or fewer kept rooms leaves items and the cache file
                    // untouched.
                    if (results.Count > 2)
                    {
                        items = new List<RoomSearchObject>(results.ToArray());
                        SaveXml();
                    }

                    // The next round is timed from this round's start, not its end.
                    last = ut;
                }


                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Checks substrings in order, so the first match wins; sb0t and Arca Eclipse are matched
        /// case-sensitively and the rest case-insensitively, with anything else labelled Ares. A
        /// string containing both sb0t and Callisto returns sb0t.
        /// </summary>
        string ExtractServerName(string version)
        {
            if (version.Contains("sb0t")) return "sb0t";
            if (version.Contains("Arca Eclipse")) return "AE";
            if (version.ToUpper().Contains("CALLISTO")) return "Callisto";
            if (version.ToUpper().Contains("SURFICTION")) return "Surf";
            if (version.ToUpper().Contains("AURA")) return "AurA";
            return "Ares";
        }

        /// <summary>
        /// Codes not listed fall back to English.
        /// </summary>
        String LanguageCodeToString(byte code)
        {
            switch (code)
            {
                case 0x0B: return "Arabic";
                case 0x0C: return "Chinese";
                case 0x0E: return "Czech";
                case 0x0F: return "Danish";
                case 0x10: return "Dutch";
                case 0x0A: return "English";
                case 0x1B: return "Finnish";
                case 0x1C: return "French";
                case 0x1D: return "German";
                case 0x1E: return "Italian";
                case 0x11: return "Japanese";
                case 0x13: return "Kirghiz";
                case 0x14: return "Polish";
                case 0x15: return "Portuguese";
                case 0x1F: return "Russian";
                case 0x16: return "Slovak";
                case 0x17: return "Spanish";
                case 0x19: return "Swedish";
                case 0x1A: return "Turkish";
            }
            return "English";
        }

        /// <summary>
        /// Writes at most the first 750 entries; text fields are stored as Base64 of UTF-8 and the
        /// IP as Base64 of its address bytes, matching what LoadXml decodes. Save errors are
        /// ignored.
        /// </summary>
        private void SaveXml()
        {
            XDocument xData = new XDocument(new XElement("Roomsearch"));
            List<RoomSearchObject> s = items.Count > 750 ? items.GetRange(0, 750) : items;
            
            foreach (var r in s)
            {
                xData.Element("Roomsearch").Add(new XElement("Record",
                    new XElement("name", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(r.name))),
                    new XElement("topic", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(r.topic))),
                    new XElement("server", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(r.server))),
                    new XElement("hashlink", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(r.hashlink))),
                    new XElement("language", Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(r.language.ToString()))),
                    new XElement("usercount", r.usercount.ToString()),
                    new XElement("ip", Convert.ToBase64String(r.ip.GetAddressBytes())),
                    new XElement("port", r.port.ToString())
                ));
            }

            try { xData.Save(Callisto.DataPath + "roomsearch.xml"); }
            catch { }
        }

        /// <summary>
        /// Any failure, such as a missing file, bad Base64 or a missing element in any record,
        /// discards the whole file and yields an empty list.
        /// </summary>
        void LoadXml(out List<RoomSearchObject> channels)
        {
            try
            {
                XDocument xRoomsearch = XDocument.Load(Callisto.DataPath + "roomsearch.xml");
                channels = (from i in xRoomsearch.Descendants("Record")
                           select new RoomSearchObject
                           {
                               name = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(i.Element("name").Value)),
                               topic = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(i.Element("topic").Value)),
                               server = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(i.Element("server").Value)),
                               hashlink = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(i.Element("hashlink").Value)),
                               language = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(i.Element("language").Value)),
                               usercount = UInt16.Parse(i.Element("usercount").Value),
                               ip = new IPAddress(Convert.FromBase64String(i.Element("ip").Value)),
                               port = UInt16.Parse(i.Element("port").Value)
                           }).ToList();
            }
            catch { channels = new List<RoomSearchObject>(); }
        }

        /// <summary>
        /// Seed entries carry only an address and port; they are probed but never shown, because
        /// items is not set from them.
        /// </summary>
        void LoadDefault(out List<RoomSearchObject> channels)
        {
            channels = new List<RoomSearchObject>();

            foreach (IPEndPoint channel in Callisto.ServerNodes)
                channels.Add(new RoomSearchObject() { ip = channel.Address, port = (ushort)channel.Port });
        }
    }

    class RoomSearchObject
    {
        public String name;
        public String topic;
        public String server;
        public String hashlink;
        public String language;
        public UInt16 usercount;
        public IPAddress ip;
        public UInt16 port;

        public RoomSearchObject() {  }
    }
}
