using System;

namespace PhotoLib
{
    /// <summary>
    /// Lets the program tell the plug-ins what happens in it.
    /// </summary>
    public static class PluginHostHelper
    {
        /// <summary>
        /// Raised when the photo view hides: plug-ins clear what they hold for the photo.
        /// </summary>
        public static event EventHandler ClearValues = delegate { };

        public static void RaiseClearValues()
        {
            ClearValues(null, EventArgs.Empty);
        }
    }
}
