/*
 * Turns text or bytes into an uppercase hex SHA-256 digest, and turns passwords into salted PBKDF2
 * hashes stored as Base64. HashPassword always writes a 49-byte record: a version byte 0x01, a
 * random salt, and a derived subkey. VerifyHashedPassword reads the version byte back to choose
 * the iteration count and hash function. It then derives a subkey again from the stored salt and
 * compares it byte by byte with the stored one.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Text;
using System.Globalization;
using static System.Buffer;

namespace Belverel.Console.Library {

    /// <summary>
    /// Crypto for Hash Password Implementation of ASPNET Identity 2.0 Core
    /// https://github.com/aspnet/AspNetCore/blob/84220d72ed276afb15522a8bd49bd857b1e194ea/src/Identity/Extensions.Core/src/PasswordHasher.cs
    /// 
    /// The class has been simplified: new hashes (version 0x01) use PBKDF2-SHA256 with 100000 iterations;
    /// older hashes (version 0x00, PBKDF2-SHA1 with 1000 iterations) still verify
    /// </summary>
    public static class Crypto {

        /// <summary>
        /// Used only when checking version 0x00 records, which pair this count with SHA-1.
        /// </summary>
        private const int PBKDF2IterCount = 1000; // default for Rfc2898DeriveBytes, version 0x00 hashes
        private const int PBKDF2V1IterCount = 100000; // version 0x01 hashes
        /// <summary>
        /// Both versions use 32-byte subkeys, so every record has the same length whatever its
        /// version.
        /// </summary>
        private const int PBKDF2SubkeyLength = 256 / 8; // 256 bits
        private const int SaltSize = 128 / 8; // 128 bits

        public static string Hash(string input) {
            if (input == null) {
                throw new ArgumentNullException(nameof(input));
            }

            // Strings are hashed as their UTF-8 bytes, so the digest matches Hash on those same
            // bytes.
            return Hash(Encoding.UTF8.GetBytes(input));
        }

        public static string Hash(byte[] input) {
            if (input == null) {
                throw new ArgumentNullException(nameof(input));
            }

            using (HashAlgorithm hashAlgorithm = SHA256.Create()) {
                if (hashAlgorithm == null) {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Crypto_NotSupportedHashAlg", "SHA256"));
                }
                // A 32-byte SHA-256 digest becomes 64 hex characters.
                return Crypto.BinaryToHex(hashAlgorithm.ComputeHash(input));
            }
        }

        // Hash a password using the following format:
        //   { 0x01, salt, CreateSubkey(password, salt) }
        public static string HashPassword(string password) {
            if (password == null) {
                throw new ArgumentNullException(nameof(password));
            }
            byte[] salt;
            byte[] subkey;
            // Passing a salt size instead of a salt makes Rfc2898DeriveBytes generate a fresh
            // random salt, so hashing the same password twice gives different results.
            using (var derivedBytes = new Rfc2898DeriveBytes(password, saltSize:SaltSize, iterations:PBKDF2V1IterCount, hashAlgorithm:HashAlgorithmName.SHA256)) {
                salt = derivedBytes.Salt;
                subkey = derivedBytes.GetBytes(PBKDF2SubkeyLength);
            }

            // The record is 1 + 16 + 32 = 49 bytes, which Base64 encodes as 68 characters.
            byte[] outputBytes = new byte[1 + SaltSize + PBKDF2SubkeyLength];
            outputBytes[0] = 0x01;
            BlockCopy(salt, 0, outputBytes, 1, SaltSize);
            BlockCopy(subkey, 0, outputBytes, 1 + SaltSize, PBKDF2SubkeyLength);
            return System.Convert.ToBase64String(outputBytes);
        }

        // hashedPassword must be of the format of HashPassword (salt + Hash(salt+input)
        public static bool VerifyHashedPassword(string hashedPassword, string password) {
            if (hashedPassword == null) {
                throw new ArgumentNullException(nameof(hashedPassword));
            }
            if (password == null) {
                throw new ArgumentNullException(nameof(password));
            }

            // Input that is not valid Base64 throws FormatException rather than returning false.
            byte[] hashedPasswordBytes = System.Convert.FromBase64String(hashedPassword);

            // Wrong length or version header.
            if (hashedPasswordBytes.Length != (1 + SaltSize + PBKDF2SubkeyLength) || hashedPasswordBytes[0] > 0x01) {
                return false;
            }

            byte[] salt = new byte[SaltSize];
            BlockCopy(hashedPasswordBytes, 1, salt, 0, SaltSize);
            byte[] storedSubkey = new byte[PBKDF2SubkeyLength];
            BlockCopy(hashedPasswordBytes, 1 + SaltSize, storedSubkey, 0, PBKDF2SubkeyLength);

            byte[] generatedSubkey;
            bool v1 = hashedPasswordBytes[0] == 0x01;
            // The salt must be the stored one, and the version must pick the same settings used at
            // hashing time, or the subkeys will never match.
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, iterations: v1 ? PBKDF2V1IterCount : PBKDF2IterCount, hashAlgorithm: v1 ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1)) {
                generatedSubkey = deriveBytes.GetBytes(PBKDF2SubkeyLength);
            }
            return ByteArraysEqual(storedSubkey, generatedSubkey);
        }

        internal static string BinaryToHex(byte[] data) {
            char[] hex = new char[data.Length * 2];

            for (int iter = 0; iter < data.Length; iter++) {
                // The high nibble comes first. For byte 0xAF, 10 + 0x37 gives 'A' and 15 + 0x37
                // gives 'F', while a digit adds 0x30.
                byte hexChar = ((byte)(data[iter] >> 4));
                hex[iter * 2] = (char)(hexChar > 9 ? hexChar + 0x37 : hexChar + 0x30);

                hexChar = ((byte)(data[iter] & 0xF));
                hex[(iter * 2) + 1] = (char)(hexChar > 9 ? hexChar + 0x37 : hexChar + 0x30);
            }

            return new string(hex);
        }

        // Compares two byte arrays for equality. The method is specifically written so that the loop is not optimized.
        [MethodImpl(MethodImplOptions.NoOptimization)]
        private static bool ByteArraysEqual(byte[] a, byte[] b) {
            // The same array, including two nulls, counts as equal.
            if (a == b) {
                return true;
            }
            if (a == null || b == null || a.Length != b.Length) {
                return false;
            }
            bool areSame = true;
            // The loop never exits early, so every byte is compared even after a mismatch has been
            // found.
            for (int i = 0; i < a.Length; i++) {
                areSame &= (a[i] == b[i]);
            }
            return areSame;
        }
    }
}
