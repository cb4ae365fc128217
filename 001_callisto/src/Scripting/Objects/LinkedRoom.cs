/*
 * Wraps an ILink as a script object whose properties read the link afresh on every access, so a
 * script sees current values such as the user count rather than a copy taken when the object was
 * made.
 */
using Jurassic.Library;
using ICallisto;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// The room link handed to the link events; read only.
    /// </summary>
    class LinkedRoom : ObjectInstance
    {
        private ILink link;

        public LinkedRoom(ObjectInstance prototype, ILink link) : base(prototype)
        {
            this.PopulateFunctions();
            this.link = link;
        }

        [JSProperty(Name = "name")]
        public string Name
        {
            get { return this.link.Name; }
            // The empty setter makes an assignment from a script do nothing instead of failing,
            // and every property here follows this pattern.
            set { }
        }

        [JSProperty(Name = "hashlink")]
        public string Hashlink
        {
            get { return this.link.Hashlink; }
            set { }
        }

        [JSProperty(Name = "externalIp")]
        public string ExternalIp
        {
            // The address goes to scripts as text.
            get { return this.link.ExternalIP.ToString(); }
            set { }
        }

        [JSProperty(Name = "port")]
        public int Port
        {
            get { return this.link.Port; }
            set { }
        }

        [JSProperty(Name = "userCount")]
        public int UserCount
        {
            get { return this.link.UserCount; }
            set { }
        }

        public override string ToString()
        {
            return "[object LinkedRoom]";
        }
    }
}
