using System;
using System.Collections.Generic;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// A question for a web client, as the packets that show it, and its numeric answer.
    /// </summary>
    class CaptchaItem
    {
        public List<byte[]> packets = new List<byte[]>();
        public int answer;
    }

    /// <summary>
    /// The spam-bot check for web clients, and the guids that have passed it.
    /// </summary>
    static class Captcha
    {
        public static void LoadGuids()
        {
        }

        public static void SaveGuids()
        {
        }

        public static bool IsTrusted(Guid guid)
        {
            return false;
        }

        public static void MakeTrusted(Guid guid)
        {
        }

        public static CaptchaItem Create(IUser userobj)
        {
            return new CaptchaItem();
        }
    }
}
