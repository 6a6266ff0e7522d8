/*
 * Exposes a Token's key and value, plus the key written as a placeholder.
 */
using Belverel.Console.Library;


namespace Belverel.Console.Web.Library.ViewModels
{
    public class TokenViewModel
    {
        readonly Token _Token;


        public TokenViewModel(Token token)
        {
            _Token = token;
        }

        public string Key => _Token.Key;

        public string Value => _Token.Value;

        /// <summary>
        /// Each doubled brace in the interpolated string yields one literal brace, so Key 'Name'
        /// gives '{{Name}}'.
        /// </summary>
        public string Token => $"{{{{{Key}}}}}";
    }
}
