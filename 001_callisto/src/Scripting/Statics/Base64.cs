/*
 * Gives scripts encode and decode functions that convert between text and the Base64 of its UTF-8
 * bytes, mapping undefined or null input to null.
 */
using System;
using System.Text;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// Base64 of a text's UTF-8 bytes, and back.
    /// </summary>
    internal class Base64 : ObjectInstance
    {
        public Base64(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();

            this.DefineProperty("encode", new PropertyDescriptor(this["encode"], PropertyAttributes.Sealed), true);
            this.DefineProperty("decode", new PropertyDescriptor(this["decode"], PropertyAttributes.Sealed), true);
        }

        [JSFunction(Name = "encode")]
        public static string Encode(object a)
        {
            if (a is Undefined || a == null)
                return null;

            // For example, "hi" becomes the bytes 0x68 0x69 and then "aGk=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(a.ToString()));
        }

        /// <summary>
        /// Null when the text is not Base64.
        /// </summary>
        [JSFunction(Name = "decode")]
        public static string Decode(object a)
        {
            if (a is Undefined || a == null)
                return null;

            // FromBase64String throws on malformed input, which the catch turns into null; bytes
            // that are not valid UTF-8 decode with replacement characters rather than failing.
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(a.ToString()));
            }
            catch
            {
                return null;
            }
        }
    }
}
