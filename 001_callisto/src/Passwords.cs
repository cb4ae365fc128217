using System;
using System.Collections.Generic;
using System.IO;
using ICallisto;

namespace callisto
{
    class PasswordItem
    {
        public string Password;
        public AdminLevel Level;
    }

    /// <summary>
    /// The admin passwords, read from passwords.txt in Settings.Path: one "level password" line
    /// each, the level 1 to 3 (moderator, administrator, host).
    /// </summary>
    static class Passwords
    {
        public static List<PasswordItem> Items = new List<PasswordItem>();

        public static void Load()
        {
            Items.Clear();

            try
            {
                foreach (string line in File.ReadAllLines(Settings.Path + "passwords.txt"))
                {
                    int space = line.IndexOf(' ');
                    byte level;

                    if (space > 0 && byte.TryParse(line.Substring(0, space), out level) && level >= 1 && level <= 3)
                        Items.Add(new PasswordItem { Level = (AdminLevel)level, Password = line.Substring(space + 1) });
                }
            }
            catch { }
        }
    }
}
