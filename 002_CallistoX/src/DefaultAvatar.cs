/*
 * Manages a room-wide default avatar and a list of users whose avatars are overridden.
 * UpdateDefaultAvatar or LoadDefaultAvatar sets the default, and ClearDefaultAvatar removes it.
 * Check is called repeatedly. On each call it counts how long each user has gone without an
 * avatar, hands out the default after enough calls, and forces the default onto listed users,
 * local and linked. When no default is set, Check instead strips avatars from listed users.
 * CustomData keys record which users received the default, so a later update or clear can re-apply
 * it or restore their own avatars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ICallisto;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace CallistoX
{
    class DefaultAvatar
    {
        /// <summary>
        /// JPEG bytes of the 48x48 default sent to users. Null means no default is set, which
        /// switches Check to removing avatars.
        /// </summary>
        private static byte[] _avatar = null;

        /// <summary>
        /// Guids whose avatars are overridden. The Contains checks keep each guid in the list only
        /// once.
        /// </summary>
        private static List<string> rem_av_items = new List<string>();

        /// <summary>
        /// Registers the guid and applies the current default at once, or null if none is set.
        /// AddRemAvatarFilter only registers the guid and leaves the change to the next Check.
        /// </summary>
        public static void AddRemAvatar(IUser userobj)
        {
            if (!rem_av_items.Contains(userobj.Guid))
                rem_av_items.Add(userobj.Guid);
            userobj.Avatar = _avatar;
        }

        public static void AddRemAvatarFilter(IUser userobj)
        {
            if (!rem_av_items.Contains(userobj.Guid))
                rem_av_items.Add(userobj.Guid);
        }

        /// <summary>
        /// Unregisters the guid and gives the user back their own avatar.
        /// </summary>
        public static void RemRemAvatar(IUser userobj)
        {
            if (rem_av_items.Contains(userobj.Guid))
                rem_av_items.Remove(userobj.Guid);
            userobj.RestoreAvatar();
        }

        public static void Check()
        {
            // With a default set, listed users get it whenever their avatar is missing or differs
            // byte for byte. With none set, listed users have any avatar cleared.
            if (_avatar != null)
            {
                for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                {
                    // check for avatar selection
                    if (userobj.Avatar == null)
                    {
                        // The counter is kept in CustomData under "default_avatar". The "is int"
                        // test skips users whose entry holds some other type.
                        if (!userobj.CustomData.Keys.Contains("default_avatar"))
                            userobj.CustomData["default_avatar"] = 0;
                        if (userobj.CustomData["default_avatar"] is int)
                        {
                            int ticksWithoutAvatar = (int)userobj.CustomData["default_avatar"];
                            // The old value is compared before the increment. On a user's 18th
                            // call without an avatar, the count 17 exceeds 16 and the default is
                            // applied. The "got_default_avatar" flag marks the user for a later
                            // re-apply or restore.
                            if (ticksWithoutAvatar++ > 16)
                            {
                                userobj.Avatar = _avatar;
                                userobj.CustomData["got_default_avatar"] = true;
                            }
                            userobj.CustomData["default_avatar"] = ticksWithoutAvatar;
                        }
                    }
                }

                // check for and re-apply bad avatar
                for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                    if (rem_av_items.Contains(userobj.Guid))
                        if (userobj.Avatar == null || !userobj.Avatar.SequenceEqual(_avatar))
                            userobj.Avatar = _avatar;

                // Linked users, reached from Callisto.FirstLinked, get the same forced avatar, but
                // only while the linker reports a link.
                if (Callisto.Linker.IsLinked)
                    for (IUser userobj = Callisto.FirstLinked; userobj != null; userobj = userobj.NextUser)
                        if (rem_av_items.Contains(userobj.Guid))
                            if (userobj.Avatar == null || !userobj.Avatar.SequenceEqual(_avatar))
                                userobj.Avatar = _avatar;
            }
            else
            {
                // remove bad avatar if removal command is in effect
                for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                    if (rem_av_items.Contains(userobj.Guid))
                        if (userobj.Avatar != null)
                            userobj.Avatar = null;

                // The same stripping applies to linked users, again only while a link is up.
                if (Callisto.Linker.IsLinked)
                    for (IUser userobj = Callisto.FirstLinked; userobj != null; userobj = userobj.NextUser)
                        if (rem_av_items.Contains(userobj.Guid))
                            if (userobj.Avatar != null)
                                userobj.Avatar = null;
            }
        }

        /// <summary>
        /// Builds a new white 90x90 bitmap on every get, and the caller owns it.
        /// </summary>
        public static Bitmap ClearedImage
        {
            get
            {
                Bitmap demo = new Bitmap(90, 90);
                Graphics graph = Graphics.FromImage(demo);
                graph.FillRectangle(Brushes.White, new Rectangle(0, 0, 90, 90));
                graph.Dispose();
                return demo;
            }
        }

        /// <summary>
        /// A 90x90 preview of the current default. UpdateDefaultAvatar and LoadDefaultAvatar set
        /// it, and it is null when no default is loaded.
        /// </summary>
        public static Bitmap DemoImage { get; private set; }

        /// <summary>
        /// Decodes the image at path and rescales it twice with bicubic interpolation, writing each
        /// size as JPEG to the data folder.
        /// </summary>
        public static bool UpdateDefaultAvatar(string path)
        {
            try
            {
                byte[] buffer = File.ReadAllBytes(path);
                Bitmap bitmap = new Bitmap(new MemoryStream(buffer));
                Bitmap scaled = new Bitmap(90, 90);
                Graphics graph = Graphics.FromImage(scaled);
                graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graph.DrawImage(bitmap, new RectangleF(0, 0, 90, 90));
                MemoryStream jpegStream = new MemoryStream();
                scaled.Save(jpegStream, ImageFormat.Jpeg);
                // The 90x90 copy is stored only for the preview. The 48x48 copy below is what
                // users receive.
                File.WriteAllBytes(Callisto.DataPath + "avatar1.dat", jpegStream.ToArray());
                DemoImage = (Bitmap)scaled.Clone();

                Bitmap scaled2 = new Bitmap(48, 48);
                graph = Graphics.FromImage(scaled2);
                graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graph.DrawImage(bitmap, new RectangleF(0, 0, 48, 48));
                jpegStream = new MemoryStream();
                scaled2.Save(jpegStream, ImageFormat.Jpeg);
                _avatar = jpegStream.ToArray(); 
                File.WriteAllBytes(Callisto.DataPath + "avatar2.dat", _avatar);
                jpegStream.Flush();
                jpegStream.Close();

                // Users flagged by Check get the new image at once. Unflagged users without an
                // avatar still wait on their call count.
                for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
                {
                    // re-apply to users who got it
                    if (userobj.CustomData.Keys.Contains("got_default_avatar"))
                        userobj.Avatar = _avatar;
                }

                return true;
            }
            catch {}
            // Reached on any failure in reading, decoding or writing. Steps finished before the
            // failure are not undone.
            return false;
        }


        /// <summary>
        /// Both files must read for this to succeed. If either fails, the preview and the avatar
        /// both become null, so Check stops handing out a default.
        /// </summary>
        public static bool LoadDefaultAvatar()
        {
            try
            {
                DemoImage = new Bitmap(new MemoryStream(File.ReadAllBytes(Callisto.DataPath + "avatar1.dat")));
                _avatar = File.ReadAllBytes(Callisto.DataPath + "avatar2.dat");
                return true;
            }
            catch
            {
                DemoImage = null;
                _avatar = null;
            }
            return false;
        }

        /// <summary>
        /// Failures while deleting are ignored, and the in-memory default is dropped regardless.
        /// Users who had received the default get their own avatars back.
        /// </summary>
        public static void ClearDefaultAvatar()
        {  
            try
            {
                File.Delete(Callisto.DataPath + "avatar1.dat");
                File.Delete(Callisto.DataPath + "avatar2.dat");
            }
            catch { }

            DemoImage = null;
            _avatar = null;

            for (IUser userobj = Callisto.FirstUser; userobj != null; userobj = userobj.NextUser)
            {
                if (userobj.CustomData.Keys.Contains("got_default_avatar"))
                    userobj.RestoreAvatar();
            }
        }

    }
}
