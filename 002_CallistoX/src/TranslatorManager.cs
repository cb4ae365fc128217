/*
 * Keeps an in-memory list of users whose public text should be translated, each with a source and
 * a target language, and changes it on moderator commands. A user is matched by both Name and
 * Guid, so the same name with another Guid counts as a different user. Translate is the entry
 * point for incoming text and hands the text to Translator only when the sender is listed. AddItem
 * and RemoveItem announce the change to the room through admin-command templates and record it in
 * the admin log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace CallistoX
{
    /// <summary>
    /// Manages translator items
    /// </summary>
    internal class TranslatorManager
    {
        /// <summary>
        /// All methods share this list, and nothing in this class saves it.
        /// </summary>
        private static List<TranslatorUserItem> items = new List<TranslatorUserItem>();

        /// <summary>
        /// Checks to see if a member has an item in database
        /// </summary>
        /// <param name="userobj">IUser object</param>
        /// <returns>True if found</returns>
        public static bool IsTranslated(ICallisto.IUser userobj)
        {
            return items.Find(delegate(TranslatorUserItem x) { return x.Name == userobj.Name && x.Guid == userobj.Guid; }) == null ? false : true;
        }

        /// <summary>
        /// Checks to see if a member has an item in database, and translates
        /// </summary>
        /// <param name="userobj">IUser object</param>
        /// <param name="text">Text to translate</param>
        /// <returns>True if success</returns>
        public static bool Translate(ICallisto.IUser userobj, string text)
        {
            TranslatorUserItem item = items.Find(delegate(TranslatorUserItem x) { return x.Name == userobj.Name && x.Guid == userobj.Guid; });

            if (item != null)
            {
                Translator.Translate(userobj, text, item.From, item.To);
                // True means the text was handed to Translator, not that a translation will be
                // sent, because Translator drops requests while busy.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds an item to translation database
        /// </summary>
        /// <param name="target">IUser object</param>
        /// <param name="args">Arguaments from admin command</param>
        /// <returns>void</returns>
        public static void AddItem(ICallisto.IUser admin, ICallisto.IUser target, string args)
        {
            // args must be exactly three characters: a source digit, any separator, then a target
            // digit, so "2 5" sets language 2 to language 5.
            if (args.Length != 3)
            {
                return;
            }

            int to, from;

            if (!int.TryParse(args.Substring(0, 1), out from))
            {
                return;
            }

            if (!int.TryParse(args.Substring(2, 1), out to))
            {
                return;
            }

            // A single character parses only to 0 through 9, so these checks reject only 9; 0 to 8
            // are the languages ListLang prints.
            if (from < 0 || from > 8)
            {
                return;
            }

            if (to < 0 || to > 8)
            {
                return;
            }

            TranslatorUserItem customItem = new TranslatorUserItem() { Name = target.Name, Guid = target.Guid, From = (TranslatorLanguages)from, To = (TranslatorLanguages)to };
            TranslatorUserItem item = items.Find(delegate(TranslatorUserItem x) { return x.Name == target.Name && x.Guid == target.Guid; });

            // An existing entry for the user is updated in place rather than added again, so this
            // path keeps one entry per Name and Guid pair.
            if (item != null)
            {
                item.From = customItem.From;
                item.To = customItem.To;
            }
            else
            {
                items.Add(customItem);
            }

            // With stealth on, the announcement names the bot instead of the moderator, while the
            // admin log line below always names the moderator.
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;

            // The announcement is printed only when template 22 exists. In it, +t becomes the
            // target name, +n the announced moderator and +x the target language name.
            if (StringTemplate.GetString(STType.AdminCommands, 22) is string)
            {
                Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 22).Replace("+t", target.Name).Replace("+n", name).Replace("+x", customItem.To.ToString()), true);
            }

            AdminLog.AddLine(target.Name + " translated by " + admin.Name);
        }

        /// <summary> 
        /// Removes an item to translation database
        /// </summary>
        /// <param name="admin">IUser object</param>
        /// <param name="target">IUser object</param>
        /// <returns>void</returns>
        public static void RemoveItem(ICallisto.IUser admin, ICallisto.IUser target)
        {
            string name = Settings.StealthOn ? Callisto.Room.BotName : admin.Name;
            
            // Nothing is announced or logged when the user had no entry.
            if (items.RemoveAll(delegate(TranslatorUserItem x) { return x.Name == target.Name && x.Guid == target.Guid; }) > 0)
            {
                if (StringTemplate.GetString(STType.AdminCommands, 23) is string)
                {
                    Callisto.Print(StringTemplate.GetString(STType.AdminCommands, 23).Replace("+t", target.Name).Replace("+n", name), true);
                }

                AdminLog.AddLine(target.Name + " untranslated by " + admin.Name);
            }
        }

        /// <summary>
        /// Lists the language acronyms
        /// </summary>
        /// <param name="admin">User making the request</param>
        /// <returns>void</returns>
        public static void ListLang(ICallisto.IUser admin)
        {
            for (int i = 0; i < 9; i++)
            {
                Callisto.Print(admin, i + " - " + ((TranslatorLanguages)i).ToString());
            }
        }
    }

    /// <summary>
    /// Represents a translator user item
    /// </summary>
    internal class TranslatorUserItem
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public TranslatorLanguages To { get; set; }
        public TranslatorLanguages From { get; set; }
    }
}
