using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// A client command split up: the text after '#', the user named by its second word (or
    /// null), and the text after that name (empty when no user is named).
    /// </summary>
    class ClientCommandString
    {
        public string cmdText;
        public IUser target;
        public string args;
    }

    static class Helpers
    {
        public static uint UnixTime
        {
            get { return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }
        }

        public static long UnixTimeMS
        {
            get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds; }
        }

        /// <summary>
        /// Who typed the room's recent lines, one entry a line; the server clears it every minute.
        /// </summary>
        public static List<object> last_typer = new List<object>();

        /// <summary>
        /// Room languages in the order the main window lists them.
        /// </summary>
        public static Language[] Languages = (Language[])Enum.GetValues(typeof(Language));

        public static byte ComboBoxLanguageToAresLanguage(int combo_index)
        {
            if (combo_index < 0 || combo_index >= Languages.Length)
                return (byte)Language.English;

            return (byte)Languages[combo_index];
        }

        public static string CountryCodeToString(byte code)
        {
            return code == 0 ? "?" : code.ToString();
        }

        /// <summary>
        /// More than 20 of the last minute's lines from one user is a flood.
        /// </summary>
        public static bool IsTextFlood(IUser userobj)
        {
            last_typer.Add(userobj);
            return last_typer.Count(x => x == userobj) > 20;
        }

        /// <summary>
        /// Text from the linked room takes the oldest line off the count, so local users are not
        /// held to the whole conversation's pace.
        /// </summary>
        public static void SoftenFlooding()
        {
            if (last_typer.Count > 0)
                last_typer.RemoveAt(0);
        }

        public static string StripColors(string text)
        {
            text = Regex.Replace(text, @"(\x03|\x05)[0-9]{2}", "");
            return text.Replace("\x0006", "").Replace("\a", "").Replace("\t", "").Replace("\x0002", "").Replace("\u00AD", "");
        }

        public static void FormatUsername(WebUser userobj)
        {
            userobj.name = FormatName(userobj.name, userobj.ExternalIP);
        }

        public static void FormatUsername(WebUser userobj, string name)
        {
            userobj.name = FormatName(name, userobj.ExternalIP);
        }

        public static void FormatUsername(UserObject userobj)
        {
            userobj.name = FormatName(userobj.name, userobj.external_ip);
        }

        /// <summary>
        /// Control characters and quotes are removed and the name is cut to 20 characters. A name
        /// shorter than 2 becomes "anon" and the address in hex.
        /// </summary>
        static string FormatName(string name, System.Net.IPAddress ip)
        {
            name = new string((name ?? string.Empty).Where(c => c >= ' ' && c != '"' && c != '\\' && c != '/').ToArray());
            name = Regex.Replace(name, " {2,}", " ").Trim();

            if (name.Length > 20)
                name = name.Substring(0, 20).Trim();

            if (name.Length < 2)
                name = "anon " + BitConverter.ToString(ip.GetAddressBytes()).Replace("-", "").ToLower();

            return name;
        }

        /// <summary>
        /// "#kick bob now" gives cmdText "kick bob now", the user bob and args "now". The longest
        /// user name that the text after the first word starts with is taken.
        /// </summary>
        public static ClientCommandString EvaluateClientCommandString(string text)
        {
            ClientCommandString result = new ClientCommandString();
            result.cmdText = text.StartsWith("#") ? text.Substring(1) : text;
            result.args = string.Empty;

            int space = result.cmdText.IndexOf(" ");

            if (space > -1)
            {
                string rest = result.cmdText.Substring(space + 1);

                foreach (IUser u in AllUsers())
                    if (rest == u.Name || rest.StartsWith(u.Name + " "))
                        if (result.target == null || u.Name.Length > result.target.Name.Length)
                            result.target = u;

                if (result.target != null && rest.Length > result.target.Name.Length)
                    result.args = rest.Substring(result.target.Name.Length + 1);
            }

            return result;
        }

        /// <summary>
        /// Logged-in Ares and web users, then the linked room's users.
        /// </summary>
        public static IEnumerable<IUser> AllUsers()
        {
            foreach (UserObject u in UserPool.Pool)
                if (u.Connected && u.logged_in)
                    yield return u;

            foreach (WebUser u in WebPool.Pool)
                if (u.InUse && u.LoggedIn)
                    yield return u;

            if (CallistoServer.Linker != null && CallistoServer.Linker.IsLinking)
                foreach (LinkedUserObject u in CallistoServer.Linker.linked_users)
                    yield return u;
        }
    }
}
