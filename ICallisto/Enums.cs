namespace ICallisto
{
    /// <summary>
    /// Four levels, 0 to 3. The names on one value are the spellings the server and plugins use
    /// for the same level. Their order makes Mono's ToString give Normal, Moderator,
    /// Administrator and Host, the names plugins save and show.
    /// </summary>
    public enum AdminLevel : byte
    {
        User = 0, USER = 0, NORMAL = 0, None = 0, Guest = 0, NotLoggedIn = 0, Normal = 0,
        MOD = 1, Moderator = 1,
        SuperModerator = 2, Administrator = 2,
        Super = 3, Host = 3, SuperVisitor = 3
    }

    public enum LinkMode : byte
    {
        Subnet = 0,
        Pull = 1,
        Push = 2
    }

    /// <summary>
    /// Codes sent on the link as one byte. Timeout, DataCorrupt and BadPacket are only raised
    /// locally.
    /// </summary>
    public enum LinkError : byte
    {
        PART = 0,
        HASH_CONFLICT = 1,
        BAD_HASH = 2,
        OLD_PROTOCOL = 3,
        CANT_CONNECT = 4,
        RELAY_BAD_CODE = 5,
        RELAY_CHALLENGE_FAIL = 6,
        VOID_CODE = 7,
        NO_ADMIN_LINKING = 8, BadChatRoom = 8,
        PARTNER_PROTOCOL_TOO_LOW = 9,
        Timeout = 10,
        DataCorrupt = 11,
        BadPacket = 12
    }

    /// <summary>
    /// Ares room-language codes.
    /// </summary>
    public enum Language : byte
    {
        English = 10,
        Arabic = 11,
        Chinese = 12,
        Czech = 14,
        Danish = 15,
        Dutch = 16,
        Japanese = 17,
        Kirghiz = 19,
        Polish = 20,
        Portugese = 21,
        Slovak = 22,
        Spanish = 23,
        Swedish = 25,
        Turkish = 26,
        Finnish = 27,
        French = 28,
        German = 29,
        Italian = 30,
        Russian = 31
    }

    public enum NativeRejectionType : byte
    {
        Banned = 0,
        MaxClients = 1, ClientFlood = 1,
        TooSoon = 2, LoginFlood = 2,
        NameExists = 3, InUse = 3,
        Costume = 4, Filter = 4
    }

    /// <summary>
    /// The Ares type of a shared file.
    /// </summary>
    public enum MimeMessage : byte
    {
        Other = 0,
        Audio = 1,
        Software = 3,
        Video = 5,
        Document = 6,
        Image = 7
    }

    public enum CaptchaState : byte
    {
        RenderSent = 0,
        Captched = 1,
        IncorrectCaptcha = 2,
        AnswerFailed = 3
    }

    /// <summary>
    /// Message ids of the Ares chat protocol and of the room link. Link packets that carry a chat
    /// packet's body use that packet's id, so the names on one value mean the same message.
    /// </summary>
    public enum ProtoMessage : byte
    {
        Login = 2,
        LoginAck = 3,
        UpdateStatus = 4,
        Redirect = 6,
        Avatar = 9, RECEIVE_AVATAR = 9,
        Public = 10, PublicMessageIn = 10, RECEIVE_PUBLIC = 10,
        Emote = 11, EmoteMessageIn = 11, RECEIVE_EMOTE = 11,
        PersonalMessage = 13, RECEIVE_PERSONALMSG = 13,
        FastPing = 14,
        Join = 20, RECEIVE_JOIN = 20,
        Part = 22, RECEIVE_PART = 22,
        Private = 25, RECEIVE_PM = 25,
        IsIgnoringYou = 26,
        OfflineUser = 27,
        Userlist = 30, RECEIVE_LIST = 30,
        Topic = 31,
        TopicFirst = 32,
        UserlistEnd = 35,
        OpChange = 37,
        NoSuch = 44,
        IgnoreList = 45,
        UpdateUser = 46, RECEIVE_UPDATE = 46,
        AddShare = 50,
        RemShare = 51,
        Browse = 52,
        CLIENT_ENDOFBROWSE = 53,
        BrowseError = 54,
        CLIENT_BROWSEITEM = 55,
        CLIENT_BROWSE = 56,
        CommandOut = 74, Command = 74,
        SecureLogin = 82,
        ClientCompressed = 102,
        SEND_URL = 107, Url = 107,

        // The room link.
        LinkRequest = 110,
        LinkRequest_Ack = 111, ADMIN_ACK = 111,
        LinkError = 112, RECEIVE_ERROR = 112,
        LinkPong = 113, TIMESTAMP = 113,
        LinkBroadcast = 115, LINK_PPMSG = 115,
        AdminMsg = 116, ADMIN_MESSAGE = 116,
        AdminCommand = 117, ADMIN_COMMAND = 117,
        ServerCommand = 118, SERVER_COMMAND = 118,
        BrowseRequest = 119, LINK_BROWSEREQUEST = 119,
        SendText = 120, PROTOMSG_TEXTRECEIVED = 120,
        SendEmote = 121, PROTOMSG_EMOTERECEIVED = 121,
        ForcePM = 122, SERVER_COMMAND_FORCE_PM = 122,
        SetCustomTags = 123, LINK_CUSTOM_TAGS = 123,
        SendCustomNameText = 124, LINK_CUSTOM_NAME = 124,
        SendMuzzleUpdate = 125, RECEIVE_MUZZLE = 125,
        LINK_DISCONNECT = 126,
        RECEIVE_COUNT = 127,
        CustomData = 200,
        CustomDataAll = 201,
        CustomFont = 204,
        LinkRelay = 250, LINK_RELAYTOUSER = 250
    }
}
