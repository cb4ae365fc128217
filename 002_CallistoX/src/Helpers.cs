/*
 * Small shared utilities: Unix time stamps and their text forms, colour-code stripping, a random
 * room user for greeting placeholders and Ares country names.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICallisto;

namespace CallistoX
{
    static class Helpers
    {
        static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static Random rnd = new Random();

        public static uint UnixTimestamp()
        {
            return (uint)(DateTime.UtcNow - epoch).TotalSeconds;
        }

        /// <summary>
        /// Removes \x03NN and \x05NN colour codes, the single-byte style codes and soft hyphens.
        /// </summary>
        public static string StripColors(string text)
        {
            text = Regex.Replace(text, @"(\x03|\x05)[0-9]{2}", "");
            return text.Replace("\x0006", "").Replace("\a", "").Replace("\t", "").Replace("\x0002", "").Replace("\u00AD", "");
        }

        public static string GetUptime(uint startTime)
        {
            TimeObj t = GetIdleUptime(startTime);
            return t.Days + " days " + t.Hours + " hours " + t.Minutes + " minutes";
        }

        /// <summary>
        /// Picks a random local user, falling back to userobj when the walk finds nobody.
        /// </summary>
        public static IUser RandomUser(IUser userobj)
        {
            List<IUser> users = new List<IUser>();

            for (IUser u = Callisto.FirstUser; u != null; u = u.NextUser)
                users.Add(u);

            return users.Count == 0 ? userobj : users[rnd.Next(users.Count)];
        }

        public static string CountryCodeToString(byte country)
        {
            // No country list is known here: 0 is unknown, anything else shows its code.
            return country == 0 ? "?" : country.ToString();
        }

        public static string UnixTime2String(uint time)
        {
            return epoch.AddSeconds(time).ToLocalTime().ToString();
        }

        public static TimeObj GetIdleUptime(uint since)
        {
            uint s = UnixTimestamp() - since;
            return new TimeObj { Days = s / 86400, Hours = s / 3600 % 24, Minutes = s / 60 % 60, Seconds = s % 60 };
        }

        public static string Time()
        {
            return DateTime.Now.ToShortTimeString();
        }
    }
}
