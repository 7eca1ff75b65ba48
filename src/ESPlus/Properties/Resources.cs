using System.Drawing;

namespace ESPlus.Properties
{
    /// <summary>
    /// The library's images. The art of Bkgd_Picture157 is missing from the files: it is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Bkgd_Picture157
        {
            get { return new Bitmap(1, 1); }
        }
    }
}
