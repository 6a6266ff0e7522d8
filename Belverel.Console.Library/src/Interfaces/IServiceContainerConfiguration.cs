/*
 * Read-only settings for the service container: TID, a multi-tenant flag, the AuthMode and three
 * service strings.
 */
namespace Belverel.Console.Library.Interfaces
{
    public interface IServiceContainerConfiguration
    {        
        string TID { get; }
        bool MultiTenant { get; }
        AuthMode AuthMode { get; }
        string ChangeSetService { get; }
        string SecretValueService { get; }
        string EncryptionKeyService { get; }
    }
}
