/*
 * Contract for reading a named secret, either as one string or as a dictionary.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.Interfaces
{
    public interface ISecretValueService
    {
        IDictionary<string, string> GetSecretValueAsDictionary(string name);
        string GetSecretValue(string name);
    }
}
