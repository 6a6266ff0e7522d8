using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace Belverel.Console.Services.Interop
{
    /// <summary>
    /// Windows logon for running a step under the project's credentials.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>
    /// A logon token that is closed when disposed.
    /// </summary>
    internal sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }

    /// <summary>
    /// The identity of a logon token, to impersonate while a step runs.
    /// </summary>
    internal class WindowsIdentity2 : WindowsIdentity
    {
        public WindowsIdentity2(IntPtr token) : base(token)
        {
        }
    }
}
