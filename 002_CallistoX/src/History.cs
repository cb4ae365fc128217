/*
 * Keeps the last 20 chat lines in memory and replays them to one user, each prefixed with its age.
 * AddItem is fed each message; ShowHistory sends plain users the newest 10 and higher levels all
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class History
    {
        static List<HistoryItem> items = new List<HistoryItem>();

        public static void AddItem(string name, string text, bool emote)
        {
            // Lines containing #LOGIN in any case are never stored.
            if (text.ToUpper().Contains("#LOGIN")) return;

            items.Add(new HistoryItem { name = name, text = Helpers.StripColors(text), emote = emote, time = Helpers.UnixTimestamp() });

            // Removing the oldest after each add keeps at most 20 items.
            if (items.Count > 20)
                items.RemoveAt(0);
        }

        public static void ShowHistory(IUser userobj)
        {
            if (userobj.Level == AdminLevel.User)
            {
                List<HistoryItem> list = (items.Count > 10) ? items.GetRange(items.Count - 10, 10) : items;

                foreach (HistoryItem item in list)
                {
                    if (item.emote)
                        Callisto.SendEmote(userobj, item.name, GetTime(item.time) + item.text);
                    else
                        Callisto.SendText(userobj, item.name, GetTime(item.time) + item.text);
                }
            }
            else
            {
                foreach (HistoryItem item in items)
                {
                    if (item.emote)
                        Callisto.SendEmote(userobj, item.name, GetTime(item.time) + item.text);
                    else
                        Callisto.SendText(userobj, item.name, GetTime(item.time) + item.text);
                }
            }

            // The closing template is sent only when there was something to show.
            if (items.Count > 0 && StringTemplate.GetString(STType.ChatHistory, 0) != null)
                Callisto.Print(userobj, StringTemplate.GetString(STType.ChatHistory, 0));
        }

        /// <summary>
        /// Formats the age as [-hh:mm:ss]: 3725 seconds gives 62 minutes, leaving 5 seconds, then 1
        /// hour and 2 minutes, so "[-01:02:05] "; hours past 99 simply print more digits.
        /// </summary>
        static string GetTime(uint time)
        {
            uint seconds = Helpers.UnixTimestamp() - time;
            uint minutes = (seconds < 60) ? 0 : (seconds / 60);
            seconds -= minutes * 60;
            uint hours = (minutes < 60) ? 0 : (minutes / 60);
            minutes = (minutes < 60) ? minutes : (minutes - (hours * 60));
            return "[-" + ((hours < 10) ? ("0" + hours) : hours.ToString()) + ":" + ((minutes < 10) ? ("0" + minutes) : minutes.ToString()) + ":" + ((seconds < 10) ? ("0" + seconds) : seconds.ToString()) + "] ";
        }
    }

    class HistoryItem
    {
        public string name { get; set; }
        public string text { get; set; }
        public bool emote { get; set; }
        public uint time { get; set; }
    }
}
