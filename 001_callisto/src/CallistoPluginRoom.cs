/*
 * Gives plugins access to the chat server's room settings through IRoom by reading and writing the
 * static Settings values, with no state of its own. Font, CustomName and Topic can also be set,
 * but only the Font setter saves the change and sends it to connected users. Both UpdateURL
 * overloads replace Settings.Url with a two-entry array.
 */
using ICallisto;
using System;
using System.Drawing;

using System.Net;

namespace callisto
{
    class CallistoPluginRoom:IRoom
    {
		public IAresFont Font
		{
			get
			{
				return Settings.font;
			}
			set
			{
				// A new AresFont is built from the incoming size and name, so Settings keeps its
				// own object rather than the caller's.
				Settings.font=new AresFont(value.Size, value.Name);
				Settings.Save();
				// While the server is stopped, the new font is saved but not broadcast.
				if(Settings.ServerRunning)UserPool.BroadcastToAll(ChatPacketHelpers.CustomFont(Settings.font));
			}
		}
		public bool CustomName
		{
			get
			{
				return Settings.CAN_CUSTOM_NAME;
			}
			set
			{
				Settings.CAN_CUSTOM_NAME=value;
			}
		}
		public Language Language
		{
			get
			{
				return (Language)Helpers.ComboBoxLanguageToAresLanguage(Settings.ServerLanguage);
			}
		}
        public bool IsRunning
        {
            get
            {
                return Settings.ServerRunning;
            }
        }
        public uint StartTime
        {
            get
            {
                return Settings.StartTime;
            }
        }
        public string Hashlink
        {
            get
            {
                // The hashlink uses the server IP as both the external and local address and an
                // empty topic, so the current Topic is not encoded.
                return HashlinkHelpers.EncodeHashlink(new ChannelObject() { external_ip = Settings.ServerIP, local_ip = Settings.ServerIP, name = Settings.ServerName, port = (ushort)Settings.ServerPort, topic = String.Empty });
            }
        }
        public ushort Port
        {
            get
            {
                return (ushort)Settings.ServerPort;
            }
        }
        public IPAddress LocalIP
        {
            get
            {
                return Settings.ServerIP;
            }
        }
        public IPAddress ExternalIP
        {
            get
            {
                return Settings.ServerIP;
            }
        }
        public string Topic
        {
            get
            {
                return Settings.ServerTopic;
            }
            set
            {
                Settings.ServerTopic = value;
            }
        }
        public string Name
        {
            get
            {
                return Settings.ServerName;
            }
        }
        public string BotName
        {
            get
            {
                return Settings.BotName;
            }
        }
        public void UpdateURL()
        {
            // Clears both the address and the text.
            Settings.Url = new string[]{string.Empty, string.Empty};
        }
        public void UpdateURL(string address, string text)
        {
            Settings.Url = new string[]{address, text};
        }
    }
}
