/*
 * Gives scripts a static Hashlink object with encode and decode functions. Encode reads ip, port
 * and name from a script object, builds a ChannelObject and returns HashlinkHelpers' text. Decode
 * turns a hashlink string back into a HashlinkResult object. Wrong input types, parse errors or
 * null results make either function return null.
 */
using System;
using System.Net;
using Jurassic;
using Jurassic.Library;
using callisto.Scripting.Objects;

namespace callisto.Scripting.Statics
{
    internal class Hashlink : ObjectInstance
    {
        public Hashlink(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();

            // Hide these properties (don't want to show the off-putting hex value)
            this.DefineProperty("encode", new PropertyDescriptor(this["encode"], PropertyAttributes.Sealed), true);

            // Hide these properties (don't want to show the off-putting hex value)
            this.DefineProperty("decode", new PropertyDescriptor(this["decode"], PropertyAttributes.Sealed), true);
        }

        [JSFunction(Name = "encode")]
        public static string Encode(object a)
        {
            if (a is ObjectInstance)
            {
                try
                {
                    ObjectInstance room = (a as ObjectInstance);
                    // The single ip value fills both the external and the local address, and the
                    // topic is left empty; a bad ip or port throws and is caught, so null is
                    // returned.
                    ChannelObject channel = new ChannelObject()
                    {
                        ExternalIP = IPAddress.Parse(room.GetPropertyValue("ip").ToString()),
                        LocalIP = IPAddress.Parse(room.GetPropertyValue("ip").ToString()),
                        Port = ushort.Parse(room.GetPropertyValue("port").ToString()),
                        Name = room.GetPropertyValue("name").ToString(),
                        Topic = string.Empty,
                    };

                    string result = HashlinkHelpers.EncodeHashlink(channel);
                    if (result != null)
                        return result;
                }
                catch
                {
                }
            }

            return null;
        }
        [JSFunction(Name = "decode", Flags = JSFunctionFlags.HasEngineParameter)]
        public static HashlinkResult Decode(ScriptEngine eng, object a)
        {
            // Only plain or concatenated script strings are decoded; anything else returns null.
            if (a is string || a is ConcatenatedString)
            {
                try
                {
                    // A null channel or any exception from decoding falls through to return null.
                    ChannelObject channel = HashlinkHelpers.DecodeHashlink(a.ToString());
                    if (channel != null)
                        return new HashlinkResult(eng.Object.InstancePrototype, channel);
                }
                catch
                {
                }
            }

            return null;
        }
    }
}
