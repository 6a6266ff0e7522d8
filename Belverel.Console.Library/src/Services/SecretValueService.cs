/*
 * Partial ISecretValueService implementation whose constructor takes no arguments and does no
 * work.
 */
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    public partial class SecretValueService : ISecretValueService
    {
        public SecretValueService()
        {
        }
    }
}
