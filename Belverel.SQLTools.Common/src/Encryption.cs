using System;
using System.Security.Cryptography;

namespace Belverel.SQLTools.Common
{
    /// <summary>
    /// Protects saved passwords with the data protection API of the chosen store
    /// (the current user's or the machine's).
    /// </summary>
    public class Encryption
    {
        public enum Store
        {
            USE_MACHINE_STORE = 1,
            USE_USER_STORE
        }

        private Store _store;

        public Encryption(Store store)
        {
            _store = store;
        }

        private DataProtectionScope Scope
        {
            get { return _store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser; }
        }

        public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
        {
            return ProtectedData.Protect(plainText, optionalEntropy, Scope);
        }

        public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
        {
            return ProtectedData.Unprotect(cipherText, optionalEntropy, Scope);
        }
    }
}
