/*
 * Exposes one chat user to server-side JavaScript as a Jurassic object, wrapping an IUser held in
 * parent and tied to the script named at construction. Almost every property reads from or writes
 * to parent directly. Setters range-check or map values before writing, and read-only fields have
 * empty setters so script assignments are ignored. The JS methods forward to parent after checking
 * the type of their arguments. NextUser walks the owning script's user lists, so it relies on
 * ScriptManager.Scripts holding an entry whose ScriptName matches.
 */
using System;
using System.Linq;
using System.Text;

using Jurassic;
using Jurassic.Library;
using ICallisto;

namespace callisto.Scripting.Objects
{
    class User : ObjectInstance
    {
        /// <summary>
        /// The wrapped user. Every property and method reads or writes through this reference.
        /// </summary>
        internal IUser parent;
        /// <summary>
        /// Name of the owning script. NextUser uses it to find that script's user lists, and
        /// Ignores passes it on to IgnoreCollection.
        /// </summary>
        string scriptName;
        string ScriptName
        {
            get { return scriptName; }
            set { scriptName = value; }
        }
        /// <summary>
        /// Cache for the hashed guid. The constructor clears it, and the guid getter fills it on
        /// first read.
        /// </summary>
        string guidValue;
        string guid
        {
            get { return guidValue; }
            set { guidValue = value; }
        }

        public User(ObjectInstance prototype, IUser user, string script) : base(prototype)
        {
            // PopulateFunctions has to run first so that this["nextUser"] and the other lookups
            // below find the generated function objects.
            this.PopulateFunctions();

            parent = user;
            ScriptName = script;
            guid = null;

            // Each JS method is redefined with Sealed attributes, so scripts cannot overwrite or
            // delete it on this instance. The trailing true asks for an error if the redefinition
            // fails.
            this.DefineProperty("nextUser", new PropertyDescriptor(this["nextUser"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("ban", new PropertyDescriptor(this["ban"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("disconnect", new PropertyDescriptor(this["disconnect"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("nudge", new PropertyDescriptor(this["nudge"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("redirect", new PropertyDescriptor(this["redirect"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("restoreAvatar", new PropertyDescriptor(this["restoreAvatar"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("sendEmote", new PropertyDescriptor(this["sendEmote"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("sendText", new PropertyDescriptor(this["sendText"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("setTopic", new PropertyDescriptor(this["setTopic"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("setUrl", new PropertyDescriptor(this["setUrl"],
                PropertyAttributes.Sealed), true);
            this.DefineProperty("scribble", new PropertyDescriptor(this["scribble"],
                PropertyAttributes.Sealed), true);
        }

        [JSProperty(Name = "age")]
        public int Age
        {
            get { return parent.Age; }
            set
            {
                // Out-of-range values are dropped silently: 120 or -1 leaves the age unchanged,
                // while 25 is stored as byte 25.
                if (value < 0 || value > 99) return;
                parent.Age = (byte)value;
            }
        }

        [JSProperty(Name = "avatar")]
        public AvatarImage Avatar
        {
            get
            {
                // Builds a fresh AvatarImage on every read, so changes to the returned object's
                // Data do not reach parent until it is assigned back.
                var img = new AvatarImage(this.Engine.Object.InstancePrototype);
                img.Data = parent.Avatar;
                return img;
            }
            set
            {
                // Assigning null from script clears the avatar.
                if (value != null) parent.Avatar = value.Data;
                else parent.Avatar = null;
            }
        }

        [JSProperty(Name = "browsable")]
        public bool Browsable
        {
            get { return parent.Browsable; }
            // This setter is empty and several others below are too, so those properties are
            // read-only from script and assignments are ignored.
            set
            {
            }
        }

        [JSProperty(Name = "cloaked")]
        public bool Cloaked
        {
            get { return parent.Cloaked; }
            set { parent.Cloaked = value; }
        }

        [JSProperty(Name = "country")]
        public string Country
        {
            // The raw country code is turned into display text with Helpers.CountryCodeToString.
            get { return Helpers.CountryCodeToString(parent.Country); }
            set
            {
            }
        }

        [JSProperty(Name = "customName")]
        public string CustomName
        {
            get { return parent.CustomName; }
            set { parent.CustomName = value; }
        }

        [JSProperty(Name = "externalIp")]
        public string ExternalIp
        {
            get { return parent.ExternalIP.ToString(); }
            set
            {
            }
        }

        [JSProperty(Name = "dns")]
        public string DNS
        {
            // DNS text comes from DNSManager, keyed by the external IP. dnsReceived reports
            // whether that lookup has finished.
            get { return DNSManager.GetDns(parent.ExternalIP); }
            set
            {
            }
        }

        [JSProperty(Name = "dnsReceived")]
        public bool DNSReceived
        {
            get { return DNSManager.DnsResolved(parent.ExternalIP); }
            set
            {
            }
        }

        [JSProperty(Name = "fastPing")]
        public bool FastPing
        {
            get { return parent.FastPing; }
            set
            {
            }
        }

        [JSProperty(Name = "fileCount")]
        public int FileCount
        {
            get { return parent.FileCount; }
            set
            {
            }
        }

        [JSProperty(Name = "gender")]
        public string Gender
        {
            get
            {
                // Maps the numeric sex code to text: 1 is "Male", 2 is "Female", and any other
                // value is "Unknown".
                switch (parent.Sex)
                {
                    case 1:
                        return "Male";
                    case 2:
                        return "Female";
                    default:
                        return "Unknown";
                }
            }
            set
            {
                // The match ignores case, so "female" becomes 2. Any other string, such as
                // "other", stores 0, which then reads back as "Unknown".
                switch (value.ToUpper())
                {
                    case "MALE":
                        parent.Sex = 1;
                        break;
                    case "FEMALE":
                        parent.Sex = 2;
                        break;
                    default:
                        parent.Sex = 0;
                        break;
                }
            }
        }

        [JSProperty(Name = "guid")]
        public string Guid
        {
            get
            {
                // On first access the stored Base64 guid is decoded, hashed with SHA-1 and
                // re-encoded. The 20-byte digest gives a 28-character Base64 string, which is
                // cached for later reads. Scripts therefore see a hash rather than the raw guid.
                if (guid == null)
                {
                    var bGuid = Convert.FromBase64String(parent.Guid);
                    bGuid = System.Security.Cryptography.SHA1.Create().ComputeHash(bGuid);
                    guid = Convert.ToBase64String(bGuid);
                }
                return guid;
            }
            set
            {
            }
        }

        [JSProperty(Name = "id")]
        public int Id
        {
            get { return parent.Id; }
            set
            {
            }
        }

        [JSProperty(Name = "ignores")]
        public IgnoreCollection Ignores
        {
            // Each read returns a new IgnoreCollection over parent.IgnoreList, tagged with this
            // script's name.
            get { return new IgnoreCollection(this.Engine.Object.InstancePrototype, parent.IgnoreList, ScriptName); }
            set
            {
            }
        }

        [JSProperty(Name = "level")]
        public int Level
        {
            get { return (int)parent.Level; }
            set
            {
                // Only 0-3 are accepted, and other values are ignored.
                if (value < 0 || value > 3) return;
                parent.Level = (AdminLevel)value;
            }
        }

        [JSProperty(Name = "linked")]
        public bool Linked
        {
            get { return parent.IsLinked; }
            set
            {
            }
        }

        [JSProperty(Name = "localHost")]
        public bool LocalHost
        {
            get { return parent.IsLocalHost; }
            set
            {
            }
        }

        [JSProperty(Name = "localIp")]
        public string LocalIP
        {
            get { return parent.LocalIP.ToString(); }
            set
            {
            }
        }

        [JSProperty(Name = "muzzled")]
        public bool Muzzled
        {
            get { return parent.Muzzled; }
            set { parent.Muzzled = value; }
        }

        [JSProperty(Name = "name")]
        public string Name
        {
            get { return parent.Name; }
            set { parent.Name = value; }
        }

        [JSProperty(Name = "orgName")]
        public string OrgName
        {
            get { return parent.OrgName; }
            set
            {
            }
        }

        [JSProperty(Name = "personalMessage")]
        public string PersonalMessage
        {
            get { return parent.PersonalMessage; }
            set { parent.PersonalMessage = value; }
        }

        [JSProperty(Name = "port")]
        public int Port
        {
            get { return parent.Port; }
            set
            {
            }
        }

        [JSProperty(Name = "region")]
        public string Region
        {
            get { return parent.Region; }
            set
            {
            }
        }

        [JSProperty(Name = "version")]
        public string Version
        {
            get { return parent.Version; }
            set
            {
            }
        }

        [JSProperty(Name = "vroom")]
        public int Vroom
        {
            get { return parent.Vroom; }
            set
            {
                // Only values that fit in a ushort are accepted. 70000 or -5 is ignored.
                if (value < 0 || value > 65535) return;
                parent.Vroom = (ushort)value;
            }
        }

        [JSFunction(Name = "nextUser")]
        public User NextUser()
        {
            // Finds the script that owns this wrapper. If no script matches, the result is null.
            var sc = ScriptManager.Scripts.Find(x => x.ScriptName == ScriptName);
            if (sc != null)
            {
                if (parent.IsLinked)
                {
                    // Linked users are matched by name and the next entry in list order is
                    // returned. If the name is not found or is the last entry, the result is null.
                    var i = sc.linked_users.FindIndex(x => x.Name == Name);
                    if (i > -1) if ((i + 1) < sc.linked_users.Count) return sc.linked_users[i + 1];
                }
                else
                {
                    // Local users are ordered by Id, and the first one with a higher Id is
                    // returned. With Ids 3, 5 and 9, calling this from 5 gives 9, and calling it
                    // from 9 gives null.
                    var users = sc.local_users.Where(x => x.Id > Id).OrderBy(x => x.Id);
                    if (users.Count() > 0) return users.ElementAt(0);
                }
            }
            return null;
        }

        [JSFunction(Name = "ban")]
        public void Ban()
        {
            parent.Ban();
        }

        [JSFunction(Name = "disconnect")]
        public void Disconnect()
        {
            parent.Disconnect();
        }

        [JSFunction(Name = "nudge")]
        public void Nudge()
        {
            // The nudge is sent only when the version string contains this marker, so other
            // clients are skipped.
            if (Version.Contains("cb0t"))
            {
                // The payload is the UTF-8 literal passed through HashlinkHelpers.e67 with the
                // fixed argument, then Base64-encoded and converted to bytes with the platform
                // default encoding before being sent as custom client data.
                byte[] bData = System.Text.Encoding.UTF8.GetBytes("0Callisto");
                bData = HashlinkHelpers.e67(bData, 1488);
                string result = System.Convert.ToBase64String(bData);
    			bData = System.Text.Encoding.Default.GetBytes(result);

                parent.SendCustomClientData("cb0t_nudge", "Callisto", bData);
            }
        }

        [JSFunction(Name = "redirect")]
        public void Redirect(object a)
        {
            // Only a JS string or a ConcatenatedString (Jurassic's form for concatenated strings)
            // is forwarded. Numbers, objects and undefined are ignored.
            if (a is string || a is ConcatenatedString) parent.Redirect(a.ToString());
        }

        [JSFunction(Name = "restoreAvatar")]
        public void RestoreAvatar()
        {
            parent.RestoreAvatar();
        }

        [JSFunction(Name = "sendEmote")]
        public void SendEmote(object a)
        {
            // Undefined and null are ignored. Any other value, such as a number, is sent as its
            // ToString text.
            if (!(a is Undefined) && a != null) parent.SendEmote(a.ToString());
        }

        [JSFunction(Name = "sendText")]
        public void SendText(object a)
        {
            if (!(a is Undefined) && a != null) parent.SendText(a.ToString());
        }

        [JSFunction(Name = "setTopic")]
        public void SetTopic(object a)
        {
            // Any defined argument is converted with ToString. Calling with no argument falls
            // through to the else branch and restores the configured server topic.
            if (!(a is Undefined)) parent.SetTopic(a.ToString());
            else if (a != null) parent.SetTopic(Settings.ServerTopic);
        }

        [JSFunction(Name = "setUrl")]
        public void SetUrl(object a, object b)
        {
            // With both arguments missing, the URL is cleared to empty strings. With both present
            // and non-null, they are applied. If only one is given, nothing happens.
            if (a is Undefined && b is Undefined) parent.UpdateURL(String.Empty, String.Empty);
            else if (!(a is Undefined) && !(b is Undefined)) if (a != null && b != null)
            parent.UpdateURL(a.ToString(), b.ToString());
        }

        [JSFunction(Name = "scribble")]
        public void Scribble(object a)
        {
            // Scribbles go only to clients whose version contains the marker, and only for a
            // ScribbleResult argument. Anything else is ignored.
            if (!Version.Contains("cb0t")) return;
            if (a is ScribbleResult)
            {
                var s = (ScribbleResult)a;
                s.SendScribble(parent);
            }
        }

        public override string ToString()
        {
            return "[object User]";
        }
    }
}
