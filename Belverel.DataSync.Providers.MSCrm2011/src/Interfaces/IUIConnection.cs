namespace Belverel.DataSync.Providers.MSCrm2011.Interfaces
{
    /// <summary>
    /// A Dynamics reader the connection setup control works on: its connection settings and the
    /// connection made from them.
    /// </summary>
    public interface IUIConnection
    {
        Configuration Configuration { get; }
        MsCrmConnection Connection { get; }
        void UpdateRegistry();
    }

    /// <summary>
    /// Writes the reader's current settings (e.g. refreshed tokens) back to its connection library entry.
    /// </summary>
    public interface IRegistryConnectionUpdate
    {
        void UpdateRegistry();
    }
}
