using System.IO;
using System.Net;
using System.Threading;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// A script's web request: set src and oncomplete, then download(arg) fetches the page on a
    /// worker thread and oncomplete gets the HttpRequestResult as this.
    /// </summary>
    public class HttpRequestInstance : ObjectInstance
    {
        private bool busy = false;

        public HttpRequestInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();

            this.DefineProperty("download", new PropertyDescriptor(this["download"], PropertyAttributes.Sealed), true);
        }

        [JSProperty(Name = "src")]
        public string Source { get; set; }

        [JSProperty(Name = "oncomplete")]
        public UserDefinedFunction Callback { get; set; }

        /// <summary>
        /// One download at a time per request. The result is queued even on failure, with an
        /// empty page, and delivered by the one-second tick.
        /// </summary>
        [JSFunction(Name = "download")]
        public bool Download(object a)
        {
            if (this.busy)
                return false;

            this.busy = true;

            HttpRequestResult result = new HttpRequestResult(this.Engine.Object.InstancePrototype)
            {
                Callback = this.Callback,
                Data = string.Empty,
                ScriptName = this.Engine.ScriptName,
                Arg = (a is Undefined || a == null) ? string.Empty : a.ToString()
            };
            string src = this.Source;

            new Thread(new ThreadStart(() =>
            {
                try
                {
                    using (WebResponse response = WebRequest.Create(src).GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        result.Data = reader.ReadToEnd();
                }
                catch { }

                SyncList.AddItem(result);
                this.busy = false;
            })).Start();

            return true;
        }
    }

    /// <summary>
    /// A finished download: this.page is the text, this.arg what download was given.
    /// </summary>
    class HttpRequestResult : ObjectInstance, ISyncListItem
    {
        public string Data;
        public UserDefinedFunction Callback;
        public string Arg;
        public string ScriptName { get; set; }

        public HttpRequestResult(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();
        }

        [JSProperty(Name = "page")]
        public string Page
        {
            get { return this.Data; }
            set { }
        }

        [JSProperty(Name = "arg")]
        public string JSArg
        {
            get { return this.Arg; }
            set { }
        }
    }
}
