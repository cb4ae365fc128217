/*
 * Gives scripts an Avatar constructor whose instances turn an image into a 48x48 JPEG byte array
 * held in an AvatarImage. download() fetches the image at src on a new thread. Whether or not that
 * works, it then queues an AvatarImage through SyncList.AddItem, carrying oncomplete, the calling
 * script's name and the argument. load() reads a file from the calling script's data folder and
 * returns its AvatarImage at once. The busy flag limits each instance to one download at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jurassic;
using Jurassic.Library;
using System.Drawing;
using System.Net;
using System.IO;
using System.Threading;

namespace callisto.Scripting.Objects
{
    #region Avatar
    /// <summary>
    /// This is the script-visible constructor. Its prototype object is itself an AvatarInstance
    /// built on the plain Object prototype, and each new Avatar() gets an instance chained to that
    /// prototype.
    /// </summary>
    class Avatar : ClrFunction
    {
        public Avatar(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "Avatar", new AvatarInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public AvatarInstance Construct()
        {
            return new AvatarInstance(this.InstancePrototype);
        }
    }
    #endregion
    public class AvatarInstance : ObjectInstance
    {
        string _src;

        [JSProperty(Name = "src")]
        public string Source
        {
            get
            {
                return this._src;
            }
            set
            {
                this._src = value;
            }
        }

        Jurassic.Library.UserDefinedFunction _callback;

        [JSProperty(Name = "oncomplete")]
        public Jurassic.Library.UserDefinedFunction Callback
        {
            get
            {
                return this._callback;
            }
            set
            {
                this._callback = value;
            }
        }

        private bool busy = false;
        /// <summary>
        /// Names passed to load() may contain none of these, so face is accepted while face.png,
        /// sub/face or ../face is refused.
        /// </summary>
        private string[] bad_chars = { ".", "/", "\\", " "};

        public AvatarInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();

            // PopulateFunctions has already defined download and load. Redefining them with Sealed
            // attributes stops script code from replacing them on the instance.
            this.DefineProperty("download", new PropertyDescriptor(this["download"], PropertyAttributes.Sealed), true);
            this.DefineProperty("load", new PropertyDescriptor(this["load"], PropertyAttributes.Sealed), true);
        }

        [JSFunction(Name = "download")]
        public bool Download(object a)
        {
            Thread thrd;
            // Only one download per instance at a time; a second call returns false. busy is set
            // before the worker thread starts and cleared only after the result is queued.
            if (busy) return false;
            busy = true;
            thrd = new Thread(new ThreadStart(() =>
            {
                // The captured argument is read on the worker thread. Undefined or null becomes an
                // empty string, and anything else becomes its ToString text.
                string arg = string.Empty;
                if (!(a is Undefined) && a != null)
                    arg = a.ToString();
                AvatarImage avat = new AvatarImage(this.Engine.Object.InstancePrototype)
                {
                    Callback = Callback,
                    Data = null,
                    ScriptName = Engine.ScriptName,
                    Arg = arg
                };

                // Any failure in fetching, decoding or scaling is swallowed and Data stays null. A
                // failed download therefore still yields a queued AvatarImage, only without image
                // bytes.
                try
                {
                    WebRequest request = WebRequest.Create(Source);
                    WebResponse response = request.GetResponse();
                    List<byte> bytes = new List<byte>();
                    int bytesRead = 0;
                    byte[] buffer = new byte[1024];
                    using (Stream rs = response.GetResponseStream())
                    {

                        // Each read appends only the bytesRead that arrived. For example, a
                        // 2500-byte body read in full chunks arrives as 1024, 1024 and then 452
                        // bytes.
                        while ((bytesRead = rs.Read(buffer, 0, 1024)) > 0)
                            bytes.AddRange(buffer.Take(bytesRead));
                    }
                    response.Close();
                    using (Bitmap temp_avatar = new Bitmap(new MemoryStream(bytes.ToArray())))
                    {
                        using (Bitmap new_avatar = new Bitmap(48, 48))
                        {
                            using (Graphics g = Graphics.FromImage(new_avatar))
                            {
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                // The whole source image is stretched into the 48x48 rectangle, so
                                // its aspect ratio is not kept: a 96x48 image is squeezed to half
                                // its width.
                                g.DrawImage(temp_avatar, new RectangleF(0, 0, 48, 48));
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    new_avatar.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    avat.Data = ms.ToArray();
                                    bytes.Clear();
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
                // Callback is never invoked on this thread. The AvatarImage, successful or not, is
                // passed to SyncList instead.
                SyncList.AddItem(avat);
                busy = false;
            }));
            thrd.Start();
            return true;
        }

        [JSFunction(Name = "load")]
        public AvatarImage Load(object a)
        {
            // load() runs synchronously and always returns an AvatarImage. Data stays null unless
            // the argument is a script string longer than one character, free of bad_chars, that
            // names an existing, decodable image.
            AvatarImage avatar = new AvatarImage(this.Engine.Object.InstancePrototype);
            if (a is string || a is ConcatenatedString)
            {
                string filename = a.ToString();
                if (filename.Length > 1)
                    if (bad_chars.Count(x => filename.Contains(x))==0)
                    {
                        // For example, face in a script named bot resolves to Settings.Path
                        // followed by Scripts\bot\data\face.
                        string src_file = Settings.Path + "Scripts\\" + Engine.ScriptName + "\\data\\" + filename;
                        try
                        {
                            if (File.Exists(src_file))
                            {
                                byte[] src_img = File.ReadAllBytes(src_file);
                                using (Bitmap temp_avatar = new Bitmap(new MemoryStream(src_img)))
                                {
                                    using (Bitmap new_avatar = new Bitmap(48, 48))
                                    {
                                        using (Graphics g = Graphics.FromImage(new_avatar))
                                        {
                                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                            g.DrawImage(temp_avatar, new RectangleF(0, 0, 48, 48));
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                new_avatar.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                avatar.Data = ms.ToArray();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
            }
            return avatar;
        }
    }
}
