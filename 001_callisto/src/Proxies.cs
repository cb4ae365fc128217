using ICallisto;

namespace callisto
{
    /// <summary>
    /// Addresses known to be proxies; a web login from one is banned.
    /// </summary>
    static class Proxies
    {
        public static void Update()
        {
        }

        public static bool IsProxy(IUser userobj)
        {
            return false;
        }
    }
}
