using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using Jurassic;
using Jurassic.Library;
using ICallisto;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// JavaScript constructor exposed as Scribble: an image from src, fetched by download(arg), that
    /// user.scribble(result) shows to a client.
    /// </summary>
    class Scribble : ClrFunction
    {
        public Scribble(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "Scribble", new ScribbleInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public ScribbleInstance Construct()
        {
            return new ScribbleInstance(this.InstancePrototype);
        }
    }

    public class ScribbleInstance : ObjectInstance
    {
        /// <summary>
        /// Wider pictures are scaled down to this width.
        /// </summary>
        private const int max_width = 320;

        private bool busy = false;

        public ScribbleInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();

            this.DefineProperty("download", new PropertyDescriptor(this["download"], PropertyAttributes.Sealed), true);
        }

        [JSProperty(Name = "src")]
        public string Source { get; set; }

        [JSProperty(Name = "oncomplete")]
        public UserDefinedFunction Callback { get; set; }

        /// <summary>
        /// Fetches and shrinks the picture on a worker thread. oncomplete gets the ScribbleResult
        /// as this; its Data stays null when the download or the picture fails.
        /// </summary>
        [JSFunction(Name = "download")]
        public bool Download(object a)
        {
            if (this.busy)
                return false;

            this.busy = true;

            ScribbleResult result = new ScribbleResult(this.Engine.Object.InstancePrototype)
            {
                Callback = this.Callback,
                ScriptName = this.Engine.ScriptName,
                Arg = (a is Undefined || a == null) ? string.Empty : a.ToString()
            };
            string src = this.Source;

            new Thread(new ThreadStart(() =>
            {
                try
                {
                    using (WebResponse response = WebRequest.Create(src).GetResponse())
                    using (MemoryStream raw = new MemoryStream())
                    {
                        response.GetResponseStream().CopyTo(raw);
                        raw.Position = 0;

                        using (Bitmap picture = new Bitmap(raw))
                        {
                            int width = picture.Width > max_width ? max_width : picture.Width;
                            int height = picture.Height * width / picture.Width;

                            using (Bitmap scaled = new Bitmap(picture, width, height))
                            using (MemoryStream ms = new MemoryStream())
                            {
                                scaled.Save(ms, ImageFormat.Jpeg);
                                result.Data = Zip.Compress(ms.ToArray());
                            }
                        }
                    }
                }
                catch { }

                SyncList.AddItem(result);
                this.busy = false;
            })).Start();

            return true;
        }
    }

    /// <summary>
    /// A downloaded scribble, JPEG data compressed with zlib.
    /// </summary>
    class ScribbleResult : ObjectInstance, ISyncListItem
    {
        public byte[] Data;
        public UserDefinedFunction Callback;
        public string Arg;
        public string ScriptName { get; set; }

        public ScribbleResult(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();
        }

        [JSProperty(Name = "arg")]
        public string JSArg
        {
            get { return this.Arg; }
            set { }
        }

        /// <summary>
        /// Sent as custom client data, which only clients that draw scribbles read.
        /// </summary>
        public void SendScribble(IUser target)
        {
            if (this.Data != null)
                target.SendCustomClientData("cb0t_scribble", Settings.BotName, this.Data);
        }
    }
}
