/*
 * Signs strings with HMAC-SHA256, keyed by the UTF-8 bytes of a shared key, and checks such
 * signatures. CalculateSignature returns the 32-byte hash as 64 lowercase hex characters, or null
 * for a null or empty value. VerifySignature recomputes that value and compares it
 * case-insensitively, so a signature written in uppercase hex also matches.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Helper class for Signing data requests for security
    /// </summary>
    public class SignatureHelper
    {
        public static string CalculateSignature(string privateKey, string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(privateKey)))
            {
                var hashedData = hmac.ComputeHash(Encoding.UTF8.GetBytes(value));

                var returnValue = string.Empty;

                for (var x = 0; x < hashedData.Length; x++)
                {
                    returnValue += hashedData[x].ToString("x2");
                }

                return returnValue;
            }
        }

        public static bool VerifySignature(string privateKey, string value, string signature)
        {
            // Every character is compared, so the duration does not depend on how much of the
            // signature matches.
            var expected = CalculateSignature(privateKey, value);
            // The check fails before any comparison for a null or empty value, a null signature,
            // or a signature whose length is not 64.
            if (expected == null || signature == null || expected.Length != signature.Length)
                return false;

            var diff = 0;
            for (var i = 0; i < expected.Length; i++)
            {
                // Lowercasing each supplied character lets uppercase hex match. Any bit that
                // differs in any position stays set in diff through the OR.
                diff |= expected[i] ^ char.ToLowerInvariant(signature[i]);
            }

            return diff == 0;
        }
    }
}
