using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// A question for a web client, as the packets that show it, and its numeric answer.
    /// </summary>
    class CaptchaItem
    {
        public List<byte[]> packets = new List<byte[]>();
        public int answer;
    }

    /// <summary>
    /// The spam-bot check for web clients, and the guids that have passed it. They are kept in
    /// captcha.txt in Settings.Path, one guid a line.
    /// </summary>
    static class Captcha
    {
        static HashSet<Guid> trusted = new HashSet<Guid>();
        static Random rnd = new Random();

        static string FileName
        {
            get { return Settings.Path + "captcha.txt"; }
        }

        public static void LoadGuids()
        {
            trusted.Clear();

            if (File.Exists(FileName))
                foreach (string line in File.ReadAllLines(FileName))
                {
                    Guid guid;

                    if (Guid.TryParse(line.Trim(), out guid))
                        trusted.Add(guid);
                }
        }

        public static void SaveGuids()
        {
            File.WriteAllLines(FileName, trusted.Select(x => x.ToString()).ToArray());
        }

        public static bool IsTrusted(Guid guid)
        {
            return trusted.Contains(guid);
        }

        public static void MakeTrusted(Guid guid)
        {
            trusted.Add(guid);
        }

        /// <summary>
        /// A small sum for the web user to answer in the room.
        /// </summary>
        public static CaptchaItem Create(IUser userobj)
        {
            WebUser web = (WebUser)userobj;
            CaptchaItem item = new CaptchaItem();
            int a = rnd.Next(1, 10), b = rnd.Next(1, 10);

            item.answer = a + b;
            item.packets.Add(WebPackets.NoSuchTo(web, "This room checks that you are not a spam bot."));
            item.packets.Add(WebPackets.NoSuchTo(web, "Type the answer to " + a + " + " + b + " to speak."));
            return item;
        }
    }
}
