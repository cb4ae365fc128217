namespace callisto.Properties
{
    /// <summary>
    /// The program's resources: web is the avatar every web user shows.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("callisto.Properties.Resources", typeof(Resources).Assembly);

                return resourceMan;
            }
        }

        internal static byte[] web
        {
            get { return (byte[])ResourceManager.GetObject("web"); }
        }
    }
}
