/*
 * Posts a multi-line room summary to the room at regular intervals while Settings.RoomInfoOn is
 * set. Check advances a static counter on every call and prints the summary once the counter
 * passes 1200, then resets it. RoomInfoOn and Status set the counter to 2000 before calling Check,
 * so the summary prints at once. The summary gathers host names, the user count, the admin count,
 * the uptime and the host status text. Hosts and AdminCount walk the user chain from
 * Callisto.FirstUser on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICallisto;

namespace CallistoX
{
    class RoomInfo
    {
        /// <summary>
        /// Counts calls to Check since the last summary, and a value of 2000 forces the next call
        /// to print.
        /// </summary>
        static int Tick = 0;
        static string Hosts
        {
            get
            {
                List<string> hosts = new List<string>();
                IUser user = Callisto.FirstUser;
                while (user != null)
                {
                    if (user.Level == AdminLevel.Host) hosts.Add(user.Name);
                    user = user.NextUser;
                }
                // Host names are joined with ", ", and the result is an empty string when no host
                // is present.
                return string.Join(", ", hosts.ToArray());
            }
        }
        static string AdminCount
        {
            get
            {
                int count = 0;
                IUser user = Callisto.FirstUser;
                while (user != null)
                {
                    // Any non-zero admin level is counted, so hosts are included in this number
                    // too.
                    if (user.Level > AdminLevel.User) count++;
                    user = user.NextUser;
                }
                return count.ToString();
            }
        }

        public static void RoomInfoOn(IUser admin, string args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // "on" only acts while the feature is off and "off" only while it is on, so repeats
            // and any other argument do nothing.
            if (args == "on" && !Settings.RoomInfoOn)
            {
                Settings.RoomInfoOn = true;
                // Setting Tick above 1200 makes the following Check print straight away instead of
                // waiting a full cycle.
                Tick = 2000;
                Check();
                AdminLog.AddLine("room info enabled by " + admin.Name);
                if (StringTemplate.GetString(STType.RoomInformation, 0) != null)
                    Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 0).Replace("+x", botname), true);
            }
            else if (args == "off" && Settings.RoomInfoOn)
            {
                Settings.RoomInfoOn = false;
                AdminLog.AddLine("room info disabled by " + admin.Name);
                if (StringTemplate.GetString(STType.RoomInformation, 1) != null)
                    Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 1).Replace("+x", botname), true);
            }
        }
        public static void Status(IUser admin, string args)
        {
            string botname = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            // Setting a status always turns the summary on, and the new text is shown right away
            // by the forced Check.
            Settings.HostStatus = args;
            AdminLog.AddLine("host status updated by " + admin.Name);
            if (!Settings.RoomInfoOn)
                Settings.RoomInfoOn = true;
            Tick = 2000;
            Check();
            if (StringTemplate.GetString(STType.RoomInformation, 2) != null)
                Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 2).Replace("+x", botname), true);
        }

        public static void Check()
        {
            if (Settings.RoomInfoOn)
            {
                // The old value is compared before the increment, so after a reset to 0 the
                // summary prints on the 1202nd call, when 1201 > 1200.
                if (Tick++ > 1200)
                {
                    Tick = 0;
                    // Template 3 frames the block: it is printed with a blank line at the top and
                    // again at the bottom.
                    if (StringTemplate.GetString(STType.RoomInformation, 3) != null)
                    {
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 3));
                        Callisto.Print("");
                    }
                    if (StringTemplate.GetString(STType.RoomInformation, 4) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 4).Replace("+x", Hosts));
                    if (StringTemplate.GetString(STType.RoomInformation, 5) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 5).Replace("+x", Callisto.Stats.CurrentUserCount.ToString()));
                    if (StringTemplate.GetString(STType.RoomInformation, 6) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 6).Replace("+x", AdminCount));
                    if (StringTemplate.GetString(STType.RoomInformation, 7) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 7).Replace("+x", Helpers.GetUptime(Callisto.Room.StartTime)));
                    if (StringTemplate.GetString(STType.RoomInformation, 8) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 8).Replace("+x", Settings.HostStatus));
                    // Templates 9 and 10 are printed as-is, with no placeholders replaced.
                    if (StringTemplate.GetString(STType.RoomInformation, 9) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 9));
                    if (StringTemplate.GetString(STType.RoomInformation, 10) != null)
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 10));
                    if (StringTemplate.GetString(STType.RoomInformation, 3) != null)
                    {
                        Callisto.Print("");
                        Callisto.Print(StringTemplate.GetString(STType.RoomInformation, 3));
                    }
                }
            }
        }
    }
}
