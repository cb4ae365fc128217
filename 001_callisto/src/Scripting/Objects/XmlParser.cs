using System.Collections.Generic;
using System.Xml;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// JavaScript constructor exposed as XmlParser: load(text) reads a document, for example a
    /// page from HttpRequest, and select(xpath) gives the texts of the matching nodes.
    /// </summary>
    class XmlParser : ClrFunction
    {
        public XmlParser(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "XmlParser", new XmlParserInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public XmlParserInstance Construct()
        {
            return new XmlParserInstance(this.InstancePrototype);
        }
    }

    public class XmlParserInstance : ObjectInstance
    {
        private XmlDocument doc = null;

        public XmlParserInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();
        }

        /// <summary>
        /// False when the text is not XML; the previous document is dropped either way.
        /// </summary>
        [JSFunction(Name = "load")]
        public bool Load(object a)
        {
            this.doc = null;

            if (a is Undefined || a == null)
                return false;

            try
            {
                XmlDocument d = new XmlDocument();
                d.LoadXml(a.ToString());
                this.doc = d;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An empty array when nothing is loaded, nothing matches or the path is not valid.
        /// </summary>
        [JSFunction(Name = "select")]
        public ArrayInstance Select(object a)
        {
            List<object> texts = new List<object>();

            if (this.doc != null && !(a is Undefined) && a != null)
                try
                {
                    foreach (XmlNode node in this.doc.SelectNodes(a.ToString()))
                        texts.Add(node.InnerText);
                }
                catch { }

            return this.Engine.Array.New(texts.ToArray());
        }
    }
}
