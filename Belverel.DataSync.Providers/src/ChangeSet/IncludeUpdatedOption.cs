namespace Belverel.DataSync.Providers.ChangeSet
{
    /// <summary>
    /// Which value of an updated row the change-set reader returns, if any.
    /// </summary>
    public enum IncludeUpdatedOption
    {
        No,
        Before,
        AfterValue
    }
}
