/*
 * Builds byte packets for the server-to-server link protocol. Each helper writes fields in order
 * into a fresh AresPacketWriter and wraps them with ToAresPacket under one ProtoMessage. The
 * methods keep no state of their own and read the passed user object, UserPool and Settings at
 * call time. UserListItem, Update and Join write the same user record under different message
 * types, and most text packets lead with a user name string. Field order is the wire format, so
 * reordering any write changes what the linked peer parses.
 */
using System.Linq;
using callisto.Operators;

using ICallisto;

namespace callisto
{
    class LinkPacketHelpers
    {
        /// <summary>
        /// The payload is a single byte, the LinkError value cast to byte, so the enum values must
        /// fit in 0–255.
        /// </summary>
        public static byte[] LinkError(LinkError code)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteByte((byte)code);
            return writer.ToAresPacket(ProtoMessage.LinkError);
        }

        /// <summary>
        /// Reply to a link request, with the same leading fields as RequestLinkPacket but without
        /// the trailing session string.
        /// </summary>
        public static byte[] RequestLinkAckPacket()
        {
            AresPacketWriter writer = new AresPacketWriter();
            // The user count is read from UserPool when the packet is built and written as 16
            // bits.
            writer.WriteInt16(UserPool.UserCountForLinking); //clients 
            // Fixed value, the same however many users are connected.
            writer.WriteInt16(3060); // open_slots
            // Settings.ServerPort is cast to ushort, so only its low 16 bits are sent.
            writer.WriteInt16((ushort)Settings.ServerPort);
            writer.WriteString(Settings.ServerName);
            return writer.ToAresPacket(ProtoMessage.LinkRequest_Ack);
        }

        public static byte[] RequestLinkPacket()
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(UserPool.UserCountForLinking); //clients 
            writer.WriteInt16(3060); // open_slots
            writer.WriteInt16((ushort)Settings.ServerPort);
            writer.WriteString(Settings.ServerName);
            // This trailing string is present only in the request, not in the ack.
            writer.WriteString("english"); // session_tag
            return writer.ToAresPacket(ProtoMessage.LinkRequest);
        }

        /// <summary>
        /// The payload is the leaving user's name only.
        /// </summary>
        public static byte[] Part(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            return writer.ToAresPacket(ProtoMessage.Part);
        }

        /// <summary>
        /// Empty payload; the message type alone is sent.
        /// </summary>
        public static byte[] Pong()
        {
            AresPacketWriter writer = new AresPacketWriter();
            return writer.ToAresPacket(ProtoMessage.LinkPong);
        }

        /// <summary>
        /// User record layout shared with Update and Join. Changing the field order in one without
        /// the others makes the message types disagree.
        /// </summary>
        public static byte[] UserListItem(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.file_count);
            // Four zero bytes between the file count and the external IP.
            writer.WriteInt32(0x00000000);
            writer.WriteIP(userobj.external_ip);    // external_ip
            writer.WriteInt16(userobj.dc_port);		// dc_port
            writer.WriteIP(userobj.node_ip);        // node_ip
            writer.WriteInt16(userobj.node_port);		// node_port
            writer.WriteByte(0x00);
            writer.WriteString(userobj.name);	// name
            writer.WriteIP(userobj.local_ip);       // local_ip
            // The browsable flag is sent as 1 or 0.
            writer.WriteByte((userobj.browsable) ? (byte)1 : (byte)0);	//unknown
            // The level value is narrowed to one byte.
            writer.WriteByte((byte)userobj.level);
            writer.WriteByte(userobj.age);     //age
            writer.WriteByte(userobj.sex);     //sex
            writer.WriteByte(userobj.country);     //country
            writer.WriteString(userobj.region);	//region
            return writer.ToAresPacket(ProtoMessage.Userlist);
        }

        public static byte[] PersonalMessage(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            // Name first, then the message text. The text is written with WriteString's false
            // flag, as is the last string in most packets here.
            writer.WriteString(userobj.personal_message, false);
            return writer.ToAresPacket(ProtoMessage.PersonalMessage);
        }

        public static byte[] Avatar(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            // The avatar bytes are appended unchanged after the name; this method adds no length
            // field for them.
            writer.WriteBytes(userobj.avatar); // format is; unknown, width, height, data_size, data
            return writer.ToAresPacket(ProtoMessage.Avatar);
        }

        public static byte[] AvatarCleared(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            // Only the name is written, with no image bytes, so this packet differs from Avatar
            // only in payload length.
            writer.WriteString(userobj.name);
            // kind of scary it gets the same ProtoMessage as Avatar ..
            return writer.ToAresPacket(ProtoMessage.Avatar);
        }

        public static byte[] Update(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.file_count);
            writer.WriteInt32(0x00000000);
            writer.WriteIP(userobj.external_ip);    // external_ip
            writer.WriteInt16(userobj.dc_port);		// dc_port
            writer.WriteIP(userobj.node_ip);        // node_ip
            writer.WriteInt16(userobj.node_port);		// node_port
            writer.WriteByte(0x00);
            writer.WriteString(userobj.name);	// name
            writer.WriteIP(userobj.local_ip);       // local_ip
            writer.WriteByte((userobj.browsable) ? (byte)1 : (byte)0);	//unknown
            writer.WriteByte((byte)userobj.level);
            writer.WriteByte(userobj.age);     //age
            writer.WriteByte(userobj.sex);     //sex
            writer.WriteByte(userobj.country);     //country
            writer.WriteString(userobj.region);	//region
            return writer.ToAresPacket(ProtoMessage.UpdateUser);
        }

        /// <summary>
        /// Wraps an already-built packet addressed to a named user: the target name, then the data
        /// unchanged.
        /// </summary>
        public static byte[] RelayToUser(string target, byte[] data)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(target);
            writer.WriteBytes(data);
            return writer.ToAresPacket(ProtoMessage.LinkRelay);
        }

        /// <summary>
        /// The data is wrapped unchanged, with no target name before it.
        /// </summary>
        public static byte[] Broadcast(byte[] data)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteBytes(data);
            return writer.ToAresPacket(ProtoMessage.LinkBroadcast);
        }

        public static byte[] AdminMessage(string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.AdminMsg);
        }

        /// <summary>
        /// Four strings in order: admin, target, command identifier, then the arguments with the
        /// false flag.
        /// </summary>
        public static byte[] AdminCommand(string admin_name, string target_name, string command_ident, string args)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(admin_name);
            writer.WriteString(target_name);
            writer.WriteString(command_ident);
            writer.WriteString(args, false);
            return writer.ToAresPacket(ProtoMessage.AdminCommand);
        }


        /// <summary>
        /// Each argument is written as its own string, and only the last one uses the false flag.
        /// Example: args ("a","b") writes "a" normally and "b" with false. With no args, only the
        /// target and identifier are written.
        /// </summary>
        public static byte[] ServerCommand(string target_name, string command_ident, params string[] args)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(target_name);
            writer.WriteString(command_ident);
            for (int i = 0; i < args.Length; i++)
                if (i == (args.Length - 1))
                    writer.WriteString(args[i], false);
                else
                    writer.WriteString(args[i]);
            return writer.ToAresPacket(ProtoMessage.ServerCommand);
        }

        /// <summary>
        /// Byte overload: the argument bytes are appended raw after the identifier.
        /// </summary>
        public static byte[] ServerCommand(string target_name, string command_ident, byte[] args)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(target_name);
            writer.WriteString(command_ident);
            writer.WriteBytes(args);
            return writer.ToAresPacket(ProtoMessage.ServerCommand);
        }

        /// <summary>
        /// Writes the requester's name, the 16-bit ident, a fixed byte, the mime byte, then the
        /// target's name. The caller supplies the ident.
        /// </summary>
        public static byte[] BrowseRequest(UserObject userobj, LinkedUserObject target, ushort ident, byte mime)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.name);
            writer.WriteInt16(ident);
            writer.WriteByte(80);
            writer.WriteByte(mime);
            writer.WriteString(target.name);
            return writer.ToAresPacket(ProtoMessage.BrowseRequest);
        }

        public static byte[] Join(LinkedUserObject userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteInt16(userobj.file_count);
            writer.WriteInt32(0x00000000);
            writer.WriteIP(userobj.external_ip);    // external_ip
            writer.WriteInt16(userobj.dc_port);		// dc_port
            writer.WriteIP(userobj.node_ip);        // node_ip
            writer.WriteInt16(userobj.node_port);		// node_port
            writer.WriteByte(0x00);
            writer.WriteString(userobj.name);	// name
            writer.WriteIP(userobj.local_ip);       // local_ip
            writer.WriteByte((userobj.browsable) ? (byte)1 : (byte)0);	//unknown
            writer.WriteByte((byte)userobj.level);
            writer.WriteByte(userobj.age);     //age
            writer.WriteByte(userobj.sex);     //sex
            writer.WriteByte(userobj.country);     //country
            writer.WriteString(userobj.region);	//region
            return writer.ToAresPacket(ProtoMessage.Join);
        }

        /// <summary>
        /// Wraps arbitrary bytes under any message type, adding no fields.
        /// </summary>
        public static byte[] Generic(ProtoMessage msg, byte[] data)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteBytes(data);
            return writer.ToAresPacket(msg);
        }

        /// <summary>
        /// The sender's name from IUser, then the text. EmoteReceived below uses the same layout
        /// under SendEmote.
        /// </summary>
        public static byte[] TextReceived(IUser userobj, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.SendText);
        }
        public static byte[] EmoteReceived(IUser userobj, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.SendEmote);
        }

        /// <summary>
        /// Order is sender, target name, text. The sender is a plain string, so it need not be an
        /// IUser.
        /// </summary>
        public static byte[] ForcePM(IUser target, string sender, string text)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(sender);
            writer.WriteString(target.Name);
            writer.WriteString(text, false);
            return writer.ToAresPacket(ProtoMessage.ForcePM);
        }
        
        /// <summary>
        /// Writes the name, then each tag in enumeration order with no count before them. An empty
        /// tag collection yields the name alone.
        /// </summary>
        public static byte[] SetCustomTags(IUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            foreach (var tag in userobj.CustomClientTags)
            {
                writer.WriteString(tag);
            };
            return writer.ToAresPacket(ProtoMessage.SetCustomTags);
        }

        /// <summary>
        /// The name, then the custom name string.
        /// </summary>
        public static byte[] SendCustomNameText(IUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteString(userobj.CustomName);
            return writer.ToAresPacket(ProtoMessage.SendCustomNameText);
        }

        /// <summary>
        /// The name plus one byte: 1 when muzzled, 0 otherwise.
        /// </summary>
        public static byte[] SendMuzzleUpdate(IUser userobj)
        {
            AresPacketWriter writer = new AresPacketWriter();
            writer.WriteString(userobj.Name);
            writer.WriteByte((userobj.Muzzled) ? (byte) 1 : (byte) 0);
            return writer.ToAresPacket(ProtoMessage.SendMuzzleUpdate);
        }
    }
}
