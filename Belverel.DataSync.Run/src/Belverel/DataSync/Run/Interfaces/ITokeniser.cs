/*
 * Declares adding and reading named string tokens, and expanding an input string.
 */
namespace Belverel.DataSync.Run.Interfaces
{
    public interface ITokeniser
    {
        string Expand(string input);
        void AddToken(string name, string value);
        string GetToken(string name);
    }
}
