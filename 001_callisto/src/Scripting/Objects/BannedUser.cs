/*
 * Exposes one ban entry to scripts as a JavaScript object whose properties read through to the
 * underlying IBan. Only banned writes back; the other setters are empty, so script assignments to
 * them are ignored. nextUser lets a script step from this ban to the next one through BanManager,
 * with a new wrapper for each step.
 */
using System;
using Jurassic.Library;
using System.Security.Cryptography;
using ICallisto;

namespace callisto.Scripting.Objects
{
    class BannedUser: ObjectInstance
    {
        internal IBan parent;

        private String ScriptName { get; set; }

        public BannedUser(ObjectInstance prototype, IBan user, String script) : base(prototype)
        {
            // PopulateFunctions turns the JSFunction-marked methods into properties first, so
            // base["nextUser"] below has a value to redefine.
            this.PopulateFunctions();
            this.parent = user;
            this.ScriptName = script;

            // Null marks the hashed guid as not yet computed. The Guid getter fills it on first
            // read.
            this.guid = null;

            // Redefines nextUser as sealed so scripts cannot replace it on this object. The true
            // argument makes a failed redefinition throw.
            base.DefineProperty("nextUser",
                new PropertyDescriptor(base["nextUser"], PropertyAttributes.Sealed),
                true);
        }

        private String guid { get; set; }

        [JSProperty(Name = "banned")]
        public bool Banned
        {
            get
            {
                return this.parent.Banned;
            }
            set
            {
                // The only setter that writes through, and it changes the ban itself.
                this.parent.Banned = value;
            }
        }

        [JSProperty(Name = "externalIp")]
        public string ExternalIP
        {
            get { return parent.ExternalIP.ToString(); }
            set { }
        }

        [JSProperty(Name = "localIp")]
        public string LocalIP
        {
            get { return parent.LocalIP.ToString(); }
            set { }
        }

        [JSProperty(Name = "name")]
        public string Name
        {
            get { return parent.Name; }
            set { }
        }

        [JSProperty(Name = "version")]
        public string Version
        {
            get { return parent.Version; }
            set { }
        }

        [JSProperty(Name = "port")]
        public int Port
        {
            get { return parent.Port; }
            set { }
        }

        [JSProperty(Name = "guid")]
        public string Guid
        {
            // Scripts see a digest, not the stored value. The guid is Base64-decoded, hashed with
            // SHA-1 into 20 bytes, re-encoded as a 28-character Base64 string and cached. A
            // parent.Guid that is not valid Base64 makes FormatException reach the caller.
            get
            {
                if (guid == null)
                {
                    byte[] data = System.Convert.FromBase64String(parent.Guid);
                    data = SHA1.Create().ComputeHash(data);
                    guid = Convert.ToBase64String(data);
                }
                return guid;
            }
            set { }
        }

        [JSFunction(Name = "nextUser")]
        public BannedUser NextUser()
        {
            // Each call wraps the next ban in a new BannedUser. Null means BanManager has none
            // after this one.
            IBan check = BanManager.GetNextBanned(this.parent);
            if (check != null)
                return new BannedUser(this.Engine.Object.InstancePrototype, check, ScriptName);

            return null;
        }

        public override string ToString()
        {
            return "[object BannedUser]";
        }
    }
}
