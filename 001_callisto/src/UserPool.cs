using System;
using System.Net;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// The Ares client slots. A slot's index is its user's id, and an unused slot holds an
    /// unconnected UserObject, never null.
    /// </summary>
    static class UserPool
    {
        public static UserObject[] Pool = new UserObject[0];

        public static void CreateUserPool()
        {
            // Filled before it is published, so no other thread ever sees a null slot.
            UserObject[] pool = new UserObject[500];

            for (int i = 0; i < pool.Length; i++)
                pool[i] = new UserObject();

            Pool = pool;
        }

        public static void KillUserPool()
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected)
                    usr.Disconnect();
        }

        public static int NextAvailable
        {
            get { return Array.FindIndex(Pool, x => !x.Connected); }
        }

        public static uint UserCount
        {
            get
            {
                uint count = (uint)Array.FindAll(Pool, x => x.Connected && x.logged_in).Length;

                if (count > CallistoPluginStats.peak_user_count)
                    CallistoPluginStats.peak_user_count = count;

                return count;
            }
        }

        public static ushort UserCountForLinking
        {
            get { return (ushort)Array.FindAll(Pool, x => x.Connected && x.logged_in && x.vroom == 0).Length; }
        }

        public static void BroadcastToAll(byte[] packet)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in)
                    usr.SendPacket(packet);
        }

        public static void BroadcastToAdmins(byte[] packet)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.level > AdminLevel.NORMAL)
                    usr.SendPacket(packet);
        }

        public static void BroadcastToVroom(ushort vroom, byte[] packet)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == vroom)
                    usr.SendPacket(packet);
        }

        /// <summary>
        /// Everyone in the sender's vroom but those who ignore the sender.
        /// </summary>
        public static void BroadcastToUnignored(IUser sender, byte[] packet)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == sender.Vroom && !usr.ignores.Contains(sender.Name))
                    usr.SendPacket(packet);
        }

        /// <summary>
        /// Ares and web connections from one address.
        /// </summary>
        public static int ClientCountByIP(IPAddress ip)
        {
            return Array.FindAll(Pool, x => x.Connected && x.external_ip.Equals(ip)).Length
                + Array.FindAll(WebPool.Pool, x => x.InUse && x.ExternalIP.Equals(ip)).Length;
        }

        /// <summary>
        /// A logged-in user with the newcomer's name, address and guid: an old session of the
        /// same client that has not noticed it is gone.
        /// </summary>
        public static UserObject FindGhost(IUser userobj)
        {
            return Array.Find(Pool, x => x.Connected && x.logged_in && x != userobj && x.name == userobj.Name && x.external_ip.Equals(userobj.ExternalIP) && x.guid == userobj.Guid);
        }

        public static UserObject FindUserByName(string name)
        {
            return Array.Find(Pool, x => x.Connected && x.logged_in && x.name == name);
        }

        public static UserObject FindUserByName(string name, ushort vroom)
        {
            return Array.Find(Pool, x => x.Connected && x.logged_in && x.name == name && x.vroom == vroom);
        }

        /// <summary>
        /// Whether another logged-in Ares or web user has the name.
        /// </summary>
        public static bool NameExists(IUser userobj)
        {
            return Array.Exists(Pool, x => x.Connected && x.logged_in && x != userobj && x.name == userobj.Name)
                || Array.Exists(WebPool.Pool, x => x.InUse && x.LoggedIn && x != userobj && x.name == userobj.Name);
        }

        public static void RemoveIgnoredUser(string name)
        {
            foreach (UserObject usr in Pool)
                usr.ignores.Remove(name);
        }

        public static void UncloakAll()
        {
            foreach (UserObject usr in Pool)
                usr.cloaked = false;
        }

        /// <summary>
        /// Once a second, every client that asked for fast pings gets one.
        /// </summary>
        public static void UpdateFastPingers(uint time)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.fast_ping)
                    usr.SendPacket(ChatPacketHelpers.FastPing());
        }

        /// <summary>
        /// Every logged-in Ares and web user in vroom 0, in the layout with version, guid and
        /// muzzle flag that the other room reads.
        /// </summary>
        public static void SendUserlistToLink(LinkClient link)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == 0)
                    link.SendPacket(ChatPacketHelpers.Join(usr, true));

            foreach (WebUser usr in WebPool.Pool)
                if (usr.InUse && usr.LoggedIn && usr.Vroom == 0)
                    link.SendPacket(WebPackets.AresUserListItem(usr, true));
        }

        /// <summary>
        /// Avatars, each followed by its user's personal message, as a join to the link sends
        /// them.
        /// </summary>
        public static void SendAvatarsToLink(LinkClient link)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == 0)
                {
                    link.SendPacket(ChatPacketHelpers.Avatar(usr));
                    link.SendPacket(ChatPacketHelpers.PersonalMessage(usr));
                }

            foreach (WebUser usr in WebPool.Pool)
                if (usr.InUse && usr.LoggedIn && usr.Vroom == 0)
                {
                    link.SendPacket(WebPackets.AresAvatar(usr));
                    link.SendPacket(WebPackets.AresPersonalMessage(usr));
                }
        }

        public static void SendCustomTagsToLink(LinkClient link)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == 0 && usr.custom_tags.Count > 0)
                    link.SendPacket(LinkPacketHelpers.SetCustomTags(usr));

            foreach (WebUser usr in WebPool.Pool)
                if (usr.InUse && usr.LoggedIn && usr.Vroom == 0 && usr.CustomClientTags.Length > 0)
                    link.SendPacket(LinkPacketHelpers.SetCustomTags(usr));
        }

        public static void SendCustomNamesToLink(LinkClient link)
        {
            foreach (UserObject usr in Pool)
                if (usr.Connected && usr.logged_in && usr.vroom == 0 && usr.custom_name.Length > 0)
                    link.SendPacket(LinkPacketHelpers.SendCustomNameText(usr));

            foreach (WebUser usr in WebPool.Pool)
                if (usr.InUse && usr.LoggedIn && usr.Vroom == 0 && usr.CustomName.Length > 0)
                    link.SendPacket(LinkPacketHelpers.SendCustomNameText(usr));
        }
    }
}
