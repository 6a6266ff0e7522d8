/*
 * Wraps one MD5 or SHA1 algorithm instance, chosen at construction, and returns hashes of strings
 * or byte arrays as lowercase hex or Base64 text. Strings are hashed as their UTF-8 bytes, and the
 * helper owns the algorithm until Dispose.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Belverel.DataSync.Helpers
{
    public class HashHelper : IDisposable
    {
        public enum HashType
        {
            MD5,
            SHA1
        }

        /// <summary>
        /// Shared by every call on this helper. HashAlgorithm instances are not meant for
        /// concurrent use, so one helper should not hash from several threads at once.
        /// </summary>
        private readonly System.Security.Cryptography.HashAlgorithm _hasher;
        private bool _disposed;

        /// <summary> 
        /// Creates a new Hasher
        /// </summary> 
        /// <param name="type">The Hash Type</param>
        public HashHelper(HashType type)
		{
            switch (type)
            {
                case HashType.MD5:
                    this._hasher = MD5.Create();
                    break;
                case HashType.SHA1:
                    this._hasher = SHA1.Create();
                    break;
                default:
                    // Reached only by enum values cast from numbers outside the two defined names.
                    throw new NotImplementedException("Hash Type not implemented");
            }
		}

        /// <summary>
        /// Produces two hex digits per byte, so MD5 gives 32 characters and SHA1 gives 40. Null or
        /// empty text returns null rather than the hash of zero bytes.
        /// </summary>
        public string GetHashAsString(string valueToHash)
        {
            if (!string.IsNullOrEmpty(valueToHash))
            {
                var bytes = _hasher.ComputeHash(Encoding.UTF8.GetBytes(valueToHash));
                var sb = new StringBuilder();
                foreach (var t in bytes)
                {
                    sb.AppendFormat("{0:x2}", t);
                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// Unlike the string overload, this overload hashes an empty array; only null returns null.
        /// </summary>
        public string GetHashAsString(byte[] value)
        {
            if (value != null)
            {
                var bytes = _hasher.ComputeHash(value);
                var sb = new StringBuilder();
                foreach (var t in bytes)  
                {
                    sb.AppendFormat("{0:x2}", t);
                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// MD5 yields 24 Base64 characters and SHA1 yields 28, padding included. Null or empty text
        /// returns null.
        /// </summary>
        public string GetHashAsBase64String(string valueToHash)
        {
            if (!string.IsNullOrEmpty(valueToHash))
            {
	            var hashValue = _hasher.ComputeHash(Encoding.UTF8.GetBytes(valueToHash));
	            return Convert.ToBase64String(hashValue);
            }
            return null;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (this._hasher != null)
                    {
                        this._hasher.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
