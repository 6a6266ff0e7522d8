namespace Belverel.DataSync.ADProvider.Properties
{
    // The registry view imports this namespace; the provider has no resources of its own.
}
