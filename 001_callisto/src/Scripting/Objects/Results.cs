using Jurassic;
using Jurassic.Library;
using ICallisto;

namespace callisto.Scripting.Objects
{
    public class AvatarImage : ObjectInstance, ISyncListItem
    {
        public byte[] Data;
        public UserDefinedFunction Callback;
        public string Arg;
        public string ScriptName { get; set; }

        public AvatarImage(ObjectInstance prototype) : base(prototype) { }
    }

    class ScribbleResult : ObjectInstance, ISyncListItem
    {
        public byte[] Data;
        public UserDefinedFunction Callback;
        public string ScriptName { get; set; }

        public ScribbleResult(ObjectInstance prototype) : base(prototype) { }

        public void SendScribble(IUser target) { }
    }

    class HttpRequestResult : ObjectInstance, ISyncListItem
    {
        public string Data;
        public UserDefinedFunction Callback;
        public string ScriptName { get; set; }

        public HttpRequestResult(ObjectInstance prototype) : base(prototype) { }
    }

    public class HttpRequestInstance : ObjectInstance
    {
        public HttpRequestInstance(ObjectInstance prototype) : base(prototype) { }
    }

    public class HashlinkResult : ObjectInstance
    {
        internal HashlinkResult(ObjectInstance prototype, ChannelObject channel) : base(prototype) { }
    }

    class PM : ObjectInstance
    {
        public PM(ObjectInstance prototype, PMObject pm) : base(prototype) { }
    }

    class LinkedRoom : ObjectInstance
    {
        public LinkedRoom(ObjectInstance prototype, ILink link) : base(prototype) { }
    }

    class Scribble : ClrFunction
    {
        public Scribble(ScriptEngine engine) : base(engine.Function.InstancePrototype, "Scribble", engine.Object.InstancePrototype) { }
    }

    class XmlParser : ClrFunction
    {
        public XmlParser(ScriptEngine engine) : base(engine.Function.InstancePrototype, "XmlParser", engine.Object.InstancePrototype) { }
    }

    class Sql : ClrFunction
    {
        public Sql(ScriptEngine engine) : base(engine.Function.InstancePrototype, "Sql", engine.Object.InstancePrototype) { }
    }
}
