/*
 * Backs the Registry script functions with one XML file per script, found from the engine's
 * ScriptName. Every call opens the file afresh through Open and looks the key up with Find. The
 * writing calls rewrite the whole document through Save, so nothing is cached between calls and
 * the latest save wins.
 */
using System.IO;
using System.Xml.Linq;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Statics
{
    /// <summary>
    /// The Registry global: text values by key that outlive the script, kept apart per script in
    /// Scripts\&lt;script&gt;\registry.xml as &lt;registry&gt;&lt;item key="..."&gt;value&lt;/item&gt;...
    /// </summary>
    internal class Reg : ObjectInstance
    {
        public Reg(ScriptEngine engine) : base(engine)
        {
            this.PopulateFunctions();

            this.DefineProperty("getValue", new PropertyDescriptor(this["getValue"], PropertyAttributes.Sealed), true);
            this.DefineProperty("setValue", new PropertyDescriptor(this["setValue"], PropertyAttributes.Sealed), true);
            this.DefineProperty("exists", new PropertyDescriptor(this["exists"], PropertyAttributes.Sealed), true);
            this.DefineProperty("deleteValue", new PropertyDescriptor(this["deleteValue"], PropertyAttributes.Sealed), true);
        }

        [JSFunction(Name = "getValue", Flags = JSFunctionFlags.HasEngineParameter)]
        public static string GetValue(ScriptEngine eng, object key)
        {
            // A missing key, an undefined or null key, and an unreadable file all give null.
            XElement item = Find(Open(eng), key);
            return item == null ? null : item.Value;
        }

        [JSFunction(Name = "setValue", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool SetValue(ScriptEngine eng, object key, object value)
        {
            if (key is Undefined || key == null || value is Undefined || value == null)
                return false;

            XDocument doc = Open(eng);
            // Read-modify-write: the document loaded here is the one saved below, so the file's
            // other items are written back unchanged.
            XElement item = Find(doc, key);

            if (item == null)
            {
                // Keys are stored by ToString, so the number 1 and the string "1" name the same
                // item.
                item = new XElement("item", new XAttribute("key", key.ToString()));
                doc.Root.Add(item);
            }

            item.Value = value.ToString();
            return Save(eng, doc);
        }

        [JSFunction(Name = "exists", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool Exists(ScriptEngine eng, object key)
        {
            return Find(Open(eng), key) != null;
        }

        [JSFunction(Name = "deleteValue", Flags = JSFunctionFlags.HasEngineParameter)]
        public static bool DeleteValue(ScriptEngine eng, object key)
        {
            XDocument doc = Open(eng);
            // Only the first item with this key is removed.
            XElement item = Find(doc, key);

            if (item == null)
                return false;

            item.Remove();
            return Save(eng, doc);
        }

        private static string FileName(ScriptEngine eng)
        {
            return Settings.Path + "Scripts\\" + eng.ScriptName + "\\registry.xml";
        }

        /// <summary>
        /// A missing or broken file reads as an empty registry.
        /// </summary>
        private static XDocument Open(ScriptEngine eng)
        {
            try
            {
                return XDocument.Load(FileName(eng));
            }
            catch
            {
                // The empty root lets Find and SetValue use doc.Root without a null check; the
                // next successful Save then creates the file.
                return new XDocument(new XElement("registry"));
            }
        }

        private static XElement Find(XDocument doc, object key)
        {
            if (key is Undefined || key == null)
                return null;

            // Linear scan in document order: the first item whose key attribute equals the text
            // wins, and items lacking the attribute cast to null and never match.
            foreach (XElement item in doc.Root.Elements("item"))
                if ((string)item.Attribute("key") == key.ToString())
                    return item;

            return null;
        }

        private static bool Save(ScriptEngine eng, XDocument doc)
        {
            try
            {
                // Creates the script's folder first so that a script's first setValue can write
                // the file.
                Directory.CreateDirectory(Settings.Path + "Scripts\\" + eng.ScriptName);
                doc.Save(FileName(eng));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
