using System;
using System.Collections.Generic;
using System.IO;
using Belverel.DataSync.Interfaces;
using Newtonsoft.Json;

namespace Belverel.DataSync.TokenStore
{
    /// <summary>
    /// An access token with its refresh token and lifetime.
    /// </summary>
    public class TokenStoreValue
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expires { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// A source of new access tokens (usually the provider that needs one).
    /// </summary>
    public interface ITokenValueService
    {
        TokenStoreValue GetAccessToken();
    }

    /// <summary>
    /// Keeps access tokens between runs so a provider asks its service for a new one only when the stored one has expired.
    /// </summary>
    public interface ITokenStoreService
    {
        TokenStoreValue GetOrSetAccessToken(string key, ITokenValueService source, IDataSourceSecurityService securityService);
    }

    /// <summary>
    /// Token store held in a JSON file; the token values are stored encrypted with the caller's security service.
    /// </summary>
    public class FileTokenStoreService : ITokenStoreService
    {
        private static readonly object SyncRoot = new object();

        public FileTokenStoreService() : this(Path.Combine(ProductInfo.UserApplicationDirectory, "TokenStore.json"))
        {
        }

        public FileTokenStoreService(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public TokenStoreValue GetOrSetAccessToken(string key, ITokenValueService source, IDataSourceSecurityService securityService)
        {
            lock (SyncRoot)
            {
                var store = Load();
                if (store.TryGetValue(key, out var stored) && stored.Expires > DateTime.UtcNow.AddMinutes(1))
                {
                    return new TokenStoreValue
                    {
                        AccessToken = Decrypt(securityService, stored.AccessToken),
                        RefreshToken = Decrypt(securityService, stored.RefreshToken),
                        Expires = stored.Expires,
                        Created = stored.Created
                    };
                }

                var value = source.GetAccessToken();
                if (value != null && !string.IsNullOrEmpty(value.AccessToken))
                {
                    store[key] = new TokenStoreValue
                    {
                        AccessToken = Encrypt(securityService, value.AccessToken),
                        RefreshToken = Encrypt(securityService, value.RefreshToken),
                        Expires = value.Expires.ToUniversalTime(),
                        Created = value.Created
                    };
                    Save(store);
                }
                return value;
            }
        }

        private static string Encrypt(IDataSourceSecurityService securityService, string value) =>
            value == null || securityService == null ? value : securityService.EncryptValue(value);

        private static string Decrypt(IDataSourceSecurityService securityService, string value) =>
            value == null || securityService == null ? value : securityService.DecyptValue(value);

        private Dictionary<string, TokenStoreValue> Load()
        {
            if (File.Exists(FileName))
            {
                var result = JsonConvert.DeserializeObject<Dictionary<string, TokenStoreValue>>(File.ReadAllText(FileName));
                if (result != null)
                {
                    return new Dictionary<string, TokenStoreValue>(result, StringComparer.OrdinalIgnoreCase);
                }
            }
            return new Dictionary<string, TokenStoreValue>(StringComparer.OrdinalIgnoreCase);
        }

        private void Save(Dictionary<string, TokenStoreValue> store)
        {
            var folder = Path.GetDirectoryName(FileName);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(FileName, JsonConvert.SerializeObject(store, Formatting.Indented));
        }
    }

    /// <summary>
    /// Returns the token store used by default.
    /// </summary>
    public static class TokenStoreServiceFactory
    {
        public static ITokenStoreService GetService()
        {
            return new FileTokenStoreService();
        }
    }
}
