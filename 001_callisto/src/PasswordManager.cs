/*
 * Decides a user's admin level from a password in two ways. GetLevel compares a plain password
 * with each stored PasswordItem. IsSHA1Login compares a 20-byte hash sent by the client with one
 * built here for each stored password. Both read Passwords.Items and log accepted logins through
 * LoginHistory, and GetLevel also logs rejected passwords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using ICallisto;
using System.IO;

namespace callisto
{
    class PasswordManager
    {
        /// <summary>
        /// The first item whose Password is exactly equal wins. With no match the result is USER,
        /// and OnCommand assigns that as the user's new level.
        /// </summary>
        public static AdminLevel GetLevel(IUser userobj, string password)
        {          
            PasswordItem pitem = Passwords.Items.Find(delegate(PasswordItem i)
            {
                return i.Password == password;
            });

            if (pitem != null)
            {
                LoginHistory(userobj.Name + " [" + userobj.ExternalIP + "] logged in with password");
                return pitem.Level;
            }

            LoginHistory(userobj.Name + " [" + userobj.ExternalIP + "] logged in with invalid password");
            return AdminLevel.USER;
        }

        public static bool IsSHA1Login(UserObject userobj, byte[] data)
        {
            // Users already above USER and local-host users are not checked at all.
            if (userobj.level > AdminLevel.USER || userobj.local_host)
                return false;

            // A SHA-1 digest is 20 bytes, so input of any other length cannot match.
            if (data.Length != 20)          
                return false;           

            foreach (PasswordItem item in Passwords.Items)
            {
                List<byte> values = new List<byte>();

                // The hash input is the user's cookie bytes, then the server IP bytes, then the
                // SHA-1 of the UTF-8 password, in that order. The client's hash only matches if it
                // was built from the same sequence.
                values.AddRange(BitConverter.GetBytes(userobj.cookie));
                values.AddRange(Settings.ServerIP.GetAddressBytes());
                values.AddRange(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(item.Password)));

                byte[] local_hash = SHA1.Create().ComputeHash(values.ToArray());

                if (local_hash.SequenceEqual(data))
                {
                    LoginHistory(userobj.name + " [" + userobj.external_ip + "] logged in with password");
                    userobj.Level = item.Level;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Any file error is swallowed, so logging never stops a login.
        /// </summary>
        static void LoginHistory(string text)
        {
            try
            {
                StreamWriter sw;
                if (!File.Exists(Settings.Path + "admin_login_attempts.txt"))
                    sw = File.CreateText(Settings.Path + "admin_login_attempts.txt");
                else
                    sw = File.AppendText(Settings.Path + "admin_login_attempts.txt");

                sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + text);
                sw.Flush();
                sw.Close();
            }
            catch
            {}
        }
    }
}
