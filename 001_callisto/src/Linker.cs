/*
 * Gives plugins a read-only view of the server's room-link state, plus connect and disconnect
 * actions, through the ICallisto interfaces. All values come from the shared
 * CallistoServer.Linker. Each link-state getter passes the linker's value through only while
 * IsLinking is true, and otherwise returns a neutral default such as Subnet, port 0,
 * IPAddress.Any, an empty string or zero users. Hashlink encoding and decoding go straight to
 * HashlinkHelpers.
 */
using System.Net;

namespace callisto
{
    class CallistoPluginLinker:ICallisto.ILinker
    {
        public ICallisto.LinkMode Mode
        {
            get
            {
                // When not linking, Subnet is reported rather than whatever mode the linker still
                // holds.
                return CallistoServer.Linker.IsLinking ? CallistoServer.Linker.Mode : ICallisto.LinkMode.Subnet;
            }
        }

        public ushort Port
        {
            get
            {
                return CallistoServer.Linker.IsLinking ? CallistoServer.Linker.Port : (ushort)0;
            }
        }

        public System.Net.IPAddress ExternalIP
        {
            get
            {
                return CallistoServer.Linker.IsLinking ? CallistoServer.Linker.ExternalIP : System.Net.IPAddress.Any;
            }
        }

        public string Name
        {
            get
            {
                return CallistoServer.Linker.IsLinking ? CallistoServer.Linker.Name : string.Empty;
            }
        }

        public bool AllowLinkedAdmin
        {
            // This flag and AllowLinking come from Settings rather than from the linker, so they
            // hold whether or not a link exists.
            get { return Settings.AdminLinking; }
        }

        public bool AllowLinking
        {
            get { return Settings.RoomLinking; }
        }

        public bool IsLinked
        {
            get { return CallistoServer.Linker.IsLinking; }
        }

        public ushort UserCount
        {
            // The cast to ushort means a linked user count above 65535 would wrap around.
            get { return CallistoServer.Linker.IsLinking ? (ushort)CallistoServer.Linker.linked_users.Count : (ushort)0; }
        }

        public string Hashlink
        {
            get { return CallistoServer.Linker.IsLinking ? CallistoServer.Linker.Hashlink : string.Empty; }
        }

        public void Disconnect()
        {
            // A linked session is parted and then disconnected, while a connection that is active
            // but not yet linked is only dropped. If neither holds, nothing happens.
            if (CallistoServer.Linker.IsLinking)
                CallistoServer.Linker.PartAndDisconnect();
            else if (CallistoServer.Linker.IsActive)
                CallistoServer.Linker.Disconnect();
        }

        public void Connect(string hashlink)
        {
            // The current Unix time is passed along with the hashlink.
            CallistoServer.Linker.Connect(hashlink, Helpers.UnixTime);
        }
    }

    class CallistoPluginHashlink : ICallisto.IHashlink
    {
        public string Encode(ICallisto.IChannelObject item)
        {
            return HashlinkHelpers.EncodeHashlink(item);
        }

        public ICallisto.IChannelObject Decode(string item)
        {
            return HashlinkHelpers.DecodeHashlink(item);
        }
    }
}
