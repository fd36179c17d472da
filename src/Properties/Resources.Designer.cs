namespace ASCOM.TalteVia.Properties
{
    /// <summary>
    /// The images of the setup dialog, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("ASCOM.TalteVia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ASCOM
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ASCOM");
            }
        }

        internal static global::System.Drawing.Bitmap qhyccd
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("qhyccd");
            }
        }

        internal static global::System.Drawing.Bitmap background
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("background");
            }
        }
    }
}
