/*
 * Exposes a settable DataCompare, a read-only automation object and three read-only change flags.
 */
namespace Belverel.DataSync.Studio.Interfaces
{
    using Belverel.DataSync.Engine;

    interface ISyncChanges
    {
        DataCompare DataCompare { get; set; }
        ProjectAutomationBase Automation { get; }
        bool SyncChanged { get; }
        bool SyncAdded { get; }
        bool SyncMissing { get; }
    }
}
