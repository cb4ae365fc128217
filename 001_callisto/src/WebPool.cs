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
            // Filled before it is published, so no other thread ever sees a null slot.
            WebUser[] pool = new WebUser[200];

            for (int i = 0; i < pool.Length; i++)
                pool[i] = new WebUser();

            Pool = pool;
        }

        public static int NextAvailable
        {
            get { return Array.FindIndex(Pool, x => !x.InUse); }
        }

        /// <summary>
        /// Logged-in web users in the vroom, who get what an Ares, web or linked user there does.
        /// </summary>
        static WebUser[] InVroom(ushort vroom)
        {
            return Array.FindAll(Pool, x => x.InUse && x.LoggedIn && x.Vroom == vroom);
        }

        public static void BroadcastAresJoin(IUser userobj)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.JoinTo(web, userobj.Name, userobj.Level));
        }

        public static void BroadcastAresPart(IUser userobj)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.PartTo(web, userobj.Name));
        }

        public static void BroadcastAresUpdate(IUser userobj)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.UpdateTo(web, userobj.Name, userobj.Level));
        }

        public static void BroadcastPublic(IUser userobj, string text)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.PublicTo(web, userobj.Name, text));
        }

        public static void BroadcastEmote(IUser userobj, string text)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.EmoteTo(web, userobj.Name, text));
        }

        /// <summary>
        /// As Ares users get it: a plain line that starts with the custom name.
        /// </summary>
        public static void BroadcastCustomNamePublic(IUser userobj, string text)
        {
            foreach (WebUser web in InVroom(userobj.Vroom))
                web.QueuePacket(WebPackets.NoSuchTo(web, userobj.CustomName + text));
        }

        /// <summary>
        /// A logged-in web user with the newcomer's name, address and guid: an old session of the
        /// same browser that has not noticed it is gone.
        /// </summary>
        public static WebUser FindGhost(WebUser userobj)
        {
            return Array.Find(Pool, x => x.InUse && x.LoggedIn && x != userobj && x.name == userobj.name && x.ExternalIP.Equals(userobj.ExternalIP) && x.Guid == userobj.Guid);
        }

        public static WebUser FindUserByName(string name)
        {
            return Array.Find(Pool, x => x.InUse && x.LoggedIn && x.name == name);
        }

        public static WebUser FindUserByName(string name, ushort vroom)
        {
            return Array.Find(Pool, x => x.InUse && x.LoggedIn && x.name == name && x.Vroom == vroom);
        }

        /// <summary>
        /// Everyone the web user can see in its vroom, the linked room's users in vroom 0 too,
        /// then the end of the list.
        /// </summary>
        public static void SendUserlistToUser(WebUser userobj)
        {
            foreach (UserObject u in UserPool.Pool)
                if (u.Connected && u.logged_in && u.vroom == userobj.Vroom && !u.cloaked)
                    userobj.QueuePacket(WebPackets.UserlistItemTo(userobj, u.name, u.level));

            foreach (WebUser u in InVroom(userobj.Vroom))
                userobj.QueuePacket(WebPackets.UserlistItemTo(userobj, u.name, u.Level));

            if (userobj.Vroom == 0 && CallistoServer.Linker.IsLinking)
                foreach (LinkedUserObject u in CallistoServer.Linker.linked_users)
                    if (u.visible)
                        userobj.QueuePacket(WebPackets.UserlistItemTo(userobj, u.Name, u.Level));

            userobj.QueuePacket(WebPackets.UserlistEndTo(userobj));
        }

        /// <summary>
        /// A FONT line gives a user's name and text colours, and no user holds any (a font here
        /// is a name and a size), so there is nothing to send.
        /// </summary>
        public static void SendFontsToUser(WebUser userobj) { }
    }
}
