namespace Belverel.DataSync.Providers.Email
{
    /// <summary>
    /// The mail folder read by EmailDataSourceReader; each value names the Exchange standard folder of the same name.
    /// </summary>
    public enum EmailMailFolder
    {
        Inbox,
        SentItems,
        Drafts,
        DeletedItems
    }
}
