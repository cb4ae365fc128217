namespace callisto.Scripting.Statics
{
    using Jurassic;
    using Jurassic.Library;
    using System.Runtime.CompilerServices;
    internal class Linker : ObjectInstance
    {
        public Linker(ScriptEngine engine) : base(engine)
        {
            base.PopulateFunctions();
            // The true argument makes DefineProperty throw if the redefinition fails.
            this.DefineProperty("connect", new PropertyDescriptor(base["connect"], PropertyAttributes.Sealed), true);
            this.DefineProperty("disconnect", new PropertyDescriptor(base["disconnect"], PropertyAttributes.Sealed), true);
        }

        /// <summary>
        /// Reflects the Settings value and ignores the current link state.
        /// </summary>
        [JSPropertyAttribute(Name="canLink")]
        public static bool CanLink
        {
            get
            {
                return Settings.RoomLinking;
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="linkedAdmins")]
        public static bool CanLinkAdmins
        {
            get
            {
                return Settings.AdminLinking;
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="externalIp")]
        public static string ExternalIP
        {
            get
            {
                // Any link detail is read from CallistoServer.Linker only while IsLinked is true.
                return (IsLinked ? CallistoServer.Linker.ExternalIP.ToString() : "0.0.0.0");
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="hashlink")]
        public static string Hashlink
        {
            get
            {
                return (IsLinked ? CallistoServer.Linker.Hashlink : string.Empty);
            }
            set
            {
            }
        }

        /// <summary>
        /// Reports the linker's IsLinking flag, which gates every link-detail property above.
        /// </summary>
        [JSPropertyAttribute(Name="isLinked")]
        public static bool IsLinked
        {
            get
            {
                return CallistoServer.Linker.IsLinking;
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="name")]
        public static string Name
        {
            get
            {
                return (IsLinked ? CallistoServer.Linker.Name : string.Empty);
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="port")]
        public static int Port
        {
            get
            {
                return (IsLinked ? CallistoServer.Linker.Port : 0);
            }
            set
            {
            }
        }

        [JSPropertyAttribute(Name="userCount")]
        public static int UserCount
        {
            get
            {
                return (IsLinked ? CallistoServer.Linker.UserCount : 0);
            }
            set
            {
            }
        }

        /// <summary>
        /// Accepts only plain strings or Jurassic ConcatenatedString values. Other types, and empty
        /// strings, are ignored without error.
        /// </summary>
        [JSFunctionAttribute(Name="connect")]
        public static void Connect(object a)
        {
            if ((a is string) || (a is ConcatenatedString))
            {
                string str = a.ToString();
                if (!string.IsNullOrEmpty(str))
                {
                    // The current Unix time is passed along with the target string.
                    CallistoServer.Linker.Connect(str, Helpers.UnixTime);
                }
            }
        }

        /// <summary>
        /// Does nothing if the linker is neither linking nor active.
        /// </summary>
        [JSFunctionAttribute(Name="disconnect")]
        public static void Disconnect()
        {
            // A linked session goes through PartAndDisconnect, while one that is only active uses
            // the plain Disconnect.
            if (CallistoServer.Linker.IsLinking)
            {
                CallistoServer.Linker.PartAndDisconnect();
            }
            else if (CallistoServer.Linker.IsActive)
            {
                CallistoServer.Linker.Disconnect();
            }
        }
    }
}
