/*
 * Static facade that stores one IHost and forwards every call to it, so the rest of the add-on
 * reaches the server through Callisto alone. Set must run before any other member, because each
 * member reads cback and throws NullReferenceException while it is null. Most methods pass their
 * arguments straight through. The Object-taking senders call ToString first. FindUser and
 * PrintToHosts walk the user chains that start at FirstUser and FirstLinked, following NextUser
 * until it is null.
 */
using System;
using System.Net;
using ICallisto;

namespace CallistoX {
    class Callisto {
        /// <summary>
        /// Single shared host for all static members; each call to Set replaces it, so the last
        /// call wins.
        /// </summary>
        private static IHost cback;
        public static void Set(IHost ih) {
            cback = ih;
        }

        #region Interface Functions
        public static IPEndPoint[] ServerNodes { get { return cback.ServerNodes; } }

        /// <summary>
        /// Scans local users first, then linked users only while the linker reports a link, so a
        /// local user hides a linked one with the same name. The match uses string ==, which is
        /// ordinal and case-sensitive, so "Bob" does not find "bob". Returns null when neither
        /// chain holds the name.
        /// </summary>
        public static IUser FindUser(string name) {
            for (IUser u = Callisto.FirstUser; u != null; u = u.NextUser) {
                if (u.Name == name) {
                    return u;
                }
            }
            if(Callisto.Linker.IsLinked){
                for (IUser u = Callisto.FirstLinked; u != null; u = u.NextUser) {
                    if(u.Name == name){
                        return u;
                    }
                }
            }
            return null;
        }

        public static String DataPath { get { return cback.DataPath; } }

        /// <summary>
        /// text.ToString() throws NullReferenceException when text is null; the same holds for
        /// every Object-taking sender below.
        /// </summary>
        public static void SendPM(IUser target, String sender, Object text) {
            cback.SendPM(target, sender, text.ToString());
        }

        public static void SendText(IUser target, String sender, String text) {
            cback.SendText(target, sender, text);
        }

        public static void SendEmote(IUser target, String sender, String text) {
            cback.SendEmote(target, sender, text);
        }

        public static void Print(Object text) {
            cback.Print(text.ToString());
        }

        public static void Print(Object text, bool link) {
            cback.Print(text.ToString(), link);
        }

        public static void Print(IUser user, Object text) {
            cback.Print(user, text.ToString());
        }

        public static void Print(ushort  vroom, Object text) {
            cback.Print(vroom, text.ToString());
        }

        public static void Print(ushort vroom, Object text, bool link) {
            cback.Print(vroom, text.ToString(), link);
        }

        public static void PrintToAdmins(Object text) {
            // Whether the notice also reaches the link follows the current link state; the
            // overload with a bool lets the caller choose instead.
            cback.PrintToAdmins(text.ToString(), Linker.IsLinked);
        }

        public static void PrintToHosts(Object text) {
            // Only local users are checked, and only the exact Host level matches; each host gets
            // its own Print call.
            for (IUser u = FirstUser; u != null; u = u.NextUser) {
                if (u.Level == AdminLevel.Host) {
                    Print(u, text);
                }
            }
        }

        public static void PrintToLink(Object text) {
            cback.PrintToLink(text.ToString());
        }

        public static void PrintCustomNameTextToLink(IUser sender, String custom_name, String text, String custom_client_exclude) {
            cback.PrintCustomNameTextToLink(sender, custom_name, text, custom_client_exclude);
        }

        public static void PrintToAdmins(Object text, bool link) {
            cback.PrintToAdmins(text.ToString(), link);
        }

        public static void SendURL(String address, Object text) {
            cback.SendURL(address, text.ToString());
        }

        public static IUser FirstUser { get { return cback.FirstUser; } }

        public static IUser FirstLinked { get { return cback.FirstLinked; } }

        public static IBan FirstBanned { get { return cback.FirstBanned; } }

        public static void ClearBans() {
            cback.ClearBans();
        }

        public static ILinker Linker { get { return cback.Linker; } }

        public static IStats Stats { get { return cback.Stats; } }

        public static IRoom Room { get { return cback.Room; } }

        public static IHashlink Hashlink { get { return cback.Hashlink; } }

        public static IUser User(String name) {
            return cback.User(name);
        }
        public static IUser User(ushort id) {
            return cback.User(id);
        }

        #endregion

        //Utilities
        public static RoomSearch RoomSearch { get; set; }
    }
}
