/*
 * Prints help text to a single user through Callisto.Print. FilterHelp describes the four filter
 * families, their types and the placeholder tokens used in filter arguments, while PrintHelp
 * builds a command list that fits the caller. PrintHelp shows user commands to everyone, and
 * general commands when Settings.GeneralOn is set or the caller has a level. It shows each admin
 * command only when the caller's level reaches the level CmdLevelManager reports for it, and
 * host-only commands only to AdminLevel.Super. Both methods only print text: neither runs, grants
 * nor blocks a command, and they keep no state between calls.
 */
using ICallisto;

namespace CallistoX
{
    /// <summary>
    /// Holds only static methods and no fields, so any handler can call them without setup and in
    /// any order.
    /// </summary>
    class HelpMessages
    {
        /// <summary>
        /// Sends the whole filter reference to one user, in this order: file, word, join and pm
        /// filters, then the placeholders. Each section prints a heading, its add, remove and list
        /// syntax, and then one line per filter type. The user's level is not checked here, so the
        /// caller decides who sees this; PrintHelp advertises #filterhelp only to users whose level
        /// is above zero.
        /// </summary>
        public static void FilterHelp(IUser userobj)
        {
            // Every printed line begins with the same leading control sequence, so all help text
            // shares one look; section headings carry one extra control character that item lines
            // lack.
            Callisto.Print(userobj, "\u000314\u0007file filtering");
            Callisto.Print(userobj, "");

            // The syntax lines share one shape: a trigger, then a type name taken from the list
            // below, then optional arguments, all separated by commas.
            Callisto.Print(userobj, "\u000314#addfilefilter <trigger>, <type>[, <args>]     add a new file filter");
            Callisto.Print(userobj, "\u000314#remfilefilter <filter_id>     remove a file filter");
            Callisto.Print(userobj, "\u000314#filefilters     list all file filters");
            Callisto.Print(userobj, "");

            // Type names are wrapped in a pair of control characters so they stand apart from
            // their descriptions; the bracketed tokens at the end name the placeholders that type
            // accepts, as listed in the identifiers section.
            Callisto.Print(userobj, "\u000314\u0006kill\u0006 ->  disconnect a user with trigger word in a filename");
            Callisto.Print(userobj, "\u000314\u0006ban\u0006 ->  ban a user with trigger word in a filename");
            Callisto.Print(userobj, "\u000314\u0006announce\u0006  ->  pm a user with trigger word in a filename [+f +n +ip]");
            Callisto.Print(userobj, "\u000314\u0006clone\u0006  ->  pm a user with trigger word in a filename [+f +n +ip]");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0007word filtering");
            Callisto.Print(userobj, "");

            // Word filters reuse the add, remove and list shape of file filters; the line commands
            // that follow work on a single announce filter chosen by its filter_id.
            Callisto.Print(userobj, "\u000314#addwordfilter <trigger>, <type>[, <args>]     add a new word filter");
            Callisto.Print(userobj, "\u000314#remwordfilter <filter_id>     remove a word filter");
            Callisto.Print(userobj, "\u000314#wordfilters     list all word filters");

            // Lines inside an announce filter are addressed by filter_id and line_id, so #remline
            // and #editline need both numbers while #addline needs only the filter.
            Callisto.Print(userobj, "\u000314#addline <filter_id>, <args>     add line to announce filter");
            Callisto.Print(userobj, "\u000314#remline <filter_id>, <line_id>     remove line from announce filter");
            Callisto.Print(userobj, "\u000314#editline <filter_id>, <line_id>, <args>     edit line in announce filter");
            Callisto.Print(userobj, "\u000314#viewfilter <filter_id>     view an announce filter");
            Callisto.Print(userobj, "");

            // Type names such as kill, ban, censor, announce and clone appear in more than one
            // family, and each family prints its own description for them.
            Callisto.Print(userobj, "\u000314\u0006muzzle\u0006  ->  muzzle a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006kiddy\u0006  ->  kiddy a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006kill\u0006  ->  disconnect a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006ban\u0006  ->  ban a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006censor\u0006  ->  censor a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006move\u0006  ->  move a user to a vroom for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006redirect\u0006  ->  redirect a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006pm\u0006  ->  pm a user for typing a trigger word [+n +ip]");
            // Of all the types listed, only this word filter announce line offers +r, the
            // remaining-text placeholder.
            Callisto.Print(userobj, "\u000314\u0006announce\u0006  ->  print announcement by typing a trigger word [+n +ip +r]");
            Callisto.Print(userobj, "\u000314\u0006clone\u0006  ->  clone a user for typing a trigger word [+n +ip]");
            Callisto.Print(userobj, "\u000314\u0006replace\u0006  ->  word replacement");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0007join filtering");
            Callisto.Print(userobj, "");

            // Join filter types below are described as matching on the joining user's name or ip,
            // except portban, ipban, nameban, antiflood, reservename and disableavatar, which each
            // state their own rule.
            Callisto.Print(userobj, "\u000314#addjoinfilter <trigger>, <type>[, <args>]     add a new join filter");
            Callisto.Print(userobj, "\u000314#remjoinfilter <filter_id>     remove a join filter");
            Callisto.Print(userobj, "\u000314#joinfilters     list all join filters");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0006censor\u0006  ->  remove censored characters from usernames");
            Callisto.Print(userobj, "\u000314\u0006vspy\u0006  ->  user added to vspy if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006antiflood\u0006  ->  user does not flood out if ip matches trigger");
            Callisto.Print(userobj, "\u000314\u0006ipsend\u0006  ->  user added to ipsend if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006logsend\u0006  ->  user added to logsend if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006bansend\u0006  ->  user added to bansend if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006portban\u0006  ->  reject user if port matches trigger");
            Callisto.Print(userobj, "\u000314\u0006ipban\u0006  ->  reject user if ip starts with trigger");
            Callisto.Print(userobj, "\u000314\u0006nameban\u0006  ->  reject user if name includes trigger");
            Callisto.Print(userobj, "\u000314\u0006move\u0006  ->  move user to a vroom if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006redirect\u0006  ->  redirect user if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006pm\u0006  ->  pm a user if name or ip includes trigger [+n +ip]");
            Callisto.Print(userobj, "\u000314\u0006announce\u0006  ->  print announcement if name or ip includes trigger [+n +ip]");
            Callisto.Print(userobj, "\u000314\u0006clone\u0006  ->  clone a user if name or ip includes trigger [+n +ip]");
            Callisto.Print(userobj, "\u000314\u0006changename\u0006  ->  change user's name if name or ip includes trigger");
            Callisto.Print(userobj, "\u000314\u0006reservename\u0006  ->  only allow matching ip to use a username");
            Callisto.Print(userobj, "\u000314\u0006disableavatar\u0006  ->  stop user from uploading an avatar");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0007pm filtering");
            Callisto.Print(userobj, "");

            // Pm filters take only a trigger and a type, with no argument list, and offer just
            // kill, ban and censor.
            Callisto.Print(userobj, "\u000314#addpmfilter <trigger>, <type>     add a new pm filter");
            Callisto.Print(userobj, "\u000314#rempmfilter <filter_id>     remove a pm filter");
            Callisto.Print(userobj, "\u000314#pmfilters     list all pm filters");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0006kill\u0006  ->  disconnect a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006ban\u0006  ->  ban a user for typing a trigger word");
            Callisto.Print(userobj, "\u000314\u0006censor\u0006  ->  censor a user for typing a trigger word");
            Callisto.Print(userobj, "");

            // The identifiers section lists the placeholder tokens shown in brackets after the
            // filter types above, each with what it stands for.
            Callisto.Print(userobj, "\u000314\u0007identifiers");
            Callisto.Print(userobj, "");

            Callisto.Print(userobj, "\u000314\u0006+n\u0006  ->  name");
            Callisto.Print(userobj, "\u000314\u0006+ip\u0006  ->  ip address");
            Callisto.Print(userobj, "\u000314\u0006+f\u0006  ->  filename");
            Callisto.Print(userobj, "\u000314\u0006+r\u0006  ->  remaining text");
        }

        /// <summary>
        /// Prints the command list that applies to one user, in four tiers checked in order: user
        /// commands, general commands, level-gated admin commands and host-only commands. The tiers
        /// are not exclusive, so a higher user also sees the lower tiers, and the list is built
        /// fresh from the current settings and levels on every call. For example, an admin whose
        /// level value is 1 sees the first three tiers, but only the admin lines whose required
        /// level is 1 or lower.
        /// </summary>
        public static void PrintHelp(IUser userobj)
        {
            Callisto.Print(userobj, "");

            // These five lines print for every caller with no condition.
            Callisto.Print(userobj, "\u000314#pmblock <on or off>    pm blocking");
            Callisto.Print(userobj, "\u000314#info    view userlist information");
            Callisto.Print(userobj, "\u000314#pminfo     view userlist information");
            Callisto.Print(userobj, "\u000314#linkhash     view linked room hashlink");
            Callisto.Print(userobj, "\u000314#id     view your user ident");

            // General commands show when the room setting is on, and otherwise only to users whose
            // level is above zero; with Settings.GeneralOn off, regular users lose these lines
            // while admins keep them.
            if (Settings.GeneralOn || userobj.Level > AdminLevel.Normal)
            {
                // The custom name commands go to the same audience as the other general commands;
                // CustomNamesManager.AddName and RemoveName, for their part, ignore a request from
                // an AdminLevel.Normal caller whose id differs from the target's.
                Callisto.Print(userobj, "\u000314#customname <user_id> <text>     set custom name");
                Callisto.Print(userobj, "\u000314#uncustomname <user_id>     unset custom name");
                Callisto.Print(userobj, "\u000314#vroom <number>     change vroom");
                Callisto.Print(userobj, "\u000314#google <query>     print google link");
                Callisto.Print(userobj, "\u000314#whisper <user_id> <message>     send a secret message");
                Callisto.Print(userobj, "\u000314#locate     discover users in vrooms");
                Callisto.Print(userobj, "\u000314#viewmotd     print the motd");
            }

            // Everything inside this block needs a level above zero; #filterhelp is shown to all
            // such users, while each later line is also checked against the level registered for
            // its own command.
            if (userobj.Level > AdminLevel.Normal)
            {
                Callisto.Print(userobj, "\u000314#filterhelp    view filter commands and types");

                // Each admin line follows one pattern: show the line when the caller's level is at
                // least the required level. For example, if GetLevel returns a level worth 2,
                // callers worth 2 or 3 see the line and a caller worth 1 does not.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.enableavatar))
                {
                    Callisto.Print(userobj, "\u000314#enableavatar <user_id>    allow user to upload an avatar");
                }

                // Paired commands such as enableavatar and disableavatar are looked up separately,
                // so a level setup can show one half of a pair without the other.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.disableavatar))
                {
                    Callisto.Print(userobj, "\u000314#disableavatar <user_id>    stop user from uploading an avatar");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.clearscreen))
                {
                    Callisto.Print(userobj, "\u000314#clearscreen     clear vroom screen");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.cloak))
                {
                    Callisto.Print(userobj, "\u000314#cloak <on or off>     hide from the userlist");
                }

                // Muzzle and unmuzzle also have their own Cmd entries; if their levels differ, a
                // caller may see #muzzle while #unmuzzle stays hidden.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.muzzle))
                {
                    Callisto.Print(userobj, "\u000314#muzzle <user_id> [<reason>]     muzzle a user");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unmuzzle))
                {
                    Callisto.Print(userobj, "\u000314#unmuzzle <user_id> [<reason>]     unmuzzle a user");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.kill))
                {
                    Callisto.Print(userobj, "\u000314#kill <user_id> [<reason>]     disconnect a user");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.ban))
                {
                    Callisto.Print(userobj, "\u000314#ban <user_id> [<reason>]     ban a user");
                }

                // #unban accepts either a ban_id or a name in quotes, so the quotes are part of
                // the printed syntax.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unban))
                {
                    Callisto.Print(userobj, "\u000314#unban <ban_id or \"name\">     unban a user");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.listbans))
                {
                    Callisto.Print(userobj, "\u000314#listbans     list all bans");
                }

                // Range bans have their own add, remove and list commands, each gated by its own
                // Cmd value, so access to them is set apart from the plain ban commands.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.rangeban))
                {
                    Callisto.Print(userobj, "\u000314#rangeban <ip>     ban users from an ip range");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.rangeunban))
                {
                    Callisto.Print(userobj, "\u000314#rangeunban <ban_id or \"ip\">     unban an ip range");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.listrangebans))
                {
                    Callisto.Print(userobj, "\u000314#listrangebans     list all range bans");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.kiddy))
                {
                    Callisto.Print(userobj, "\u000314#kiddy <user_id> [<reason>]     force pink text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unkiddy))
                {
                    Callisto.Print(userobj, "\u000314#unkiddy <user_id> [<reason>]     unforce pink text");
                }

                // #paint and #echo take free text after the user id, while their un-commands need
                // only the id.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.paint))
                {
                    Callisto.Print(userobj, "\u000314#paint <user_id> <text>     add prefix to text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unpaint))
                {
                    Callisto.Print(userobj, "\u000314#unpaint <user_id>     remove paint");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.echo))
                {
                    Callisto.Print(userobj, "\u000314#echo <user_id> <text>     add echo text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unecho))
                {
                    Callisto.Print(userobj, "\u000314#unecho <user_id>     remove echo text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.lower))
                {
                    Callisto.Print(userobj, "\u000314#lower <user_id> [<reason>]     force lower case");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unlower))
                {
                    Callisto.Print(userobj, "\u000314#unlower <user_id> [<reason>]     unforce lower case");
                }

                // #redirect takes a hashlink rather than a vroom number; #move further down is the
                // vroom variant.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.redirect))
                {
                    Callisto.Print(userobj, "\u000314#redirect <user_id> <hashlink>     send user to a room");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.clone))
                {
                    Callisto.Print(userobj, "\u000314#clone <user_id> <text>     clone a user");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.changename))
                {
                    Callisto.Print(userobj, "\u000314#changename <user_id> <name>    change a user name");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.oldname))
                {
                    Callisto.Print(userobj, "\u000314#oldname <user_id>     restore a user name");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.urban))
                {
                    Callisto.Print(userobj, "\u000314#urban <query>    get urban definition");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.define))
                {
                    Callisto.Print(userobj, "\u000314#define <query>     get dictionary definition");
                }

                // #customnames appears twice under the same Cmd.customnames check, once as a
                // listing and once as an on or off switch, so a caller sees both lines or neither.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.customnames))
                {
                    Callisto.Print(userobj, "\u000314#customnames     list all custom names");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.customnames))
                {
                    Callisto.Print(userobj, "\u000314#customnames <on or off>     enable/disable custom names");
                }

                // From here the list holds mostly on or off switches, each still gated by its own
                // Cmd value rather than by one shared level.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.general))
                {
                    Callisto.Print(userobj, "\u000314#general <on or off>     enable/disable general commands");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.caps))
                {
                    Callisto.Print(userobj, "\u000314#caps <on or off>     enable/disable caps monitoring");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.colors))
                {
                    Callisto.Print(userobj, "\u000314#colors <on or off>     enable/disable color text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.lastseen))
                {
                    Callisto.Print(userobj, "\u000314#lastseen <on or off>     enable/disable last seen monitoring");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.sharefiles))
                {
                    Callisto.Print(userobj, "\u000314#sharefiles <on or off>     enable/disable share file monitoring");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.anon))
                {
                    Callisto.Print(userobj, "\u000314#anon <on or off>     enable/disable anon monitoring");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.idle))
                {
                    Callisto.Print(userobj, "\u000314#idle <on or off>     enable/disable idle monitoring");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.adminannounce))
                {
                    Callisto.Print(userobj, "\u000314#adminannounce <on or off>     enable/disable admin only announce filters");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.shout))
                {
                    Callisto.Print(userobj, "\u000314#shout <message>     send a message to all users");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.announce))
                {
                    Callisto.Print(userobj, "\u000314#announce <text>     send an announcement to vroom");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.move))
                {
                    Callisto.Print(userobj, "\u000314#move <user_id> <vroom>     send a user to a vroom");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.admins))
                {
                    Callisto.Print(userobj, "\u000314#admins     print admin list");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.adminmsg))
                {
                    Callisto.Print(userobj, "\u000314#adminmsg <message>     send message to admins");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.stats))
                {
                    Callisto.Print(userobj, "\u000314#stats     show session stats");
                }

                // #whois takes a user id while #whowas takes a name or ip.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.whois))
                {
                    Callisto.Print(userobj, "\u000314#whois <user_id>     show user info");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.whowas))
                {
                    Callisto.Print(userobj, "\u000314#whowas <name or ip>     check for records");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.trace))
                {
                    Callisto.Print(userobj, "\u000314#trace <user_id or ip>");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.roomsearch))
                {
                    Callisto.Print(userobj, "\u000314#roomsearch <query>     get room information");
                }

                // The 0 to 90 range appears only in the printed text; nothing in this method
                // checks a value.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.mtimeout))
                {
                    Callisto.Print(userobj, "\u000314#mtimeout <0 to 90> muzzle timeout minutes");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.clock))
                {
                    Callisto.Print(userobj, "\u000314#clock <on or off>     show clock in topic");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.bansend))
                {
                    Callisto.Print(userobj, "\u000314#bansend <on or off>     show rejected users");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.logsend))
                {
                    Callisto.Print(userobj, "\u000314#logsend <on or off>     show admin log");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.stealth))
                {
                    Callisto.Print(userobj, "\u000314#stealth <on or off>     hide admin commands");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.ipsend))
                {
                    Callisto.Print(userobj, "\u000314#ipsend <on or off>     show joining user ip");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.topic))
                {
                    Callisto.Print(userobj, "\u000314#topic <text>     set topic for this vroom");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.url))
                {
                    Callisto.Print(userobj, "\u000314#url <on or off>     enable/disable url");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.addurl))
                {
                    Callisto.Print(userobj, "\u000314#addurl <address> <text>     add new url");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.remurl))
                {
                    Callisto.Print(userobj, "\u000314#remurl <url_id>     remove a url");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.listurl))
                {
                    Callisto.Print(userobj, "\u000314#listurl     list the urls");
                }

                // Greet messages have a switch plus add, remove and list commands, and the pm
                // greeting has its own switch and a single setter, each under a separate Cmd
                // level.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.greetmsg))
                {
                    Callisto.Print(userobj, "\u000314#greetmsg <on or off>     enable/disable greet messages");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.addgreetmsg))
                {
                    Callisto.Print(userobj, "\u000314#addgreetmsg <text>     add greet message");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.remgreetmsg))
                {
                    Callisto.Print(userobj, "\u000314#remgreetmsg <greet_id>     remove greet message");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.listgreetmsg))
                {
                    Callisto.Print(userobj, "\u000314#listgreetmsg     list the greet messages");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.pmgreetmsg))
                {
                    Callisto.Print(userobj, "\u000314#pmgreetmsg <on or off>     enable/disable pm greet message");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.setpmgreetmsg))
                {
                    Callisto.Print(userobj, "\u000314#setpmgreetmsg <text>     set the pm message");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.vspy))
                {
                    Callisto.Print(userobj, "\u000314#vspy <on or off>     enable/disable vspy");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.listlang))
                {
                    Callisto.Print(userobj, "\u000314#listlang    list language codes");
                }

                // #translate takes a user id and two lang_id values; #listlang, gated just above,
                // prints the codes to use.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.translate))
                {
                    Callisto.Print(userobj, "\u000314#translate <user_id> <lang_id> <lang_id>     translate text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.untranslate))
                {
                    Callisto.Print(userobj, "\u000314#untranslate <user_id>     untranslate text");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.banstats))
                {
                    Callisto.Print(userobj, "\u000314#banstats     list session bans info");
                }

                // The link commands close the admin tier; #linkhash near the top is shown to
                // everyone, while #link, #unlink and #linkinfo depend on their levels.
                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.link))
                {
                    Callisto.Print(userobj, "\u000314#link <hashlink>     link to another chatroom");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.unlink))
                {
                    Callisto.Print(userobj, "\u000314#unlink     finished link session");
                }

                if (userobj.Level >= CmdLevelManager.GetLevel(Cmd.linkinfo))
                {
                    Callisto.Print(userobj, "\u000314#linkinfo     details of linked room");
                }
            }

            // Host-only commands use an equality check on AdminLevel.Super instead of
            // CmdLevelManager, so command levels cannot change who sees them. The block sits
            // outside the level check above and prints all of its lines for every Super caller.
            if (userobj.Level == AdminLevel.Super)
            {
                Callisto.Print(userobj, "\u000314#status <message>     change host status in room info");
                Callisto.Print(userobj, "\u000314#roominfo <on or off>     enable room info");
                Callisto.Print(userobj, "\u000314#vroom <lock or unlock>    lock or unlock vroom");
                Callisto.Print(userobj, "\u000314#cbans     clear all ban lists");
                // #addautologin and #grant both take a level from 1 to 3, as printed; this method
                // does not check that range.
                Callisto.Print(userobj, "\u000314#addautologin <user_id> <1-3>     add a new admin filter");
                Callisto.Print(userobj, "\u000314#remautologin <admin_id>     remove an admin filter");
                Callisto.Print(userobj, "\u000314#autologins     list all admin filters");
                Callisto.Print(userobj, "\u000314#grant <user_id> <1-3>     add temporary admin");
                Callisto.Print(userobj, "\u000314#ungrant <user_id>     remove temporary admin");
                Callisto.Print(userobj, "\u000314#loadmotd     reload the motd");
                Callisto.Print(userobj, "\u000314#hostclone <user_id> <message>     discreet clone");
                Callisto.Print(userobj, "\u000314#hostkill <user_id>     discreet kick");
                Callisto.Print(userobj, "\u000314#hostban <user_id>     discreet ban");
                Callisto.Print(userobj, "\u000314#hostunban <ban_id or \"name\">     discreet unban");
                Callisto.Print(userobj, "\u000314#hostcbans     discreet cbans");
                Callisto.Print(userobj, "\u000314#hostmuzzle <user_id>     discreet muzzle");
                Callisto.Print(userobj, "\u000314#hostunmuzzle <user_id>     discreet unmuzzle");
                Callisto.Print(userobj, "\u000314#enableadmins     enable room commands");
                Callisto.Print(userobj, "\u000314#disableadmins     disable room commands");
                // This is the last line printed, so a host command added after it appears at the
                // end of the list.
                Callisto.Print(userobj, "\u000314#history <on or off>     show chat history");
            }
        }
    }
}
