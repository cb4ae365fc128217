using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// 48×48 JPEG avatar data for scripts: what Avatar.load and Avatar.download give and what
    /// user.avatar reads and takes. A download hands it to oncomplete as this, with its arg.
    /// </summary>
    public class AvatarImage : ObjectInstance, ISyncListItem
    {
        public byte[] Data;
        public UserDefinedFunction Callback;
        public string Arg;
        public string ScriptName { get; set; }

        public AvatarImage(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();
        }

        [JSProperty(Name = "arg")]
        public string JSArg
        {
            get { return this.Arg; }
            set { }
        }

        public override string ToString()
        {
            return "[object AvatarImage]";
        }
    }
}
