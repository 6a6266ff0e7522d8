namespace Belverel.DataSync.Providers.MSCrm2011.TypeEditors
{
    // The Dynamics provider's property editors come from Belverel.DataSync.Providers.UI.TypeEditors.
}
