using System;

namespace TaskbarDockUI.Xtensions.Bins.Properties
{
    /// <summary>
    /// The plug-in's images. The art is missing: each is a blank 16x16 placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static System.Drawing.Bitmap Star
        {
            get { return new System.Drawing.Bitmap(16, 16); }
        }

        internal static System.Drawing.Bitmap Unpin
        {
            get { return new System.Drawing.Bitmap(16, 16); }
        }

        internal static System.Drawing.Bitmap Close
        {
            get { return new System.Drawing.Bitmap(16, 16); }
        }
    }
}
