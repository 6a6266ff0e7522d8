/// <summary>
/// Named, described pairing of a source scheduled item and a target mode action, each given a
/// default.
/// </summary>
internal sealed class ProviderConnectionInfo
{
    public string Name { get; set; }

    public string Description { get; set; }

    public ScheduledItem Source { get; set; } = new ScheduledItem(StringLookup.o(-85491544));

    public ConfiguredModeAction Target { get; set; } = new ConfiguredModeAction(StringLookup.o(-85471080));
}
