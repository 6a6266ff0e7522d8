/*
 * Probes once, in the static constructor, whether an OLE DB connection with a looked-up connection
 * string can be opened, and caches the answer. Only InvalidOperationException counts as
 * unavailable; a successful open or any other exception counts as available.
 */
using System;
using System.Data.OleDb;

public static class OleDbAvailability
{
    private static bool isAvailable;

    static OleDbAvailability()
    {
        SetAvailable(ProbeProvider());
    }

    public static bool IsAvailable()
    {
        return isAvailable;
    }

    private static void SetAvailable(bool value)
    {
        isAvailable = value;
    }

    [System.Diagnostics.DebuggerStepThrough]
    private static bool ProbeProvider()
    {
        try
        {
            using (var cnn = new OleDbConnection(StringLookup.Get(-85459222)))
            {
                cnn.Open();
            }
        }
        catch (InvalidOperationException)
        {
            return false;
        }
        catch
        {
            return true;
        }

        return true;
    }
}
