using System;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// The web client slots. A web user's id is its slot plus 700, and an unused slot holds a
    /// WebUser with no socket, never null.
    /// </summary>
    static class WebPool
    {
        public static WebUser[] Pool = new WebUser[0];

        public static void CreateUserPool()
        {
            Pool = new WebUser[200];

            for (int i = 0; i < Pool.Length; i++)
                Pool[i] = new WebUser();
        }

        public static int NextAvailable
        {
            get { return Array.FindIndex(Pool, x => !x.InUse); }
        }

        public static void BroadcastAresJoin(IUser userobj) { }
        public static void BroadcastAresPart(IUser userobj) { }
        public static void BroadcastAresUpdate(IUser userobj) { }
        public static void BroadcastPublic(IUser userobj, string text) { }
        public static void BroadcastEmote(IUser userobj, string text) { }
        public static void BroadcastCustomNamePublic(IUser userobj, string text) { }

        public static WebUser FindGhost(WebUser userobj)
        {
            return null;
        }

        public static WebUser FindUserByName(string name)
        {
            return Array.Find(Pool, x => x.InUse && x.LoggedIn && x.name == name);
        }

        public static WebUser FindUserByName(string name, ushort vroom)
        {
            return Array.Find(Pool, x => x.InUse && x.LoggedIn && x.name == name && x.Vroom == vroom);
        }

        public static void SendUserlistToUser(WebUser userobj) { }
        public static void SendFontsToUser(WebUser userobj) { }
    }
}
