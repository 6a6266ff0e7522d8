using System;

namespace Belverel.DataSync.Wizard
{
    /// <summary>
    /// Flags, so values are powers of two and can be combined, e.g. Back | Next = 3.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        DisabledNext = 4,
        Finish = 8,
        DisabledFinish = 16,
        DisabledBack = 32,
        Commit = 64
    }
}
