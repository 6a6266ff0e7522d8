/*
 * Values 1 and 2 match CryptoAPI's key-spec numbers for exchange and signature keys.
 */
namespace Pluralsight.Crypto
{
    internal enum KeyType
    {
        Exchange = 1,
        Signature = 2,
    }
}
