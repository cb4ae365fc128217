/*
 * Holds one shared table of message templates, each keyed by a section type and an index. Load
 * fills it with defaults and can then overwrite entries from strings.xml under Callisto.DataPath.
 * GetString and GetLinkString look a template up and turn stored marker pairs into single control
 * characters, returning null when the entry is missing or empty. Populate lays the table out in a
 * grid with a read-only title row per section. SaveAndUpdate copies edited cells back by their
 * tagged type and index, rewrites the whole XML file and prints a notice. Load must run before any
 * other member, because they all use the same static list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace CallistoX
{
	/// <summary>
	/// Static only: all state is the one list below, so every caller and every grid sees and edits
	/// the same templates.
	/// </summary>
	class StringTemplate
	{
		/// <summary>
		/// Stays null until Load runs, so GetString, GetLinkString, Populate and SaveAndUpdate need
		/// Load to have been called first. Entries are found by the pair of Type and Index, never
		/// by their position in the list.
		/// </summary>
		private static List<STObj> items = null;

		/// <summary>
		/// Builds a new list on every call, so in-memory edits that were not saved to strings.xml
		/// are lost. With load_default_only true the file is skipped and only the defaults below
		/// remain; otherwise LoadXML overwrites matching entries afterwards.
		/// </summary>
		static public void Load(bool load_default_only)
		{
			items = new List<STObj>();
			// Each section numbers its entries from 0 without gaps. Callers ask for a template by
			// section and index, and saved overrides are matched the same way, so renumbering or
			// inserting in the middle of a section changes which text a caller or an existing
			// strings.xml lines up with. Placeholders such as +n are plain text here and are
			// returned unchanged by GetString.
			items.Add(new STObj() { Type = STType.AdminList, Index = 0, Text = "ADMIN LIST [+n]" });
			items.Add(new STObj() { Type = STType.AdminList, Index = 1, Text = "[Level +l] +n" });
			items.Add(new STObj() { Type = STType.AdminList, Index = 2, Text = "LIST COMPLETE" });

			// Entries alternate by setting: each even index is the enabled form and the next odd
			// index the disabled form of the same setting, e.g. 10 and 11 for CAPS monitoring.
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 0, Text = "topic clock has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 1, Text = "topic clock has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 2, Text = "admin announce filters have been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 3, Text = "admin announce filters have been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 4, Text = "filter system has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 5, Text = "filter system has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 6, Text = "chat history has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 7, Text = "chat history has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 8, Text = "general commands have been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 9, Text = "general commands have been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 10, Text = "CAPS monitoring has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 11, Text = "CAPS monitoring has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 12, Text = "color text has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 13, Text = "color text has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 14, Text = "last seen monitoring has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 15, Text = "last seen monitoring has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 16, Text = "custom names have been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 17, Text = "custom names have been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 18, Text = "idle monitoring has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 19, Text = "idle monitoring has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 20, Text = "share files monitoring has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 21, Text = "share files monitoring has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 22, Text = "anon monitoring has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 23, Text = "anon monitoring has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 24, Text = "stealth mode has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 25, Text = "stealth mode has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 26, Text = "room commands enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 27, Text = "room commands disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 28, Text = "pm greet message has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 29, Text = "pm greet message has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 30, Text = "greet message has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 31, Text = "greet message has been disabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 32, Text = "url tag has been enabled by +n" });
			items.Add(new STObj() { Type = STType.EnableDisable, Index = 33, Text = "utl tag has been disabled by +n" });

			// Several admin messages take up to three placeholders, +n, +t and +x, the set
			// SectionTitle lists for this section.
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 0, Text = "+n has been added to ip send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 1, Text = "+n has been removed from ip send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 2, Text = "+n has been added to ban send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 3, Text = "+n has been removed from ban send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 4, Text = "+n> [shout] +x" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 5, Text = "Whisper (+n to +t): +x" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 6, Text = "+n cloned +t" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 7, Text = "+n announced" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 8, Text = "+n has moved +t to +x" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 9, Text = "+n has changed +t's name to +x" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 10, Text = "+n restored +t's name" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 11, Text = "+n has been added to log send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 12, Text = "+n has been removed from log send" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 13, Text = "MOTD has been reloaded" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 14, Text = "commands are disabled" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 15, Text = "you have flooded" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 16, Text = "+n has flooded [+x]" });
			// SaveAndUpdate reads index 17 after a successful save and prints it. Emptying this
			// text suppresses that notice, because GetString then returns null.
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 17, Text = "String Template has been updated" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 18, Text = "+n has been added to vspy" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 19, Text = "+n has been removed from vspy" });
			items.Add(new STObj() { Type = STType.AdminMessages, Index = 20, Text = "+n> [admin] +x" });

			// Index 2 takes no placeholder at all, unlike the rest of this section.
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 0, Text = "+n has cleared all the ban lists" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 1, Text = "+n has redirected +t to +x" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 2, Text = "all ban lists have been automatically cleared" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 3, Text = "+t was killed by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 4, Text = "+t was banned by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 5, Text = "+t was unbanned by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 6, Text = "+n has set +t's custom name" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 7, Text = "+n has unset +t's custom name" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 8, Text = "+t has been echoed by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 9, Text = "+t has been unechoed by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 10, Text = "+t has been kiddied by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 11, Text = "+t has been unkiddied by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 12, Text = "+t has been lowered by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 13, Text = "+t has been unlowered by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 14, Text = "+t has been muzzled by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 15, Text = "+t has been unmuzzled by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 16, Text = "+t has been painted by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 17, Text = "+t has been unpainted by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 18, Text = "+t has been range banned by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 19, Text = "+t has been range unbanned by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 20, Text = "+n has updated the main room topic" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 21, Text = "+n has updated vroom +x's topic" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 22, Text = "+t has been translated to +x by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 23, Text = "+t has been untranslated by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 24, Text = "screen cleared by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 25, Text = "+t's avatar was disabled by +n" });
			items.Add(new STObj() { Type = STType.AdminCommands, Index = 26, Text = "+t's avatar was enabled by +n" });

			// Index 6 uses only +n and +x, while 2 to 5 pair +n with +t.
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 0, Text = "+n has been banned for too many invalid logins" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 1, Text = "invalid login attempt from +n" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 2, Text = "+n has temporarily set +t's level to +x" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 3, Text = "+n has unset +t's admin level" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 4, Text = "+n has added +t to auto login" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 5, Text = "+n has removed +t from auto login" });
			items.Add(new STObj() { Type = STType.AdminLogin, Index = 6, Text = "+n has logged in as level +x" });
            
			// Every ban send entry uses the two-letter token +ip next to +n, and only the reason
			// text differs between indices.
			items.Add(new STObj() { Type = STType.BanSend, Index = 0, Text = "+n [+ip] is too young" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 1, Text = "+n [+ip] is banned" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 2, Text = "+n [+ip] is wrong gender" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 3, Text = "+n [+ip] is range banned" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 4, Text = "+n [+ip] is an anon" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 5, Text = "+n [+ip] is not sharing files" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 6, Text = "+n [+ip] exceeded maximum clients per ip address" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 7, Text = "+n [+ip] attempted to rejoin too quickly" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 8, Text = "+n [+ip] name already in use" });
			items.Add(new STObj() { Type = STType.BanSend, Index = 9, Text = "+n [+ip] was blocked by the join filter" });

			// The first two entries say what was shared through +x; the later ones only name the
			// user with +n, except 9 and 11, which also use +x for the target.
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 0, Text = "+n was killed for sharing +x" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 1, Text = "+n was banned for sharing +x" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 2, Text = "+n was kiddied for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 3, Text = "+n was muzzled for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 4, Text = "+n was killed for typing a filtered word in pm" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 5, Text = "+n was banned for typing a filtered word in pm" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 6, Text = "+n your pm was blocked for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 7, Text = "+n was killed for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 8, Text = "+n was banned for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 9, Text = "+n was moved to vroom +x for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 10, Text = "+n your text was censored for typing a filtered word" });
			items.Add(new STObj() { Type = STType.FilterMessages, Index = 11, Text = "+n was redirected to +x for typing a filtered word" });

			// Indices 0 to 7 come in added and removed pairs for the file, join, pm and word
			// filters, all with the same trigger and type tokens. Indices 8 to 10 use only +t and
			// +n.
			items.Add(new STObj() { Type = STType.FilterContent, Index = 0, Text = "file filter added by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 1, Text = "file filter removed by +n [trigger: +t | type: +x]" });
            items.Add(new STObj() { Type = STType.FilterContent, Index = 2, Text = "join filter added by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 3, Text = "join filter removed by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 4, Text = "pm filter added by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 5, Text = "pm filter removed by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 6, Text = "word filter added by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 7, Text = "word filter removed by +n [trigger: +t | type: +x]" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 8, Text = "line added in +t by +n" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 9, Text = "line edited in +t by +n" });
			items.Add(new STObj() { Type = STType.FilterContent, Index = 10, Text = "line removed in +t by +n" });

			items.Add(new STObj() { Type = STType.Greetings, Index = 0, Text = "a greet message has been added by +n" });
			items.Add(new STObj() { Type = STType.Greetings, Index = 1, Text = "a greet message has been removed by +n" });
			items.Add(new STObj() { Type = STType.Greetings, Index = 2, Text = "pm greet message has been set by +n" });

			// Single-entry sections like this one are still looked up as index 0.
			items.Add(new STObj() { Type = STType.ChatHistory, Index = 0, Text = "chat history ends" });

			items.Add(new STObj() { Type = STType.Idling, Index = 0, Text = "+n idles at +t" });
			// The four return forms differ only in the time units they name, from seconds alone up
			// to days, hours, minutes and seconds, using +d, +h, +m and +s.
			items.Add(new STObj() { Type = STType.Idling, Index = 1, Text = "+n returns at +t after +s seconds" });
			items.Add(new STObj() { Type = STType.Idling, Index = 2, Text = "+n returns at +t after +m minutes +s seconds" });
			items.Add(new STObj() { Type = STType.Idling, Index = 3, Text = "+n returns at +t after +h hours +m minutes +s seconds" });
			items.Add(new STObj() { Type = STType.Idling, Index = 4, Text = "+n returns at +t after +d days +h hours +m minutes +s seconds" });

			// Linking entries use +r and +h as well as +n.
			items.Add(new STObj() { Type = STType.Linking, Index = 0, Text = "Room: +r" });
			items.Add(new STObj() { Type = STType.Linking, Index = 1, Text = "Hashlink: +h" });
			items.Add(new STObj() { Type = STType.Linking, Index = 2, Text = "There is no link session currently active" });
			items.Add(new STObj() { Type = STType.Linking, Index = 3, Text = "Already linked to +r!!" });
			items.Add(new STObj() { Type = STType.Linking, Index = 4, Text = "Linking to +r, please wait..." });
			items.Add(new STObj() { Type = STType.Linking, Index = 5, Text = "Link session terminated by +n" });
			items.Add(new STObj() { Type = STType.Linking, Index = 6, Text = "Link established with +r (Y)" });
			items.Add(new STObj() { Type = STType.Linking, Index = 7, Text = "Link session with +r has ended" });
			items.Add(new STObj() { Type = STType.Linking, Index = 8, Text = "The linked room has admin sharing disabled" });
			items.Add(new STObj() { Type = STType.Linking, Index = 9, Text = "Link Error: +n" });

			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 0, Text = "muzzle timeout set to +t minutes by +n" });
			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 1, Text = "muzzle timeout disabled by +n" });
			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 2, Text = "+n's muzzle timeout has expired" });
			// Indices 3 and 4 give two line shapes, with and without the '>' after the name, the
			// same shapes VSpy uses at 2 and 3.
			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 3, Text = "[muzzled] +n> +t" });
			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 4, Text = "[muzzled] * +n +t" });
			items.Add(new STObj() { Type = STType.MuzzleMessages, Index = 5, Text = "You are muzzled" });

			// Rejection texts take no placeholders.
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 0, Text = "you are banned from this chatroom" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 1, Text = "you have exceeded the maximum number of clients from this ip address" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 2, Text = "please wait a minute and try again" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 3, Text = "please select an alternative user name" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 4, Text = "you are too young for this chatroom" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 5, Text = "please choose a name in control panel and then rejoin" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 6, Text = "your gender is not allowed in this chatroom" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 7, Text = "you are range banned from this chatroom" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 8, Text = "please share some files and then rejoin" });
			items.Add(new STObj() { Type = STType.RejectionMessages, Index = 9, Text = "you have been blocked by the join filter" });

			items.Add(new STObj() { Type = STType.PMBlocking, Index = 0, Text = "+n has been added to pm blocking" });
			items.Add(new STObj() { Type = STType.PMBlocking, Index = 1, Text = "+n has been removed from pm blocking" });
			items.Add(new STObj() { Type = STType.PMBlocking, Index = 2, Text = "+n was unable to receive this message as their pm is blocked" });

			items.Add(new STObj() { Type = STType.URL, Index = 0, Text = "a url tag has been added by +n" });
			items.Add(new STObj() { Type = STType.URL, Index = 1, Text = "a url tag has been removed by +n" });

			// Indices 0 and 1 differ only by the locked suffix.
			items.Add(new STObj() { Type = STType.Vrooms, Index = 0, Text = "+n -> +v" });
			items.Add(new STObj() { Type = STType.Vrooms, Index = 1, Text = "+n -> +v [locked]" });
			items.Add(new STObj() { Type = STType.Vrooms, Index = 2, Text = "+n has locked vroom +v" });
			items.Add(new STObj() { Type = STType.Vrooms, Index = 3, Text = "+n has unlocked vroom +v" });
			items.Add(new STObj() { Type = STType.Vrooms, Index = 4, Text = "+n you can't join vroom +v because it is locked!" });

			// Index 0 is the only default that uses +q.
			items.Add(new STObj() { Type = STType.Whowas, Index = 0, Text = "no results were found containing +q" });
			items.Add(new STObj() { Type = STType.Whowas, Index = 1, Text = "result: +n +e +v +t" });

			items.Add(new STObj() { Type = STType.LastSeen, Index = 0, Text = "+n was last seen as +x from +ip" });

			items.Add(new STObj() { Type = STType.Trace, Index = 0, Text = "wait a few seconds and then try again" });
			items.Add(new STObj() { Type = STType.Trace, Index = 1, Text = "unable to trace a result for +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 2, Text = "trace results for +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 3, Text = "country: +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 4, Text = "region: +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 5, Text = "city: +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 6, Text = "local time: +x" });
			items.Add(new STObj() { Type = STType.Trace, Index = 7, Text = "trace complete" });

			// The first entries of Trace, UrbanDictionary and DictionaryDefine share the same
			// text, but they are separate entries, so editing one in the grid leaves the others
			// unchanged.
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 0, Text = "wait a few seconds and then try again" });
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 1, Text = "unable to find an urban definition for +x" });
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 2, Text = "urban definition for +x" });
			// Entries whose whole text is +x come back from GetString as exactly "+x", so such a
			// line consists only of that placeholder.
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 3, Text = "+x" });
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 4, Text = "urban example for +x" });
			items.Add(new STObj() { Type = STType.UrbanDictionary, Index = 5, Text = "+x" });

			items.Add(new STObj() { Type = STType.DictionaryDefine, Index = 0, Text = "wait a few seconds and then try again" });
			items.Add(new STObj() { Type = STType.DictionaryDefine, Index = 1, Text = "unable to find an dictionary definition for +x" });
			items.Add(new STObj() { Type = STType.DictionaryDefine, Index = 2, Text = "dictionary definition for +x" });
			items.Add(new STObj() { Type = STType.DictionaryDefine, Index = 3, Text = "+x" });
			items.Add(new STObj() { Type = STType.DictionaryDefine, Index = 4, Text = "+x" });

			items.Add(new STObj() { Type = STType.Roomsearch, Index = 0, Text = "unable to find any results containing +x" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 1, Text = "results for +x as follows:" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 2, Text = "name: +n" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 3, Text = "topic: +t" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 4, Text = "language: +l" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 5, Text = "server: +s" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 6, Text = "user count: +u" });
			items.Add(new STObj() { Type = STType.Roomsearch, Index = 7, Text = "hashlink: +h" });

			// Index 7 names who set the ban through +x; the other indices give a fixed reason.
			items.Add(new STObj() { Type = STType.BanStats, Index = 0, Text = "+n [+ip] banned for sharing a filtered file" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 1, Text = "+n [+ip] banned for triggering a join filter" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 2, Text = "+n [+ip] banned for being an unauthorised age" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 3, Text = "+n [+ip] banned for typing a filtered word in pm" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 4, Text = "+n [+ip] banned for invalid login attempts" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 5, Text = "+n [+ip] banned for typing a filtered word" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 6, Text = "+n [+ip] banned for being an unauthorised gender" });
			items.Add(new STObj() { Type = STType.BanStats, Index = 7, Text = "+n [+ip] banned by +x" });

			// The single clock topic entry uses +c twice, once on each side of +t.
			items.Add(new STObj() { Type = STType.ClockTopic, Index = 0, Text = "[+c] +t [+c]" });

			items.Add(new STObj() { Type = STType.Cloak, Index = 0, Text = "+n has enabled cloaking" });
			items.Add(new STObj() { Type = STType.Cloak, Index = 1, Text = "+n has disabled cloaking" });

			items.Add(new STObj() { Type = STType.RoomInformation, Index = 0, Text = "room information enabled by +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 1, Text = "room information disabled by +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 2, Text = "host status updated by +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 3, Text = "room information" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 4, Text = "hosts: +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 5, Text = "user count: +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 6, Text = "admin count: +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 7, Text = "server uptime: +x" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 8, Text = "host status: +x" });
			// Indices 9 and 10 default to empty text, so GetString and GetLinkString return null
			// for them until an operator fills them in through the grid or strings.xml.
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 9, Text = "" });
			items.Add(new STObj() { Type = STType.RoomInformation, Index = 10, Text = "" });

			items.Add(new STObj() { Type = STType.Stats, Index = 0, Text = "Stats for +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 1, Text = "Language: +x" });
			// The link prefix is part of the template text itself, so an override that leaves it
			// out changes what is printed.
			items.Add(new STObj() { Type = STType.Stats, Index = 2, Text = "Hashlink: arlnk://+x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 3, Text = "Uptime: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 4, Text = "Bytes received: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 5, Text = "Bytes sent: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 6, Text = "Invalid logins: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 7, Text = "Flooded users: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 8, Text = "Rejected users: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 9, Text = "Join count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 10, Text = "Part count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 11, Text = "User count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 12, Text = "Peak count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 13, Text = "Message count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 14, Text = "PM count: +x" });
			items.Add(new STObj() { Type = STType.Stats, Index = 15, Text = "Roomsearch size: +x" });

			items.Add(new STObj() { Type = STType.Whois, Index = 0, Text = "Name: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 1, Text = "Originally: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 2, Text = "External IP: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 3, Text = "Local IP: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 4, Text = "Data Port: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 5, Text = "Version: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 6, Text = "Vroom: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 7, Text = "ID: +x" });
			items.Add(new STObj() { Type = STType.Whois, Index = 8, Text = "Linked: +x" });

			// The list sections below follow one pattern: index 0 is the text for an empty list
			// and index 1 the per-row format, which uses +id.
			items.Add(new STObj() { Type = STType.Info, Index = 0, Text = "+id - +n -> +v" });

			items.Add(new STObj() { Type = STType.FilterList, Index = 0, Text = "there are no filters currently set" });
			items.Add(new STObj() { Type = STType.FilterList, Index = 1, Text = "+id - +t [+x]" });

			items.Add(new STObj() { Type = STType.BanList, Index = 0, Text = "there are no bans currently set" });
			items.Add(new STObj() { Type = STType.BanList, Index = 1, Text = "+id - +n [+ip]" });

			items.Add(new STObj() { Type = STType.RangeBanList, Index = 0, Text = "there are no range bans currently set" });
			items.Add(new STObj() { Type = STType.RangeBanList, Index = 1, Text = "+id - +ip" });

			// Token names here run to three letters, +eip and +lip, next to the one-letter +n, +p
			// and +v.
			items.Add(new STObj() { Type = STType.IPSend, Index = 0, Text = "+n | +eip | +lip | +p | +v" });

			// VSpy entries all begin with +v in brackets. Index 0 also uses +ip and +f.
			items.Add(new STObj() { Type = STType.VSpy, Index = 0, Text = "[+v] +n [+ip] sharing +f files, has joined" });
			items.Add(new STObj() { Type = STType.VSpy, Index = 1, Text = "[+v] +n [+ip] has parted" });
			items.Add(new STObj() { Type = STType.VSpy, Index = 2, Text = "[+v] +n> +t" });
			items.Add(new STObj() { Type = STType.VSpy, Index = 3, Text = "[+v] * +n +t" });
			// LoadXML runs last so that file values replace defaults. Entries the file does not
			// mention keep their default text.
			if (!load_default_only) LoadXML();
		}

		/// <summary>
		/// Returns the first entry that matches both section and index, passed through
		/// FormatColors. It returns null when there is no match or the text is empty, so callers
		/// must check for null. Example: GetString(STType.Whowas, 0) gives "no results were found
		/// containing +q".
		/// </summary>
		public static string GetString(STType t, int i)
		{
			// Find scans the whole list on every call and stops at the first match.
			STObj o = items.Find(delegate(STObj x) { return (x.Type == t && x.Index == i); });
			// Empty text is treated the same as a missing entry, so an emptied template yields
			// null.
			if (o != null && o.Text.Length > 0)
				return FormatColors(o.Text);

			return null;
		}

		/// <summary>
		/// Uses the same lookup as GetString, but puts a U+0003 character and "14--- " in front of
		/// the converted text. A missing or empty entry still gives null, without the prefix.
		/// </summary>
		public static string GetLinkString(STType t, int i)
		{
			STObj o = items.Find(delegate(STObj x) { return (x.Type == t && x.Index == i); });
			if (o != null && o.Text.Length > 0)
				return "\x0003" + "14--- " + FormatColors(o.Text);

			return null;
		}

        /// <summary>
        /// Turns marker pairs stored in template text into single control characters. A U+0002
        /// followed by one of the digits 3, 5, 6, 7 or 9 becomes the character with that code, e.g.
        /// U+0002 then '3' becomes U+0003. Any U+0002 left after that is removed, so the marker
        /// never appears in the output.
        /// </summary>
        private static string FormatColors(string str)
        {
            string ret = str;
            // A C# \x escape takes at most four hex digits, so "\x00023" is two characters, U+0002
            // and '3', not one.
            ret = ret.Replace("\x00023", "\x0003"); // #, color issue code
            ret = ret.Replace("\x00025", "\x0005"); // #, custom name code
            ret = ret.Replace("\x00026", "\x0006"); // #, max level icon code
            ret = ret.Replace("\x00027", "\x0007"); // #, architect level icon code
            ret = ret.Replace("\x00029", "\x0009"); // #, caps status code
            // This has to come after the pair replacements: removing U+0002 first would leave bare
            // digits that no pair could match. Example: U+0002 then '4' has no rule above, so only
            // the U+0002 is dropped here and the '4' stays.
            ret = ret.Replace("\x0002", string.Empty); // remove colorcodes which might yet exist
            return ret;
        }

        /// <summary>
        /// Fills the grid's first column section by section: one title row from SectionTitle, then
        /// one row per template of that section. Template cells get an STCell tag holding their
        /// Type and Index, which SaveAndUpdate uses to write edits back. Title rows get no cell tag
        /// and are read-only.
        /// </summary>
        public static void Populate(DataGridView grid)
		{
			int c = 0;
			grid.Rows.Clear();
			// Walks enum positions 0 to count-1 and casts each one back to STType, which relies on
			// the STType values being 0, 1, 2 and so on in order.
			for (int i = 0; i < Enum.GetNames(typeof(STType)).Length; i++)
			{
				// Adds the section's template count plus one rows in a single call, while c still
				// points at the title row. Example: AdminList has three templates, so four rows
				// are added and filled at c, c+1, c+2 and c+3.
				grid.Rows.Add(items.FindAll(delegate(STObj x) { return ((int)x.Type == i); }).Count + 1);
				grid.Rows[c].Cells[0].Value = SectionTitle((STType)i);
				// Only the row Tag is cleared here. SaveAndUpdate checks the cell Tag, which a
				// newly added row leaves null, so title rows are skipped when saving.
				grid.Rows[c].Tag = null;
				grid.Rows[c].Cells[0].Style.BackColor = Color.Gainsboro;
				grid.Rows[c].Cells[0].Style.ForeColor = Color.Maroon;
				grid.Rows[c].ReadOnly = true;
				c++;
				// FindAll keeps list order, so templates appear in the order Load added them,
				// which is ascending Index.
				foreach (STObj o in items.FindAll(delegate(STObj x) { return ((int)x.Type == i); }))
				{
					grid.Rows[c].Cells[0].Value = o.Text;
					// The tag holds the type and index rather than the STObj itself. This lets a
					// grid row still find its entry after a later Load builds new objects.
					grid.Rows[c++].Cells[0].Tag = new STCell() { Index = o.Index, Type = o.Type };
				}
			}
		}

		/// <summary>
		/// Reads strings.xml from Callisto.DataPath and expects a strings element holding item
		/// elements, each with type, index and value children in that order. The value is Base64 of
		/// UTF-8 text. It is decoded and assigned to every entry with the same type and index;
		/// items whose key has no default entry change nothing.
		/// </summary>
		private static void LoadXML()
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream(Callisto.DataPath + "strings.xml", FileMode.Open);
				XmlReader xr = XmlReader.Create(new StreamReader(fs));
				xr.MoveToContent();
				xr.ReadSubtree().ReadToFollowing("strings");
				while (xr.ReadToFollowing("item"))
				{
					xr.ReadSubtree().ReadToFollowing("type");
					// Enum.Parse throws for a type name that is not an STType member, and
					// int.Parse and the Base64 decode throw on malformed content. The catch then
					// closes the file and ends the whole load: overrides applied before that item
					// stay, and the rest keep their defaults.
					STType type = (STType)Enum.Parse(typeof(STType), xr.ReadElementContentAsString());
					xr.ReadToFollowing("index");
					int index = int.Parse(xr.ReadElementContentAsString());
					xr.ReadToFollowing("value");
					string value = Encoding.UTF8.GetString(Convert.FromBase64String(xr.ReadElementContentAsString()));
					// Uses FindAll with ForEach, so every entry with this key is updated. The
					// defaults hold one entry per key.
					items.FindAll(delegate(STObj x) { return x.Index == index && x.Type == type; }).ForEach(
						delegate(STObj x)
						{
							x.Text = value;
						});
				}
				xr.Close();
				fs.Flush();
				fs.Close();
			}
			catch
			{
				if (fs != null) fs.Close();
			}
		}

		/// <summary>
		/// Works in two steps. First it copies each tagged grid cell's text into the entries with
		/// the same Index and Type. Then it writes the whole list, not just changed rows, to
		/// strings.xml, replacing the file. The in-memory update happens even if writing fails, so
		/// GetString returns the edits at once; a failed write is swallowed and no notice is
		/// printed.
		/// </summary>
		public static void SaveAndUpdate(DataGridView grid)
		{
			for (int c = 0; c < grid.Rows.Count; c++)
			{
				if (grid.Rows[c].Cells[0].Tag != null)
				{
					// The cast expects every cell tag on this grid to be an STCell, as Populate
					// sets them.
					STCell o = (STCell)grid.Rows[c].Cells[0].Tag;
					items.FindAll(delegate(STObj x) { return (x.Index == o.Index && x.Type == o.Type); }).ForEach(
						delegate(STObj x)
						{
							// The delegate runs inside ForEach during this loop pass, so it reads
							// the current c. A cleared cell holds no text and empties the
							// template.
							x.Text = Convert.ToString(grid.Rows[c].Cells[0].Value);
						});
				}
			}
			try
			{
				XmlWriterSettings xs = new XmlWriterSettings();
				xs.Indent = true;
				// XmlWriter.Create with a file path creates the file or overwrites an existing
				// one.
				XmlWriter xw = XmlWriter.Create(Callisto.DataPath + "strings.xml", xs);
				xw.WriteStartDocument();
				xw.WriteStartElement("strings");
				foreach (STObj o in items)
				{
					xw.WriteStartElement("item");
					// The type is written by its enum name and the index as a decimal number, the
					// same forms LoadXML reads back with Enum.Parse and int.Parse.
					xw.WriteElementString("type", o.Type.ToString());
					xw.WriteElementString("index", o.Index.ToString());
					// Storing Base64 of the UTF-8 bytes keeps control characters such as the
					// U+0002 markers out of the XML text, where XML 1.0 does not allow them.
					// LoadXML reverses this step.
					xw.WriteElementString("value", Convert.ToBase64String(Encoding.UTF8.GetBytes(o.Text)));
					xw.WriteEndElement();
				}
				xw.WriteEndElement();
				xw.WriteEndDocument();
				xw.Flush();
				xw.Close();
				// The notice is looked up after the entries were updated, so it uses any text just
				// edited for AdminMessages 17. It is printed only when that text is non-empty and
				// only after the write succeeded.
				if (StringTemplate.GetString(STType.AdminMessages, 17) != null) Callisto.Print(StringTemplate.GetString(STType.AdminMessages, 17));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the grid heading for a section, with the placeholder tokens its templates use
		/// listed in brackets, e.g. Idling lists +n +t +d +h +m +s. Populate calls it once for
		/// every STType value.
		/// </summary>
		public static string SectionTitle(STType o)
		{
			switch (o)
				{
					case STType.AdminList: return "Admin List [+n +l]";
					case STType.EnableDisable:	return "Enable/Disable [+n]";
					case STType.AdminMessages:	return "Admin Messages [+n +t +x]";
					case STType.AdminCommands: return "Admin Commands [+n +t +x]";
					case STType.AdminLogin:	return "Admin Logins [+n +t +x]";
					case STType.BanSend:	return "Ban Send [+n +ip]";
					case STType.FilterMessages:	return "Filter Messages [+n +x]";
					case STType.FilterContent:	return "Add/Remove Filters [+n +t +x]";
					case STType.Greetings:	return "Greet Messages [+n]";
					case STType.ChatHistory:	return "Chat History";
					case STType.Idling:	return "Idle Monitor [+n +t +d +h +m +s]";
					case STType.Linking:	return "Linking [+n +r +h]";
					case STType.MuzzleMessages:	return "Muzzle Messages [+n +t]";
					case STType.RejectionMessages: return "Rejection Messages [+n]";
					case STType.PMBlocking:	return "PM Blocking [+n]";
					case STType.URL:	return "URL Tags [+n]";
					case STType.Vrooms:	return "Vrooms [+n +v]";
					case STType.Whowas:	return "Whowas [+n +v +e +l +t +q]";
					case STType.LastSeen:	return "Last Seen [+n +x +ip]";
					case STType.Trace:	return "IP Trace [+x]";
					case STType.UrbanDictionary:	return "Urban Dictionary [+x]";
					case STType.DictionaryDefine: return "Dictionary Definition [+x]";
					case STType.Roomsearch:	return "Room Search [+n +t +l +s +u +h +x]";
					case STType.BanStats: return "Ban Stats [+n +ip +x]";
					case STType.ClockTopic:	return "Clock Topic [+t +c]";
					case STType.Cloak: return "Cloak [+n]";
					case STType.RoomInformation: return "Room Information [+x]";
					case STType.Stats:	return "Stats [+x]";
					case STType.Whois:	return "Whois [+x]";
					case STType.Info: return "Info [+id +n +v]";
					case STType.FilterList:	return "Filter List [+id +t +x]";
					case STType.BanList:	return "Ban List [+id +n +ip]";
					case STType.RangeBanList:	return "Range Ban List [+id +ip]";
					case STType.IPSend:	return "IP Send [+n +eip +lip +v +p]";
					case STType.VSpy:	return "VSpy [+n +v +ip +f +t]";
					// A value with no case gets an empty heading. The title row still appears in
					// the grid, but with no text.
					default: return string.Empty;
				}
		}
	}
}
