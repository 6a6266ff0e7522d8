/*
 * Returns the path of one known folder, named by a GUID, through shell32's SHGetKnownFolderPath.
 * It throws NotSupportedException on Windows versions below 6, which lack that call.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class KnownFolderPaths
{
    [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", CharSet = CharSet.Auto)]
    private static extern int SHGetKnownFolderPath(ref Guid folderId, int flags, IntPtr token, out IntPtr path);

    private static Guid folderId = new Guid(StringLookup.o(-85493562));

    public static string GetKnownFolderPath()
    {
        if (Environment.OSVersion.Version.Major < 6)
        {
            throw new NotSupportedException();
        }

        IntPtr path = IntPtr.Zero;

        try
        {
            SHGetKnownFolderPath(ref folderId, 0, IntPtr.Zero, out path);
            return Marshal.PtrToStringUni(path);
        }
        finally
        {
            // The shell allocates the string with CoTaskMem, and freeing IntPtr.Zero does nothing.
            Marshal.FreeCoTaskMem(path);
        }
    }
}
