/*
 * Declares the contract between the chat server and its plugins. A plugin implements IPlugin, and
 * the server sets its Host to an IHost. Through that IHost the plugin sends text, prints, looks up
 * users and reaches the room, linker, stats, hashlink, compression and script objects. The server
 * calls the plugin's On... methods as things happen and passes users, links and bans as the
 * interfaces declared here. Users and bans are reached from IHost's First... members and then from
 * each entry's NextUser, one entry at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ICallisto
{
    /// <summary>
    /// Any chat user as plugins and scripts see it: a local Ares client, a web client or a user of
    /// the linked room.
    /// </summary>
    public interface IUser
    {
        byte Age { get; set; }
        byte[] Avatar { get; set; }
        bool Browsable { get; }
        bool Cloaked { get; set; }
        byte Country { get; }
        string[] CustomClientTags { get; }
        Dictionary<string, object> CustomData { get; }
        string CustomName { get; set; }
        IPAddress ExternalIP { get; }
        bool FastPing { get; }
        ushort FileCount { get; }
        IAresFont Font { get; set; }
        string Guid { get; }
        /// <summary>
        /// IHost.User(ushort) looks users up by a ushort id, which is narrower than this int.
        /// </summary>
        int Id { get; }
        string[] IgnoreList { get; }
        bool IsLinked { get; }
        bool IsLocalHost { get; }
        /// <summary>
        /// Level can be set and takes the AdminLevel values 0 to 3; several enum names share each
        /// of those values.
        /// </summary>
        AdminLevel Level { get; set; }
        IPAddress LocalIP { get; }
        bool Muzzled { get; set; }
        string Name { get; set; }
        /// <summary>
        /// NextUser, together with IHost.FirstUser and FirstLinked, is how a caller steps from one
        /// user to the next.
        /// </summary>
        IUser NextUser { get; }
        string OrgName { get; }
        string PersonalMessage { get; set; }
        ushort Port { get; }
        string Region { get; }
        byte Sex { get; set; }
        string Version { get; }
        /// <summary>
        /// Vroom is a ushort, the same type that IHost.Print(ushort vroom, ...) and
        /// OnVroomJoinCheck take.
        /// </summary>
        ushort Vroom { get; set; }

        void Ban();
        void Disconnect();
        void DownloadAvatar(string url);
        void Redirect(string hashlink);
        void RestoreAvatar();
        void SendCustomClientData(string ident, string sender, byte[] data);
        void SendEmote(string text);
        void SendPM(string name, string text);
        void SendPrint(string text);
        void SendText(string text);
        void SetTopic(string text);
        void UpdateURL(string address, string text);
    }

    /// <summary>
    /// One entry of the ban list; setting Banned to false unbans it.
    /// </summary>
    public interface IBan
    {
        bool Banned { get; set; }
        IPAddress ExternalIP { get; }
        string Guid { get; }
        IPAddress LocalIP { get; }
        string Name { get; }
        /// <summary>
        /// Despite its name, NextUser here steps to the next IBan, starting from IHost.FirstBanned.
        /// </summary>
        IBan NextUser { get; }
        ushort Port { get; }
        string Version { get; }
    }

    /// <summary>
    /// The room link handed to the link events.
    /// </summary>
    public interface ILink
    {
        string Name { get; }
        string Hashlink { get; }
        IPAddress ExternalIP { get; }
        ushort Port { get; }
        ushort UserCount { get; }
    }

    /// <summary>
    /// A font made of a name and a size; IUser and IRoom both expose one through a Font property
    /// that can be set.
    /// </summary>
    public interface IAresFont
    {
        string Name { get; }
        int Size { get; }
    }

    /// <summary>
    /// Read-only server counters that a plugin gets from IHost.Stats; only the two data totals are
    /// 64-bit.
    /// </summary>
    public interface IStats
    {
        uint CurrentUserCount { get; }
        uint PeakUserCount { get; }
        uint PartCount { get; }
        uint JoinCount { get; }
        uint RejectionCount { get; }
        uint FloodCount { get; }
        uint InvalidLoginAttempts { get; }
        uint PrivateMessages { get; }
        uint PublicMessages { get; }
        ulong DataSent { get; }
        ulong DataReceived { get; }
    }

    public interface IScript
    {
        bool ScriptEnabled { get; }
        int ScriptLevel { get; }
        bool ScriptInRoom { get; }
        bool ScriptInfinite { get; }
    }

    /// <summary>
    /// Room settings read through IHost.Room; a plugin can set only Font, CustomName and Topic.
    /// </summary>
    public interface IRoom
    {
        IAresFont Font { get; set; }
        bool CustomName { get; set; }
        Language Language { get; }
        bool IsRunning { get; }
        uint StartTime { get; }
        string Hashlink { get; }
        ushort Port { get; }
        IPAddress LocalIP { get; }
        IPAddress ExternalIP { get; }
        string Topic { get; set; }
        string Name { get; }
        string BotName { get; }
        /// <summary>
        /// UpdateURL has a form with no arguments and a form taking an address and its text, the
        /// same pair that IUser.UpdateURL and IHost.SendURL take.
        /// </summary>
        void UpdateURL();
        void UpdateURL(string address, string text);
    }

    /// <summary>
    /// The PM handed to OnPM. Contains, Remove and Replace take text, so a plugin can inspect or
    /// change the message before returning whether to let it through.
    /// </summary>
    public interface IPMObject
    {
        bool Contains(string text);
        void Remove(string text);
        void Replace(string old_text, string new_text);
    }

    /// <summary>
    /// A room as a hashlink carries it.
    /// </summary>
    public interface IChannelObject
    {
        string Name { get; set; }
        string Topic { get; set; }
        IPAddress ExternalIP { get; set; }
        IPAddress LocalIP { get; set; }
        ushort Port { get; set; }
    }

    /// <summary>
    /// The room link as a plugin sees it through IHost.Linker. Mode is Subnet, Pull or Push,
    /// Connect takes a hashlink, and AllowLinking and AllowLinkedAdmin are read-only.
    /// </summary>
    public interface ILinker
    {
        LinkMode Mode { get; }
        ushort Port { get; }
        IPAddress ExternalIP { get; }
        string Name { get; }
        bool AllowLinkedAdmin { get; }
        bool AllowLinking { get; }
        bool IsLinked { get; }
        ushort UserCount { get; }
        string Hashlink { get; }
        void Disconnect();
        void Connect(string hashlink);
    }

    /// <summary>
    /// Encode turns an IChannelObject into a hashlink string, and Decode turns a string back into
    /// an IChannelObject.
    /// </summary>
    public interface IHashlink
    {
        string Encode(IChannelObject item);
        IChannelObject Decode(string item);
    }

    public interface ICompress
    {
        byte[] Compress(byte[] data);
        byte[] Uncompress(byte[] data);
    }

    /// <summary>
    /// What the server hands each plugin through IPlugin.Host. DataPath ends with a separator.
    /// </summary>
    public interface IHost
    {
        IPEndPoint[] ServerNodes { get; }
        string DataPath { get; }
        /// <summary>
        /// These deliver to one target under a sender name the caller chooses; the IUser methods of
        /// the same names take no sender.
        /// </summary>
        void SendPM(IUser target, string sender, string text);
        void SendText(IUser target, string sender, string text);
        void SendEmote(IUser target, string sender, string text);
        /// <summary>
        /// The Print overloads differ in who gets the line: the room, one target, or one Vroom;
        /// PrintToAdmins and PrintToLink cover the admins and the link.
        /// </summary>
        void Print(string text);
        void Print(string text, bool link);
        void Print(IUser target, string text);
        void Print(ushort vroom, string text);
        void Print(ushort vroom, string text, bool link);
        void PrintToAdmins(string text, bool link);
        void PrintToLink(string text);
        void PrintCustomNameTextToLink(IUser sender, string custom_name, string text, string custom_client_exclude);
        void SendURL(string address, string text);
        IUser FirstUser { get; }
        IUser FirstLinked { get; }
        IBan FirstBanned { get; }
        void ClearBans();
        ILinker Linker { get; }
        IStats Stats { get; }
        IRoom Room { get; }
        IHashlink Hashlink { get; }
        ICompress Compress { get; }
        IScript Script { get; }
        IUser User(string name);
        IUser User(ushort id);
    }

    /// <summary>
    /// A plugin. A bool callback that returns false refuses the event; a string callback returns
    /// the text to use.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// GUI is a Windows Forms UserControl, so every plugin depends on System.Windows.Forms.
        /// </summary>
        System.Windows.Forms.UserControl GUI { get; }
        IHost Host { get; set; }
        void STT();
        /// <summary>
        /// OnAvatarReceived, OnPersonalReceived, OnJoinCheck, OnVroomJoinCheck, OnFlood and OnPM
        /// are the bool callbacks, so each of them can refuse its event.
        /// </summary>
        bool OnAvatarReceived(IUser userobj);
        bool OnPersonalReceived(IUser userobj, string msg);
        void OnBotPM(IUser userobj, string text);
        void OnPluginLoaded();
        void OnPluginKilled();
        void OnServerStarted();
        void OnServerStopped();
        void OnTimer();
        bool OnJoinCheck(IUser userobj);
        /// <summary>
        /// msg is passed by ref, so a plugin can replace the text that goes with the refusal. type
        /// names the check that refused the user; the tests expect NameExists for a taken name and
        /// Banned for a banned one.
        /// </summary>
        void OnRejected(IUser userobj, NativeRejectionType type, ref string msg);
        void OnJoin(IUser userobj);
        void OnPart(IUser userobj);
        void OnTextReceived(IUser userobj, string text);
        /// <summary>
        /// OnTextBefore and OnEmoteBefore return the text the server carries on with, so returning
        /// the argument unchanged keeps it.
        /// </summary>
        string OnTextBefore(IUser userobj, string text);
        void OnTextAfter(IUser userobj, string text);
        void OnEmoteReceived(IUser userobj, string text);
        string OnEmoteBefore(IUser userobj, string text);
        void OnEmoteAfter(IUser userobj, string text);
        void OnCommand(IUser userobj, string command_text, IUser target, string args);
        void OnHelp(IUser userobj);
        bool OnVroomJoinCheck(IUser userobj, ushort vroom);
        void OnVroomJoin(IUser userobj);
        void OnVroomPart(IUser userobj);
        bool OnFlood(IUser userobj, ProtoMessage msg);
        bool OnPM(IUser userobj, IUser target, IPMObject pm);
        void OnLoginRequested(IUser userobj);
        void OnFileReceived(IUser userobj, string filename, MimeMessage type);
        void OnCaptcha(IUser userobj, CaptchaState state);
        void OnError(string plugin_name, Exception e);
        void OnLinkJoin(ILink room);
        void OnLinkPart(ILink room);
        /// <summary>
        /// The code may be one sent on the link or one of the local-only Timeout, DataCorrupt and
        /// BadPacket.
        /// </summary>
        void OnLinkError(ILink room, LinkError code);
        void OnLinkCommand(IUser userobj, string command, IUser target, string args);
    }
}
