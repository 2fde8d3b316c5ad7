// Stand-in for the InstantPLUS licence library (com.softwarekey.ClientLib.InstantPLUS), which cannot be
// had here. It replaces the licence server's check and always refuses: no input ever gives the
// success code that App.OnStartup waits for, so the program closes after its loading window.
using System;

namespace com.softwarekey.ClientLib.InstantPLUS
{
    public static class Ip2LibManaged
    {
        /// <summary>
        /// The code this stand-in answers with on every call: the licence is refused.
        /// </summary>
        private const int LicenceRefused = 0;

        public static int CallInstantPLUSEx(IntPtr parentWindow, int flags, string developerId, string settingsFile,
            string reserved1, string reserved2, string reserved3, int reserved4, int reserved5, int reserved6)
        {
            return LicenceRefused;
        }
    }
}
