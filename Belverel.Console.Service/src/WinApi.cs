using System;
using System.Runtime.InteropServices;

namespace Belverel.Console.Service
{
    /// <summary>
    /// Provides access to the Win32 API.
    /// </summary>
    /// <remarks>
    ///	These methods, properties and fields are not part of the FCL, and are not necessarily 
    /// "safe". Read the documentation carefully before using!
    /// </remarks>
    public static class WinApi
    {
        internal const int WM_QUERYENDSESSION = 0x11;
        internal const int HWND_BROADCAST = 0xffff;
        internal const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Returns a system-wide ID for the given name, so processes that register the same string
        /// get the same value.
        /// </summary>
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// Posts without waiting; with HWND_BROADCAST the message goes to all top-level windows.
        /// </summary>
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
