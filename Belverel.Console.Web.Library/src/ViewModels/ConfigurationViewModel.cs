namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A handler's configuration shown or edited on a page: the item's ID, the handler description
    /// and the configuration data.
    /// </summary>
    public class ConfigurationViewModel<T>
    {
        public int ID { get; set; }

        public string Description { get; set; }

        public T ConfigurationData { get; set; }

        public bool IsValid { get; set; }
    }
}
