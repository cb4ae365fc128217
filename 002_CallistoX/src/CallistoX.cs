/*
 * Declares the integer-backed enums that name admin commands, login rejection reasons, translation
 * languages and settings categories. Each member's value is its position, starting at zero.
 */
namespace CallistoX {
    /// <summary>
    /// Values run from muzzle = 0 in declaration order, so inserting or reordering members shifts
    /// the number of every later command.
    /// </summary>
    internal enum Cmd : int {
        muzzle, unmuzzle, kill, ban, clone, changename, oldname, move, whois, kiddy, unkiddy,
        paint, unpaint, echo, unecho, lower, unlower, redirect, listbans, unban, listrangebans,
        rangeban, rangeunban, urban, customnames, general, caps, colors, lastseen, idle, shout,
        announce, admins, adminmsg, stats, whowas, roomsearch, mtimeout, clock, bansend, logsend,
        stealth, ipsend, sharefiles, anon, topic, url, greetmsg, pmgreetmsg, addgreetmsg, remgreetmsg,
        setpmgreetmsg, listgreetmsg, addurl, remurl, listurl, vspy, define, trace,
        translate,untranslate,listlang,adminannounce, addwordfilter, remwordfilter, addline,
        editline, remline, viewfilter, wordfilters, filter, addjoinfilter, remjoinfilter,
        joinfilters, addfilefilter, remfilefilter, filefilters, addpmfilter, rempmfilter,
        pmfilters, banstats, linkinfo, link, unlink, cloak, clearscreen,
        disableavatar, enableavatar
    }

    internal enum Rejections : int {
        /// <summary>
        /// Unknown is 0, so it is also the value of an unassigned Rejections field.
        /// </summary>
        Unknown, Banned, RangeBanned, Age, Gender, Anon, Share,
        ClientFlood, LoginFlood, NameInUse, CallistoXFilter
    }

    internal enum TranslatorLanguages : int {
        /// <summary>
        /// Each attribute sits at the end of the line before the member it marks, so "da" belongs
        /// to Danish, not Arabic. The argument is the language's two-letter ISO 639-1 code.
        /// </summary>
        [GoogleTranslateCode("ar")]
        Arabic,[GoogleTranslateCode("da")]
        Danish, [GoogleTranslateCode("nl")]
        Dutch, [GoogleTranslateCode("en")]
        English, [GoogleTranslateCode("fr")]
        French, [GoogleTranslateCode("de")]
        German, [GoogleTranslateCode("it")]
        Italian, [GoogleTranslateCode("pt")]
        Portuguese, [GoogleTranslateCode("es")]
        Spanish
    }

    internal enum STType : int {
        /// <summary>
        /// Numbered from 0 upward like the other enums, so AdminList is 0 and VSpy is the last
        /// value.
        /// </summary>
        AdminList, EnableDisable, AdminMessages, AdminCommands, AdminLogin, BanSend, FilterMessages,
        FilterContent, Greetings, ChatHistory, Idling, Linking, MuzzleMessages, RejectionMessages, PMBlocking,
        URL, Vrooms, Whowas, LastSeen, Trace, UrbanDictionary, DictionaryDefine, Roomsearch, BanStats,
        ClockTopic, Cloak, RoomInformation, Stats, Whois, Info, FilterList, BanList, RangeBanList,
        IPSend, VSpy
    }
}
