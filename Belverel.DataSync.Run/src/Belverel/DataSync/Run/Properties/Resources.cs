namespace Belverel.DataSync.Run.Properties
{
    /// <summary>
    /// Strongly typed access to Properties/Resources.resx (the images the forms read).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Belverel.DataSync.Run.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap DS_Run_2012_Icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("DS_Run_2012_Icon"); }
        }
    }
}
