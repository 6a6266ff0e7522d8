internal sealed partial class FormatResolver
{
    public FormatResolver()
    {
    }

    /// <summary>
    /// The null-conditional call makes this return null for a kind with no formatter; otherwise the
    /// rule goes to a new formatter.
    /// </summary>
    public string Format(FormatKind kind, RuleDefinition rule)
    {
        return this.CreateFormatter(kind)?.Format(rule);
    }

    /// <summary>
    /// Builds a new instance on each call, so no formatter state carries between calls; unlisted
    /// kinds reach the default branch and yield null.
    /// </summary>
    private INameFormatter CreateFormatter(FormatKind kind)
    {
        switch (kind)
        {
            case FormatKind.Summary:
                return new SummaryTextFormatter();
            case FormatKind.Csv:
                return new CsvFormatter();
            case FormatKind.Script:
                return new ScriptGenerator();
            default:
                return null;
        }
    }
}
